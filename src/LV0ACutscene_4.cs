/*
 * Scripts the prologue finale through five public entry points, each starting one coroutine: an
 * energy build-up tween, the aftermath where I0b is disarmed and the camera shakes, the revive,
 * the main-title hold and the level finish. Each coroutine that drives I0b looks it up through
 * LevelManager at that moment. AftermathCoroutine and StartMainTitlesSequence share
 * _mainTitleStarted: camera impulses repeat every half second until StartMainTitlesSequence sets
 * it. The animation requests are fixed fields reused each time they are queued.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class LV0ACutscene_4 : MonoBehaviour
    {
        #region FIELDS AND PROPERTIES
        [SerializeField] private Collider2D _machineryCollider;
        [SerializeField] private Transform _aftermathTransform;

        [SerializeField] private float _pureLightForceFieldMaxIntensity = 0.2f;
        [SerializeField] private float _pureLightForceFieldTime = 5f;
        [SerializeField] private AnimationCurve _pureLightForceFieldCurve = new AnimationCurve();

        [Space]
        [SerializeField] private List<Transform> _darkLightNodes = new List<Transform>();
        /// <summary>
        /// Step n of the node climb starts at n times the sum of these two values; with 0.2 and
        /// 0.5, steps start at 0, 0.7 and 1.4 s.
        /// </summary>
        [SerializeField] private float _darkLightMovementTime = 0.2f;
        [SerializeField] private float _darkLightMovementDelay = 0.5f;
        [SerializeField] private AnimationCurve _darkLightMovementCurve = new AnimationCurve();

        [Space]
        [SerializeField] private float _cameraImpulseAmplitude = 10f;
        [SerializeField] private float _cameraImpulseFrequency = 10f;

        [SerializeField] private Spine.Unity.AnimationReferenceAsset _wakingUpAnimation;
        [Space]
        [SerializeField] private ParticleSystemForceField _pureLightForceField;

        /// <summary>
        /// Serialized but hidden in the inspector; StartMainTitlesSequence sets it and the
        /// aftermath loop polls it to stop the camera impulses.
        /// </summary>
        [SerializeField, HideInInspector] private bool _mainTitleStarted;

        private AnimationStructs.AnimationRequest _trembleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.RollingDownSlope, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _deathAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FallDeathIdle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _limpingAwakensStartAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LimpingAwakens, true, 0f, 1f, 0.2f, 0.01f, false, false);
        private AnimationStructs.AnimationRequest _limpingAwakensAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LimpingAwakens, false, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _limpingIdleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.CurveBasedWalkIdle, true, 0f, 1f, 0.2f, 1f, true, false);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true);

        #endregion FIELDS AND PROPERTIES

        #region PUBLIC INTERFACE
        public void StartEvbeLia()
        {
            StartCoroutine(EvbeLiaCoroutine());
        }

        public void StartAftermath()
        {
            StartCoroutine(AftermathCoroutine());
        }

        public void ReviveI0b()
        {
            StartCoroutine(ReviveI0bCoroutine());
        }

        public void StartMainTitlesSequence()
        {
            _mainTitleStarted = true;
            StartCoroutine(MainTitlesCoroutine());
        }

        public void LoadNextLevel()
        {
            StartCoroutine(LoadNextLevelCoroutine());
        }
        #endregion PUBLIC INTERFACE

        #region COROUTINES
        private IEnumerator EvbeLiaCoroutine()
        {
            var _i0b = LevelManager.Instance.PlayerInstance.GetComponent<Character>();

            UIEvents.CutsceneStart.Trigger();

            _machineryCollider.enabled = false;

            Sequence _sequence = DOTween.Sequence();
            _sequence.Insert(0,
                DOTween.To(() => 0, x => _pureLightForceField.gravity = x, _pureLightForceFieldMaxIntensity, _pureLightForceFieldTime).SetEase(_pureLightForceFieldCurve));

            // At step i, every node after index i is activated and tweened to local Y (i + 1) *
            // 0.3, so node k climbs k times to end at k * 0.3. With three nodes, nodes 1 and 2 go
            // to 0.3 at step 0 and node 2 goes to 0.6 at step 1; node 0 is neither moved nor
            // activated here.
            for (int i = 0; i < _darkLightNodes.Count - 1; i++)
            {
                for (int j = i + 1; j < _darkLightNodes.Count; j++)
                {
                    // A per-iteration copy, so each callback activates its own node instead of
                    // reading the shared loop variable later.
                    int k = j;
                    _sequence.InsertCallback(i * (_darkLightMovementDelay + _darkLightMovementTime), () => _darkLightNodes[k].gameObject.SetActive(true));

                    _sequence.Insert(i * (_darkLightMovementDelay + _darkLightMovementTime),
                        _darkLightNodes[k].DOLocalMoveY((i + 1) * 0.3f, _darkLightMovementTime).SetEase(_darkLightMovementCurve));
                }
            }
            _sequence.Play();

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.AlternativeFire, InputStatus.VibrationPriority.High, 13);

            yield return null;
        }

        private IEnumerator AftermathCoroutine()
        {
            // Cached so the impulse loop reuses one wait object.
            var _waitHalfSecond = new WaitForSeconds(0.5f);

            var i0b = LevelManager.Instance.PlayerInstance.GetComponent<Character>();

            InputDeviceManager.Instance.HideCursorForCutscene();
            LevelManager.Instance.SetPlayerControl(false);

            i0b.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // Slides I0b to the aftermath mark's X over 0.2 s while its equipment and animations
            // are cleared.
            i0b.transform.DOMoveX(_aftermathTransform.position.x, 0.2f);

            i0b.GetComponent<EquipmentAbility>().RemoveEquipment();
            i0b.GetComponent<MainCharacterAnimationControllerV2>().ResetAnimations();

            // One frame passes after the animation reset before layer 7 gets the awakening start
            // request.
            yield return new WaitForEndOfFrame();

            i0b.NextAnimationDictionary[7].Clear();
            i0b.NextAnimationDictionary[7].Add(_limpingAwakensStartAnimationRequest);

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.High);

            // Repeats a camera impulse every half second and ends only once
            // StartMainTitlesSequence has set the flag.
            while (!_mainTitleStarted)
            {
                CameraManager.Instance.PlayImpulse(_cameraImpulseAmplitude, _cameraImpulseFrequency, null);
                yield return _waitHalfSecond;
            }

            yield return null;
        }

        private IEnumerator ReviveI0bCoroutine()
        {
            Character i0b = LevelManager.Instance.PlayerInstance.GetComponent<Character>();

            // Queues the awakening, then the limping idle, then Empty on layer 7 as one chain.
            i0b.NextAnimationDictionary[7].Clear();
            i0b.NextAnimationDictionary[7].Add(_limpingAwakensAnimationRequest);
            i0b.NextAnimationDictionary[7].Add(_limpingIdleAnimationRequest);
            i0b.NextAnimationDictionary[7].Add(_emptyAnimationRequest);

            // Control returns 0.4 s after the waking clip's length, for example 2.4 s for a 2 s
            // clip.
            yield return new WaitForSeconds(_wakingUpAnimation.Animation.Duration + 0.4f);

            LevelManager.Instance.SetPlayerControl(true);

            yield return null;
        }

        private IEnumerator MainTitlesCoroutine()
        {
            var i0b = LevelManager.Instance.PlayerInstance.GetComponent<Character>();

            // Control is taken away again and layer 0 holds the limping idle; vibration is reset
            // after the constant wave the aftermath started.
            LevelManager.Instance.SetPlayerControl(false);
            i0b.NextAnimationDictionary[0].Clear();
            i0b.NextAnimationDictionary[0].Add(_limpingIdleAnimationRequest);

            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            yield return null;
        }

        private IEnumerator LoadNextLevelCoroutine()
        {
            UIEvents.CutsceneEnd.Trigger();
            // The achievement check fires one second after FinishLevel is called with 3 s.
            GameManager.Instance.FinishLevel(3f);
            yield return new WaitForSeconds(1f);

            AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CompletePrologue);

            yield return null;
        }
        #endregion COROUTINES
    }
}
