/*
 * Shows or hides a tutorial prompt when a body on the player layers enters, leaves or stays inside
 * this object's 2D trigger, fading the listed texts, images and sprites with one DOTween sequence.
 * The trigger callbacks and Update decide when to call ShowTutorial or HideTutorial, using the
 * overridable ExternalShowEvent, ExternalHideEvent and ExternalCompleteEvent checks as gates. The
 * flags _shown, _triggered, _completed and _fadingOut are shared by those paths; _shown is set on
 * show and cleared only once the elements are disabled. Game events reset the state, re-arm or
 * switch off the collider according to saved tutorial progress, and refresh the tutorial UI
 * reference.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using DG.DeExtensions;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Subclasses override the three External*Event methods to tie showing, hiding and completion
    /// to game state; the base versions always allow showing and never hide or complete.
    /// </summary>
    public class TutorialTrigger: MonoBehaviour, MMEventListener<GameEvents.ResetElements>,
        MMEventListener<GameEvents.StartGame>, MMEventListener<UIEvents.ChangeInputDevice>
    {
        [Header("Fade objects")]
        [SerializeField] private List<TextMeshProUGUI> _textMeshesUI = new List<TextMeshProUGUI>();
        [SerializeField] private List<TextMeshPro> _textMeshes = new List<TextMeshPro>();
        [SerializeField] private List<UnityEngine.UI.Image> _images = new List<UnityEngine.UI.Image>();
        [SerializeField] private List<SpriteRenderer> _sprites = new List<SpriteRenderer>();
        [SerializeField]  private float _fadeTime = 0.5f;
        [SerializeField] private AnimationCurve _fadeCurve = new AnimationCurve();
        /// <summary>
        /// Progress is saved under this ID on completion and read back on StartGame; None skips
        /// saving.
        /// </summary>
        [SerializeField, Tooltip("The tutorial ID.")]
        private SettingsStatus.TutorialID _ID;
        
        [Space]
        [SerializeField, Tooltip("The UI game object of the tutorial showed with any input device.")] 
        private GameObject _tutorialUIGeneral;
        /// <summary>
        /// OnEnter and OnExit act once per crossing; WhenIn applies the action on entry and
        /// reverses it on exit.
        /// </summary>
        [SerializeField, Tooltip("Choose an event that triggers the action.")] 
        private EventCollider _event;
        [SerializeField, Tooltip("Choose the action of the trigger. Show or Hide the tutorial object.")] 
        private ActionCollider _action;
        /// <summary>
        /// When true, showing and hiding go through UIManager; otherwise the objects are toggled
        /// directly with SetActive.
        /// </summary>
        [SerializeField, Tooltip("Indicates if the game object is an UI object or not.")] 
        private bool _UIElement = true;
        /// <summary>
        /// A disposable trigger is marked completed after it acts, which blocks every later enter,
        /// exit and Update action until state is cleared.
        /// </summary>
        [SerializeField, Tooltip("Indicates if the trigger can be activated only one time.")] 
        private bool _disposable;
        
        /// <summary>
        /// When true, disposable completion moves from the collider callbacks to Update and happens
        /// once ExternalCompleteEvent returns true.
        /// </summary>
        protected bool _completeWithExternalEvent = false;
        private bool _completed = false;
        protected bool _shown = false;
        /// <summary>
        /// Set while the player is inside a WhenIn/Show trigger, so Update can still show the
        /// tutorial if ExternalShowEvent was false on entry.
        /// </summary>
        private bool _triggered = false;
        protected GameObject _tutorialUI;
        protected Collider2D _collider;
        
        [Space, SerializeField, Tooltip("The layer of the character.")] 
        private LayerMask _playerMask;
        [SerializeField] private float _fadeInDelay;
        [SerializeField] private float _fadeOutDelay;

        [Header("Second Run")]
        [SerializeField] private bool _isSecondRun;
        protected Character _player;
        
        private Sequence _fadeSequence;
        /// <summary>
        /// True from the start of an animated fade-out until the next ShowTutorial; it stops Update
        /// from restarting the fade-out every frame while _shown is still true.
        /// </summary>
        private bool _fadingOut = false;
        
        private enum EventCollider
        {
            OnEnter,
            OnExit,
            WhenIn
        }

        private enum ActionCollider
        {
            Show,
            Hide
        }
        private enum ColliderDisableEvent
        {
            None,
            ElementOn,
            ElementOff,
            CharacterHide,
            CharacterNotControlled
        }


        /// <summary>
        /// Every fade target starts fully transparent, so the first FadeIn animates up from
        /// invisible.
        /// </summary>
        protected virtual void Awake()
        {
            foreach (var textMesh in _textMeshesUI)
            {
                textMesh.SetAlpha(0f);
            }
            
            foreach (var textMesh in _textMeshes)
            {
                textMesh.SetAlpha(0f);
            }
            
            foreach (var image in _images)
            {
                image.SetAlpha(0f);
            }
            
            foreach (var sprite in _sprites)
            {
                sprite.SetAlpha(0f);
            }
            
            if (_tutorialUIGeneral != null)
            {
                _tutorialUIGeneral.SetActive(false);
            }
            
            // The collider is cached here for Reset and the StartGame handler, which switch it on
            // or off.
            _collider = GetComponent<Collider2D>();
        }
        
        /// <summary>
        /// Clears state at scene start; a derived class that sets _completeWithExternalEvent must
        /// do so after calling this.
        /// </summary>
        protected virtual void Start()
        {
            _completed = false;
            _shown = false;
            _triggered = false;
            _completeWithExternalEvent = false;

            SetTutorialButton();
        }

        /// <summary>
        /// Re-arms the trigger: it clears the flags, enables the collider and hides the tutorial,
        /// with a fade when there are fade targets.
        /// </summary>
        public virtual void Reset()
        {
            _completed = false;
            _shown = false;
            _triggered = false;

            _collider.enabled = true;
            HideTutorial();
        }


        private void OnTriggerEnter2D(Collider2D collision)
        {
            // A layer passes when OR-ing its bit into the mask leaves the mask unchanged: with a
            // mask of 256 (layer 8 only), layer 8 gives 256|256 = 256 and passes, while layer 9
            // gives 768 and fails. Objects tagged as save-game triggers are ignored.
            if (_playerMask.value == (_playerMask.value | (1 << collision.gameObject.layer)) && !collision.gameObject.CompareTag(GameLayersAndTags.T_SAVE_GAME_TRIGGER))
            {
                _player= collision.gameObject.GetComponent<Character>();

                if(_isSecondRun) 
                {
                    // This returns unless the campaign is completed and valid, the free end is
                    // available and TempStats.Kills is zero; any other combination leaves the
                    // trigger inert.
                    if (!GameManager.Instance.IsCampaignCompleted() || !GameManager.Instance.IsCampaignValid()
                    || (GameManager.Instance.IsCampaignCompleted() && GameManager.Instance.IsCampaignValid() 
                    && (!GameManager.Instance.IsFreeEndAvailable() || LevelManager.Instance.TempStats.Kills != 0))) 
                    {
                        return;
                    }
                }
                
                if (!_completed)
                {
                    // This is recorded before the ExternalShowEvent check, so Update can still
                    // show the tutorial while the player stays inside.
                    if (_event == EventCollider.WhenIn && _action == ActionCollider.Show)
                    {
                        _triggered = true;
                    }

                    if (ExternalShowEvent())
                    {
                        if (_event == EventCollider.OnEnter)
                        {
                            if (_action == ActionCollider.Show)
                            {
                                ShowTutorial();
                            }
                            else if (_action == ActionCollider.Hide)
                            {
                                HideTutorial();
                            }

                            // A WhenIn trigger never completes here; it completes on exit.
                            if (_disposable && !_completeWithExternalEvent)
                            {
                                SetCompleted();
                            }
                        }
                        else if (_event == EventCollider.WhenIn)
                        {
                            if (_action == ActionCollider.Show)
                            {
                                ShowTutorial();
                            }
                            else if (_action == ActionCollider.Hide)
                            {
                                HideTutorial();
                            }
                        }
                    }
                }
            }
        }
        private void OnTriggerExit2D(Collider2D collision)
        {
            if (_playerMask.value == (_playerMask.value | (1 << collision.gameObject.layer)) && !collision.gameObject.CompareTag(GameLayersAndTags.T_SAVE_GAME_TRIGGER))
            {
                _player = collision.gameObject.GetComponent<Character>();

                // Leaving cancels the pending WhenIn show that Update would otherwise perform.
                if (_triggered && _event == EventCollider.WhenIn)
                {
                    _triggered = false;
                }

                if (!_completed)
                {
                    if (_event == EventCollider.OnExit && ExternalShowEvent())
                    {
                        if (_action == ActionCollider.Show)
                        {
                            ShowTutorial();
                        }
                        else if (_action == ActionCollider.Hide)
                        {
                            HideTutorial();
                        }

                        if (_disposable && !_completeWithExternalEvent)
                        {
                            SetCompleted();
                        }
                    }
                    else if (_event == EventCollider.WhenIn)
                    {
                        // Each reverse action runs only when the shown state matches, so a Show
                        // trigger that was never shown does nothing on exit.
                        if (_action == ActionCollider.Show && _shown)
                        {
                            HideTutorial();

                            if (_disposable && !_completeWithExternalEvent)
                            {
                                SetCompleted();
                            }
                        }
                        else if (_action == ActionCollider.Hide && !_shown)
                        {
                            ShowTutorial();
                            if (_disposable && !_completeWithExternalEvent)
                            {
                                SetCompleted();
                            }
                        }
                    }
                }
            }
        }
        protected virtual void Update()
        {
            // This covers a WhenIn/Show trigger whose show condition became true after entry;
            // ExternalHideEvent suppresses it.
            if (_triggered && !_shown && !_completed && ExternalShowEvent() && !ExternalHideEvent())
            {
                ShowTutorial();
            }
            
            if (_shown && !_completed)
            {
                // _fadingOut keeps this from killing and rebuilding the running fade-out sequence
                // on every frame.
                if (ExternalHideEvent() && !_fadingOut)
                {
                    HideTutorial();
                }

                // Reached only when _completeWithExternalEvent is set. The tutorial is hidden
                // either way, but only a disposable one is marked completed; any other may show
                // again once the fade clears _shown.
                if (_completeWithExternalEvent && ExternalCompleteEvent())
                {
                    HideTutorial();
                    if (_disposable)
                    {
                        SetCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Base gate that always allows showing; the complete and hide gates below always return
        /// false.
        /// </summary>
        protected virtual bool ExternalShowEvent()
        {
            return true;
        }
        
        protected virtual bool ExternalCompleteEvent()
        {
            return false;
        }
        
        protected virtual bool ExternalHideEvent()
        {
            return false;
        }

        /// <summary>
        /// The UI objects are activated before fading in; resetting _fadingOut lets a later
        /// external hide start a new fade-out.
        /// </summary>
        protected virtual void ShowTutorial()
        {
            if (_UIElement)
            {
                if (_tutorialUIGeneral != null)
                {
                    UIManager.Instance.ShowTutorial(_tutorialUIGeneral);
                }

                if (_tutorialUI != null)
                {
                    UIManager.Instance.ShowTutorial(_tutorialUI);
                }
            }
            else
            {
                if (_tutorialUIGeneral != null)
                {
                    _tutorialUIGeneral.SetActive(true);
                }

                if (_tutorialUI != null)
                {
                    _tutorialUI.SetActive(true);
                }
            }

            // FadeIn kills any running fade-out, so that sequence's OnComplete callback,
            // DisableElements, does not run and the objects stay active.
            FadeIn();
            _fadingOut = false;
            
            _shown = true;
        }
        /// <summary>
        /// With fade targets, the elements are disabled when the fade-out completes; without them,
        /// they are disabled at once.
        /// </summary>
        protected virtual void HideTutorial()
        {
            if (!FadeOut())
            {
                DisableElements();
            }
        }

        /// <summary>
        /// Both references then point at the same general object; it is reassigned on Start, on
        /// OnEnable and on input-device changes.
        /// </summary>
        private void SetTutorialButton()
        {
            _tutorialUI = _tutorialUIGeneral;
        }

        /// <summary>
        /// Passing false clears completion and leaves saved progress alone; true with an ID other
        /// than None records the tutorial as played.
        /// </summary>
        public virtual void SetCompleted(bool isCompleted = true)
        {
            _completed = isCompleted;
            
            if (_completed && !_ID.Equals(SettingsStatus.TutorialID.None))
            {
                // Save progress
                GameManager.Instance.SetTutorialAsPlayed((int)_ID);
            }
        }
        public virtual bool IsCompleted()
        {
            return _completed;
        }

        /// <summary>
        /// All tweens are inserted at time 0 of one sequence, so the targets fade in parallel with
        /// the same curve, duration and fade-in delay.
        /// </summary>
        private void FadeIn()
        {
            if (_fadeSequence != null)
            {
                _fadeSequence.Kill(); // Kill the previous sequence to avoid multiple fading at once
            }
            
            _fadeSequence = DOTween.Sequence();
            
            // Fades
            foreach (var textMesh in _textMeshesUI)
            {
                _fadeSequence.Insert(0f, textMesh.DOFade(1f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeInDelay));
            }
            
            foreach (var textMesh in _textMeshes)
            {
                _fadeSequence.Insert(0f, textMesh.DOFade(1f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeInDelay));
            }
            
            foreach (var image in _images)
            {
                _fadeSequence.Insert(0f, image.DOFade(1f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeInDelay));
            }
            
            foreach (var sprite in _sprites)
            {
                _fadeSequence.Insert(0f, sprite.DOFade(1f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeInDelay));
            }
            
            // Sequence execution
            _fadeSequence.Play();
        }

        /// <summary>
        /// Builds the matching sequence down to alpha 0 and reports whether any fade target exists;
        /// with all four lists empty nothing is played and the caller disables the elements itself.
        /// </summary>
        private bool FadeOut()
        {
            if (_fadeSequence != null)
            {
                _fadeSequence.Kill(); // Kill the previous sequence to avoid multiple fading at once
            }
            
            _fadeSequence = DOTween.Sequence();
            
            // Fades
            foreach (var textMesh in _textMeshesUI)
            {
                _fadeSequence.Insert(0f, textMesh.DOFade(0f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeOutDelay));
            }
            
            foreach (var textMesh in _textMeshes)
            {
                _fadeSequence.Insert(0f, textMesh.DOFade(0f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeOutDelay));
            }
            
            foreach (var image in _images)
            {
                _fadeSequence.Insert(0f, image.DOFade(0f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeOutDelay));
            }
            
            foreach (var sprite in _sprites)
            {
                _fadeSequence.Insert(0f, sprite.DOFade(0f, _fadeTime).SetEase(_fadeCurve).SetDelay(_fadeOutDelay));
            }
            
            // Sequence execution
            bool effectsToDo = _textMeshesUI.Count > 0 || _textMeshes.Count > 0 || _images.Count > 0 || _sprites.Count > 0; 
            if (effectsToDo)
            {
                _fadingOut = true;
                // The elements are disabled and _shown is cleared only after the fade completes; a
                // FadeIn that kills this sequence skips the callback.
                _fadeSequence.OnComplete(DisableElements);
                _fadeSequence.Play();
            }
            
            return effectsToDo;
        }

        /// <summary>
        /// Hides through UIManager or SetActive, matching ShowTutorial, then clears _shown so
        /// Update and the exit handler treat the tutorial as hidden.
        /// </summary>
        private void DisableElements()
        {
            if (_UIElement)
            {
                if (_tutorialUI != null)
                {
                    UIManager.Instance.HideTutorial(_tutorialUI);
                }
                if (_tutorialUIGeneral != null)
                {
                    UIManager.Instance.HideTutorial(_tutorialUIGeneral);
                }
            }
            else
            {
                if (_tutorialUI != null)
                {
                    _tutorialUI.SetActive(false);
                }
                if (_tutorialUIGeneral != null)
                {
                    _tutorialUIGeneral.SetActive(false);
                }
            }

            _shown = false;
        }


        #region EVENTS

            /// <summary>
            /// Listening follows the enabled state, so a disabled trigger receives no game events.
            /// </summary>
            protected virtual void OnEnable()
            {
                this.MMEventStartListening<GameEvents.ResetElements>();
                this.MMEventStartListening<GameEvents.StartGame>();
                this.MMEventStartListening<UIEvents.ChangeInputDevice>();

                SetTutorialButton();
            }

            protected virtual void OnDisable()
            {
                this.MMEventStopListening<GameEvents.ResetElements>();
                this.MMEventStopListening<GameEvents.StartGame>();
                this.MMEventStopListening<UIEvents.ChangeInputDevice>();
            }

            /// <summary>
            /// Clears the flags and hides the tutorial UI at once, with no fade and no change to
            /// the collider.
            /// </summary>
            public virtual void OnMMEvent(GameEvents.ResetElements e)
            {
                if (_tutorialUI != null)
                {
                    UIManager.Instance.HideTutorial(_tutorialUI);
                }

                _shown = false;
                _completed = false;
                _triggered = false;
            }


            /// <summary>
            /// An empty PathScene applies to every trigger; otherwise only triggers in the scene
            /// with that path react.
            /// </summary>
            public virtual void OnMMEvent(GameEvents.StartGame e)
            {
                if (e.PathScene != "")
                {
                    if (!e.PathScene.Equals(gameObject.scene.path))
                    {
                        return;
                    }
                }

                // For an already played tutorial the collider stays off, so none of the trigger
                // callbacks run.
                if (GameManager.Instance.IsTutorialPlayed((int)_ID))
                {
                    _collider.enabled = false;
                }
                else
                {
                    Reset();
                    
                    // Turning the collider off and back on clears its contacts, so physics can
                    // report a fresh enter for a player already standing inside.
                    _collider.enabled = false;
                    _collider.enabled = true;
                }
            }
            
            public void OnMMEvent(UIEvents.ChangeInputDevice eventType)
            {
                SetTutorialButton();
            }

        #endregion

        /// <summary>
        /// Draws the Tutorial.png editor icon at the object's position.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "Tutorial.png", false);
        }

    }
}
