/*
 * Provides button actions for a pause screen. Each action passes the choice to the game or level
 * manager and raises the matching UI events. The buttons are hidden while a cutscene plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class PauseFunctions : MonoBehaviour, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        [SerializeField]
        private GameObject _buttons;

        public void Resume()
        {
            GameManager.Instance.ResumeGame();
            UIEvents.ResumeGameEvent.Trigger();
            // The speedrun timer restarts along with gameplay.
            UIEvents.StartSpeedrunTimer.Trigger();
        }

        public void RestartLastCheckpoint()
        {
            // The timer is restarted before the level reloads from its save.
            UIEvents.StartSpeedrunTimer.Trigger();
            LevelManager.Instance.RestartFromGameSave();
        }

        public void RestartLevel()
        {
            GameManager.Instance.RestartCurrentLevel();
            UIEvents.ResumeGameEvent.Trigger();
        }

        public void GoToMainMenu()
        {
            StartCoroutine(GoToMainMenuAsync());
        }

        public IEnumerator GoToMainMenuAsync()
        {
            UIEvents.StartGoingToMainMenu.Trigger();
            // Real-time wait, so it still ends while the game is paused, giving the fade started
            // by the event time to finish.
            yield return new WaitForSecondsRealtime(UIManager.Instance.PauseToMainMenuFadeTime);
            GameManager.Instance.GoToMainMenu();
        }
        private void OnEnable()
        {
            // Registration is paired with OnDisable, so a disabled object gets no cutscene events.
            this.MMEventStartListening<UIEvents.CutsceneStart>();
            this.MMEventStartListening<UIEvents.CutsceneEnd>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.CutsceneStart>();
            this.MMEventStopListening<UIEvents.CutsceneEnd>();
        }
        public void OnMMEvent(UIEvents.CutsceneStart eventType)
        {
            // Buttons stay hidden until a CutsceneEnd event arrives.
            _buttons.SetActive(false);
        }

        public void OnMMEvent(UIEvents.CutsceneEnd eventType)
        {
            _buttons.SetActive(true);
        }
    }
}
