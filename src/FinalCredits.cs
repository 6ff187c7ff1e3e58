/*
 * Runs an end-credits roll. Once StartCredits sets the theme colours and builds per-element tween
 * lists, Update moves the container upward each frame, fading each role, name and image in while
 * it crosses the fade-in zone and out while it crosses the fade-out zone. It calls Finish when
 * every element has passed and faded. Holding an equipment button long enough flickers the name
 * texts out or back in with an FMOD sound, and the first input of any kind reveals a skip prompt
 * that Skip can confirm. Start must run before StartCredits, because it hides the elements, caches
 * selector alphas and creates the sound instance.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using SelveRa.EvbeLia;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    public class FinalCredits : MonoBehaviour
    {
        /// <summary>
        /// Scroll scans the three lists independently, and each has a matching tween list that
        /// StartCredits builds with the same count.
        /// </summary>
        [SerializeField] private List<TextMeshProUGUI> _roles = new List<TextMeshProUGUI>();
        [SerializeField] private List<TextMeshProUGUI> _names = new List<TextMeshProUGUI>();
        [SerializeField] private List<Image> _images = new List<Image>();
        /// <summary>
        /// Upward scroll speed in world units per second; at 10 and a 0.02 s frame the container
        /// rises 0.2 units.
        /// </summary>
        [SerializeField] private float _velocity = 10;
        [SerializeField] private float _fadeInTime = 0.3f;
        [SerializeField] private float _fadeOutTime = 0.3f;

        [Space]
        [SerializeField] [ColorUsage(false)] private Color _backgroundColorWhiteTheme = Color.white;
        [SerializeField] [ColorUsage(false)] private Color _textColorWhiteTheme = Color.black;
        [SerializeField] [ColorUsage(false)] private Color _backgroundColorBlackTheme = Color.black;
        [SerializeField] [ColorUsage(false)] private Color _textColorBlackTheme = Color.white;
        [SerializeField] private Image _background;
        [SerializeField] private RectTransform _container;
        [SerializeField] private RectTransform _fadeInZone;
        [Space] [SerializeField] private RectTransform _fadeOutZone;

        [SerializeField] private List<Image> _selectorImages = new List<Image>();
        [Space] [SerializeField] private Selectable _skipButton;
        [SerializeField] private TextMeshProUGUI _skipText;
        [SerializeField] private float _selectorFadeDuration = 0.3f;
        [SerializeField] private float _selectorDuration = 2;
        /// <summary>
        /// True after a hold of EquipmentButton1 has flickered the names out; it decides which
        /// button and which target alpha Flicker uses next.
        /// </summary>
        [Space] private bool _creditsNotVisible = false;

        [SerializeField] private float _flickerTime = 2.5f;
        [SerializeField] private float _flickerDelay = 2.5f;
        [SerializeField] private float _minFlashTime = 0.025f;
        [SerializeField] private float _maxFlashTime = 0.15f;
        /// <summary>
        /// Seconds the current flicker button has been held; reset to 0 on release or when a
        /// flicker completes.
        /// </summary>
        private float _timerFlicker = 0;
        /// <summary>
        /// Maps hold progress after the delay, from 0 to 1, to how far each flash's duration
        /// shrinks from _maxFlashTime toward _minFlashTime.
        /// </summary>
        [SerializeField] private AnimationCurve _flashCurve = new AnimationCurve();
        private UIInputController _inputController;

        /// <summary>
        /// Fade level of each name, tweened apart from the text so Scroll can multiply it by
        /// _flickerAlpha before writing it; roles and images fade their own colour and ignore the
        /// flicker.
        /// </summary>
        private List<float> _namesAlpha;
        private List<Tween> _namesTweens;
        private List<Tween> _rolesTweens;
        private List<Tween> _imagesTweens;

        /// <summary>
        /// Multiplier applied only to name texts: 1 shows them, 0 hides them.
        /// </summary>
        private float _flickerAlpha;
        private Tween _flickerTween;

        [Space]
        [FMODUnity.EventRef] public string _shot = "";

        private FMOD.Studio.EventInstance _shotInstance;
        /// <summary>
        /// Id of the outro parameter, resolved once in Start; Flicker sets it to 0 while a flicker
        /// sound plays and to 1 when the hold ends or completes.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _shotToOutro;

        private bool _soundPlaying;
        private bool _firstClickToSkip;
        private float _firstClickTime;
        /// <summary>
        /// Selector image alphas read in Start, so ShowSkip can restore the alpha each image was
        /// authored with even after StartCredits zeroes it.
        /// </summary>
        private List<float> _selectorAlpha;
        private List<Tween> _selectorTweens;
        private Tween _skipTween;
        private bool _activeScrolling;
        private Tween _tween;
        /// <summary>
        /// Recomputed every Scroll; it stays true only when no element is below the top of the
        /// fade-out zone or above _MIN_ALPHA.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// Fade tolerance: an alpha within 0.05 of its target counts as done, so a fade is not
        /// restarted for a tiny remainder.
        /// </summary>
        private const float _MIN_ALPHA = 0.05f;
        /// <summary>
        /// Minimum seconds between the input that reveals the skip prompt and a Skip call that
        /// finishes; a Skip within 0.2 s of that input is ignored.
        /// </summary>
        private const float _DELAY_CLICKS_SKIP = 0.2f;

        public bool CreditsFinished { get; private set; }

        /// <summary>
        /// Hides every credit element, caches selector alphas and looks up the FMOD outro parameter
        /// by name; the per-element alpha and tween lists stay unset until StartCredits.
        /// </summary>
        void Start()
        {
            CreditsFinished = false;
            _activeScrolling = false;
            _firstClickToSkip = false;

            foreach (TextMeshProUGUI text in _names)
            {
                text.SetAlpha(0);
            }
            foreach (TextMeshProUGUI text in _roles)
            {
                text.SetAlpha(0);
            }
            foreach (Image image in _images)
            {
                image.SetAlpha(0);
            }
            _selectorAlpha = new List<float>();
            _selectorTweens = new List<Tween>();
            foreach (Image image in _selectorImages)
            {
                _selectorAlpha.Add(image.color.a);
                _selectorTweens.Add(null);
            }
            _skipText.SetAlpha(0);

            _inputController = UIManager.Instance.InputController;

            // The instance is created here but only started by Flicker once a hold passes
            // _flickerDelay.
            _shotInstance = FMODUnity.RuntimeManager.CreateInstance(_shot);
            FMOD.Studio.EventDescription description;
            FMOD.Studio.PARAMETER_DESCRIPTION param;
            _shotInstance.getDescription(out description);
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out param);
            _shotToOutro = param.id;
        }

        /// <summary>
        /// Zeroes the background alpha on disable, undoing the opaque colour StartCredits sets.
        /// </summary>
        private void OnDisable()
        {
            _background.color = _background.color.SetAlpha(0);
        }

        /// <summary>
        /// Nothing runs until StartCredits sets _activeScrolling, and Finish clears it, so
        /// scrolling, flicker and skip handling stop from the frame after the credits end.
        /// </summary>
        void Update()
        {
            if (_activeScrolling)
            {
                Scroll();
                Flicker();
                // While the prompt is shown only its timeout is checked, since confirmation comes
                // through Skip; otherwise the first input selects the skip button and records the
                // time that Skip and ManageSkipSelector both measure from.
                if (_firstClickToSkip)
                {
                    ManageSkipSelector();
                }
                else
                {
                    if (CheckAnyInput())
                    {
                        EventSystem.current.SetSelectedGameObject(_skipButton.gameObject, null);
                        _skipButton.Select();
                        _firstClickToSkip = true;
                        _firstClickTime = Time.time;
                        ShowSkip();
                    }
                }
            }
        }

        /// <summary>
        /// Applies theme colours with text and selector alpha at 0 and an opaque background, resets
        /// flicker and skip state, and rebuilds the per-element alpha and tween lists so their
        /// counts match the element lists Scroll indexes. Calling it again resets that state but
        /// leaves the container where it is.
        /// </summary>
        public void StartCredits(bool isBlackTheme)
        {
            if (isBlackTheme)
            {
                _background.color = _backgroundColorBlackTheme.SetAlpha(1);
                foreach (TextMeshProUGUI text in _names)
                {
                    text.color = _textColorBlackTheme.SetAlpha(0);
                }
                foreach (TextMeshProUGUI text in _roles)
                {
                    text.color = _textColorBlackTheme.SetAlpha(0);
                }
                foreach (Image image in _images)
                {
                    // Images take the other theme's background colour, so in the black theme they
                    // are drawn in the white theme's background colour.
                    image.color = _backgroundColorWhiteTheme;
                    image.SetAlpha(0);
                }
                foreach (Image image in _selectorImages)
                {
                    image.color = _textColorBlackTheme.SetAlpha(0);
                }
                _skipText.color = _textColorBlackTheme.SetAlpha(0);
            }
            else
            {
                _background.color = _backgroundColorWhiteTheme.SetAlpha(1);
                foreach (TextMeshProUGUI text in _names)
                {
                    text.color = _textColorWhiteTheme.SetAlpha(0);
                }
                foreach (TextMeshProUGUI text in _roles)
                {
                    text.color = _textColorWhiteTheme.SetAlpha(0);
                }
                foreach (Image image in _images)
                {
                    image.color = _backgroundColorBlackTheme;
                    image.SetAlpha(0);
                }
                foreach (Image image in _selectorImages)
                {
                    image.color = _textColorWhiteTheme.SetAlpha(0);
                }
                _skipText.color = _textColorWhiteTheme.SetAlpha(0);
                InputDeviceManager.Instance.SetCursorBlack();
            }

            _activeScrolling = true;
            _creditsNotVisible = false;
            _firstClickToSkip = false;
            _timerFlicker = 0;
            _flickerAlpha = 1;

            _namesAlpha = new List<float>();
            _namesTweens = new List<Tween>();
            _rolesTweens = new List<Tween>();
            _imagesTweens = new List<Tween>();

            _soundPlaying = false;

            InputDeviceManager.Instance.DeviceFXManager.SetDualsenseTriggers(InputStatus.DualsenseTriggerState.None);
            EventSystem.current.SetSelectedGameObject(_skipButton.gameObject);
            for (int i = 0; i < _names.Count; i++)
            {
                _namesAlpha.Add(0);
                _namesTweens.Add(null);
            }
            for (int i = 0; i < _roles.Count; i++)
            {
                _rolesTweens.Add(null);
            }
            for (int i = 0; i < _images.Count; i++)
            {
                _imagesTweens.Add(null);
            }
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
        }

        /// <summary>
        /// Each element is handled by its position: inside the band from a zone's y up to y plus
        /// its rect.yMax, it fades toward that zone's target, and anywhere else its current tween
        /// just continues. With a fade-in zone at y 100 and rect.yMax 50, a role at y 120 starts
        /// fading in if its alpha is below 0.95 and no tween is running.
        /// </summary>
        private void Scroll() {
            _container.position = new Vector2(_container.position.x, _container.position.y + _velocity * Time.deltaTime);
            _finished = true;
            for (int i = 0; i < _roles.Count; i++)
            {
                if (_roles[i].rectTransform.position.y >= _fadeInZone.position.y && _roles[i].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                {
                    // A completed tween stays non-null but inactive, so it is cleared here;
                    // otherwise the null check below would never let the element start a new fade.
                    if (_rolesTweens[i] != null && _rolesTweens[i].active == false)
                    {
                        _rolesTweens[i] = null;
                    }
                    // The alpha check keeps a fade-in from restarting on an element that is
                    // already visible.
                    if (_rolesTweens[i] == null && _roles[i].alpha < 1 - _MIN_ALPHA)
                    {
                        _rolesTweens[i] = _roles[i].DOFade(1, _fadeInTime);
                    }
                }
                else if (_roles[i].rectTransform.position.y >= _fadeOutZone.position.y && _roles[i].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                {
                    if (_rolesTweens[i] != null && _rolesTweens[i].active == false)
                    {
                        _rolesTweens[i] = null;
                    }
                    if (_rolesTweens[i] == null && _roles[i].alpha > _MIN_ALPHA)
                    {
                        _rolesTweens[i] = _roles[i].DOFade(0, _fadeOutTime);
                    }
                }
                // An element keeps the credits running while it is below the top of the fade-out
                // zone or still visible, so Finish waits for the last element to pass and fade.
                if (_roles[i].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _roles[i].alpha > _MIN_ALPHA)
                {
                    _finished = false;
                }
            }

            for (int i = 0; i < _names.Count; i++)
            {
                // Copy of the loop index for the tween lambdas; a C# for loop variable is shared
                // across iterations, so capturing i directly would make every getter and setter
                // read its final value.
                int index = i;
                 if (_names[i].rectTransform.position.y >= _fadeInZone.position.y && _names[i].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                {
                    if (_namesTweens[i] != null && _namesTweens[i].active == false)
                    {
                        _namesTweens[i] = null;
                    }
                    if (_namesTweens[i] == null && _namesAlpha[i] < 1 - _MIN_ALPHA)
                    {
                        // Tweens the stored alpha rather than the text, so the flicker multiplier
                        // can be applied on top each frame below.
                        _namesTweens[i] = DOTween.To(() => _namesAlpha[index], x => _namesAlpha[index] = x, 1, _fadeInTime);
                    }
                }
                else if (_names[i].rectTransform.position.y >= _fadeOutZone.position.y && _names[i].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                {
                    if (_namesTweens[i] != null && _namesTweens[i].active == false)
                    {
                        _namesTweens[i] = null;
                    }
                    if (_namesTweens[i] == null && _namesAlpha[i] > _MIN_ALPHA)
                    {
                        _namesTweens[i] = DOTween.To(() => _namesAlpha[index], x => _namesAlpha[index] = x, 0, _fadeOutTime);
                    }
                }
                if (_names[i].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _namesAlpha[i] > _MIN_ALPHA)
                {
                    _finished = false;
                }
                // Written every frame, so a fully faded-in name with _flickerAlpha at 0.5 shows at
                // alpha 0.5.
                _names[i].SetAlpha(_namesAlpha[i] * _flickerAlpha);
            }

            for (int i = 0; i < _images.Count; i++)
            {
                if (_images[i].rectTransform.position.y >= _fadeInZone.position.y && _images[i].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                {
                    if (_imagesTweens[i] != null && _imagesTweens[i].active == false)
                    {
                        _imagesTweens[i] = null;
                    }
                    if (_imagesTweens[i] == null && _images[i].color.a < 1 - _MIN_ALPHA)
                    {
                        _imagesTweens[i] = _images[i].DOFade(1, _fadeInTime);
                    }
                }
                else if (_images[i].rectTransform.position.y >= _fadeOutZone.position.y && _images[i].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                {
                    if (_imagesTweens[i] != null && _imagesTweens[i].active == false) // Acaba apagándose, ponemos a null para que no salte el anterior
                    {
                        _imagesTweens[i] = null;
                    }
                    if (_imagesTweens[i] == null && _images[i].color.a > _MIN_ALPHA)
                    {
                        _imagesTweens[i] = _images[i].DOFade(0, _fadeOutTime);
                    }
                }
                if (_images[i].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _images[i].color.a > _MIN_ALPHA)
                {
                    _finished = false;
                }
            }
            // Finish runs inside Scroll, and Update still calls Flicker once afterwards in the
            // same frame.
            if (_finished)
            {
                Finish();
            }
        }

        /// <summary>
        /// Holding EquipmentButton1 while names are shown, or EquipmentButton2 while they are
        /// hidden, for more than _flickerDelay starts the sound and a run of flashes; after
        /// _flickerTime more seconds the names switch state. With the defaults of 2.5 and 2.5, that
        /// happens once the hold passes 5 s. Releasing early resets the timer and sets the outro
        /// parameter to 1.
        /// </summary>
        private void Flicker()
        {
            if (_creditsNotVisible )
            {
                if(_inputController.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed)
                {
                    _timerFlicker += Time.deltaTime;
                    if (_timerFlicker > _flickerDelay)
                    {
                        if (_soundPlaying == false)
                        {
                            _shotInstance.setParameterByID(_shotToOutro, 0);
                            _shotInstance.start();
                            _soundPlaying = true;
                        }
                        // A new flash starts only after the previous one has ended, so flashes run
                        // back to back rather than stacking.
                        if (_flickerTween == null || !_flickerTween.active || _flickerTween.IsComplete())
                        {
                            // Each flash yoyos _flickerAlpha up to 1 and back once, and it gets
                            // shorter as the hold goes on. With the defaults and a curve value of
                            // 0.5, each leg lasts 0.15 - 0.5 × 0.125 = 0.0875 s, after a random
                            // delay of 0.01 to 0.05 s.
                            _flickerTween = DOTween.To(() => _flickerAlpha, x => _flickerAlpha = x, 1, _maxFlashTime - _flashCurve.Evaluate((_timerFlicker - _flickerDelay) / _flickerTime) * (_maxFlashTime - _minFlashTime)).SetLoops(2, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0.01f, _MIN_ALPHA));
                        }
                        // Killing the running flash before fixing the alpha keeps its yoyo from
                        // overwriting the final value.
                        if (_timerFlicker > _flickerTime + _flickerDelay)
                        {
                            _creditsNotVisible = false;
                            if (_flickerTween != null)
                            {
                                _flickerTween.Kill();
                            }
                            _flickerAlpha = 1;
                            _shotInstance.setParameterByID(_shotToOutro, 1);
                            _soundPlaying = false;
                            _timerFlicker = 0;
                        }
                    }
                }
                else
                {
                    // Only a hold that had started counting is reset, so the parameter is not set
                    // on every idle frame.
                    if (_timerFlicker != 0)
                    {                        
                        _shotInstance.setParameterByID(_shotToOutro, 1);
                        _soundPlaying = false;
                        _timerFlicker = 0;
                    }
                }
            }
            else
            {
                if (_inputController.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed)
                {
                    _timerFlicker += Time.deltaTime;
                    if (_timerFlicker > _flickerDelay)
                    {
                        if (_soundPlaying == false)
                        {
                            _shotInstance.setParameterByID(_shotToOutro, 0);
                            _shotInstance.start();
                            _soundPlaying = true;
                        }
                        if (_flickerTween == null || !_flickerTween.active || _flickerTween.IsComplete())
                        {
                            // Mirrors the hidden branch, but each flash dips _flickerAlpha to 0
                            // and back to 1.
                            _flickerTween = DOTween.To(() => _flickerAlpha, x => _flickerAlpha = x, 0, _maxFlashTime - _flashCurve.Evaluate((_timerFlicker - _flickerDelay) / _flickerTime) * (_maxFlashTime - _minFlashTime)).SetLoops(2, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0.01f, _MIN_ALPHA));
                        }
                        if (_timerFlicker > _flickerTime + _flickerDelay)
                        {
                            _creditsNotVisible = true;
                            if (_flickerTween != null)
                            {
                                _flickerTween.Kill();
                            }
                            _flickerAlpha = 0;
                            _shotInstance.setParameterByID(_shotToOutro, 1);

                            _soundPlaying = false;
                            _timerFlicker = 0;
                        }
                    }
                }
                else
                {
                    if (_timerFlicker != 0)
                    {                        
                        _shotInstance.setParameterByID(_shotToOutro, 1);
                        _soundPlaying = false;
                        _timerFlicker = 0;
                    }
                }               
            }
        }

        /// <summary>
        /// Scrolling stops before the fades, so Scroll no longer rewrites name alphas over the
        /// fade-outs started here; CreditsFinished is the flag other code can poll.
        /// </summary>
        void Finish()
        {
            _activeScrolling = false;
            CreditsFinished = true;
            HideAllBeforeSkip();

            InputDeviceManager.Instance.HideCursorForCutscene();
            InputDeviceManager.Instance.SetCursorWhite();

        }

        /// <summary>
        /// Confirms only while the prompt is shown and more than 0.2 s after the input that showed
        /// it; any other call does nothing.
        /// </summary>
        public void Skip()
        {
            if (_firstClickToSkip && Time.time - _firstClickTime > _DELAY_CLICKS_SKIP)
            {
                Finish();
            }
        }

        /// <summary>
        /// After _selectorDuration seconds (2 by default) without confirmation, the prompt fades
        /// out and the next input shows it again.
        /// </summary>
        private void ManageSkipSelector()
        {
            if (Time.time - _firstClickTime > _selectorDuration)
            {
                _firstClickToSkip = false;
                HideSkip();
            }
        }

        /// <summary>
        /// Selector images return to the alphas cached in Start rather than to 1.
        /// </summary>
        private void ShowSkip()
        {
            for (int i = 0; i < _selectorImages.Count; i++)
            {
                if (_selectorTweens[i] != null)
                {
                    _selectorTweens[i].Kill();
                }
                _selectorImages[i].DOFade(_selectorAlpha[i], _selectorFadeDuration);
            }
            if (_skipTween != null)
            {
                _skipTween.Kill();
            }
            // Any running skip text fade is killed first, so quick show and hide calls do not
            // fight over its alpha.
            _skipTween = _skipText.DOFade(1, _selectorFadeDuration);
        }

        private void HideSkip()
        {
            for (int i = 0; i < _selectorImages.Count; i++)
            {
                if (_selectorTweens[i] != null)
                {
                    _selectorTweens[i].Kill();
                }
                _selectorImages[i].DOFade(0, _selectorFadeDuration);
            }
            if (_skipTween != null)
            {
                _skipTween.Kill();
            }
            _skipTween = _skipText.DOFade(0, _selectorFadeDuration);
        }

        /// <summary>
        /// Each element's running fade is killed before the new one starts, so a fade-in in
        /// progress cannot bring it back; all of these fades use the selector fade duration.
        /// </summary>
        private void HideAllBeforeSkip()
        {
            HideSkip();
            for (int i = 0; i < _roles.Count; i++)
            {
                if (_rolesTweens[i] != null)
                {
                    _rolesTweens[i].Kill();
                }
                _roles[i].DOFade(0, _selectorFadeDuration);
            }
            for (int i = 0; i < _names.Count; i++)
            {
                if (_namesTweens[i] != null)
                {
                    _namesTweens[i].Kill();
                }
                _names[i].DOFade(0, _selectorFadeDuration);
            }
            for (int i = 0; i < _images.Count; i++)
            {
                if (_imagesTweens[i] != null)
                {
                    _imagesTweens[i].Kill();
                }
                _images[i].DOFade(0, _selectorFadeDuration);
            }
        }

        /// <summary>
        /// Returns true for any key or mouse button through the legacy Input.anyKey, or when any
        /// listed controller input is Pressed or Down. EquipmentButton1 and EquipmentButton2 are in
        /// the list, so starting a flicker hold also shows the skip prompt.
        /// </summary>
        private bool CheckAnyInput()
        {
            if (Input.anyKey)
            {
                return true;
            }
            if (_inputController.ConfirmInput == InputStatus.InputButtonStatus.Pressed || _inputController.ConfirmInput == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed || _inputController.EquipmentButton1 == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed || _inputController.EquipmentButton2 == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.NextPage == InputStatus.InputButtonStatus.Pressed || _inputController.NextPage == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.PauseInput == InputStatus.InputButtonStatus.Pressed || _inputController.PauseInput == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.PreviousPage == InputStatus.InputButtonStatus.Pressed || _inputController.PreviousPage == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Pressed || _inputController.ReturnInput == InputStatus.InputButtonStatus.Down)
            {
                return true;
            }
            return false;
        }
    }
}
