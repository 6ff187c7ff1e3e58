/*
 * Animates a symmetric barrier made of a central body and nine paired parts per side, opening it
 * through five chained DOTween stages while the emitter light flashes and then fades. Awake
 * records each part's local position and Euler rotation so that ResetPosition can put them back.
 * OpenBarrier starts Step1, whose sequence calls Step2 on completion, and so on up to Step5;
 * ManageLight runs alongside on its own timeline. Targets are given once for the _dx parts and
 * mirrored for the _sx parts by FlipPosition and FlipRotation, except where a separate _sx value
 * exists. Every top-level sequence carries one shared ID, which ResetPosition and InstantOpen use
 * to kill whatever is still running before they snap the parts to the start or end pose.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.Experimental.Rendering.Universal;


namespace SelveRa.EvbeLia {
    /// <summary>
    /// Awake must run before ResetPosition, because the restore dictionaries are filled only there;
    /// OpenBarrier and InstantOpen do not read them.
    /// </summary>
    public class GiantBarrierEmitter : MonoBehaviour {
        #region Private Serialized Fields

        /// <summary>
        /// Moved only in Step5, where it slides to _step5CentralBodyPosition; its rotation is
        /// recorded and restored but never animated.
        /// </summary>
        [SerializeField] private Transform _centralBody;

        // LEFT SIDE

        [Header("Left side")]
        [SerializeField] private Transform _sx1;
        /// <summary>
        /// Only parts 1, 3, 4, 6, 7 and 8 on each side have a particle system. RandomPlayDirty may
        /// start each one when that part's rotation tween starts, and ResetPosition stops it.
        /// </summary>
        [SerializeField] private ParticleSystem _sx1Particles;
        [SerializeField] private Transform _sx2;
        [SerializeField] private Transform _sx3;
        [SerializeField] private ParticleSystem _sx3Particles;
        [SerializeField] private Transform _sx4;
        [SerializeField] private ParticleSystem _sx4Particles;
        [SerializeField] private Transform _sx5;
        [SerializeField] private Transform _sx6;
        [SerializeField] private ParticleSystem _sx6Particles;
        [SerializeField] private Transform _sx7;
        [SerializeField] private ParticleSystem _sx7Particles;
        [SerializeField] private Transform _sx8;
        [SerializeField] private ParticleSystem _sx8Particles;
        [SerializeField] private Transform _sx9;

        // RIGHT SIDE

        [Header("Right side")]
        [SerializeField] private Transform _dx1;
        /// <summary>
        /// Right-side parts receive the target values below as written; the matching _sx part
        /// usually gets the mirrored value.
        /// </summary>
        [SerializeField] private ParticleSystem _dx1Particles;
        [SerializeField] private Transform _dx2;
        [SerializeField] private Transform _dx3;
        [SerializeField] private ParticleSystem _dx3Particles;
        [SerializeField] private Transform _dx4;
        [SerializeField] private ParticleSystem _dx4Particles;
        [SerializeField] private Transform _dx5;
        [SerializeField] private Transform _dx6;
        [SerializeField] private ParticleSystem _dx6Particles;
        [SerializeField] private Transform _dx7;
        [SerializeField] private ParticleSystem _dx7Particles;
        [SerializeField] private Transform _dx8;
        [SerializeField] private ParticleSystem _dx8Particles;
        [SerializeField] private Transform _dx9;

        // Light
        [Header("Emitter light")]
        [SerializeField, Tooltip("The light in CenterPortalEmitterTop game object.")] private Light2D _lightEmitter;
        /// <summary>
        /// Its alpha is faded together with the light intensity in ManageLight and set back to 1 in
        /// ResetPosition.
        /// </summary>
        [SerializeField, Tooltip("The sprite of the lens flare.")] private SpriteRenderer _lensFlare;
        [SerializeField, Range(0.0f, 30.0f), Tooltip("The time to turn off the light.")] private float _switchLightTime = 6.0f;
        /// <summary>
        /// Ease for the final switch-off tween, which starts at _switchLightDelay and lasts
        /// _switchLightTime.
        /// </summary>
        [SerializeField, Tooltip("The switch curve of the light.")] private AnimationCurve _lightEmitterCurve = new AnimationCurve();

        /// <summary>
        /// With the defaults, the flashes end at 1.5 s (see ManageLight) and the switch-off runs
        /// from 8 s to 14 s after OpenBarrier.
        /// </summary>
        [SerializeField, Range(0.0f, 30.0f), Tooltip("The delay to turn off the light (Used to not overlap the switch off animation and the flashes).")] private float _switchLightDelay = 8.0f;

        [Space]
        [SerializeField, Range(0, 10), Tooltip("The number of flashes.")] private int _numberLightFlashes = 3;
        /// <summary>
        /// Each flash is a down-and-up pair of half-flash tweens, so one whole flash lasts this
        /// long.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f), Tooltip("The duration of a flash.")] private float _lightFlashTime = 0.5f;
        [SerializeField, Tooltip("The switch curve of flash.")] private AnimationCurve _lightFlashCurve = new AnimationCurve();


        /// <summary>
        /// Started when Step5's sequence starts and stopped in ResetPosition; unlike the part
        /// particles, it is never left to chance.
        /// </summary>
        [SerializeField] private ParticleSystem _smokeParticle;

        /// <summary>
        /// Durations of the five chained steps. Each step begins only when the previous one
        /// completes, so with the defaults the barrier opens over 3 + 5 + 3 + 5 + 5 = 21 seconds.
        /// </summary>
        [Header("Times")]

        [SerializeField, Range(0.0f, 10.0f)] private float _timeStep1 = 3f;
        [SerializeField, Range(0.0f, 10.0f)] private float _timeStep2 = 5f;
        [SerializeField, Range(0.0f, 10.0f)] private float _timeStep3 = 3f;
        [SerializeField, Range(0.0f, 10.0f)] private float _timeStep4 = 5f;
        [SerializeField, Range(0.0f, 10.0f)] private float _timeStep5 = 5f;

        [Header("Step 1")]
        [SerializeField] private Vector3 _step1Part1DXPosition = new Vector3(-6.42f, 6.64f, 0f);
        [SerializeField] private Vector3 _step1Part1DXRotation = new Vector3(0f, 0f, 3.27f);
        [SerializeField] private Vector3 _step1Part3DXPosition = new Vector3(-2.62f, -0.08f, 0);
        [SerializeField] private Vector3 _step1Part3DXRotation = new Vector3(0, 0, -8.71f);

        [Header("Step 2")]
        [SerializeField] private Vector3 _step2Part2DXPosition = new Vector3(-2.38f, 2.58f, 0f);
        [SerializeField] private Vector3 _step2Part2DXRotation = new Vector3(0, 0, -12.55f);

        /// <summary>
        /// Parts 6 and 7 are only rotated, never moved, both in Step2 and in InstantOpen.
        /// </summary>
        [SerializeField] private Vector3 _step2Part6DXRotation = new Vector3(0f, 0f, -53);
        [SerializeField] private Vector3 _step2Part7DXRotation = new Vector3(0, 0, -75.5f);

        [Header("Step 3")]
        [SerializeField] private Vector3 _step3Part5DXPosition1 = new Vector3(-1, 3.25f, 0);
        /// <summary>
        /// Used unflipped for _sx5, as are _step3Part5SXPosition2 and _step3Part5SXRotation below.
        /// Part 5 has separate values per side instead of a mirrored one.
        /// </summary>
        [SerializeField] private Vector3 _step3Part5LXPosition1 = new Vector3(0.889f, 3.28f, 0);
        [SerializeField] private Vector3 _step3Part5DXPosition2 = new Vector3(0.32f, 3.17f, 0f);
        [SerializeField] private Vector3 _step3Part5SXPosition2 = new Vector3(-0.38f, 3.2f, 0);
        [SerializeField] private Vector3 _step3Part5SXRotation = new Vector3(0f, 0f, 0.6f);

        [SerializeField] private Vector3 _step3Part4DXPosition = new Vector3(2.35f, 2.32f, 0);
        [SerializeField] private Vector3 _step3Part4DXRotation = new Vector3(0f, 0f, -73.4f);
        /// <summary>
        /// Applied to _sx4 as is, instead of flipping _step3Part4DXRotation, which would give 73.4
        /// rather than 73.5.
        /// </summary>
        [SerializeField] private Vector3 _step3Part4SXRotation = new Vector3(0f, 0f, 73.5f);

        [Header("Step 4")]
        [SerializeField] private Vector3 _step4Part9RXRotation = new Vector3(0f, 0f, -34);
        /// <summary>
        /// Part 9 is rotated twice: to this value in Step4 and then further to _step5Part9Rotation
        /// in Step5. InstantOpen uses only the second.
        /// </summary>
        [SerializeField] private Vector3 _step4Part8RXRotation = new Vector3(0f, 0f, -20.2f);

        [Header("Step 5")]
        [SerializeField] private Vector3 _step5Part9Rotation = new Vector3(0, 0, -124f);
        /// <summary>
        /// End values for Step5; InstantOpen places part 9 and the central body here directly.
        /// </summary>
        [SerializeField] private Vector3 _step5CentralBodyPosition = new Vector3(0.08f, -7.7f, 0);

        /// <summary>
        /// The chance that a part's dust particles play when its rotation starts. It is compared
        /// with a uniform roll in [0, 1], so 0.2 plays on about one start in five and a value of 1
        /// or more plays every time.
        /// </summary>
        [Header("Others")]
        [SerializeField] private float _probabilityDirty = 0.2f;

        #endregion

        /// <summary>
        /// Keyed by Transform, so each serialized part must be a different object. Values are
        /// stored as Vector2, so only x and y are kept, and restoring gives z = 0 through the
        /// implicit Vector2-to-Vector3 conversion.
        /// </summary>
        private Dictionary<Transform, Vector2> _initialPositions;
        /// <summary>
        /// Euler angles per part, turned back into quaternions with Quaternion.Euler when restored.
        /// </summary>
        private Dictionary<Transform, Vector3> _initialRotations;

        /// <summary>
        /// Set on every top-level sequence and on ManageLight's light tweens, so a single
        /// TweensById lookup finds them for killing.
        /// </summary>
        private const int _SEQUENCE_ID = 67;

        /// <summary>
        /// Reads the poses set in the scene before any animation runs. An unassigned part makes
        /// Awake throw when its localPosition is read. Two fields referencing the same Transform
        /// make Add throw on the duplicate key. In either case the later entries are not recorded.
        /// </summary>
        private void Awake() {
            _initialPositions = new Dictionary<Transform, Vector2>();
            _initialRotations = new Dictionary<Transform, Vector3>();

            _initialPositions.Add(this._centralBody, this._centralBody.localPosition);

            _initialPositions.Add(this._sx1, this._sx1.localPosition);
            _initialPositions.Add(this._sx2, this._sx2.localPosition);
            _initialPositions.Add(this._sx3, this._sx3.localPosition);
            _initialPositions.Add(this._sx4, this._sx4.localPosition);
            _initialPositions.Add(this._sx5, this._sx5.localPosition);
            _initialPositions.Add(this._sx6, this._sx6.localPosition);
            _initialPositions.Add(this._sx7, this._sx7.localPosition);
            _initialPositions.Add(this._sx8, this._sx8.localPosition);
            _initialPositions.Add(this._sx9, this._sx9.localPosition);

            _initialPositions.Add(this._dx1, this._dx1.localPosition);
            _initialPositions.Add(this._dx2, this._dx2.localPosition);
            _initialPositions.Add(this._dx3, this._dx3.localPosition);
            _initialPositions.Add(this._dx4, this._dx4.localPosition);
            _initialPositions.Add(this._dx5, this._dx5.localPosition);
            _initialPositions.Add(this._dx6, this._dx6.localPosition);
            _initialPositions.Add(this._dx7, this._dx7.localPosition);
            _initialPositions.Add(this._dx8, this._dx8.localPosition);
            _initialPositions.Add(this._dx9, this._dx9.localPosition);


            _initialRotations.Add(this._centralBody, this._centralBody.localRotation.eulerAngles);

            _initialRotations.Add(this._sx1, this._sx1.localRotation.eulerAngles);
            _initialRotations.Add(this._sx2, this._sx2.localRotation.eulerAngles);
            _initialRotations.Add(this._sx3, this._sx3.localRotation.eulerAngles);
            _initialRotations.Add(this._sx4, this._sx4.localRotation.eulerAngles);
            _initialRotations.Add(this._sx5, this._sx5.localRotation.eulerAngles);
            _initialRotations.Add(this._sx6, this._sx6.localRotation.eulerAngles);
            _initialRotations.Add(this._sx7, this._sx7.localRotation.eulerAngles);
            _initialRotations.Add(this._sx8, this._sx8.localRotation.eulerAngles);
            _initialRotations.Add(this._sx9, this._sx9.localRotation.eulerAngles);

            _initialRotations.Add(this._dx1, this._dx1.localRotation.eulerAngles);
            _initialRotations.Add(this._dx2, this._dx2.localRotation.eulerAngles);
            _initialRotations.Add(this._dx3, this._dx3.localRotation.eulerAngles);
            _initialRotations.Add(this._dx4, this._dx4.localRotation.eulerAngles);
            _initialRotations.Add(this._dx5, this._dx5.localRotation.eulerAngles);
            _initialRotations.Add(this._dx6, this._dx6.localRotation.eulerAngles);
            _initialRotations.Add(this._dx7, this._dx7.localRotation.eulerAngles);
            _initialRotations.Add(this._dx8, this._dx8.localRotation.eulerAngles);
            _initialRotations.Add(this._dx9, this._dx9.localRotation.eulerAngles);
        }

        /// <summary>
        /// Returns the barrier to the pose recorded in Awake and restores the light, flare and
        /// particles, so OpenBarrier can be played again from the start.
        /// </summary>
        public void ResetPosition() {
            // TweensById returns null when nothing carries the ID, hence the check. Kill without
            // completing skips OnComplete, so a running chain does not go on to build the next
            // step.
            if(DOTween.TweensById(_SEQUENCE_ID) != null)
                foreach(var tween in DOTween.TweensById(_SEQUENCE_ID)) {
                    tween.Kill();
                }

            this._centralBody.localPosition = _initialPositions[this._centralBody];

            this._sx1.localPosition = _initialPositions[this._sx1];
            this._sx2.localPosition = _initialPositions[this._sx2];
            this._sx3.localPosition = _initialPositions[this._sx3];
            this._sx4.localPosition = _initialPositions[this._sx4];
            this._sx5.localPosition = _initialPositions[this._sx5];
            this._sx6.localPosition = _initialPositions[this._sx6];
            this._sx7.localPosition = _initialPositions[this._sx7];
            this._sx8.localPosition = _initialPositions[this._sx8];
            this._sx9.localPosition = _initialPositions[this._sx9];

            this._dx1.localPosition = _initialPositions[this._dx1];
            this._dx2.localPosition = _initialPositions[this._dx2];
            this._dx3.localPosition = _initialPositions[this._dx3];
            this._dx4.localPosition = _initialPositions[this._dx4];
            this._dx5.localPosition = _initialPositions[this._dx5];
            this._dx6.localPosition = _initialPositions[this._dx6];
            this._dx7.localPosition = _initialPositions[this._dx7];
            this._dx8.localPosition = _initialPositions[this._dx8];
            this._dx9.localPosition = _initialPositions[this._dx9];

            this._centralBody.localRotation = Quaternion.Euler(_initialRotations[this._centralBody]);

            this._sx1.localRotation = Quaternion.Euler(_initialRotations[this._sx1]);
            this._sx2.localRotation = Quaternion.Euler(_initialRotations[this._sx2]);
            this._sx3.localRotation = Quaternion.Euler(_initialRotations[this._sx3]);
            this._sx4.localRotation = Quaternion.Euler(_initialRotations[this._sx4]);
            this._sx5.localRotation = Quaternion.Euler(_initialRotations[this._sx5]);
            this._sx6.localRotation = Quaternion.Euler(_initialRotations[this._sx6]);
            this._sx7.localRotation = Quaternion.Euler(_initialRotations[this._sx7]);
            this._sx8.localRotation = Quaternion.Euler(_initialRotations[this._sx8]);
            this._sx9.localRotation = Quaternion.Euler(_initialRotations[this._sx9]);

            this._dx1.localRotation = Quaternion.Euler(_initialRotations[this._dx1]);
            this._dx2.localRotation = Quaternion.Euler(_initialRotations[this._dx2]);
            this._dx3.localRotation = Quaternion.Euler(_initialRotations[this._dx3]);
            this._dx4.localRotation = Quaternion.Euler(_initialRotations[this._dx4]);
            this._dx5.localRotation = Quaternion.Euler(_initialRotations[this._dx5]);
            this._dx6.localRotation = Quaternion.Euler(_initialRotations[this._dx6]);
            this._dx7.localRotation = Quaternion.Euler(_initialRotations[this._dx7]);
            this._dx8.localRotation = Quaternion.Euler(_initialRotations[this._dx8]);
            this._dx9.localRotation = Quaternion.Euler(_initialRotations[this._dx9]);

            // Intensity is set to 1, not to a recorded value. Only the flare's alpha is reset; its
            // RGB is kept.
            _lightEmitter.intensity = 1f;
            _lensFlare.color = new Color(_lensFlare.color.r, _lensFlare.color.g, _lensFlare.color.b, 1f);

            // Stop() with no argument stops emitting but lets particles already alive finish their
            // lifetime.
            this._dx1Particles.Stop();
            this._dx3Particles.Stop();
            this._dx4Particles.Stop();
            this._dx6Particles.Stop();
            this._dx7Particles.Stop();
            this._dx8Particles.Stop();

            this._sx1Particles.Stop();
            this._sx3Particles.Stop();
            this._sx4Particles.Stop();
            this._sx6Particles.Stop();
            this._sx7Particles.Stop();
            this._sx8Particles.Stop();

            this._smokeParticle.Stop();
        }

        /// <summary>
        /// Starts the step chain and the light timeline at the same moment. They run independently,
        /// so the light's timing does not depend on the step durations.
        /// </summary>
        public void OpenBarrier() {
            Step1();
            ManageLight();
            // Vibration is restarted at each of Step2 to Step4 and cleared in Step5.
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, 0.5f, 1);
        }

        /// <summary>
        /// Moves and rotates parts 1 and 3 on both sides at once. Both inner sequences are inserted
        /// at time 0, so the step lasts _timeStep1 (3 s by default).
        /// </summary>
        private void Step1() {
            var sequenceStep1Left = DOTween.Sequence();
            var sequenceStep1Right = DOTween.Sequence();
            var step1 = DOTween.Sequence();

            sequenceStep1Left.Insert(0, this._dx1.DOLocalMove(this._step1Part1DXPosition, _timeStep1));
            sequenceStep1Left.Insert(0, this._sx1.DOLocalMove(FlipPosition(this._step1Part1DXPosition), _timeStep1));

            // OnStart fires when the rotation tween starts, so RandomPlayDirty rolls once per
            // part.
            sequenceStep1Left.Insert(0, this._dx1.DOLocalRotate(this._step1Part1DXRotation, _timeStep1).OnStart(() => RandomPlayDirty(_dx1Particles)));
            sequenceStep1Left.Insert(0, this._sx1.DOLocalRotate(FlipRotation(this._step1Part1DXRotation), _timeStep1).OnStart(() => RandomPlayDirty(_sx1Particles)));

            sequenceStep1Right.Insert(0, this._dx3.DOLocalMove(this._step1Part3DXPosition, _timeStep1));
            sequenceStep1Right.Insert(0, this._sx3.DOLocalMove(FlipPosition(this._step1Part3DXPosition), _timeStep1));

            sequenceStep1Right.Insert(0, this._dx3.DOLocalRotate(this._step1Part3DXRotation, _timeStep1).OnStart(() => RandomPlayDirty(_dx3Particles)));
            sequenceStep1Right.Insert(0, this._sx3.DOLocalRotate(FlipRotation(this._step1Part3DXRotation), _timeStep1).OnStart(() => RandomPlayDirty(_sx3Particles)));

            step1.Insert(0, sequenceStep1Left);
            step1.Insert(0, sequenceStep1Right);

            // Step2 is built only once this step ends, so its tweens start from wherever these
            // ones left the parts.
            step1.OnComplete(Step2);

            // Only the outer sequence gets the ID; the nested sequences and tweens are controlled
            // through it.
            step1.SetId(_SEQUENCE_ID);
            step1.Play();
        }

        /// <summary>
        /// Second stage, covering parts 2, 6 and 7 on both sides. All of them start at 0, so the
        /// step lasts _timeStep2 (5 s by default).
        /// </summary>
        private void Step2() {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, 1f, 1);
            var sequenceStep2 = DOTween.Sequence();
            var sequenceStep3_1 = DOTween.Sequence();

            var sequenceStep4_1 = DOTween.Sequence();

            var step2 = DOTween.Sequence();

            sequenceStep2.Insert(0, this._dx2.DOLocalMove(this._step2Part2DXPosition, _timeStep2));
            // The rotation takes half the step, 2.5 s with the defaults, while the move takes the
            // full 5 s.
            sequenceStep2.Insert(0, this._dx2.DOLocalRotate(this._step2Part2DXRotation, _timeStep2 / 2));

            sequenceStep2.Insert(0, this._sx2.DOLocalMove(FlipPosition(this._step2Part2DXPosition), _timeStep2));
            sequenceStep2.Insert(0, this._sx2.DOLocalRotate(FlipRotation(this._step2Part2DXRotation), _timeStep2 / 2));

            // Parts 6 and 7 only rotate, and their dust particles are rolled for at the start of
            // the rotation.
            sequenceStep3_1.Insert(0, this._dx6.DOLocalRotate(_step2Part6DXRotation, _timeStep2).OnStart(() => RandomPlayDirty(_dx6Particles)));

            sequenceStep3_1.Insert(0, this._sx6.DOLocalRotate(FlipRotation(_step2Part6DXRotation), _timeStep2).OnStart(() => RandomPlayDirty(_sx6Particles)));

            sequenceStep4_1.Insert(0, this._dx7.DOLocalRotate(_step2Part7DXRotation, _timeStep2).OnStart(() => RandomPlayDirty(_dx7Particles)));

            sequenceStep4_1.Insert(0, this._sx7.DOLocalRotate(FlipRotation(_step2Part7DXRotation), _timeStep2).OnStart(() => RandomPlayDirty(_sx7Particles)));



            // All three sub-sequences start at 0 and run side by side.
            step2.Insert(0, sequenceStep2);
            step2.Insert(0, sequenceStep3_1);
            step2.Insert(0, sequenceStep4_1);

            step2.OnComplete(Step3);

            step2.SetId(_SEQUENCE_ID);
            step2.Play();
        }

        /// <summary>
        /// Third stage: part 5 moves in two legs, then part 4 swings. With _timeStep3 = 3 the legs
        /// run from 0 to 0.75 s and from 0.75 to 1.5 s, so step3_1 lasts 1.5 s.
        /// </summary>
        private void Step3() {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, 0.5f, 1);
            var sequenceStep4 = DOTween.Sequence();
            var step3_1 = DOTween.Sequence();

            var step3 = DOTween.Sequence();

            // _sx5 uses its own targets, not mirrored ones.
            step3_1.Insert(0, this._dx5.DOLocalMove(this._step3Part5DXPosition1, _timeStep3 / 4));
            step3_1.Insert(0, this._sx5.DOLocalMove(this._step3Part5LXPosition1, _timeStep3 / 4));


            step3_1.Insert(_timeStep3 / 4, this._dx5.DOLocalMove(this._step3Part5DXPosition2, _timeStep3 / 4));

            step3_1.Insert(_timeStep3 / 4, this._sx5.DOLocalMove(this._step3Part5SXPosition2, _timeStep3 / 4));

            // Inserted at a quarter step inside sequenceStep4, which itself starts at 1.5 s. So
            // _sx5 turns from 2.25 s to 3 s of the step, after both of its moves have ended.
            sequenceStep4.Insert(_timeStep3 / 4, this._sx5.DOLocalRotate(this._step3Part5SXRotation, _timeStep3 / 4));

            // Part 4 moves and rotates over half the step, from 0 to 1.5 s of sequenceStep4.
            sequenceStep4.Insert(0, this._dx4.DOLocalMove(this._step3Part4DXPosition, _timeStep3 / 2));

            sequenceStep4.Insert(0, this._sx4.DOLocalMove(FlipPosition(this._step3Part4DXPosition), _timeStep3 / 2));


            sequenceStep4.Insert(0, this._dx4.DOLocalRotate(this._step3Part4DXRotation, _timeStep3 / 2).OnStart(() => RandomPlayDirty(_dx4Particles)));
            sequenceStep4.Insert(0, this._sx4.DOLocalRotate(this._step3Part4SXRotation, _timeStep3 / 2).OnStart(() => RandomPlayDirty(_sx4Particles)));

            step3.Insert(0, step3_1);
            // Placed at step3_1's duration so that part 4 moves only after part 5 finishes. With
            // the defaults the step ends at 1.5 + 1.5 = 3 s, equal to _timeStep3.
            step3.Insert(step3_1.Duration(), sequenceStep4);

            step3.OnComplete(Step4);

            step3.SetId(_SEQUENCE_ID);
            step3.Play();
        }

        /// <summary>
        /// Fourth stage: part 9 turns during the first half, then part 8 during the second. With
        /// _timeStep4 = 5 that is 0 to 2.5 s and 2.5 to 5 s.
        /// </summary>
        private void Step4() {
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(InputStatus.VibrationWaveType.ConstantLow, InputStatus.VibrationPriority.Cutscene, 0.6f, 1);
            var sequenceStep5_1 = DOTween.Sequence();
            var sequenceStep5_2 = DOTween.Sequence();
            var step4 = DOTween.Sequence();

            sequenceStep5_1.Insert(0, this._dx9.DOLocalRotate(_step4Part9RXRotation, _timeStep4 / 2));
            sequenceStep5_1.Insert(0, this._sx9.DOLocalRotate(FlipRotation(_step4Part9RXRotation), _timeStep4 / 2));

            sequenceStep5_2.Insert(0, this._dx8.DOLocalRotate(_step4Part8RXRotation, _timeStep4 / 2).OnStart(() => RandomPlayDirty(_dx8Particles)));
            sequenceStep5_2.Insert(0, this._sx8.DOLocalRotate(FlipRotation(_step4Part8RXRotation), _timeStep4 / 2).OnStart(() => RandomPlayDirty(_sx8Particles)));

            step4.Insert(0, sequenceStep5_1);
            // Ordered by time offset rather than by OnComplete, so both halves live in one
            // sequence and a single kill stops both.
            step4.Insert(sequenceStep5_1.Duration(), sequenceStep5_2);

            step4.OnComplete(Step5);

            step4.SetId(_SEQUENCE_ID);
            step4.Play();
        }

        /// <summary>
        /// Last stage: ends the vibration, turns part 9 further, lowers the central body and starts
        /// the smoke. No OnComplete is set, so the chain stops here.
        /// </summary>
        private void Step5() {
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            var sequenceStep6_1 = DOTween.Sequence();
            var stepSequence = DOTween.Sequence();
            var sequenceStep6_2 = DOTween.Sequence();

            // With the defaults, part 9 on the _dx side goes from the Step4 angle of -34 to -124
            // over _timeStep5.
            sequenceStep6_1.Insert(0, this._dx9.DOLocalRotate(this._step5Part9Rotation, _timeStep5));
            sequenceStep6_1.Insert(0, this._sx9.DOLocalRotate(FlipRotation(this._step5Part9Rotation), _timeStep5));

            sequenceStep6_2.Insert(0, this._centralBody.DOLocalMove(this._step5CentralBodyPosition, _timeStep5));

            stepSequence.Insert(0, sequenceStep6_1);
            stepSequence.Insert(0, sequenceStep6_2);

            // OnStart runs when the sequence first starts playing, so the smoke begins together
            // with the movement.
            stepSequence.OnStart(() => _smokeParticle.Play());
            stepSequence.SetId(_SEQUENCE_ID);
            stepSequence.Play();
        }

        /// <summary>
        /// Light timeline: quick flashes from time 0, then a slow switch-off at _switchLightDelay.
        /// Light intensity and flare alpha follow the same curves and timings.
        /// </summary>
        private void ManageLight() {
            Sequence sequence = DOTween.Sequence();

            // Each loop is half a flash. A yoyo with _numberLightFlashes * 2 loops goes down to 0
            // and back that many times, and the even count ends at the starting value. Defaults: 3
            // flashes × 2 = 6 loops of 0.25 s, 1.5 s in all.
            sequence.Insert(0, DOTween.To(() => _lightEmitter.intensity, x => _lightEmitter.intensity = x, 0, _lightFlashTime / 2).SetId(_SEQUENCE_ID).SetEase(_lightFlashCurve).SetLoops(_numberLightFlashes * 2, LoopType.Yoyo));

            sequence.Insert(0, _lensFlare.DOFade(0, _lightFlashTime / 2).SetId(_SEQUENCE_ID).SetEase(_lightFlashCurve).SetLoops(_numberLightFlashes * 2, LoopType.Yoyo));

            // Starts from whatever intensity the getter reads when this tween begins, and leaves
            // the light at 0. If _switchLightDelay is shorter than the whole flash time, both
            // tweens drive the intensity at once.
            sequence.Insert(_switchLightDelay, DOTween.To(() => _lightEmitter.intensity, x => _lightEmitter.intensity = x, 0, _switchLightTime).SetId(_SEQUENCE_ID).SetEase(_lightEmitterCurve));

            sequence.Insert(_switchLightDelay, _lensFlare.DOFade(0, _switchLightTime).SetId(_SEQUENCE_ID).SetEase(_lightEmitterCurve));

            sequence.SetId(_SEQUENCE_ID);
            sequence.Play();
        }

        /// <summary>
        /// Skips the animation and puts every part straight at the pose the five steps end in.
        /// </summary>
        public void InstantOpen() {
            // Kills any running chain first, so that no running tween or pending OnComplete moves
            // parts after the snap.
            if(DOTween.TweensById(_SEQUENCE_ID) != null)
                foreach(var tween in DOTween.TweensById(_SEQUENCE_ID)) {
                    tween.Kill();
                }

            // Light, flare, particles and vibration are left as they are; only transforms change.
            this._dx1.localPosition = this._step1Part1DXPosition;
            this._dx1.localRotation = Quaternion.Euler(this._step1Part1DXRotation);

            this._sx1.localPosition = FlipPosition(this._step1Part1DXPosition);
            this._sx1.localRotation = Quaternion.Euler(FlipRotation(this._step1Part1DXRotation));

            this._dx2.localPosition = this._step2Part2DXPosition;
            this._dx2.localRotation = Quaternion.Euler(this._step2Part2DXRotation);

            this._sx2.localPosition = FlipPosition(this._step2Part2DXPosition);
            this._sx2.localRotation = Quaternion.Euler(FlipRotation(this._step2Part2DXRotation));


            this._dx3.localPosition = this._step1Part3DXPosition;
            this._dx3.localRotation = Quaternion.Euler(this._step1Part3DXRotation);

            this._sx3.localPosition = FlipPosition(this._step1Part3DXPosition);
            this._sx3.localRotation = Quaternion.Euler(FlipRotation(this._step1Part3DXRotation));


            this._dx4.localPosition = this._step3Part4DXPosition;
            this._dx4.localRotation = Quaternion.Euler(this._step3Part4DXRotation);

            this._sx4.localPosition = FlipPosition(this._step3Part4DXPosition);
            // Uses the separate _sx rotation, as Step3 does.
            this._sx4.localRotation = Quaternion.Euler(this._step3Part4SXRotation);


            // _dx5 gets only a position, matching Step3, which never rotates it.
            this._dx5.localPosition = this._step3Part5DXPosition2;

            this._sx5.localPosition = this._step3Part5SXPosition2;
            this._sx5.localRotation = Quaternion.Euler(this._step3Part5SXRotation);


            // Parts 6, 7, 8 and 9 get only rotations, since no step moves them.
            this._dx6.localRotation = Quaternion.Euler(this._step2Part6DXRotation);

            this._sx6.localRotation = Quaternion.Euler(FlipRotation(this._step2Part6DXRotation));


            this._dx7.localRotation = Quaternion.Euler(this._step2Part7DXRotation);

            this._sx7.localRotation = Quaternion.Euler(FlipRotation(this._step2Part7DXRotation));


            this._dx8.localRotation = Quaternion.Euler(this._step4Part8RXRotation);

            this._sx8.localRotation = Quaternion.Euler(FlipRotation(this._step4Part8RXRotation));


            this._dx9.localRotation = Quaternion.Euler(this._step5Part9Rotation);

            this._sx9.localRotation = Quaternion.Euler(FlipRotation(this._step5Part9Rotation));


            // Only the central body's position is set, as in Step5.
            this._centralBody.localPosition = this._step5CentralBodyPosition;
        }

        /// <summary>
        /// Mirrors across the local y axis by negating x; y and z are kept.
        /// </summary>
        private Vector3 FlipPosition(Vector3 vector) {
            return new Vector3(vector.x * -1, vector.y, vector.z);
        }

        /// <summary>
        /// Mirrors a rotation by negating only the z angle, the axis the default targets turn
        /// about; x and y pass through unchanged.
        /// </summary>
        private Vector3 FlipRotation(Vector3 vector) {
            return new Vector3(vector.x, vector.y, vector.z * -1);
        }

        /// <summary>
        /// Called from OnStart callbacks, so each part rolls once each time its tween starts.
        /// </summary>
        private void RandomPlayDirty(ParticleSystem particles) {
            // Random.Range with float arguments can return both 0 and 1.
            if(Random.Range(0f, 1f) <= _probabilityDirty) {
                particles.Play();
            }
        }
    }

}
