/*
 * Runs the pause menu. On show it fades its background back in and sets the end icons to match the
 * campaign state and the kill count. On hide it fades the background, the icons and the end-icon
 * frame out. Every button action is ignored while _justOpened or _justClosed is set, so one press
 * can't open the menu and trigger a button at once. Opening settings or logs stores the pressed
 * button for reselection and keeps the background visible. A confirmed restart skips the end-icon
 * update on the next show.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections;
using MoreMountains.Tools;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Behaves as a pause menu when the game is paused.
    /// </summary>
    public class PauseMenu : Menu, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        // Menu actions
        [SerializeField]
        [Tooltip("The settings menu.")]
        private Menu _settingsMenu;
        [SerializeField]
        [Tooltip("The confirm dialog menu.")]
        private ConfirmMenu _confirmMenu;
        [SerializeField]
        private Image _background;

        // Selectable gameObjects
        [SerializeField]
        [Tooltip("The 'Settings' button.")]
        private Selectable _settingsButton;
        [SerializeField]
        [Tooltip("The logs Menu")]
        private Menu _logsMenu;
        [SerializeField]
        [Tooltip("The Logs button")]
        private Selectable _logsButton;
        [SerializeField]
        private GameObject _buttons;

        [SerializeField]
        private Animator _endIconAnimator;

        /// <summary>
        /// Read in Start, before any fade changes it; ShowMenu fades back to this value.
        /// </summary>
        private float _initialBackgroundAlpha;
        private Tween _backgroundTween;

        /// <summary>
        /// Cleared only by GoToSettings and GoToLogs, so the background stays visible while those
        /// menus cover this one; HideMenuWithDelay or ShowMenu sets it back to true.
        /// </summary>
        private bool _hideBackground;
        /// <summary>
        /// Set by a confirmed restart and cleared at the end of the next ShowMenu, so it affects
        /// exactly one show.
        /// </summary>
        private bool _restartingLevel;

        private const string _END_ICON_PARAMETER_GOOD = "GoodIcon";
        private const string _END_ICON_PARAMETER_BAD = "BadIcon";
        private const string _END_ICON_PARAMETER_GOOD_BAD = "GoodBadIcon";
        private const string _END_ICON_PARAMETER_SHOW = "ShowIcons";

        protected override void Start()
        {
            base.Start();

            _initialBackgroundAlpha = _background.color.a;
            _restartingLevel = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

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
            _buttons.SetActive(false);
        }

        public void OnMMEvent(UIEvents.CutsceneEnd eventType)
        {
            _buttons.SetActive(true);
        }
        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);

            if (_background != null)
            {
                // A fade starts only when the alpha differs, and the old tween is killed first so
                // a fade-out still running can't fight the fade-in.
                if (_background.color.a != _initialBackgroundAlpha)
                {
                    if (_backgroundTween != null)
                    {
                        _backgroundTween.Kill();
                    }

                    _backgroundTween = _background.DOFade(_initialBackgroundAlpha, _delayHiding).SetUpdate(true);
                }
            }

            _hideBackground = true;

            // Show end info
            if (!_restartingLevel)
            {
                // Example: free end available and 0 kills gives the good icon; available and 3
                // kills gives good plus bad; not available gives bad whatever the kills. Only the
                // good case passes true to the frame. The last argument is true only when the menu
                // was opened directly, not returned to from another menu.
                if (GameManager.Instance.IsCampaignValid())
                {
                    // Good end icon
                    if (GameManager.Instance.IsFreeEndAvailable() && LevelManager.Instance.TempStats.Kills == 0)
                    {
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD, true);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_BAD, false);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD_BAD, false);

                        UIManager.Instance.ShowEndIconFrame(true, 0.0f, previousMenu == null);
                    }
                    // Bad + good end icon
                    else if (GameManager.Instance.IsFreeEndAvailable() && LevelManager.Instance.TempStats.Kills > 0)
                    {
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD, false);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_BAD, false);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD_BAD, true);

                        UIManager.Instance.ShowEndIconFrame(false, 0.0f, previousMenu == null);
                    }
                    // Bad end icon
                    else
                    {
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD, false);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_BAD, true);
                        _endIconAnimator.SetBool(_END_ICON_PARAMETER_GOOD_BAD, false);

                        UIManager.Instance.ShowEndIconFrame(false, 0.0f, previousMenu == null);
                    }

                    _endIconAnimator.SetBool(_END_ICON_PARAMETER_SHOW, true);
                }
                else
                {
                    _endIconAnimator.SetBool(_END_ICON_PARAMETER_SHOW, false);

                    UIManager.Instance.CloseFrameTopLines();
                }
            }

            // Cleared after use, so later shows update the end icons again.
            _restartingLevel = false;
        }

        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            // The base call runs first, so input is already off and _justClosed is set before the
            // background and icons start fading.
            base.HideMenuWithDelay(nextMenu, instantly);

            // We need to check _hideBackground because sometimes it happens that is quickly showed and hidden,
            // and we don't want the animation with the border to appear.
            if (_hideBackground)
            {
                if (_background != null)
                {
                    // A background already at zero alpha needs no tween.
                    if (_background.color.a != 0)
                    {
                        if (_backgroundTween != null)
                        {
                            _backgroundTween.Kill();
                        }

                        _backgroundTween = _background.DOFade(0.0f, _delayHiding).SetUpdate(true);
                    }
                }
            }
            else
            {
                _hideBackground = true;
            }

            _endIconAnimator.SetBool(_END_ICON_PARAMETER_SHOW, false);

            // An instant hide removes the frame at once. Otherwise its fade matches the menu's
            // delay, and it is told whether another menu follows.
            if (instantly)
            {
                UIManager.Instance.HideEndIconFrame(0.0f);
            }
            else
            {
                UIManager.Instance.HideEndIconFrame(_delayHiding, null, nextMenu != null);
            }
        }

        public void Continue()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            GameManager.Instance.ResumeGame();
            UIEvents.ResumeGameEvent.Trigger();
            UIEvents.StartSpeedrunTimer.Trigger();
        }

        public void RestartCheckpoint()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            LevelManager.Instance.RestartFromGameSave();
        }

        public void RestartLevel()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            // Input stays off while the confirm dialog is open; this menu is passed to the dialog
            // as its previous menu.
            _interactable = false;

            _confirmMenu.ConfirmDel = ConfirmRestartLevel;
            _confirmMenu.DoubleCheck = false;
            _confirmMenu.SetMessageText(UIIdMenuTexts.Keys.DOUBLE_CONFIRM_MESSAGE);
            _confirmMenu.ShowMenu(this);
        }

        /// <summary>
        /// A false result does nothing. A true result marks the restart so the next ShowMenu leaves
        /// the end icons as they are.
        /// </summary>
        public void ConfirmRestartLevel(bool result)
        {
            if (result)
            {
                _restartingLevel = true;

                GameManager.Instance.RestartCurrentLevel();
                UIEvents.ResumeGameEvent.Trigger();

                if (GameManager.Instance.IsCampaignValid())
                {
                    UIManager.Instance.HideEndIconFrame(_delayHiding);
                }
            }
        }

        public void GoToSettings()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            // Keeps the background up behind the settings menu; the hide call then restores the
            // flag.
            _hideBackground = false;

            // Stored so that showing this menu again reselects the Settings button instead of the
            // first selection.
            SetLastSelection(_settingsButton);
            HideMenuWithDelay(_settingsMenu);
        }

        /// <summary>
        /// Loads the logs menu.
        /// </summary>
        public void GoToLogs()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            _hideBackground = false;

            // Same reselection as for settings, here for the Logs button.
            SetLastSelection(_logsButton);
            HideMenuWithDelay(_logsMenu);
        }

        public void GoToMainMenu()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            StartCoroutine(GoToMainMenuAsync());
        }

        public IEnumerator GoToMainMenuAsync()
        {
            UIEvents.StartGoingToMainMenu.Trigger();
            // Real-time wait, since time is likely scaled to zero while paused, so the fade can
            // finish before the scene changes.
            yield return new WaitForSecondsRealtime(UIManager.Instance.PauseToMainMenuFadeTime);
            GameManager.Instance.GoToMainMenu();
        }
    }
}
