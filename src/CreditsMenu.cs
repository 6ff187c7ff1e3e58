/*
 * Scrolls a credits container upward, fading each role, name and image in and out as it passes two
 * zones, then waits and starts the pass over. Update runs input, scrolling, the restart check and
 * the flicker effect every frame while the menu is shown. Names keep their own alpha list,
 * multiplied by a shared flicker alpha that a held equipment button drives down or back up. An
 * FMOD shot event plays along with that effect, its outro parameter set to 0 when flicker starts
 * and to 1 when it ends or is released. Return fades everything out and goes back to the main
 * menu.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    public class CreditsMenu : Menu
    {
        [SerializeField] private Menu _mainMenu;
        /// <summary>
        /// Upward scroll speed in world units per second; at 10 and 60 frames per second the
        /// container rises about 0.17 per frame.
        /// </summary>
        [SerializeField] private float _velocity = 10f;
        /// <summary>
        /// Seconds to wait after a pass ends before the credits start again from the initial
        /// position.
        /// </summary>
        [SerializeField] private float _restartTime = 30f;
        [SerializeField] private RectTransform _container;
        [SerializeField] private List<TextMeshProUGUI> _roles = new List<TextMeshProUGUI>();
        [SerializeField] private List<TextMeshProUGUI> _names = new List<TextMeshProUGUI>();
        [SerializeField] private List<Image> _images = new List<Image>();
        /// <summary>
        /// Each zone spans from its position up to its position plus rect.yMax; items inside the
        /// fade-in zone fade to 1, items inside the fade-out zone fade to 0.
        /// </summary>
        [SerializeField] private RectTransform _fadeInZone;
        [SerializeField] private float _fadeInTime = 0.3f;
        [Space]
        [SerializeField] private RectTransform _fadeOutZone;
        [SerializeField] private float _fadeOutTime = 0.3f;
        [Space]
        [SerializeField] private float _flickerTime = 2.5f;
        [SerializeField] private float _flickerDelay = 2.5f;
        /// <summary>
        /// Bounds of one flash half-length; _flashCurve maps flicker progress from 0 to 1 onto a
        /// shift from the max toward the min.
        /// </summary>
        [SerializeField] private float _minFlashTime = 0.025f;
        [SerializeField] private float _maxFlashTime = 0.15f;
        [SerializeField] private AnimationCurve _flashCurve = new AnimationCurve();
        /// <summary>
        /// FMOD event path, trimmed before its instance is created in Start.
        /// </summary>
        [Space, FMODUnity.EventRef] public string _shot = "";

        /// <summary>
        /// True once flicker has fully hidden the names; selects which equipment button drives the
        /// effect.
        /// </summary>
        private bool _creditsNotVisible;
        /// <summary>
        /// Seconds the current equipment button has been held; reset when flicker completes or the
        /// button is released.
        /// </summary>
        private float _timerFlicker;
        private bool _activeScrolling;
        private Tween _tween;
        private bool _finished;
        /// <summary>
        /// Time.time when the last pass finished; ShowMenu sets it negative so a pass starts at
        /// once.
        /// </summary>
        private float _timerRestart;
        private float _initialYPosition;

        /// <summary>
        /// Tolerance for treating an alpha as already faded, so a fade is not restarted close to
        /// its target; also the upper bound of the random flash delay.
        /// </summary>
        private const float _MIN_ALPHA = 0.05f;

        /// <summary>
        /// Set once leaving starts; it stops the per-item loops so they cannot override the exit
        /// fades.
        /// </summary>
        private bool _backToMenu;

        /// <summary>
        /// Base alpha per name, tweened here instead of on the text so the flicker multiplier can
        /// be applied on top each frame.
        /// </summary>
        private List<float> _namesAlpha;
        /// <summary>
        /// One slot per item holding its running fade, or null; a slot whose tween is no longer
        /// active is cleared before a new fade starts.
        /// </summary>
        private List<Tween> _namesTweens;
        private List<Tween> _rolesTweens;
        private List<Tween> _imagesTweens;

        /// <summary>
        /// Shared multiplier on every name's alpha: 1 when shown, 0 after flicker has hidden them.
        /// </summary>
        private float _flickerAlpha;

        private Tween _flickerTween;

        private FMOD.Studio.EventInstance _shotInstance;
        /// <summary>
        /// Id of the outro parameter on the shot event, looked up once in Start.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _shotToOutro;
        /// <summary>
        /// Keeps the shot event from being started more than once per hold.
        /// </summary>
        private bool _soundPlaying;

        protected override void Start()
        {
            base.Start();

            // Everything starts transparent; Scroll fades items in as they reach the fade-in zone.
            foreach (TextMeshProUGUI role in _roles)
            {
                role.SetAlpha(0f);
            }

            foreach (TextMeshProUGUI name in _names)
            {
                name.SetAlpha(0f);
            }

            foreach (Image image in _images)
            {
                image.SetAlpha(0f);
            }

            // Remembered so RestartScroll can move the container back to where it began.
            _initialYPosition = _container.position.y;

            //Flicker shot credits

            _shot = _shot.Trim();
            _shotInstance = RuntimeManager.CreateInstance(_shot);

            FMOD.Studio.EventDescription EventDescription;
            FMOD.Studio.PARAMETER_DESCRIPTION Parameter;

            // The parameter id comes from the event description, so later calls can set it by id.
            _shotInstance.getDescription(out EventDescription);

            EventDescription.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out Parameter);
            _shotToOutro = Parameter.id;
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            // The previous menu is discarded and never passed to the base.
            previousMenu = null;

            base.ShowMenu(previousMenu);

            // Makes the restart check pass at once: at Time.time 5 with _restartTime 30,
            // RestartScroll sees 5 - (-30) = 35 > 30 and starts scrolling.
            _timerRestart = -_restartTime;

            RestartScroll();

            _backToMenu = false;

            _creditsNotVisible = false;
            _timerFlicker = 0f;
            _flickerAlpha = 1f;

            // Per-item lists are rebuilt on each show with one slot per item, since Scroll indexes
            // them by the same position as the item lists.
            _namesAlpha = new List<float>();
            _namesTweens = new List<Tween>();
            _rolesTweens = new List<Tween>();
            _imagesTweens = new List<Tween>();

            _soundPlaying = false;

            for (int i = 0; i < _names.Count; i++)
            {
                _namesAlpha.Add(0f);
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
        }

        protected void Update()
        {
            // Order matters: Scroll may end a pass and stamp _timerRestart before RestartScroll
            // checks it, and the _flickerAlpha that Flicker changes is applied by Scroll in the
            // next frame.
            if (_menu.activeSelf)
            {
                NavigateMenu();
                Scroll();
                RestartScroll();
                Flicker();
            }
        }

        private void NavigateMenu()
        {
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && !_justOpened && _interactable)
            {
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Confirm);

                BackToMainMenu();
            }
        }

        private void Scroll()
        {
            if (_activeScrolling)
            {
                // Only y moves; the container keeps its x.
                _container.position = new Vector2(_container.position.x, _container.position.y + _velocity * Time.deltaTime);

                // Assumed finished until some item below shows it is still on its way or still
                // visible.
                _finished = true;

                for (int i = 0; i < _roles.Count && !_backToMenu; i++)
                {
                    int index = i;

                    // In the fade-in zone when its y lies between the zone's y and that y plus
                    // rect.yMax.
                    if (_roles[index].rectTransform.position.y >= _fadeInZone.position.y
                        && _roles[index].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                    {
                        // A finished fade leaves a non-null but inactive tween; clearing it lets a
                        // new fade start.
                        if (_rolesTweens[index] != null && !_rolesTweens[index].active)
                        {
                            _rolesTweens[index] = null;
                        }

                        // Fades in only with no fade running and alpha under 0.95, so staying in
                        // the zone does not restart the tween each frame.
                        if (_rolesTweens[index] == null && _roles[index].alpha < 1f - _MIN_ALPHA)
                        {
                            _rolesTweens[index] = _roles[index].DOFade(1f, _fadeInTime);
                        }
                    }
                    else if (_roles[index].rectTransform.position.y >= _fadeOutZone.position.y)
                    {
                        if (_roles[index].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                        {
                            if (_rolesTweens[index] != null && !_rolesTweens[index].active)
                            {
                                _rolesTweens[index] = null;
                            }

                            if (_rolesTweens[index] == null && _roles[index].alpha > _MIN_ALPHA)
                            {
                                _rolesTweens[index] = _roles[index].DOFade(0f, _fadeOutTime);
                            }
                        }
                    }

                    // An item still below the top of the fade-out zone, or with alpha above 0.05,
                    // keeps the pass going.
                    if (_roles[index].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _roles[index].alpha > _MIN_ALPHA)
                    {
                        _finished = false;
                    }
                }

                for (int i = 0; i < _names.Count && !_backToMenu; i++)
                {
                    int index = i;

                    if (_names[index].rectTransform.position.y >= _fadeInZone.position.y
                        && _names[index].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                    {
                        if (_namesTweens[index] != null && !_namesTweens[index].active)
                        {
                            _namesTweens[index] = null;
                        }

                        if (_namesTweens[index] == null && _namesAlpha[index] < 1f - _MIN_ALPHA)
                        {
                            // Names fade their stored alpha, not the text; the closures use the
                            // per-iteration index copy so each tween writes its own slot.
                            _namesTweens[index] = DOTween.To(() => _namesAlpha[index],
                                                              x => _namesAlpha[index] = x,
                                                              1f,
                                                              _fadeInTime);
                        }
                    }
                    else if (_names[index].rectTransform.position.y >= _fadeOutZone.position.y)
                    {
                        if (_names[index].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                        {
                            if (_namesTweens[index] != null && !_namesTweens[index].active)
                            {
                                _namesTweens[index] = null;
                            }

                            if (_namesTweens[index] == null && _namesAlpha[index] > _MIN_ALPHA)
                            {
                                _namesTweens[index] = DOTween.To(() => _namesAlpha[index],
                                                                  x => _namesAlpha[index] = x,
                                                                  0f,
                                                                  _fadeOutTime);
                            }
                        }
                    }

                    if (_names[index].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _namesAlpha[index] > _MIN_ALPHA)
                    {
                        _finished = false;
                    }

                    // Written every frame as base alpha times flicker, e.g. a base of 0.8 with
                    // flicker at 0.5 shows 0.4.
                    _names[index].SetAlpha(_namesAlpha[index] * _flickerAlpha);
                }

                for (int i = 0; i < _images.Count && !_backToMenu; i++)
                {
                    int index = i;

                    if (_images[index].rectTransform.position.y >= _fadeInZone.position.y
                        && _images[index].rectTransform.position.y <= _fadeInZone.position.y + _fadeInZone.rect.yMax)
                    {
                        if (_imagesTweens[index] != null && !_imagesTweens[index].active)
                        {
                            _imagesTweens[index] = null;
                        }

                        if (_imagesTweens[index] == null && _images[index].color.a < 1f - _MIN_ALPHA)
                        {
                            _imagesTweens[index] = _images[index].DOFade(1f, _fadeInTime);
                        }
                    }
                    else if (_images[index].rectTransform.position.y >= _fadeOutZone.position.y)
                    {
                        if (_images[index].rectTransform.position.y <= _fadeOutZone.position.y + _fadeOutZone.rect.yMax)
                        {
                            if (_imagesTweens[index] != null && !_imagesTweens[index].active)
                            {
                                _imagesTweens[index] = null;
                            }

                            if (_imagesTweens[index] == null && _images[index].color.a > _MIN_ALPHA)
                            {
                                _imagesTweens[index] = _images[index].DOFade(0f, _fadeOutTime);
                            }
                        }
                    }

                    if (_images[index].rectTransform.position.y < _fadeOutZone.position.y + _fadeOutZone.rect.yMax || _images[index].color.a > _MIN_ALPHA)
                    {
                        _finished = false;
                    }
                }

                // Once every item has passed and faded, scrolling stops and the restart countdown
                // begins; skipped while returning to the menu.
                if (_finished && !_backToMenu)
                {
                    _activeScrolling = false;

                    _timerRestart = Time.time;
                }
            }
        }

        private void RestartScroll()
        {
            // Runs once a finished pass has waited more than _restartTime seconds, or at once
            // after ShowMenu.
            if (!_activeScrolling && Time.time - _timerRestart > _restartTime)
            {
                // Roles and images are set transparent before the container jumps back to its
                // initial y.
                foreach (TextMeshProUGUI role in _roles)
                {
                    role.SetAlpha(0f);
                }

                foreach (Image image in _images)
                {
                    image.SetAlpha(0f);
                }

                _container.position = new Vector2(_container.position.x, _initialYPosition);

                _activeScrolling = true;
            }
        }

        public void BackToMainMenu()
        {
            // Ignored during open and close transitions.
            if (_justOpened || _justClosed)
            {
                return;
            }

            HideMenuWithDelay(_mainMenu, false);

            // Stops Scroll's per-item loops, which would otherwise start new fades or overwrite
            // name alphas during the exit fades below.
            _backToMenu = true;

            foreach (TextMeshProUGUI role in _roles)
            {
                // DOKill(false) stops running fades without jumping them to their end values; each
                // item then fades to zero over _delayHiding.
                role.DOKill(false);
                role.DOFade(0f, _delayHiding);
            }

            foreach (TextMeshProUGUI name in _names)
            {
                name.DOKill(false);
                name.DOFade(0f, _delayHiding);
            }

            foreach (Image image in _images)
            {
                image.DOKill(false);
                image.DOFade(0f, _delayHiding);
            }
        }

        private void Flicker()
        {
            // While names are visible, holding EquipmentButton1 flickers them out; while hidden,
            // holding EquipmentButton2 flickers them back.
            if (!_creditsNotVisible)
            {
                if (_inputController.EquipmentButton1 == InputStatus.InputButtonStatus.Pressed)
                {
                    // Counts held time; nothing happens until it passes _flickerDelay.
                    _timerFlicker += Time.deltaTime;

                    if (_timerFlicker > _flickerDelay)
                    {
                        //Audio

                        if (!_soundPlaying)
                        {
                            // Sets the outro parameter to 0 before starting the event, once per
                            // hold.
                            _shotInstance.setParameterByID(_shotToOutro, 0f, false);
                            _shotInstance.start();
                            _soundPlaying = true;
                        }

                        // A new flash starts only after the last one ends, so flashes run back to
                        // back.
                        if (_flickerTween == null || !_flickerTween.active || _flickerTween.IsComplete())
                        {
                            // Each flash tweens the alpha to 0 and back with two yoyo loops after
                            // a random 0.01 to 0.05 s delay; half-length is the max minus curve
                            // value times range, e.g. 0.15 - 0.6 * (0.15 - 0.025) = 0.075 s.
                            _flickerTween = DOTween.To(() => _flickerAlpha, x => _flickerAlpha = x,
                                0f, (_maxFlashTime - _flashCurve.Evaluate((_timerFlicker - _flickerDelay) / _flickerTime) * (_maxFlashTime - _minFlashTime)))
                                .SetLoops(2, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0.01f, _MIN_ALPHA));
                        }

                        // After _flickerDelay + _flickerTime of holding, the flash is killed,
                        // alpha pinned to 0, the outro parameter set to 1 and the timer reset.
                        if (_timerFlicker > _flickerTime + _flickerDelay)
                        {
                            _creditsNotVisible = true;
                            if (_flickerTween != null)
                            {
                                _flickerTween.Kill();
                            }
                            _flickerAlpha = 0f;
                            _shotInstance.setParameterByID(_shotToOutro, 1f, false);

                            _soundPlaying = false;

                            _timerFlicker = 0f;
                        }
                    }
                }
                else
                {
                    // Released before completion: the outro parameter goes to 1 and the hold
                    // starts over; a running flash still plays out back to its start value.
                    if (_timerFlicker != 0f)
                    {
                        _shotInstance.setParameterByID(_shotToOutro, 1f, false);

                        _soundPlaying = false;

                        _timerFlicker = 0f;
                    }
                }

            }
            else if (_inputController.EquipmentButton2 == InputStatus.InputButtonStatus.Pressed)
            {
                // Mirrors the branch above, flickering toward 1 and ending with the names fully
                // visible.
                _timerFlicker += Time.deltaTime;

                if (_timerFlicker > _flickerDelay)
                {
                    //Audio

                    if (!_soundPlaying)
                    {
                        _shotInstance.setParameterByID(_shotToOutro, 0f, false);
                        _shotInstance.start();
                        _soundPlaying = true;
                    }

                    if (_flickerTween == null || !_flickerTween.active || _flickerTween.IsComplete())
                    {
                        _flickerTween = DOTween.To(() => _flickerAlpha, x => _flickerAlpha = x,
                            1f, (_maxFlashTime - _flashCurve.Evaluate((_timerFlicker - _flickerDelay) / _flickerTime) * (_maxFlashTime - _minFlashTime)))
                            .SetLoops(2, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0.01f, _MIN_ALPHA));
                    }

                    if (_timerFlicker > _flickerTime + _flickerDelay)
                    {
                        _creditsNotVisible = false;
                        if (_flickerTween != null)
                        {
                            _flickerTween.Kill();
                        }
                        _flickerAlpha = 1f;
                        _shotInstance.setParameterByID(_shotToOutro, 1f, false);

                        _soundPlaying = false;

                        _timerFlicker = 0f;
                    }
                }
            }
            else
            {
                if (_timerFlicker != 0f)
                {
                    _shotInstance.setParameterByID(_shotToOutro, 1f, false);

                    _soundPlaying = false;

                    _timerFlicker = 0f;
                }
            }
        }

        protected override void HideMenu(Menu nextMenu)
        {
            base.HideMenu(nextMenu);

            // Clearing this lets RestartScroll reset and restart the pass on the next ShowMenu.
            _activeScrolling = false;
        }
    }
}
