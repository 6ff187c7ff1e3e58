/*
 * Public hooks that forward splash and trailer steps to the GameManager, toggle a save icon
 * animator bool, and raise the cutscene start and end events.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Splash screen script.
    /// </summary>
    public class SplashScreenScript : MonoBehaviour
    {
        [SerializeField]
        private Animator _loadSaveIconAnimator;

        /// <summary>
        /// Animator bool parameter set by ShowSaveIcon and HideSaveIcon.
        /// </summary>
        private string _SHOW_LOAD_SAVE_ICON_PARAMETER = "ShowIcon";

        // ==================== METHODS ====================
        /// <summary>
        /// Loads the main menu.
        /// </summary>
        public void LoadMainMenu()
        {
            GameManager.Instance.GoToMenuFromSplashScreen();
        }

        public void LoadMainMenuFromTrailer(float time)
        {
            // Finishes the level with the given time before announcing the end of the cutscene.
            GameManager.Instance.FinishLevel(time);
            UIEvents.CutsceneEnd.Trigger();
        }

        public void ShowSaveIcon()
        {
            _loadSaveIconAnimator.SetBool(_SHOW_LOAD_SAVE_ICON_PARAMETER, true);
        }

        public void HideSaveIcon()
        {
            _loadSaveIconAnimator.SetBool(_SHOW_LOAD_SAVE_ICON_PARAMETER, false);
        }

        public void PreventPause()
        {
            UIEvents.CutsceneStart.Trigger();
        }
    }
}
