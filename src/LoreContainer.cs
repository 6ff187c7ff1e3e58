/*
 * An interactive lore log that Seven can read once per reset. Initialization loads the log's XML
 * node for the current language from Resources. Both Initialization and ResetElement colour the
 * light and sprites by whether the log is already unlocked. Activate starts ScriptedReadLog, which
 * takes control of the character, walks it beside the container, plays the retrieval animation,
 * moves the flare onto the character's hand and shrinks the light, then unlocks the log, shows it
 * through UI events and fires achievement and cutscene events. Collision callbacks enlarge and
 * raise the sprite while objects on the collision mask touch an unread container.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DG.DeExtensions;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LoreContainer : InteractiveElement
    {
        /// <summary>
        /// Log list number; together with the index it forms the global log number (list - 1) * 5 +
        /// index, so list 5 with index 5 gives 25, the number that drives the final-log animation
        /// and the extra achievement.
        /// </summary>
        [SerializeField]
        [Range(0,5)]
        private int _loglist;
        [SerializeField]
        private int _logIndex;
        /// <summary>
        /// Seconds waited after the interaction animation starts before the light shrinks and the
        /// flare moves; the later loop subtracts it from the animation's duration.
        /// </summary>
        [SerializeField]
        private float _retrivalTime = 1.5f;

        [SerializeField]
        private LayerMask _collisionMask;

        [Header("Character Movement")]
        [SerializeField]
        private float _horizontalDistance;
        [SerializeField]
        private AnimationReferenceAsset _logRetrivalAnimation;

        [Header("Sprite Movement")]
        [SerializeField]
        private Transform _sprite;
        /// <summary>
        /// Hidden on initialization and reset, faded in after the log is read.
        /// </summary>
        [SerializeField]
        private List<LoreContainerSprite> _spritesAfterReading = new List<LoreContainerSprite>();
        [SerializeField]
        private SpriteRenderer _spriteRendererFirstRead;
        [SerializeField]
        private SpriteRenderer _spriteRendererSecondRead;

        /// <summary>
        /// Scale and upward offset the sprite takes while an unread container is touched.
        /// </summary>
        [SerializeField]
        private Vector3 _activeScale = Vector3.one;
        [SerializeField]
        private float _activationTime = 0.5f;
        [SerializeField]
        private float _activationMovement = 0.5f;

        [Header("Light Movement")]
        [SerializeField]
        private Light2D _light;
        [SerializeField]
        private GameObject _particles;
		[SerializeField]
		private Color _unreadColor = Color.cyan;
		[SerializeField]
		private Color _readColor = Color.cyan;
        [SerializeField]
        private float _timeToShrink = 0.5f;

        [Header("Flare")]
        [SerializeField]
        private Transform _flarePivot;
        [SerializeField]
        private SpriteRenderer _flare;
        [SerializeField]
        [Range(0,1)]
        private float _flareMaxAlpha = 1.0f;
        [SerializeField]
        [Min(0)]
        private float _flareTime = 0.5f;
        [SerializeField]
        [Min(0)]
        private float _flareDelay = 1.0f;
        [SerializeField]
        private AnimationCurve _flareCurve = new AnimationCurve();

        [Header("Custom Log")]
        [SerializeField]
        private bool _useDemoLog = false;
        [SerializeField]
        private Animator _customFinalLogAnimation = null;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private Collider2D _collider;
        
        /// <summary>
        /// Null when the resource or node could not be loaded; the read sequence then skips showing
        /// the log.
        /// </summary>
        private XmlNode _log;
        /// <summary>
        /// Captured once so the collision callbacks can return the sprite to its resting position
        /// and scale.
        /// </summary>
        private Vector3 _initialSpritePosition;
        private Vector3 _initialScale;

        /// <summary>
        /// Set only at the end of the read sequence; blocks further activation and the touch
        /// animation until ResetElement clears it.
        /// </summary>
        private bool _read;
        /// <summary>
        /// Restored by ResetElement after the read sequence shrinks the light's outer angle to
        /// zero.
        /// </summary>
        private float _lightOriginalAngle;
        private AnimationStructs.AnimationRequest _interactSevenLeverAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LogInteraction, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _walkAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true, 0f, 1f, 0.2f, 1f, false, false);

        private Coroutine _currentReadLogCoroutine;

        /// <summary>
        /// Kept so a reset or a new read can kill the flare fade before starting over.
        /// </summary>
        private Tween _flareTween;

        private const float _TIME_TO_POSITION = 0.5f;
        private const float _DELAY_CUTSCENE_END = 1.5f;
        protected override void Initialization()
        {
            base.Initialization();
            _collider = GetComponent<Collider2D>();
            _initialSpritePosition = _sprite.localPosition;
            _initialScale = _sprite.localScale;
            _lightOriginalAngle = _light.pointLightOuterAngle;
            XmlDocument xmlDoc = new XmlDocument();

            _flare.SetAlpha(0);
            
            if(!_useDemoLog)
            {
                // Load the XML document 
                try
                {
                    // The resource path combines the list number with the language enum's name; a
                    // missing resource or bad XML throws, is logged, and leaves the log null.
                    xmlDoc.LoadXml(((TextAsset)Resources.Load("Logs/liv-"+_loglist+"-"+System.Enum.GetName(typeof(SettingsStatus.Language),GameManager.Instance.CurrentLanguage))).text);
                    // Picks the log element whose index attribute matches; SelectSingleNode gives
                    // null when none does.
                    _log = xmlDoc.SelectSingleNode("/log-list/log[@index='"+_logIndex+"']");
                }
                catch(System.Exception e)
                {
                    Debug.LogError("Error loading xml document: " + e.Message);
                    _log = null;
                }
            }
            else
            {
                try
                {
                    xmlDoc.LoadXml(((TextAsset)Resources.Load("Logs/liv-"+_loglist+"-"+System.Enum.GetName(typeof(SettingsStatus.Language),GameManager.Instance.CurrentLanguage))).text);
                    // The demo variant reads the single demo-log element from the same file.
                    _log = xmlDoc.SelectSingleNode("/log-list/demo-log");
                }
                catch(System.Exception e)
                {
                    Debug.LogError("Error loading xml document: " + e.Message);
                    _log = null;
                }
            }


            foreach (var sprite in _spritesAfterReading)
            {
                sprite.Deactivate();
            }

            // Only log number 25, and only with a custom animation assigned, resets that
            // animation's trigger.
            if((_loglist-1)*5+_logIndex == 25 && _customFinalLogAnimation != null)
            {
                _customFinalLogAnimation.SetBool("Trigger", false);
            }

            if (_log == null) {
                Debug.Log("Log doesn't exist");
            } 

            // Colours are applied only outside demo logs and demo games; otherwise the scene's
            // settings stay as they are.
            if(!_useDemoLog && !GameManager.Instance.IsDemo)
            {
                if(GameManager.Instance.IsLogUnlocked((_loglist-1)*5+_logIndex)) 
                {
					// Already unlocked logs show the second sprite in the read colour; others show
					// the first sprite in the unread colour.
					_light.color = _readColor;
                    _spriteRendererFirstRead.enabled = false;
                    _spriteRendererSecondRead.enabled = true;
                    _spriteRendererSecondRead.color = _readColor;
                } 
                else 
                {
					_light.color = _unreadColor;
                    _spriteRendererSecondRead.enabled = false;
                    _spriteRendererFirstRead.enabled = true;
                    _spriteRendererFirstRead.color = _unreadColor;
                }
            }


        }
        protected override void ResetElement()
        {
            // Clearing the flag lets the log be read again.
            _read = false;

            if(!_useDemoLog && !GameManager.Instance.IsDemo)
            {
                if(GameManager.Instance.IsLogUnlocked((_loglist-1)*5+_logIndex)) 
                {
                    _light.color = _readColor;
                    _spriteRendererFirstRead.enabled = false;
                    _spriteRendererSecondRead.enabled = true;
                    _spriteRendererSecondRead.color = _readColor;
                } 
                else 
                {
                    _light.color = _unreadColor;
                    _spriteRendererSecondRead.enabled = false;
                    _spriteRendererFirstRead.enabled = true;
                    _spriteRendererFirstRead.color = _unreadColor;
                }
            }

            _light.enabled = true;
            _light.pointLightOuterAngle = _lightOriginalAngle;
            _sprite.gameObject.SetActive(true);
            
            // Brings back the x scale that the read sequence shrank to zero.
            _sprite.DOScaleX(1,0.1f);

            _collider.enabled = true;
            _particles.SetActive(true);

            foreach (var sprite in _spritesAfterReading)
            {
                sprite.Deactivate();
            }

            if((_loglist-1)*5+_logIndex == 25 && _customFinalLogAnimation != null)
            {
                _customFinalLogAnimation.SetBool("Trigger", false);
            }

            if(_flareTween != null) _flareTween.Kill();
            _flare.SetAlpha(0);


            // The read sequence moves the pivot onto the character's hand, so it is put back under
            // the container if a reset finds it there.
            if(!_flarePivot.parent.Equals(transform))
            {
                _flarePivot.transform.SetParent(transform);
            }

        }

        public override void Activate(Character activator)
        {
            if (activator == null)
            {
                throw new System.NullReferenceException();
            }

            // Only Seven can read logs; other characters are ignored.
            if(activator.GetCharacterType() != CharacterStatus.CharacterTypes.Seven)
            {
                return;
            }

            if (_read)
                return;
            
            // Disabling the collider stops new activations and touch callbacks while the scripted
            // sequence runs.
            _collider.enabled = false;

            UIEvents.SetLoreTutorialDone.Trigger();

            _currentReadLogCoroutine = StartCoroutine(ScriptedReadLog(activator));
        }

        private IEnumerator ScriptedReadLog(Character activator)
        {
            WaitForEndOfFrame _frameDelay = new WaitForEndOfFrame();
            _flare.SetAlpha(0);
            SkeletonUtilityBone _handBone = null;

            // If several bones match the name, the last one found is used.
            foreach (SkeletonUtilityBone current in activator.GetComponentsInChildren<SkeletonUtilityBone>())
            {
                if (current.name.Equals(OverridableBones.LEFT_HAND_FINGER))
                {
                    _handBone = current;
                }
            }

            // Script mode and a zeroed aim hand the character over to this coroutine until Normal
            // mode is restored below.
            activator.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            activator.SetAimPoint(0,0,Vector2.zero);
            
            yield return _frameDelay;

            activator.NextCharacterState = CharacterStatus.CharacterActionStates.Running;
            activator.NextAnimationDictionary[0].Clear();
            activator.NextAnimationDictionary[0].Add(_walkAnimationRequest);
            
            yield return _frameDelay;

            // The character stops on its own side of the container, at the horizontal distance
            // from its centre.
            if(activator.transform.position.x > transform.position.x)
            {
                activator.transform.DOMoveX(this.transform.position.x + _horizontalDistance, _TIME_TO_POSITION);
            }
            else
            {
                activator.transform.DOMoveX(this.transform.position.x - _horizontalDistance, _TIME_TO_POSITION);
            }

            yield return new WaitForSeconds(_TIME_TO_POSITION);

            // Faces the container: -1 when standing to its right, 1 when to its left.
            activator.SetFlipScriptMode(activator.transform.position.x > transform.position.x ? -1 : 1, false);

            yield return _frameDelay;
            
            activator.NextAnimationDictionary[0].Clear();
            activator.NextAnimationDictionary[0].Add(_interactSevenLeverAnimationRequest);
            
            yield return new WaitForSeconds(_retrivalTime);

            // The light's outer angle tweens to zero, and the light is disabled once it gets
            // there.
            DOTween.To(() => _light.pointLightOuterAngle, x => _light.pointLightOuterAngle = x, 0, _timeToShrink).OnComplete(() => _light.enabled = false);
            _sprite.DOScaleX(0 ,_timeToShrink);
            _particles.SetActive(false);

            // Parenting with worldPositionStays false and a zero local position pins the flare to
            // the hand bone.
            _flarePivot.transform.SetParent(_handBone.transform,false);
            _flarePivot.transform.localPosition = Vector3.zero;

            if(_flareTween != null) _flareTween.Kill();
            // Fades up to the maximum alpha in half the flare time and, with two yoyo loops, back
            // to zero, so the whole flash lasts the flare time after the delay.
            _flareTween = _flare.DOFade(_flareMaxAlpha, _flareTime/2f).SetEase(_flareCurve).SetDelay(_flareDelay).SetLoops(2,LoopType.Yoyo);
            
            UIEvents.CutsceneStart.Trigger();

            float timer = 0;

            // Runs for the rest of the retrieval animation, since the retrieval time was already
            // waited; a 4 second animation with the default 1.5 gives 2.5 seconds. Each frame
            // resets the flare's world rotation so it follows the hand without turning with it.
            while(timer < _logRetrivalAnimation.Animation.Duration - _retrivalTime)
            {
                _flarePivot.transform.rotation = Quaternion.identity;
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            activator.SetAimPoint(0,0,Vector2.zero);

            // Returns control to the player before the log is shown.
            activator.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            activator.NextCharacterState = CharacterStatus.CharacterActionStates.None;

            _flarePivot.transform.SetParent(this.transform);

            yield return new WaitForSeconds(0.2f);
            
            _read = true;
            
            if(!_useDemoLog)
            {
                GameManager.Instance.UnlockLog((_loglist-1)*5+_logIndex);

                AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.ReadLog);

                if((_loglist-1)*5+_logIndex == 25)
                {
                    AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.FindMakers);
                }

                if(_log != null)
                {
                    UIEvents.DisplayLogEvent.Trigger(_log);
                }
            }
            else
            {
                GameManager.Instance.UnlockLog((_loglist-1)*5+_logIndex);
                if(_log != null)
                {
                    UIEvents.DisplayLogEvent.Trigger(_log);
                }

                // In the demo branch, reading also switches every attached element, passing this
                // container as the source.
                foreach (ActiveElement element in AttachedElements)
                {
                    element.Switch(this);
                }
            }

            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.OpenLoreContainer);

            //This delay is needed, do not remove it
            yield return _frameDelay;

            foreach (var sprite in _spritesAfterReading)
            {
                sprite.Activate();
            }

            if((_loglist-1)*5+_logIndex == 25 && _customFinalLogAnimation != null)
            {
                _customFinalLogAnimation.SetBool("Trigger", true);
            }
            
            // Keeps the cutscene open for a fixed delay after the log appears.
            yield return new WaitForSeconds(_DELAY_CUTSCENE_END);

            UIEvents.CutsceneEnd.Trigger();

            yield return null;
        }

        void OnCollisionEnter2D(Collision2D other)
        {
            if(!_read && _collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                // Only unread containers react; the sprite grows and rises over the activation
                // time.
                _sprite.DOScale(_activeScale, _activationTime);
                _sprite.DOLocalMoveY(_initialSpritePosition.y + _activationMovement, _activationTime);
            }
        }

        void OnCollisionExit2D(Collision2D other)
        {
            if(!_read && _collisionMask == (_collisionMask | (1 << other.gameObject.layer)))
            {
                // Returns the sprite to the scale and height captured in Initialization.
                _sprite.DOScale(_initialScale, _activationTime);
                _sprite.DOLocalMoveY(_initialSpritePosition.y, _activationTime);
            }
        }
    }
}
