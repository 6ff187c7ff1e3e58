/*
 * Drives the visual side of a light-driving gun: a Spine gun skeleton, an aimsight Animator, a 2D
 * "lightsight" cone light, and a laser built from a LineRenderer, two lights and particle systems.
 * StartLightdriveEffects and StopLightdriveEffects are a pair. Each kills the DOTween tweens the
 * other started, using ids built from object names plus this instance's UUID, and then tweens
 * lights and laser widths toward its own targets. A coroutine moves the beam endpoints during the
 * drive. LateUpdate keeps the lightsight rotation and the internal aimsight sprite in step with
 * scale, input device and the last aimsight status. Failure feedbacks are gated by time-based
 * cooldowns kept in fields.
 */
using System.Collections;
using DG.DeExtensions;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class DriveGunVisualEffects : MonoBehaviour
    {
        /// <summary>
        /// Last position passed to SetAimsightEffect, so SetAimsightSavedPosition can put the
        /// aimsight back there later.
        /// </summary>
        private Vector3      _savedPosition      = new Vector3(0, 0, 0);
        private readonly float SECURE_ANIM_TIME   = 0.01f;
        /// <summary>
        /// Local Z rotation of the lightsight when the gun is not mirrored; when mirrored,
        /// LateUpdate uses 180 + this value, which is 90.
        /// </summary>
        private readonly float LIGHTSIGHT_ANGLE   = -90f;
        /// <summary>
        /// Ratio between the lightsight outer and inner radius: inner = outer / 1.3.
        /// </summary>
        private readonly float LIGHTSIGHT_DECAY   = 1.3f;
        
        [Header("Gun Graphics")]
        [SerializeField] private SkeletonAnimation         _gunSkeleton;
        [SerializeField] private SkeletonUtilityBone       _secondHandSlot;
        [SerializeField] private AnimationReferenceAsset   _startLightdriveAnim;
        [SerializeField] private AnimationReferenceAsset   _continueLightdriveAnimation;
        [SerializeField] private AnimationReferenceAsset   _stopLightdriveAnim;
    
        [SerializeField] private Animator                  _aimsightAnimator;
        [SerializeField] private SpriteRenderer            _internalAimsight;
        private                  bool                      _aimsightWeakLightValue;
        /// <summary>
        /// Last status applied by SetAimsightEffect; animator bools are written only when a new
        /// status differs from it.
        /// </summary>
        private                  AnimationConstants.AimsightStatus _lastStatus;

        [SerializeField] private Light2D           _lightsight;
        [SerializeField] private float             _lightsightFocusIntensity = 4;
        [SerializeField] private float             _lightsightFocusAngle     = 3;
        [SerializeField] private float             _focusTime                = 0.5f;
        /// <summary>
        /// Baseline values cached in Awake from the scene light. Reset, StopLightdriveEffects,
        /// SwitchOnLight and StartFailLightsight return the light to these values.
        /// </summary>
        private                  float             _lightsightOriginalIntensity;
        private                  float             _lightsightOriginalAngle;

        [Header("Laser Variables")]
        [SerializeField] private LineRenderer      _laserBeam;
        [SerializeField] private ParticleSystem    _laserSparks;
        [SerializeField] private ParticleSystem    _laserSmoke;
        [SerializeField] private ParticleSystem    _laserAdditionalSmoke;
        [SerializeField] private Light2D           _laserBeamStartLight;
        [SerializeField] private Light2D           _laserBeamEndLight;
        [SerializeField] private ParticleSystem    _laserBeamEndParticles;
        [SerializeField] private float             _laserMaxWidth                = 0.5f;
        [SerializeField] private float             _laserTimeToReachPosition     = 0.5f;
        [SerializeField] private float             _laserTimeToReachWidth        = 0.5f;
        
        [Header("Fail feedbacks")]
        [SerializeField, Min(0)]     private float _failSightMinAngle = 2f;
        [SerializeField, Min(0)]     private float _failSightCooldownEffects = 0f;
        [SerializeField, Min(0)]     private float _failSightFlashTime = 0.15f;
        [SerializeField, Min(0)]     private int _failSightNumberFlashes = 2;
        /// <summary>
        /// Time.time of the last fail-sight flash. It is compared against _failSightCooldownEffects
        /// and zeroed by Reset.
        /// </summary>
        private                      float _failSightLastEffectTime = 0f;

        [Space]
        [SerializeField] private     ParticleSystem _failBulletParticles;
        [SerializeField, Min(0)]     private float _failBulletCooldownEffects = 1.5f;
        /// <summary>
        /// One timestamp shared by StartFailNoBullet and StartFailWithBullet, so a single cooldown
        /// gates both kinds of bullet failure.
        /// </summary>
        private                      float _failBulletLastEffectTime = 0f;

        private Tween                _failSightTween;
        private Tween                _failBulletTween;

        private                      Character _character;
        /// <summary>
        /// UUID of this gun, appended to tween ids so DOTween.Kill only hits this instance's tweens
        /// even when several guns share object names.
        /// </summary>
        private                      string _id;

        /// <summary>
        /// Handle of the running laser endpoint coroutine, kept so a new drive or a stop can halt
        /// it before it moves the beam again.
        /// </summary>
        private                      Coroutine _laserBeamEndPositionCoroutine;
    
        //----------------FUNCTIONS-----------------------------------------
    
        private void Awake()
        {
            // Needs a UUID component on the same GameObject, and _lightsight must be assigned
            // before this runs, because the originals are read here.
            _id                         = GetComponent<UUID>().ID;
            _lightsightOriginalIntensity = _lightsight.intensity;
            _lightsightOriginalAngle = _lightsight.pointLightOuterAngle;
        }

        private void LateUpdate()
        {
            // Mirroring the gun flips lossyScale.y negative; the light is then rotated to 90
            // instead of -90 so the cone still points the same way on screen.
            _lightsight.transform.localRotation = Quaternion.Euler(
                0,
                0,
                transform.lossyScale.y > 0 ? LIGHTSIGHT_ANGLE : 180 + LIGHTSIGHT_ANGLE);
            // The internal aimsight should be shown only on keyboard. The enabled flag is synced
            // to the device only while the status is Invisible or Unlocked, and the early return
            // skips the lock check below for that frame.
            if (_internalAimsight.enabled != (InputDeviceManager.Instance.CurrentInputDevice
                                             == InputStatus.InputDevice.Keyboard))
            {
                if (_lastStatus == AnimationConstants.AimsightStatus.Invisible ||
                    _lastStatus == AnimationConstants.AimsightStatus.Unlocked)
                {
                    _internalAimsight.enabled = InputDeviceManager.Instance.CurrentInputDevice 
                                                == InputStatus.InputDevice.Keyboard;
                    return;
                }
            }

            // Any locked status forces the sprite on, whatever the device. Trace on gamepad with
            // EnemyLocked: the sprite is off, so this block enables it. On later frames the first
            // check sees a mismatch, but the status is locked, so nothing turns it off. Once the
            // status goes back to Invisible or Unlocked, the next frame disables it.
            if (!_internalAimsight.enabled)
            {
                if (_lastStatus        == AnimationConstants.AimsightStatus.EnemyLocked ||
                    _lastStatus        == AnimationConstants.AimsightStatus.LightLocked ||
                    _lastStatus        == AnimationConstants.AimsightStatus.MachineryLocked)
                {
                    _internalAimsight.enabled = true;
                }
            }
        }

        public void BindCharacter(Character character)
        {
            // Parenting the aimsight to the character makes it follow the character instead of the
            // gun. The Transform.parent setter keeps the current world position.
            _aimsightAnimator.transform.parent  = character.transform;
        }

        public void UnbindCharacter()
        {
            _aimsightAnimator.transform.parent = transform;
        }

        /// <summary>
        /// Returns the gun to its idle look: stops a running fail flash, restores the cone angle,
        /// and clears both cooldown timestamps so the next failure can play at once.
        /// </summary>
        public void Reset()
        {
            if (_failSightTween != null)
            {
                _failSightTween.Kill();
            }
            _lightsight.pointLightOuterAngle = _lightsightOriginalAngle;
            _failSightLastEffectTime = 0f;
            _failBulletLastEffectTime = 0f;
            // Set to None first so the comparison in SetAimsightEffect sees a change and writes
            // all four animator bools, even if the last status was already Invisible.
            _lastStatus                = AnimationConstants.AimsightStatus.None;
            SetAimsightEffect(transform.position, AnimationConstants.AimsightStatus.Invisible);
            SetAimAnimationWeakLight(false);
        }

        /// <summary>
        /// Sizes the cone from the aim vector length. For example, a magnitude of 2.6 gives an
        /// outer radius of 2.6 and an inner radius of 2.6 / 1.3 = 2.
        /// </summary>
        public void SetLightsightFlip(Vector2 lightPoint, float flipDirection)
        {
            _lightsight.pointLightInnerRadius = lightPoint.magnitude / LIGHTSIGHT_DECAY;
            _lightsight.pointLightOuterRadius = lightPoint.magnitude;
        }
        
        public void SwitchOnLight()
        {
            // Only the intensity is restored; the outer angle keeps whatever value it currently
            // has.
            _lightsight.intensity = _lightsightOriginalIntensity;
            
        }
        
        /// <summary>
        /// Collapses both radii to zero and turns the light off. StartPulloutAnimationCoroutine
        /// turns it back on.
        /// </summary>
        public void StartSecureAnimationCoroutine(Transform aimsight)
        {
            _lightsight.pointLightInnerRadius = 0;
            _lightsight.pointLightOuterRadius = 0;
            _lightsight.enabled               = false;
        }
        
        public void StartPulloutAnimationCoroutine(Transform aimsight)
        {
            _lightsight.enabled = true;
            // Re-enables the light and sizes it by the distance from the gun to the aimsight,
            // using the same 1.3 inner-to-outer ratio as SetLightsightFlip.
            _lightsight.pointLightInnerRadius
                = Vector2.Distance(aimsight.position, transform.position) / LIGHTSIGHT_DECAY;
            _lightsight.pointLightOuterRadius = Vector2.Distance(aimsight.position, transform.position);
        }
    
        /// <summary>
        /// Starts a drive. The gun plays its start animation and then loops the continue animation.
        /// The cone focuses to a narrow, bright beam, the laser widens and its lights rise to 1,
        /// particles start, and vfx begins its inject effect over the given time. vfx must not be
        /// null here.
        /// </summary>
        public void StartLightdriveEffects(LightBulletVisualEffects vfx, Transform to, Transform other, float time, DriveGunStatus.GunModes mode)
        {
            _aimsightAnimator.SetBool("Lightdriving",true);

            _gunSkeleton.AnimationState.SetAnimation(0, _startLightdriveAnim, false);
            // Queued with delay 0, so the loop starts as soon as the one-shot start animation
            // ends, on the same track.
            _gunSkeleton.AnimationState.AddAnimation(0, _continueLightdriveAnimation, true, 0);
        
            // Kills any tweens from an earlier start or stop. Without this, old and new tweens
            // would fight over the same properties. Intensity and angle share one id, so one Kill
            // stops both.
            DOTween.Kill(_lightsight.name + _id);
            DOTween.Kill(_laserBeam.name + _id);
            DOTween.Kill(_laserBeamStartLight.name + _id);
            DOTween.Kill(_laserBeamEndLight.name + _id);
        
            var focus = DOTween.To(()=> _lightsight.intensity, x=> _lightsight.intensity = x,
                _lightsightFocusIntensity, _focusTime);
            focus.SetId(_lightsight.name + _id);

            var focusAngle = DOTween.To(() => _lightsight.pointLightOuterAngle, x => _lightsight.pointLightOuterAngle = x,
                _lightsightFocusAngle, _focusTime);
            focusAngle.SetId(_lightsight.name + _id);

            // Only one endpoint coroutine may run, or two would write the same LineRenderer
            // positions each frame.
            if (_laserBeamEndPositionCoroutine != null)
            {
                StopCoroutine(_laserBeamEndPositionCoroutine);
            }

            _laserBeamEndPositionCoroutine = StartCoroutine(UpdateLaserBeamCoroutine(other, time, mode));
        
            // Width grows over _laserTimeToReachWidth, while the lights use _focusTime, so the two
            // can finish at different moments.
            var laserWidthStart = DOTween.To(() => _laserBeam.startWidth, x => _laserBeam.startWidth = x,
                _laserMaxWidth, _laserTimeToReachWidth);
            laserWidthStart.SetId(_laserBeam.name + _id);
            var laserWidthEnd = DOTween.To(() => _laserBeam.endWidth, x => _laserBeam.endWidth = x,
                _laserMaxWidth, _laserTimeToReachWidth);
            laserWidthEnd.SetId(_laserBeam.name + _id);
            var startLightIntensityAction = DOTween.To(() => _laserBeamStartLight.intensity, x => _laserBeamStartLight.intensity = x,
                1, _focusTime);
            startLightIntensityAction.SetId(_laserBeamStartLight.name + _id);
            var endLightIntensityAction = DOTween.To(() => _laserBeamEndLight.intensity, x => _laserBeamEndLight.intensity = x,
                1, _focusTime);
            endLightIntensityAction.SetId(_laserBeamEndLight.name + _id);
        
            _laserSparks.Play();
            _laserSmoke.Play();
            _laserAdditionalSmoke.Play();
            _laserBeamEndParticles.Play();
        
            vfx.StartInjectEffect(to,time);
        }

        public void StartEndLightdriveEffects(LightBulletVisualEffects vfx, Transform to)
        {
            vfx.StartEndInjectEffect(to);
        }

        /// <summary>
        /// Ends a drive by reversing StartLightdriveEffects. It plays the stop animation, kills the
        /// start tweens, returns the cone to its cached intensity and angle, shrinks the laser
        /// width and both lights to 0 over _focusTime, and stops the particles. vfx may be null;
        /// only then are its effects skipped.
        /// </summary>
        public void StopLightdriveEffects(LightBulletVisualEffects vfx, bool doesPulse = false, bool doesLeaveTrail = false)
        {
            _gunSkeleton.AnimationState.SetAnimation(0, _stopLightdriveAnim, false);
            
            _aimsightAnimator.SetBool("Lightdriving",false);
            
            DOTween.Kill(_lightsight.name + _id);
            DOTween.Kill(_laserBeam.name + _id);
            DOTween.Kill(_laserBeamStartLight.name + _id);
            DOTween.Kill(_laserBeamEndLight.name + _id);
        
            var focus = DOTween.To(()=> _lightsight.intensity, x=> _lightsight.intensity = x,
                _lightsightOriginalIntensity, _focusTime);
            focus.SetId(_lightsight.name + _id);

            var focusAngle = DOTween.To(() => _lightsight.pointLightOuterAngle, x => _lightsight.pointLightOuterAngle = x,
                _lightsightOriginalAngle, _focusTime);
            focusAngle.SetId(_lightsight.name + _id);

            // Halting the coroutine freezes the beam endpoints where they are while the width
            // tween fades the beam out.
            if (_laserBeamEndPositionCoroutine != null)
            {
                StopCoroutine(_laserBeamEndPositionCoroutine);
            }
        
            var laserWidthStart = DOTween.To(() => _laserBeam.startWidth, x => _laserBeam.startWidth = x,
                0, _focusTime);
            laserWidthStart.SetId(_laserBeam.name + _id);
            var laserWidthEnd = DOTween.To(() => _laserBeam.endWidth, x => _laserBeam.endWidth = x,
                0, _focusTime);
            laserWidthEnd.SetId(_laserBeam.name + _id);
            var startLightIntensityAction = DOTween.To(() => _laserBeamStartLight.intensity, x => _laserBeamStartLight.intensity = x,
                0, _focusTime);
            startLightIntensityAction.SetId(_laserBeamStartLight.name + _id);
            var endLightIntensityAction = DOTween.To(() => _laserBeamEndLight.intensity, x => _laserBeamEndLight.intensity = x,
                0, _focusTime);
            endLightIntensityAction.SetId(_laserBeamEndLight.name + _id);
        
            _laserSparks.Stop();
            _laserSmoke.Stop();
            _laserAdditionalSmoke.Stop();
            _laserBeamEndParticles.Stop();

            if (vfx != null)
            {
                vfx.StopEffects(doesPulse, doesLeaveTrail);
            }
        }

        public void SetSecondHand(CharacterBoneController controller)
        {
            // Hands the gun skeleton and the second-hand bone name to the controller, so a
            // character bone can follow that bone of the gun.
            controller.SetBoneFollower(_gunSkeleton,_secondHandSlot.boneName);
        }

        public void UnsetSecondHand(CharacterBoneController controller)
        {
            controller.UnsetBoneFollower();
        }

        /// <summary>
        /// Flashes the cone narrow and wide when a drive fails. Any flash still running is
        /// replaced. With a cooldown of 0, a second call in the same frame is still refused,
        /// because the elapsed time is 0 and the test is strictly greater.
        /// </summary>
        public void StartFailLightsight()
        {
            if (Time.time - _failSightLastEffectTime > _failSightCooldownEffects)
            {
                if (_failSightTween != null)
                {
                    _failSightTween.Kill();
                }

                // The getter always starts from the cached original angle. Yoyo with 2 × flashes
                // loops turns each flash into one dip and one return. The defaults of 2 flashes
                // and 0.15 s give 4 loops and 0.6 s in total.
                _failSightTween = DOTween.To(()
                        => _lightsightOriginalAngle, x
                        => _lightsight.pointLightOuterAngle = x,
                    _failSightMinAngle, _failSightFlashTime)
                    .SetLoops(2 * _failSightNumberFlashes, LoopType.Yoyo);

                _failSightLastEffectTime = Time.time;
            }
        }
        
        /// <summary>
        /// Returns true only when the shared bullet cooldown has passed and the event was raised.
        /// With the default 1.5 s, a call at t = 10 fires, t = 11 returns false, and t = 11.6 fires
        /// again.
        /// </summary>
        public bool StartFailNoBullet(string characterID)
        {
            if (Time.time - _failBulletLastEffectTime > _failBulletCooldownEffects)
            {
                // Passes this gun's UUID and the given character id to listeners. It fires even
                // when no failure particle system is assigned.
                GameEvents.FailDriveGunNoBullet.Trigger(_id, characterID);
                if (_failBulletParticles != null)
                {
                    _failBulletParticles.Play();
                }

                _failBulletLastEffectTime = Time.time;

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Same cooldown and flow as StartFailNoBullet but raises the with-bullet event. Because
        /// the timestamp is shared, triggering either one blocks the other for the cooldown.
        /// </summary>
        public bool StartFailWithBullet(string characterID)
        {
            if (Time.time - _failBulletLastEffectTime > _failBulletCooldownEffects)
            {
                GameEvents.FailDriveGunWithBullet.Trigger(_id, characterID);
                if (_failBulletParticles != null)
                {
                    _failBulletParticles.Play();
                }

                _failBulletLastEffectTime = Time.time;

                return true;
            }

            return false;
        }
        //------------------------------------AIMSIGHT---------------------------

        public void SetAimsightEffect(Vector3 position,AnimationConstants.AimsightStatus status)
        {
            // Position is applied and saved on every call; the animator bools below are rewritten
            // only when the status changes. A status matching none of the branches, such as None,
            // is still stored but leaves the bools untouched.
            _aimsightAnimator.transform.position = position;
            _savedPosition                       = position;
            if (_lastStatus != status)
            {
                _lastStatus = status;
                if (status == AnimationConstants.AimsightStatus.Invisible)
                {
                    _aimsightAnimator.SetBool("Visible", false);
                    _aimsightAnimator.SetBool("LockEnemy", false);
                    _aimsightAnimator.SetBool("LockLight", false);
                    _aimsightAnimator.SetBool("LockMachinery", false);
                }
                else if (status == AnimationConstants.AimsightStatus.Unlocked)
                {
                    _aimsightAnimator.SetBool("Visible", true);
                    _aimsightAnimator.SetBool("LockEnemy", false);
                    _aimsightAnimator.SetBool("LockLight", false);
                    _aimsightAnimator.SetBool("LockMachinery", false);
                }
                else if (status == AnimationConstants.AimsightStatus.EnemyLocked)
                {
                    _aimsightAnimator.SetBool("Visible", true);
                    _aimsightAnimator.SetBool("LockEnemy", true);
                    _aimsightAnimator.SetBool("LockLight", false);
                    _aimsightAnimator.SetBool("LockMachinery", false);
                }
                else if (status == AnimationConstants.AimsightStatus.LightLocked)
                {
                    _aimsightAnimator.SetBool("Visible", true);
                    _aimsightAnimator.SetBool("LockEnemy", false);
                    _aimsightAnimator.SetBool("LockLight", true);
                    _aimsightAnimator.SetBool("LockMachinery", false);
                }
                else if (status == AnimationConstants.AimsightStatus.MachineryLocked)
                {
                    _aimsightAnimator.SetBool("Visible", true);
                    _aimsightAnimator.SetBool("LockEnemy", false);
                    _aimsightAnimator.SetBool("LockLight", false);
                    _aimsightAnimator.SetBool("LockMachinery", true);
                }
            }
        }

        public void SetAimsightSavedPosition()
        {
            // Moves the aimsight back to the position saved by the last SetAimsightEffect call.
            _aimsightAnimator.transform.position = _savedPosition;
        }
        
        /// <summary>
        /// Moves the beam endpoints in the laser's local space for timer seconds, reading
        /// other.position each frame so the beam follows a moving target. When timer is 0 or less,
        /// only the starting positions are set. After the loop the endpoints stay where they were
        /// last put.
        /// </summary>
        private IEnumerator UpdateLaserBeamCoroutine(Transform other, float timer, DriveGunStatus.GunModes mode)
        {
            // One instance is reused for every yield, so no new wait object is made per frame.
            var w                       = new WaitForEndOfFrame();
            var transitionTime          = 0f;
            // Absorb draws the beam from the target back toward the gun. The start point and start
            // light sit on the target, and the end starts there too, then slides to the local
            // origin over _laserTimeToReachPosition.
            if (mode.Equals(DriveGunStatus.GunModes.Absorb))
            {
                foreach (var material in _laserBeam.materials)
                {
                    material.SetVector(MaterialsNames.LASERBEAM_SCROLL_DIRECTION,
                        new Vector4(-1f, 0, 0, 0));
                }

                //Start position
                _laserBeam.SetPosition(0, _laserBeam.transform.InverseTransformPoint(other.position));
                _laserBeam.SetPosition(1,  _laserBeam.transform.InverseTransformPoint(other.position));

                _laserBeamStartLight.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position);
                _laserBeamEndLight.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position);
                _laserBeamEndParticles.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position);
                _laserBeamEndParticles.transform.localRotation = Quaternion.Euler(new Vector3(
                    0,0,0));
                //Update position
                while (transitionTime < timer)
                {
                    _laserBeam.SetPosition(0, _laserBeam.transform.InverseTransformPoint(other.position));
                    _laserBeamStartLight.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position);
                    // Factor = clamp(T - t, 0, T) / T. With T = 0.5, it is 1 at t = 0, 0.5 at t =
                    // 0.25, and 0 from t = 0.5 on, where the end reaches the gun.
                    _laserBeam.SetPosition(1,  _laserBeam.transform.InverseTransformPoint(other.position) *
                                               Mathf.Clamp(_laserTimeToReachPosition - transitionTime, 0, _laserTimeToReachPosition)
                                               / _laserTimeToReachPosition);
                    _laserBeamEndLight.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position) *
                                                                  Mathf.Clamp(_laserTimeToReachPosition - transitionTime,0,_laserTimeToReachPosition)
                                                                  / _laserTimeToReachPosition;
                    _laserBeamEndParticles.transform.localPosition = _laserBeam.transform.InverseTransformPoint(other.position) *
                                                                  Mathf.Clamp(_laserTimeToReachPosition - transitionTime,0,_laserTimeToReachPosition)
                                                                  / _laserTimeToReachPosition;
                    transitionTime         += Time.deltaTime;
                    yield return w;
                }
            }
            else
            {
                foreach (var material in _laserBeam.materials)
                {
                    material.SetVector(MaterialsNames.LASERBEAM_SCROLL_DIRECTION, new Vector4(
                        -1f, 0, 0, 0));
                }

                //Start position
                _laserBeam.SetPosition(0, Vector3.zero);
                _laserBeam.SetPosition(1, Vector3.zero);
                _laserBeamStartLight.transform.localPosition =  Vector3.zero;
                _laserBeamEndLight.transform.localPosition =  Vector3.zero;
                _laserBeamEndParticles.transform.localPosition =  Vector3.zero;
                _laserBeamEndParticles.transform.localRotation = Quaternion.Euler(new Vector3(
                0,0,180));
                //Update position
                while (transitionTime < timer)
                {
                    _laserBeam.SetPosition(0, Vector3.zero);
                    // Factor = clamp(t, 0, T) / T, the mirror of Absorb. With T = 0.5, the end is
                    // halfway to the target at t = 0.25 and on it from t = 0.5. The start light is
                    // not moved in this branch.
                    _laserBeam.SetPosition(1, _laserBeam.transform.InverseTransformPoint(other.position) *  Mathf.Clamp(transitionTime,0,_laserTimeToReachPosition) / _laserTimeToReachPosition);
                    _laserBeamEndLight.transform.localPosition =  _laserBeam.transform.InverseTransformPoint(other.position) *  Mathf.Clamp(transitionTime,0,_laserTimeToReachPosition) / _laserTimeToReachPosition;
                    _laserBeamEndParticles.transform.localPosition = _laserBeam.transform.InverseTransformPoint(other.position) * Mathf.Clamp(transitionTime,0,_laserTimeToReachPosition) / _laserTimeToReachPosition;
                    transitionTime         += Time.deltaTime;
                    yield return w;
                }
            }
        }
    
        public void SetEquipmentGraphics(bool active)
        {
            // Toggles only the skeleton component; lights, laser and aimsight are not affected.
            _gunSkeleton.enabled = active;
        }

        public void SetAimAnimationWeakLight(bool isWeakLight)
        {
            _aimsightAnimator.SetBool("WeakLight", isWeakLight);
            // The value is mirrored in a field so GetAimAnimationWeakLight can return it without
            // reading back from the Animator.
            _aimsightWeakLightValue = isWeakLight;
        }

        public bool GetAimAnimationWeakLight()
        {
            return _aimsightWeakLightValue;
        }
    }
}
