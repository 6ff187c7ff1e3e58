/*
 * Plays FMOD one-shot UI sounds in response to UISoundEvent messages received while the component
 * is enabled. Each enum value except None has its own event path field set in the Inspector. The
 * handler picks the matching field through an if-else chain and fires the sound once without
 * keeping a handle.
 */
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class UISoundManager : MonoBehaviour, MMEventListener<UIEvents.UISoundEvent>
    {
        /// <summary>
        /// Each member except None needs its own branch in OnMMEvent; a member added without one
        /// plays nothing.
        /// </summary>
        public enum UISoundTypes
        {
            None,
            Select,
            Confirm,
            Return,
            StartGame,
            Pause,
            Slider,
            OpenLoreContainer,
            ChangePage,
            Negate,
            SelectLevel,
            OpenPopupMenu,
            ClosePopupMenu
        }

        /// <summary>
        /// EventRef marks these strings as FMOD event paths chosen in the Inspector; all of them
        /// start empty.
        /// </summary>
        [EventRef] public string _select = "";
        [EventRef] public string _confirm = "";
        [EventRef] public string _return = "";
        [EventRef] public string _startGame = "";
        [EventRef] public string _pause = "";
        [EventRef] public string _slider = "";
        [EventRef] public string _openLoreContainer = "";
        [EventRef] public string _changePage = "";
        [EventRef] public string _negate = "";
        [EventRef] public string _selectLevel = "";
        [EventRef] public string _openPopupMenu = "";
        [EventRef] public string _closePopupMenu = "";

        /// <summary>
        /// Subscribes only while enabled, so a disabled manager ignores UI sound events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.UISoundEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.UISoundEvent>();
        }

        /// <summary>
        /// At most one branch runs per event. None, or any value not listed below, plays nothing.
        /// </summary>
        public void OnMMEvent(UIEvents.UISoundEvent eventType)
        {
            if (eventType.Type == UISoundTypes.Select) RuntimeManager.PlayOneShot(_select);
            else if (eventType.Type == UISoundTypes.Confirm) RuntimeManager.PlayOneShot(_confirm);
            else if (eventType.Type == UISoundTypes.Return) RuntimeManager.PlayOneShot(_return);
            else if (eventType.Type == UISoundTypes.StartGame) RuntimeManager.PlayOneShot(_startGame);
            else if (eventType.Type == UISoundTypes.Pause) RuntimeManager.PlayOneShot(_pause);
            else if (eventType.Type == UISoundTypes.Slider) RuntimeManager.PlayOneShot(_slider);
            else if (eventType.Type == UISoundTypes.OpenLoreContainer) RuntimeManager.PlayOneShot(_openLoreContainer);
            else if (eventType.Type == UISoundTypes.ChangePage) RuntimeManager.PlayOneShot(_changePage);
            else if (eventType.Type == UISoundTypes.Negate) RuntimeManager.PlayOneShot(_negate);
            else if (eventType.Type == UISoundTypes.SelectLevel) RuntimeManager.PlayOneShot(_selectLevel);
            else if (eventType.Type == UISoundTypes.OpenPopupMenu) RuntimeManager.PlayOneShot(_openPopupMenu);
            else if (eventType.Type == UISoundTypes.ClosePopupMenu) RuntimeManager.PlayOneShot(_closePopupMenu);
        }
    }
}
