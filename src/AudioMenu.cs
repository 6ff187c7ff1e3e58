/*
 * Lets the player set master, music and effects volume with three sliders backed by FMOD buses.
 * The sliders are loaded from the buses' current volumes on wake, on enable and while the menu has
 * just opened. Slider callbacks only store the new values and raise a change flag. Update pushes
 * the stored values to the buses every frame while the menu is shown, so changes are heard at
 * once. Leaving through Return hands the values to GameManager only if a slider changed, then
 * hides this menu for the options menu.
 */
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class AudioMenu : Menu
    {
        [SerializeField, Tooltip("The main menu.")]
        private Menu _optionsMenu;

        [SerializeField] private Slider _masterVolumeSlider;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _vfxVolumeSlider;

        private FMOD.Studio.Bus _masterBus;
        private FMOD.Studio.Bus _musicBus;
        private FMOD.Studio.Bus _vfxBus;

        /// <summary>
        /// True while a slider has focus; Return then releases the slider instead of leaving the
        /// menu.
        /// </summary>
        private bool _sliding;

        /// <summary>
        /// Raised by any slider change and cleared on wake or enable; decides whether BackToOptions
        /// passes the volumes on.
        /// </summary>
        private bool _overrideFile;

        /// <summary>
        /// Pending volumes, applied to the buses each frame while the menu is shown.
        /// </summary>
        private float _newMasterVolume = 1;
        private float _newMusicVolume = 1;
        private float _newVFXVolume = 1;

        protected override void Awake()
        {
            base.Awake();

            _overrideFile = false;
            InitializeSlider();
        }

        private void InitializeSlider()
        {
            _masterBus = RuntimeManager.GetBus(FMODEventsAndParameters.BUS_MASTER);
            _musicBus = RuntimeManager.GetBus(FMODEventsAndParameters.BUS_MUSIC);
            _vfxBus = RuntimeManager.GetBus(FMODEventsAndParameters.BUS_VFX);

            // getVolume returns a result code; on anything other than OK the slider falls back to
            // full volume 1.
            if (_masterBus.getVolume(out _newMasterVolume) != FMOD.RESULT.OK)
            {
                _newMasterVolume = 1;
            }

            _masterVolumeSlider.value = _newMasterVolume;

            if (_musicBus.getVolume(out _newMusicVolume) != FMOD.RESULT.OK)
            {
                _newMusicVolume = 1;
            }

            _musicVolumeSlider.value = _newMusicVolume;

            if (_vfxBus.getVolume(out _newVFXVolume) != FMOD.RESULT.OK)
            {
                _newVFXVolume = 1;
            }

            _vfxVolumeSlider.value = _newVFXVolume;
        }

        private void Update()
        {
            // Re-reads the buses while the menu has just opened, so the sliders start from the
            // volumes the buses hold at that moment.
            if (_justOpened)
            {
                InitializeSlider();
            }

            if (_menu.activeSelf)
            {
                // Applied every frame, not only on change, so the buses keep following the pending
                // values while the menu is visible.
                _masterBus.setVolume(_newMasterVolume);
                _musicBus.setVolume(_newMusicVolume);
                _vfxBus.setVolume(_newVFXVolume);

                NavigateMenu();
            }
        }

        private void NavigateMenu()
        {
            // Return has two meanings: with no slider focused it leaves the menu, with one focused
            // it only ends sliding, so a second Return is needed to leave.
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && !_sliding)
            {
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                
                BackToOptions();
            }
            else if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _sliding)
            {
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);

                ExitSlider();
            }
        }

        protected override void OnEnable()
        {
            InitializeSlider();

            // Cleared after the sliders are loaded, so a change flag raised while their values are
            // set here does not survive.
            _overrideFile = false;
        }

        public void SelectSlider(Slider slider)
        {
            // Ignored during the open and close transitions.
            if (_justOpened || _justClosed)
            {
                return;
            }

            slider.Select();

            _sliding = true;
        }

        public void ExitSlider()
        {
            _sliding = false;
        }

        public void ChangeMasterVolume(Slider slider)
        {
            _newMasterVolume = slider.value;

            _overrideFile = true;
        }

        public void ChangeMusicVolume(Slider slider)
        {
            _newMusicVolume = slider.value;

            _overrideFile = true;
        }

        public void ChangeVFXVolume(Slider slider)
        {
            _newVFXVolume = slider.value;

            _overrideFile = true;
        }

        public void BackToOptions()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            // Only a changed slider triggers ChangeAudioSettings; opening and leaving without
            // changes passes nothing on.
            if (_overrideFile)
            {
                GameManager.Instance.ChangeAudioSettings(_newMasterVolume, _newMusicVolume, _newVFXVolume);
            }
            
            HideMenuWithDelay(_optionsMenu, false);
        }
    }
}
