/*
 * Drives the game's overlay UI from one singleton MonoBehaviour. It covers the screen fade, the
 * pause menu, the log menu, the loading and intro screens, tutorials, the final-sentence page, the
 * FPS readout and the decorative frame lines and grid. Update polls UIInputController every frame:
 * in Play state it opens the pause menu, and in Pause state it closes the pause or log menu. Each
 * time it also calls GameManager pause/resume and raises the matching events. The rest is driven
 * by MoreMountains events handled in the OnMMEvent overloads. Most decorative animations are
 * DOTween tweens stored in fields and killed before a replacement starts; those set with
 * SetUpdate(true) keep running while the time scale is zero. Awake must run first, because it
 * sizes the tween lists and records the top-line default offset the hide animations return to.
 */
using static SelveRa.EvbeLia.UIEvents;
using DG.DeExtensions;
using DG.Tweening;
using MoreMountains.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Guarantees the UIInputController that Awake fetches with GetComponent and that the pause
    /// logic reads every frame.
    /// </summary>
    [RequireComponent(typeof(UIInputController))]
    public class UIManager : MonoBehaviour, MMEventListener<CameraFadeEvent>, MMEventListener<DisplayLogEvent>,
                                            MMEventListener<HideLogEvent>, MMEventListener<ResumeGameEvent>,
                                            MMEventListener<UIEvents.MainMenu>, MMEventListener<StartGoingToMainMenu>,
                                            MMEventListener<ShowHideFPS>, MMEventListener<CutsceneStart>, MMEventListener<CutsceneEnd>
    {
        /// <summary>
        /// Set by the first instance to run Awake; any later instance destroys its own GameObject.
        /// </summary>
        public static UIManager Instance;

        /// <summary>
        /// Polled by CheckPerformAvailableActions for the pause and return button states.
        /// </summary>
        public UIInputController InputController { get; private set; }

        //if the player has already performed the last sentence sequence
        public bool LastSentenceVisible { get; private set; }

        /// <summary>
        /// Duration of the fade to black started when StartGoingToMainMenu is received.
        /// </summary>
        public float PauseToMainMenuFadeTime { get { return _pauseToMainMenuFadeTime; } }

        [Header("General")]
        [SerializeField] private Canvas _canvas;
        /// <summary>
        /// Full-screen fade image. CrossFadeAlpha drives its canvasRenderer alpha, which multiplies
        /// with the alpha of its color.
        /// </summary>
        [SerializeField] private Image _fadeImage;
        [SerializeField][Min(0f)] private float _pauseToMainMenuFadeTime = 1.5f;
        /// <summary>
        /// These texts and the images below start at alpha 0 (set in Awake) and are faded in by
        /// ShowFinalSentence.
        /// </summary>
        [SerializeField] private List<TextMeshProUGUI> _finalSentenceReturnButtonTexts = new List<TextMeshProUGUI>();
        /// <summary>
        /// Awake records each image's designed alpha before zeroing it, so the fade-in returns it
        /// to that alpha rather than to 1.
        /// </summary>
        [SerializeField] private List<Image> _finalSentenceReturnButtonImages = new List<Image>();
        //if to show the entire version text
        [SerializeField] private bool _showEntireVersionText = true;
        /// <summary>
        /// When true, HideVersionText does nothing, so the version text stays on screen, and
        /// DisplayLogEvent does not close the top lines.
        /// </summary>
        [SerializeField] private bool _showVersionInGame = true;
        [SerializeField] private List<Image> _frameMenuLines = new List<Image>();
        /// <summary>
        /// Fallback duration used whenever a show method gets a fade time of zero or less, and the
        /// fixed duration for log show/hide.
        /// </summary>
        [SerializeField][Min(0f)] private float _frameMenuLinesFadeTime = 0.2f;
        /// <summary>
        /// The top lines open to half of these widths on each side: 280 puts the left line's
        /// offsetMax.x at -140 and the right line's offsetMin.x at 140.
        /// </summary>
        [SerializeField] private float _goodEndIconWidth = 280f;
        [SerializeField] private float _badEndIconWidth = 240f;
        [SerializeField] private List<Image> _endIconFrameLines = new List<Image>();
        /// <summary>
        /// Index i holds the running tween of line i; Awake fills both lists with nulls so they
        /// match their line lists in length.
        /// </summary>
        private List<Tween> _frameMenuLinesTweens = new List<Tween>();
        private List<Tween> _endIconFrameLinesTweens = new List<Tween>();

        [Header("Loading screen")]
        [SerializeField] private LoadingScreen _loadingScreen;
        [SerializeField] private Animator _loadSaveIconAnimator;
        /// <summary>
        /// Animator bool parameter toggled by ShowLoadSaveIcon and HideLoadSaveIcon.
        /// </summary>
        private string _SHOW_LOAD_SAVE_ICON_PARAMETER = "ShowIcon";
        /// <summary>
        /// When true, the load/save icon animator is never touched.
        /// </summary>
        [SerializeField] public bool _disableSaveIcon = false;

        [Header("Pause screen")]
        [SerializeField] private GameObject _pauseScreen;
        [SerializeField] private GameObject _confirmScreen;
        [SerializeField] private Menu _pauseMenu;
        [SerializeField] private Selectable _pauseFirstSelectable;
        /// <summary>
        /// When true, losing application focus during Play opens the pause menu and pauses the
        /// game.
        /// </summary>
        [SerializeField] private bool _pauseOnApplicationNotFocus = false;

        [Header("Log screen")]
        [SerializeField] private LogMenu _logMenu;

        [Header("Last sentences")]
        [SerializeField] private GameObject _finalSentencePage;
        [SerializeField] private TextMeshProUGUI _finalSentenceText;
        [SerializeField] private TextUIElementV2 _finalSentenceUIElement;
        [SerializeField] private Selectable _finalSentenceButton;

        [Header("FPS")]
        [SerializeField] private TextMeshProUGUI _fpsText;
        [SerializeField] private bool _showFPS = false;

        [Header("Version")]
        [SerializeField] private TextMeshProUGUI _versionText;

        [SerializeField] private Image _grid;
        /// <summary>
        /// Shader property that receives Time.unscaledTime every frame, so the grid keeps animating
        /// while the game is paused.
        /// </summary>
        private string _MENU_GRID_MATERIAL_UNSCALED_TIME = "_UnscaledTime";
        [SerializeField] private Material _menuGridMaterial;

        [SerializeField] private RectTransform _endIcon;

        [SerializeField] private RectTransform _topLineLeft;
        [SerializeField] private RectTransform _topLineRight;
        [SerializeField] private SpeedrunTimer _speedrunTimer;
        private Tween _leftTopLineFrameTween;
        private Tween _rightTopLineFrameTween;
        private Tween _versionTextTween;
        private Tween _gridTween;
        private bool _inPauseMenu = false;
        private bool _isInCutscene = false;
        /// <summary>
        /// Sequence for the final-sentence page; show and hide each kill the previous one before
        /// building a new one.
        /// </summary>
        private Sequence _finalSentenceSequence;
        /// <summary>
        /// The left top line's offsetMax.x as captured in Awake. HideEndIconFrame tweens the left
        /// line back to it and the right line to its negation.
        /// </summary>
        private float _topLinesFrameDefaultSize;
        /// <summary>
        /// Maps each tutorial object currently reparented under this canvas to the parent it had
        /// before, so it can be put back.
        /// </summary>
        private Dictionary<GameObject, Transform> _tutorialElements;

        //to control canvas depth also with other canvases that use UIManager Canvas
        private Coroutine _hideCanvasRendererCoroutine;

        //fps
        private float _mSec;
        /// <summary>
        /// Instantaneous FPS of the current frame, added to _fpsSum.
        /// </summary>
        private float _fps;
        /// <summary>
        /// Half-second bucket (floor of Time.time * 2) in which the FPS text was last refreshed.
        /// </summary>
        private float _fpsActualSec;
        /// <summary>
        /// Sum and count of per-frame FPS since the last refresh; their quotient is the displayed
        /// average.
        /// </summary>
        private float _fpsSum;
        private float _fpsTotNumber;
        /// <summary>
        /// Designed alpha of each return-button image, parallel by index to
        /// _finalSentenceReturnButtonImages.
        /// </summary>
        private List<float> _finalSentenceReturnButtonImagesAlpha;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // Destroy takes effect at the end of the frame, so the remaining Awake steps still
                // execute on this object.
                Destroy(gameObject);
            }

            InputController = GetComponent<UIInputController>();

            _tutorialElements = new Dictionary<GameObject, Transform>();

            // Applies the serialized setting to the text's enabled state.
            if (_showFPS)
            {
                ShowFPS();
            }
            else
            {
                HideFPS();
            }

            // Filling with nulls lets Show/Hide methods assign by index; an empty list would make
            // those assignments throw.
            _frameMenuLinesTweens = new List<Tween>();
            for (int i = 0; i < _frameMenuLines.Count; i++)
            {
                _frameMenuLinesTweens.Add(null);
            }
            _endIconFrameLinesTweens = new List<Tween>();
            for (int i = 0; i < _endIconFrameLines.Count; i++)
            {
                _endIconFrameLinesTweens.Add(null);
            }
            // Must be read before any end-icon animation moves the line.
            _topLinesFrameDefaultSize = _topLineLeft.offsetMax.x;

            _fpsSum = 0f;
            _fpsTotNumber = 0f;
            _fpsActualSec = 0f;

            // The final-sentence page starts invisible; image alphas are stored before zeroing so
            // ShowFinalSentence can restore them.
            LastSentenceVisible = false;
            _finalSentenceReturnButtonImagesAlpha = new List<float>();
            foreach (var button in _finalSentenceReturnButtonImages)
            {
                _finalSentenceReturnButtonImagesAlpha.Add(button.color.a);
                button.SetAlpha(0f);
            }
            foreach (var textButton in _finalSentenceReturnButtonTexts)
            {
                textButton.SetAlpha(0f);
            }
            _finalSentenceText.SetAlpha(0f);
        }

        private void Start()
        {
            if (_showEntireVersionText)
            {
                _versionText.text = "v " + Application.version;
            }
            else
            {
                // Drops the last dot-separated part: "1.2.3" has its last dot at index 3,
                // Remove(3) gives "1.2", shown as "v 1.2". The version string needs at least one
                // dot here, since Remove(-1) throws.
                _versionText.text = "v " + Application.version.Remove(Application.version.LastIndexOf('.'));
            }
        }

        private void Update()
        {
            // Runs every frame regardless of time scale.
            _menuGridMaterial.SetFloat(_MENU_GRID_MATERIAL_UNSCALED_TIME, Time.unscaledTime);

            if (_showFPS)
            {
                // With unscaledDeltaTime 0.016 this gives 16.0 ms and 62.5 fps.
                _mSec = Time.unscaledDeltaTime * 1000f;
                _fps = 1f / Time.unscaledDeltaTime;
                _fpsSum += _fps;
                _fpsTotNumber++;

                // The bucket changes every half second of scaled time, so the text refreshes twice
                // per second. Time.time is scaled, so while the time scale is zero no refresh
                // happens and the sums keep accumulating.
                if(_fpsActualSec != Mathf.FloorToInt(Time.time * 2f))
                {
                    if(GameManager.Instance.GetVSyncSettings())
                    {
                        // The average is floored: 30 frames summing to 1815 give 60.5, shown as 60
                        // fps, next to the last frame's milliseconds.
                        _fpsText.text = "V-Sync (" + QualitySettings.vSyncCount + ") | " + string.Format("{0:0.0} ms ({1:0.} fps)", _mSec, Mathf.FloorToInt(_fpsSum / _fpsTotNumber));
                    }
                    else
                    {
                        _fpsText.text = string.Format("{0:0.0} ms ({1:0.} fps)", _mSec, Mathf.FloorToInt(_fpsSum / _fpsTotNumber));
                    }
                    // Reset so the next refresh averages only its own half second.
                    _fpsSum = 0f;
                    _fpsTotNumber = 0f;
                    _fpsActualSec = Mathf.FloorToInt(Time.time * 2f);
                }
            }

            //front end pause menu actions
            CheckPerformAvailableActions();
        }

        private void OnApplicationFocus(bool focus)
        {
            if(_pauseOnApplicationNotFocus && !focus)
            {
                // Same guard as the pause-input branch, plus the loading-screen check.
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && !_isInCutscene && !_loadingScreen.IsShowingScreen)
                {
                    ShowPauseMenu();
                    // ShowPauseMenu returns early when the pause screen is already active;
                    // checking _inPauseMenu afterwards decides whether the game is actually
                    // paused.
                    if (_inPauseMenu)
                    {
                        GameManager.Instance.PauseGame();
                        PauseGameEvent.Trigger();
                        InputDeviceManager.Instance.DeviceFXManager.PauseHaptics();
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Writes a fixed value so the material does not keep the last unscaled time after this
            // object is gone.
            _menuGridMaterial.SetFloat(_MENU_GRID_MATERIAL_UNSCALED_TIME, 1f);
        }

        /// <summary>
        /// Three exclusive cases: open the pause menu in Play, close the pause menu in Pause, or
        /// close the log menu in Pause when no pause menu is shown.
        /// </summary>
        private void CheckPerformAvailableActions()
        {
            if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && !_isInCutscene)
            {
                //pause game
                if (InputController.PauseInput == InputStatus.InputButtonStatus.Down && !_loadingScreen.IsShowingScreen)
                {
                    ShowPauseMenu();
                    if (_inPauseMenu)
                    {
                        GameManager.Instance.PauseGame();
                        PauseGameEvent.Trigger();
                        InputDeviceManager.Instance.DeviceFXManager.PauseHaptics();
                    }
                }
            }
            else if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause && _pauseScreen.activeSelf && !_pauseMenu.IsJustOpened() && !_pauseMenu.IsJustClosed() && !_confirmScreen.activeSelf && _inPauseMenu)
            {
                //resume game
                if (InputController.PauseInput == InputStatus.InputButtonStatus.Down || InputController.ReturnInput == InputStatus.InputButtonStatus.Down)
                {
                    // The frame lines and grid fade over the menu's own hiding delay, so they
                    // leave together with it.
                    HidePauseMenu();
                    HideFrameMenuLines(_pauseMenu.DelayHiding);
                    HideMenuGrid(_pauseMenu.DelayHiding);
                    //checks if the pause menu has deactivated itself due to pressing the pause input
                    if (!_inPauseMenu)
                    {
                        // Listeners get ResumeGameEvent before GameManager resumes; this class
                        // also handles that event and runs the hide calls again, which only
                        // restarts the fades.
                        ResumeGameEvent.Trigger();
                        GameManager.Instance.ResumeGame();
                        StartSpeedrunTimer.Trigger();
                        InputDeviceManager.Instance.DeviceFXManager.ResumeHaptics();
                    }
                }
            }
            else if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause && !_inPauseMenu && _logMenu.gameObject.activeSelf)
            {
                //resume game
                if (InputController.PauseInput == InputStatus.InputButtonStatus.Down || InputController.ReturnInput == InputStatus.InputButtonStatus.Down)
                {
                    ResumeGameEvent.Trigger();
                    GameManager.Instance.ResumeGame();
                    StartSpeedrunTimer.Trigger();
                    _logMenu.HideMenuWithDelay();
                }
            }
        }

        /// <summary>
        /// Starts the renderer alpha at 0 and cross-fades to 1; ignoreTimeScale is false, so the
        /// fade uses scaled time.
        /// </summary>
        private void FadeToColor(Color color, float time)
        {
            _fadeImage.color = color;
            _fadeImage.canvasRenderer.SetAlpha(0f);
            _fadeImage.CrossFadeAlpha(1f, time, false);
        }

        /// <summary>
        /// Mirror of FadeToColor: starts fully opaque and cross-fades to transparent in scaled
        /// time.
        /// </summary>
        private void FadeFromColor(Color color, float time)
        {
            _fadeImage.color = color;
            _fadeImage.canvasRenderer.SetAlpha(1f);
            _fadeImage.CrossFadeAlpha(0f, time, false);
        }

        private void ShowPauseMenu()
        {
            // Already open: _inPauseMenu is left as it is.
            if (_pauseScreen.activeSelf)
            {
                return;
            }
            // Raises this canvas above others; the MainMenu event lowers it again.
            _canvas.sortingOrder = GameLayersAndTags.UI_ACTIVE_CANVAS;
            _inPauseMenu = true;
            _pauseMenu.ShowMenu();
            _pauseFirstSelectable.Select();
            // A time of 0 makes the lines use _frameMenuLinesFadeTime, while the grid appears at
            // once; the version text is left as it is.
            ShowFrameMenuLines(0f, false);
            ShowMenuGrid(0f);
            UISoundEvent.Trigger(UISoundManager.UISoundTypes.Pause);
        }

        private void HidePauseMenu()
        {
            // Ignored during the menu's just-opened or just-closed state, leaving _inPauseMenu
            // true so callers do not resume.
            if (_pauseMenu.IsJustClosed() || _pauseMenu.IsJustOpened())
            {
                return;
            }
            _inPauseMenu = false;
            _pauseMenu.HideMenuWithDelay();
        }

        public void ShowLoadingScreen(float time = 0f)
        {
            _loadingScreen.ShowLoading(time);
            // Loading and intro screens both fade the menu grid out.
            HideMenuGrid(_frameMenuLinesFadeTime);
        }

        public void ShowIntroScreen(int level, float time = 0f)
        {
            _loadingScreen.ShowIntro(level, time);
            HideMenuGrid(_frameMenuLinesFadeTime);
        }

        /// <summary>
        /// Lets callers know how long the intro screen takes to fade away.
        /// </summary>
        public float GetIntroScreenHidingTime()
        {
            return _loadingScreen.BackgroundTotalFadeTime;
        }

        public void HideIntroScreen()
        {
            _loadingScreen.StartHide();
        }

        public void HideLoadingScreen()
        {
            // Loading and intro screens share one hide routine.
            _loadingScreen.StartHide();
        }

        public void ShowLoadSaveIcon()
        {
            if (!_disableSaveIcon)
                _loadSaveIconAnimator.SetBool(_SHOW_LOAD_SAVE_ICON_PARAMETER, true);
        }

        public void HideLoadSaveIcon()
        {
            if (!_disableSaveIcon)
                _loadSaveIconAnimator.SetBool(_SHOW_LOAD_SAVE_ICON_PARAMETER, false);
        }

        public void ShowTutorial(GameObject tutorialElement)
        {
            // Sorting order is raised even when the element is already shown.
            _canvas.sortingOrder = GameLayersAndTags.UI_ACTIVE_CANVAS;
            if (!_tutorialElements.ContainsKey(tutorialElement))
            {
                // Adding an element already in the dictionary is skipped, so its recorded original
                // parent is never overwritten.
                _tutorialElements.Add(tutorialElement, tutorialElement.transform.parent);
                // worldPositionStays is false, so the element keeps its local layout values under
                // the new parent.
                tutorialElement.transform.SetParent(_canvas.transform, false);
                tutorialElement.SetActive(true);
            }
        }

        //hides only one tutorial
        public void HideTutorial(GameObject tutorialElement)
        {
            if (_tutorialElements.ContainsKey(tutorialElement))
            {
                tutorialElement.transform.SetParent(_tutorialElements[tutorialElement], false);
                tutorialElement.SetActive(false);
            }
            // Also runs when the key is absent; Dictionary.Remove then just returns false.
            _tutorialElements.Remove(tutorialElement);
        }

        public void ShowFPS()
        {
            _fpsText.enabled = true;
            _showFPS = true;
        }

        public void HideFPS()
        {
            _fpsText.enabled = false;
            _showFPS = false;
        }

        public void ShowVersionText(float time)
        {
            // Does not kill an earlier tween itself; ShowFrameMenuLines kills it before calling
            // here.
            _versionTextTween = _versionText.DOFade(1f, time).SetUpdate(true);
            
        }

        public void HideVersionText(float time, AnimationCurve curve = null)
        {
            // Hiding happens only when the version is not meant to stay visible in game.
            if (!_showVersionInGame)
            {
                if (curve != null)
                {
                    _versionTextTween = _versionText.DOFade(0f, time).SetEase(curve).SetUpdate(true);
                }
                else
                {
                    _versionTextTween = _versionText.DOFade(0f, time).SetUpdate(true);
                }
            }
        }

        public void ShowFrameMenuLines(float fadeInTime = 0f, bool showVersionText = true)
        {
            // Killing the running tweens first keeps an old fade from fighting the new one over
            // the same alpha.
            foreach (var frameTween in _frameMenuLinesTweens)
            {
                if (frameTween != null)
                {
                    frameTween.Kill();
                }
            }
            if (_versionTextTween != null)
            {
                _versionTextTween.Kill();
            }
            for (int i = 0; i < _frameMenuLines.Count; i++)
            {
                var index = i;
                // A time of zero or less falls back to the default: 0 becomes 0.2 s with the
                // serialized default.
                _frameMenuLinesTweens[index] = _frameMenuLines[index].DOFade(1f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
            }
            if (showVersionText)
            {
                ShowVersionText(fadeInTime > 0f ? fadeInTime : _frameMenuLinesFadeTime);
            }
        }

        /// <summary>
        /// Unlike the show method, the time is used as given, so 0 hides instantly; the version
        /// text fades with the same time and curve.
        /// </summary>
        public void HideFrameMenuLines(float time, AnimationCurve curve = null)
        {
            foreach (var frameTween in _frameMenuLinesTweens)
            {
                if (frameTween != null)
                {
                    frameTween.Kill();
                }
            }
            if (_versionTextTween != null)
            {
                _versionTextTween.Kill();
            }
            for (int i = 0; i < _frameMenuLines.Count; i++)
            {
                var index = i;
                if (curve != null)
                {
                    _frameMenuLinesTweens[index] = _frameMenuLines[index].DOFade(0f, time).SetEase(curve).SetUpdate(true);
                }
                else
                {
                    _frameMenuLinesTweens[index] = _frameMenuLines[index].DOFade(0f, time).SetUpdate(true);
                }
            }
            HideVersionText(time, curve);
        }

        public void ShowEndIconFrame(bool goodIcon, float fadeInTime = 0f, bool openLineInstantly = true)
        {
            foreach (var frameTween in _endIconFrameLinesTweens)
            {
                if (frameTween != null)
                {
                    frameTween.Kill();
                }
            }
            for (int i = 0; i < _endIconFrameLines.Count; i++)
            {
                var index = i;
                _endIconFrameLinesTweens[index] = _endIconFrameLines[index].DOFade(1f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
            }
            if (_leftTopLineFrameTween != null)
            {
                _leftTopLineFrameTween.Kill();
            }
            if (_rightTopLineFrameTween != null)
            {
                _rightTopLineFrameTween.Kill();
            }
            // The end icon takes the good or bad width, and the top lines part to leave a gap
            // exactly that wide around it.
            if (goodIcon)
            {
                _endIcon.sizeDelta = _endIcon.sizeDelta.SetX(_goodEndIconWidth);
                if (openLineInstantly)
                {
                    // Instant branch: offsets are written directly and no tween is left running.
                    _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(-_goodEndIconWidth / 2f);
                    _topLineRight.offsetMin = _topLineLeft.offsetMin.SetX(_goodEndIconWidth / 2f);
                }
                else
                {
                    // Animated branch: tweens x from its current value to the target, rewriting
                    // only x so the other offset component is preserved.
                    _leftTopLineFrameTween = DOTween.To(() => _topLineLeft.offsetMax.x, x =>
                    {
                        _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(x);
                    }, -_goodEndIconWidth / 2f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
                    _rightTopLineFrameTween = DOTween.To(() => _topLineRight.offsetMin.x, x =>
                    {
                        _topLineRight.offsetMin = _topLineRight.offsetMin.SetX(x);
                    }, _goodEndIconWidth / 2f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
                }
            }
            else
            {
                // Same steps as the good branch with the bad width: 240 moves the lines to -120
                // and 120.
                _endIcon.sizeDelta = _endIcon.sizeDelta.SetX(_badEndIconWidth);
                if (openLineInstantly)
                {
                    _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(-_badEndIconWidth / 2f);
                    _topLineRight.offsetMin = _topLineLeft.offsetMin.SetX(_badEndIconWidth / 2f);
                }
                else
                {
                    _leftTopLineFrameTween = DOTween.To(() => _topLineLeft.offsetMax.x, x =>
                    {
                        _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(x);
                    }, -_badEndIconWidth / 2f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
                    _rightTopLineFrameTween = DOTween.To(() => _topLineRight.offsetMin.x, x =>
                    {
                        _topLineRight.offsetMin = _topLineRight.offsetMin.SetX(x);
                    }, _badEndIconWidth / 2f, fadeInTime > 0 ? fadeInTime : _frameMenuLinesFadeTime).SetUpdate(true);
                }
            }
        }

        /// <summary>
        /// Kills running top-line tweens first so they cannot overwrite the zeroed offsets on their
        /// next update.
        /// </summary>
        public void CloseFrameTopLines()
        {
            if (_leftTopLineFrameTween != null)
            {
                _leftTopLineFrameTween.Kill();
            }
            if (_rightTopLineFrameTween != null)
            {
                _rightTopLineFrameTween.Kill();
            }
            _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(0f);
            _topLineRight.offsetMin = _topLineLeft.offsetMin.SetX(0f);
        }

        /// <summary>
        /// The end-icon lines fade out over time, then the top lines move over a second span of
        /// time after a delay of time. With time 0.5 the lines fade from 0 to 0.5 s and the top
        /// lines move from 0.5 to 1.0 s.
        /// </summary>
        public void HideEndIconFrame(float time, AnimationCurve curve = null, bool closeTopLines = false)
        {
            foreach (var frameTween in _endIconFrameLinesTweens)
            {
                if (frameTween != null)
                {
                    frameTween.Kill();
                }
            }
            for (int i = 0; i < _endIconFrameLines.Count; i++)
            {
                var index = i;
                if (curve != null)
                {
                    _endIconFrameLinesTweens[index] = _endIconFrameLines[index].DOFade(0f, time).SetEase(curve).SetUpdate(true);
                }
                else
                {
                    _endIconFrameLinesTweens[index] = _endIconFrameLines[index].DOFade(0f, time).SetUpdate(true);
                }
            }
            if (_leftTopLineFrameTween != null)
            {
                _leftTopLineFrameTween.Kill();
            }
            if (_rightTopLineFrameTween != null)
            {
                _rightTopLineFrameTween.Kill();
            }
            _leftTopLineFrameTween = DOTween.To(() => _topLineLeft.offsetMax.x, x =>
            {
                _topLineLeft.offsetMax = _topLineLeft.offsetMax.SetX(x);
            }, (closeTopLines ? 0f : _topLinesFrameDefaultSize), time).SetDelay(time).SetUpdate(true);
            _rightTopLineFrameTween = DOTween.To(() => _topLineRight.offsetMin.x, x =>
            {
                _topLineRight.offsetMin = _topLineRight.offsetMin.SetX(x);
            }, (closeTopLines ? 0f : -_topLinesFrameDefaultSize), time).SetDelay(time).SetUpdate(true);
        }

        public void ShowMenuGrid(float fadeInTime = 0f)
        {
            if (_gridTween != null)
            {
                _gridTween.Kill();
            }

            // Duration 0 shows the grid immediately.
            _gridTween = _grid.DOFade(1f, fadeInTime).SetUpdate(true);
        }

        public void HideMenuGrid(float fadeOutTime, AnimationCurve curve = null)
        {
            if (_gridTween != null)
            {
                _gridTween.Kill();
            }

            if (curve != null)
            {
                _gridTween = _grid.DOFade(0f, fadeOutTime).SetEase(curve).SetUpdate(true);
            }
            else
            {
                _gridTween = _grid.DOFade(0f, fadeOutTime).SetUpdate(true);
            }
            
        }

        /// <summary>
        /// In real time the wait also runs while paused; afterwards only the renderer alpha is
        /// zeroed, the image's color is left unchanged.
        /// </summary>
        private IEnumerator HideCanvasRendererWithDelay(float delay, bool inRealTime)
        {
            if (inRealTime)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
            _fadeImage.canvasRenderer.SetAlpha(0f);
        }

        /// <summary>
        /// The localization key is chosen before the translated text is applied.
        /// </summary>
        public void ShowFinalSentence(bool isDestroy)
        {
            _finalSentencePage.SetActive(true);
            if (isDestroy)
            {
                _finalSentenceUIElement.SetKeyText(UIIdMenuTexts.Keys.DESTROY_SENTENCE);
            }
            else
            {
                _finalSentenceUIElement.SetKeyText(UIIdMenuTexts.Keys.CONTROL_SENTENCE);
            }
            _finalSentenceUIElement.TranslateAndSetText();
            if (_finalSentenceSequence != null)
            {
                _finalSentenceSequence.Kill();
            }
            // Timeline: the sentence fades in from 0 to 1 s and the return button from 5 to 6 s.
            // The sequence is not set to unscaled update, so it follows the time scale.
            _finalSentenceSequence = DOTween.Sequence();
            //sentence
            _finalSentenceSequence.Insert(0, _finalSentenceText.DOFade(1f, 1f));
            //return button
            for (int i = 0; i < _finalSentenceReturnButtonImages.Count; i++)
            {
                var index = i;
                // Fades each image back to the alpha recorded in Awake.
                _finalSentenceSequence.Insert(5, _finalSentenceReturnButtonImages[index].DOFade(_finalSentenceReturnButtonImagesAlpha[index], 1f));
            }
            for (int i = 0; i < _finalSentenceReturnButtonTexts.Count; i++)
            {
                var index = i;
                _finalSentenceSequence.Insert(5, _finalSentenceReturnButtonTexts[index].DOFade(1f, 1f));
            }
            _finalSentenceSequence.Play();

            //Sets the navigation button to first selected button
            EventSystem.current.SetSelectedGameObject(_finalSentenceButton.gameObject);

            // Set as soon as the fade starts, not when it finishes.
            LastSentenceVisible = true;
        }

        public void HideFinalSentence()
        {
            if (_finalSentenceSequence != null)
            {
                _finalSentenceSequence.Kill();
            }
            // All elements fade out together over 1 s.
            _finalSentenceSequence = DOTween.Sequence();
            //sentence
            _finalSentenceSequence.Insert(0, _finalSentenceText.DOFade(0f, 1f));
            //return button
            for (int i = 0; i < _finalSentenceReturnButtonImages.Count; i++)
            {
                var index = i;
                _finalSentenceSequence.Insert(0, _finalSentenceReturnButtonImages[index].DOFade(0f, 1f));
            }
            for (int i = 0; i < _finalSentenceReturnButtonTexts.Count; i++)
            {
                var index = i;
                _finalSentenceSequence.Insert(0, _finalSentenceReturnButtonTexts[index].DOFade(0f, 1f));
            }
            // Runs only if the sequence completes; killing it earlier, as ShowFinalSentence does,
            // skips this and leaves the page active.
            _finalSentenceSequence.OnComplete(() => {
                LastSentenceVisible = false;
                _finalSentencePage.SetActive(false);
            });
            _finalSentenceSequence.Play();
        }

        public void EnableSpeedrunTimer()
        {
            _speedrunTimer.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            // Every subscription here has a matching unsubscription in OnDisable.
            this.MMEventStartListening<CameraFadeEvent>();
            this.MMEventStartListening<DisplayLogEvent>();
            this.MMEventStartListening<HideLogEvent>();
            this.MMEventStartListening<ResumeGameEvent>();
            this.MMEventStartListening<UIEvents.MainMenu>();
            this.MMEventStartListening<StartGoingToMainMenu>();
            this.MMEventStartListening<ShowHideFPS>();
            this.MMEventStartListening<CutsceneStart>();
            this.MMEventStartListening<CutsceneEnd>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<CameraFadeEvent>();
            this.MMEventStopListening<DisplayLogEvent>();
            this.MMEventStopListening<HideLogEvent>();
            this.MMEventStopListening<ResumeGameEvent>();
            this.MMEventStopListening<UIEvents.MainMenu>();
            this.MMEventStopListening<StartGoingToMainMenu>();
            this.MMEventStopListening<ShowHideFPS>();
            this.MMEventStopListening<CutsceneStart>();
            this.MMEventStopListening<CutsceneEnd>();
        }

        public void OnMMEvent(CameraFadeEvent eventType)
        {
            // Other event types are ignored.
            if (eventType.EventType == UIEventTypes.FadeToColor)
            {
                FadeToColor(eventType.Color, eventType.Time);
            }
            else if (eventType.EventType == UIEventTypes.FadeFromColor)
            {
                FadeFromColor(eventType.Color, eventType.Time);
            }
        }

        public void OnMMEvent(DisplayLogEvent eventType)
        {
            // Ignored while the loading screen shows; otherwise the game pauses and stays paused
            // until the log branch in CheckPerformAvailableActions resumes it.
            if (_loadingScreen.IsShowingScreen) { return; }
            GameManager.Instance.PauseGame();
            _logMenu.SetLog(eventType.LogNode, false);
            _logMenu.ShowMenu();
            ShowFrameMenuLines(_frameMenuLinesFadeTime, false);
            HideMenuGrid(_frameMenuLinesFadeTime);
            if (!_showVersionInGame)
                CloseFrameTopLines();
            // Rebuilds canvas layouts now so the log content is laid out in the same frame.
            Canvas.ForceUpdateCanvases();
        }

        public void OnMMEvent(HideLogEvent eventType)
        {
            HideFrameMenuLines(_frameMenuLinesFadeTime);
            HideMenuGrid(_frameMenuLinesFadeTime);
        }

        public void OnMMEvent(ResumeGameEvent eventType)
        {
            // Uses the pause menu's hiding delay so the decorations leave with the menu.
            HideFrameMenuLines(_pauseMenu.DelayHiding);
            HideMenuGrid(_pauseMenu.DelayHiding);
            HidePauseMenu();
        }

        public void OnMMEvent(CutsceneStart eventType)
        {
            // While true, neither pause input nor focus loss opens the pause menu.
            _isInCutscene = true;
        }

        public void OnMMEvent(CutsceneEnd eventType)
        {
            _isInCutscene = false;
        }

        public void OnMMEvent(StartGoingToMainMenu eventType)
        {
            // The color alpha starts at 0 with the renderer at 1, so the DOFade on the color
            // drives the visible fade to black, in unscaled time.
            _fadeImage.color = new Color(0f, 0f, 0f, 0f);
            _fadeImage.canvasRenderer.SetAlpha(1f);
            _fadeImage.DOFade(1f, _pauseToMainMenuFadeTime).SetUpdate(true);
            HidePauseMenu();

            // Every shown tutorial is put back under its original parent and hidden; the
            // dictionary is cleared after the loop, since clearing it during enumeration would
            // throw.
            foreach (var tutorial in _tutorialElements.Keys)
            {
                tutorial.transform.SetParent(_tutorialElements[tutorial], false);
                tutorial.SetActive(false);
            }
            _tutorialElements.Clear();
        }

        public void OnMMEvent(UIEvents.MainMenu eventType)
        {
            //since this UI has been set to the foreground, we want to put it at the background (since canvases have been set up in a different way)
            _canvas.sortingOrder = GameLayersAndTags.UI_NOT_ACTIVE_CANVAS;
            //unscaled real time because the menu could be in pause mode
            if (_hideCanvasRendererCoroutine != null)
            {
                StopCoroutine(_hideCanvasRendererCoroutine);
            }
            // Restarting from scratch means repeated MainMenu events push the renderer hide to 2
            // real seconds after the last one.
            _hideCanvasRendererCoroutine = StartCoroutine(HideCanvasRendererWithDelay(2f, true));
        }

        public void OnMMEvent(ShowHideFPS eventType)
        {
            // Each event flips the current state.
            if (_showFPS)
            {
                HideFPS();
            }
            else
            {
                ShowFPS();
            }
        }
    }
}
