/*
 * Runs a one-time scripted scene when the playable character enters this element's trigger while
 * the element is inactive. The scene takes control of the character and its drive-gun companion.
 * It walks the character left and drops the _six object with an accelerating fall. It then moves
 * the companion through a chain of waypoints using DOTween tweens and per-frame coroutine loops,
 * and finally hands control back. PlayCutscene runs the stages strictly in order by yielding each
 * nested coroutine. MoveSevenBackward and ManageSixAnimation run alongside the stages through the
 * stored Coroutine handles. Those handles and the Tween fields are shared by all stages and are
 * stopped or killed together in ResetElement.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SelveRa.EvbeLia.AnimationConstants;
using static SelveRa.EvbeLia.AnimationStructs;
using static SelveRa.EvbeLia.CharacterStatus;
using DG.DeExtensions;
using DG.Tweening;
    
namespace SelveRa.EvbeLia
{
/// <summary>
/// A Collider2D is required because the scene only starts from OnTriggerEnter2D.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class LV3DCutscene2 : InteractiveElement
{
    /// <summary>
    /// Enabled only for _sevenDelayReturnNormal seconds near the end of PlayCutscene, then disabled
    /// again.
    /// </summary>
    [SerializeField] private Collider2D _saveCollider;

    /// <summary>
    /// FMOD event path. MoveSixAndSeven creates the instance on entry but only starts it once the
    /// character reaches _sevenPositionToStartCutscene.
    /// </summary>
    [FMODUnity.EventRef] public string _cutsceneMusic = "";

    /// <summary>
    /// Waypoints the companion visits in order: start, first on-camera point, hover point near
    /// _six, then two points approaching the character.
    /// </summary>
    [SerializeField] private Transform _companionStartPosition;
    [SerializeField] private Transform _companionFirstPositionOnCamera;
    [SerializeField] private Transform _companionToSixPosition;
    [SerializeField] private Transform _companionToSevenPosition1;
    [SerializeField] private Transform _companionToSevenPosition2;

    /// <summary>
    /// Seconds waited after the character's scared animation ends, before the companion enters the
    /// camera.
    /// </summary>
    [Header("Companion")]
    [SerializeField] private float _companionStartDelay = 3;
    [Space]
    [SerializeField] private float _companionMoveOnCameraTime = 2;
    [SerializeField] private AnimationCurve _companionMoveOnCameraCurve = new AnimationCurve();
    [SerializeField] private float _companionFirstScanTime = 2;
    [SerializeField] private float _companionFirstScanFinalAngle = 200;
    /// <summary>
    /// Length of one full alarm flash. The halo tweens use half of it per yoyo loop, and loop
    /// counts come from dividing a stage duration by it. Example: move time 2 and flash 0.3 give
    /// FloorToInt(6.67) = 6 flashes, so 12 loops of 0.15 s, lasting 1.8 s.
    /// </summary>
    [SerializeField] private float _companionAlarmFlashTime = 0.3f;
    [Space]
    [SerializeField] private float _companionMoveDownDelay = 2;
    [SerializeField] private float _companionMoveDownTime = 2;
    [SerializeField] private AnimationCurve _companionMoveDownCurve = new AnimationCurve();
    [Space]
    [SerializeField] private float _companionTouchSixDelay = 1;
    [SerializeField] private float _companionTouchSixTime = 0.5f;
    [SerializeField] private float _companionTouchSixMovementTime = 2;
    [SerializeField] private AnimationCurve _companionTouchSixCurve = new AnimationCurve();
    /// <summary>
    /// Added to _sixHead.position to get the point the companion moves to when it touches _six.
    /// </summary>
    [SerializeField] private Vector2 _companionTouchSixOffset = Vector2.zero;
    [SerializeField] private AnimationCurve _companionTouchSixLightCurve = new AnimationCurve();
    [Space]
    [SerializeField] private float _companionSwingOffset = 0.15f;
    [SerializeField] private float _companionToSwingTime = 1;
    [Space]
    [SerializeField] private float _companionLookToSevenDelay = 1.5f;
    [SerializeField] private float _companionLookToSevenFreezingTime = 0.5f;
    [SerializeField] private float _companionLookToSevenRotationTime = 0.5f;
    [SerializeField] private float _companionMoveToSevenFlashTime = 0.5f;
    /// <summary>
    /// Number of outer-halo flashes. Each flash is two yoyo loops, so 3 flashes become 6 loops.
    /// </summary>
    [SerializeField] private int _companionLookToSevenNumberFlashes = 3;
    [Space]
    [SerializeField] private float _companionMoveToSeven1Delay = 1;
    [SerializeField] private float _companionMoveToSeven1Time = 2;
    [SerializeField] private float _companionMoveToSeven2Delay = 1;
    [SerializeField] private float _companionMoveToSeven2Time = 1;
    [SerializeField] private AnimationCurve _companionMoveToSevenCurve = new AnimationCurve();
    [Space]
    [SerializeField] private float _companionSwingHappyOffset = 1f;
    [SerializeField] private float _companionSevenTouchFlashDelay = 1.8f;
    [SerializeField] private float _companionSevenTouchFlashTime = 0.5f;
    [SerializeField] private int _companionSevenTouchNumberFlashes = 5;
    [Space]
    [SerializeField] private Vector2 _companionCenterOverSeven = new Vector2(0, 2);
    [SerializeField] private float _companionToCenterTime = 1;
    [SerializeField] private AnimationCurve _companionToCenterCurve = new AnimationCurve();
    [SerializeField] private float _companionHappyTime = 6;
    [SerializeField] private AnimationCurve _companionInfinitesCurve = new AnimationCurve();
    /// <summary>
    /// Number of figure-eight laps in the happy stage. _companionInfinitDimension is the horizontal
    /// half-width, and the vertical half-height is half of that.
    /// </summary>
    [SerializeField] private int _companionNumberInfinites = 2;
    [SerializeField] private float _companionInfinitDimension = 2f;
    [Space]
    [SerializeField] private float _companionSmoothStopMovement = 0.1f;
    [SerializeField] private float _companionSmoothStopTime = 1f;
    [SerializeField] private AnimationCurve _companionSmoothStopCurve = new AnimationCurve();

    [Header("Six")]
    [SerializeField] private GameObject _six;
    [SerializeField] private float _sixInitialVelocity = 5;
    [SerializeField] private Transform _sixFinalPosition;
    /// <summary>
    /// ManageSixAnimation switches to the crash animation once _six is within this distance above
    /// _sixFinalPosition.
    /// </summary>
    [SerializeField] private float _sixDistanceCrashAnimationBeforeFinalPosition = 0.1f;
    [SerializeField] private Transform _sixHead;
    [SerializeField] private SkeletonAnimation _sixSkeletonAnimation;
    [SerializeField] private AnimationReferenceAsset _sixFallDeathCrashAnimation;
    [SerializeField] private AnimationReferenceAsset _sixDeathPoseAnimation;

    [Header("Seven")]
    [SerializeField] private Transform _sevenPositionToStartCutscene;
    [SerializeField] private float _sevenWalkBackwardDistance1 = 3f;
    [SerializeField] private float _sevenWalkBackwardVelocity1 = 2.2f;
    [SerializeField] private float _sevenWalkBackwardDistance2 = 3f;
    [SerializeField] private float _sevenWalkBackwardVelocity2 = 1.5f;
    [SerializeField] private float _sevenWalkBackwardDistance3 = 3f;
    [SerializeField] private float _sevenWalkBackwardVelocity3 = 2.5f;
    /// <summary>
    /// Added to the character's collider bounds center to get the point the companion turns to look
    /// at.
    /// </summary>
    [SerializeField] private Vector2 _sevenOffsetEyeFromCenter = new Vector2(0, 1);
    [SerializeField] private float _sevenDelayReturnNormal = 1;

    /// <summary>
    /// Request templates submitted to the character's per-track animation queues. MoveSevenBackward
    /// changes TimeScale on _walkBackwardAnimationRequest, so that instance is shared between
    /// calls.
    /// </summary>
    AnimationRequest _walkForwardAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.WalkForward, loop: true, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f);
    AnimationRequest _walkBackwardAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.WalkBackwardCutscene, loop: true, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f);
    AnimationRequest _scaredAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.Scared, loop: false, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f);
    AnimationRequest _idleAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.Idle, loop: true, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f);
    AnimationRequest _fingerTouchAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.FingerTouch, loop: false, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f);
    /// <summary>
    /// Submitted on non-base tracks by SetAndWaitAnimationEnd to clear the track after a one-shot
    /// animation.
    /// </summary>
    AnimationRequest _emptyAnimationRequest = new AnimationRequest(
        CharacterAnimationStates.Empty, loop: false, timeScale: 1.0f, alphaOverride: 1.0f, mixTime: 0.2f, add: false);

    /// <summary>
    /// Set from the trigger collider in OnTriggerEnter2D and cleared in ResetElement. Every stage
    /// dereferences it, so the stages must not run before the trigger.
    /// </summary>
    Character _seven;
    /// <summary>
    /// Handles kept so that ResetElement, and the stages that restart them, can stop these
    /// coroutines.
    /// </summary>
    Coroutine _cutsceneCoroutine;
    Coroutine _moveSevenBackwardCoroutine;
    Coroutine _sixAnimationCoroutine;

    /// <summary>
    /// Captured once in Initialization so that ResetElement can put _six back where the scene found
    /// it.
    /// </summary>
    Vector3 _sixInitialPosition;

    /// <summary>
    /// Tween handles shared across stages. Each stage kills the previous tween before reassigning a
    /// handle. _companionMoveTween sometimes animates a local float rather than a position.
    /// </summary>
    Tween _companionMoveTween;
    Tween _companionTouchTween;
    Tween _companionInnerLightTween;
    Tween _companionOuterLightTween;
    Tween _companionRotationTween;

    /// <summary>
    /// Walking speed in units per second. It must be const because it is the default value of
    /// MoveSevenBackward's velocity parameter, and C# default parameter values must be compile-time
    /// constants.
    /// </summary>
    const float _WALK_VELOCITY = 2.0f;

    protected override void Initialization()
    {
        base.Initialization();

        _sixInitialPosition = _six.transform.position;
    }

    /// <summary>
    /// Restores _six's position, stops all three coroutines and kills every tween. Kill(false)
    /// leaves each tweened value where it currently is rather than jumping it to its end value.
    /// </summary>
    protected override void ResetElement()
    {
        _six.transform.position = _sixInitialPosition;

        // Handles may still point at finished coroutines. They are only checked for null here and
        // are not cleared.
        if (_cutsceneCoroutine != null)
        {
            StopCoroutine(_cutsceneCoroutine);
        }
        if (_sixAnimationCoroutine != null)
        {
           StopCoroutine(_sixAnimationCoroutine);
        }
        if (_moveSevenBackwardCoroutine != null)
        {
            StopCoroutine(_moveSevenBackwardCoroutine);
        }
        if (_companionMoveTween != null)
        {
            _companionMoveTween.Kill(false);
        }
        if (_companionTouchTween != null)
        {
            _companionTouchTween.Kill(false);
        }
        if (_companionInnerLightTween != null)
        {
            _companionInnerLightTween.Kill(false);
        }
        if (_companionOuterLightTween != null)
        {
            _companionOuterLightTween.Kill(false);
        }
        if (_companionRotationTween != null)
        {
            _companionRotationTween.Kill(false);
        }

        _seven = null;
    }

    /// <summary>
    /// Starts the scene only for objects on the playable-character layer, and only while the
    /// element is not Active. Re-entering the trigger mid-scene therefore does nothing.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // The entering collider must carry a Character component, because every later stage uses
        // _seven.
        if (other.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !Active)
        {
            _seven = other.GetComponent<Character>();

            Activate();
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();

            // Any earlier run is stopped first, so only one PlayCutscene coroutine exists at a
            // time.
            if (_cutsceneCoroutine != null)
            {
                StopCoroutine(_cutsceneCoroutine);
            }

            _cutsceneCoroutine = StartCoroutine(PlayCutscene());
        }
    }

    /// <summary>
    /// Drives the whole scene. Each yield return of a nested IEnumerator makes Unity run that stage
    /// to completion before the next line executes, so the stages below play strictly one after
    /// another.
    /// </summary>
    IEnumerator PlayCutscene()
    {
        // Direct cast: if the character's equipment is not a DriveGunEquipment, this throws
        // InvalidCastException and the scene stops here.
        var driveGunEquipment = (DriveGunEquipment)_seven.GetEquipment();
        driveGunEquipment.SetMaxBullet(2);
        driveGunEquipment.InitializeCompanion();

        var companion = driveGunEquipment.GetCompanion();
        // Script mode is set before moving the companion to its start point, and all later stages
        // position and rotate its transform directly.
        companion.ChangeToMode(DriveGunCompanion.CompanionMode.Script);
        companion.transform.position = _companionStartPosition.position;

        // The character must reach Script mode before the animation requests below are submitted.
        yield return ChangeSevenMode(CharacterModes.Script);
        _seven.SetAimPoint(0.1f, 0.1f, Vector2.left);
        yield return SetAndWaitAnimationStart(_seven, _walkForwardAnimationRequest, Tracks.BASE, CharacterAnimationStates.WalkForward);
        _seven.SetAimPoint(0.1f, 0.1f, Vector2.zero);

        // Waits for the fall of _six and the scared animation. The first backward walk is left
        // running when this stage returns.
        yield return MoveSixAndSeven();
        yield return new WaitForSeconds(_companionStartDelay);
        // All five companion stages get the same transform and halo renderers, and each one
        // continues from the pose and tweens the previous stage left behind.
        yield return MoveCompanionOnCamera(companion.transform, companion.CompanionVfx.GetInnerHaloLight(), companion.CompanionVfx.GetOuterHaloLight());
        yield return MoveCompanionToSix(companion.transform, companion.CompanionVfx.GetInnerHaloLight(), companion.CompanionVfx.GetOuterHaloLight());
        yield return MoveCompanionToSeven(companion.transform, companion.CompanionVfx.GetInnerHaloLight(), companion.CompanionVfx.GetOuterHaloLight());
        yield return SevenTouchDC(companion.transform, companion.CompanionVfx.GetInnerHaloLight(), companion.CompanionVfx.GetOuterHaloLight());
        yield return CompanionHappyWithSeven(companion.transform, companion.CompanionVfx.GetInnerHaloLight(), companion.CompanionVfx.GetOuterHaloLight());
        
        // Enabled only for this one wait, then disabled.
        _saveCollider.enabled = true;
        yield return new WaitForSeconds(_sevenDelayReturnNormal);
        _saveCollider.enabled = false;

        // Control goes back in this order: the companion returns to Normal, then the character
        // reaches Normal mode, and only then are the UI end event and cursor restored.
        companion.ChangeToMode(DriveGunCompanion.CompanionMode.Normal);
        yield return ChangeSevenMode(CharacterModes.Normal);

        UIEvents.CutsceneEnd.Trigger();
        InputDeviceManager.Instance.ShowCursorAfterCutscene();

        yield return null;
    }

    /// <summary>
    /// Waits until the character's action state is Idle, Walking or Running. It then writes the
    /// requested mode into NextCharacterMode every frame until CharacterMode reports it, and waits
    /// one more frame. If neither condition is ever met, the coroutine never ends.
    /// </summary>
    IEnumerator ChangeSevenMode(CharacterModes mode)
    {
        while (_seven.CharacterActionState.CurrentState != CharacterActionStates.Idle &&
               _seven.CharacterActionState.CurrentState != CharacterActionStates.Walking &&
               _seven.CharacterActionState.CurrentState != CharacterActionStates.Running)
        {
            yield return null;
        }
        while (_seven.CharacterMode.CurrentState != mode)
        {
            _seven.NextCharacterMode = mode;
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Replaces whatever is queued on the track with this single request, then polls every frame
    /// until the track's current state equals animationState. There is no timeout, so a request
    /// that never reaches that state stalls the caller forever.
    /// </summary>
    IEnumerator SetAndWaitAnimationStart(Character character, AnimationRequest animationRequest, Tracks track, CharacterAnimationStates animationState)
    {
        character.NextAnimationDictionary[(int)track].Clear();
        character.NextAnimationDictionary[(int)track].Add(animationRequest);

        while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || 
                character.CurrentAnimationStateDictionary[(int)track] != animationState)
        {
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Queues the request and waits for it to become current, as SetAndWaitAnimationStart does. It
    /// then counts deltaTime while that state stays current, until the count reaches the Spine
    /// animation's Duration. If another animation replaces it, the wait ends early.
    /// </summary>
    IEnumerator SetAndWaitAnimationEnd(Character character, AnimationRequest animationRequest, Tracks track, CharacterAnimationStates animationState)
    {
        float timer = 0;

        character.NextAnimationDictionary[(int)track].Clear();
        character.NextAnimationDictionary[(int)track].Add(animationRequest);

        while (!character.CurrentAnimationStateDictionary.ContainsKey((int)track) || 
                character.CurrentAnimationStateDictionary[(int)track] != animationState)
        {
            yield return null;
        }

        // Each condition re-checks that the track entry still exists before indexing it, so a
        // track that empties mid-animation ends the loop instead of throwing.
        while (character.CurrentAnimationDictionary.ContainsKey((int)track) && 
                character.CurrentAnimationStateDictionary.ContainsKey((int)track) &&
                character.CurrentAnimationStateDictionary[(int)track] == animationState &&
                timer < character.CurrentAnimationDictionary[(int)track].Animation.Duration)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        // Only non-base tracks are cleared with the empty request. The base track keeps the
        // finished animation until a caller queues another one.
        if (track != Tracks.BASE)
        {
            character.NextAnimationDictionary[(int)track].Clear();
            character.NextAnimationDictionary[(int)track].Add(_emptyAnimationRequest);
        }

        yield return null;
    }

    /// <summary>
    /// Walks the character left until it passes _sevenPositionToStartCutscene. It then starts the
    /// music and the animation coroutine for _six, and drops _six while the character keeps
    /// walking. It plays the scared animation to its end and finally launches the first backward
    /// walk without waiting for it.
    /// </summary>
    IEnumerator MoveSixAndSeven()
    {
        FMOD.Studio.EventInstance cutsceneMusicInstance = FMODUnity.RuntimeManager.CreateInstance(_cutsceneMusic);

        float velocity = _sixInitialVelocity;
        // The >= test keeps the character walking until its x is strictly left of the start
        // marker.
        while (_seven.transform.position.x >= _sevenPositionToStartCutscene.position.x)
        {
            _seven.transform.position += Vector3.left * _WALK_VELOCITY * Time.deltaTime;
            yield return null;
        }

        cutsceneMusicInstance.start();
        // Runs in parallel with the fall below and switches _six's Spine animation as it nears the
        // ground.
        _sixAnimationCoroutine = StartCoroutine(ManageSixAnimation());

        // Each frame the fall speed grows by 9.81 times deltaTime. With the default initial speed
        // of 5, the speed after one second is 14.81 units per second.
        while (_six.transform.position.y > _sixFinalPosition.position.y)
        {
            _seven.transform.position += Vector3.left * _WALK_VELOCITY * Time.deltaTime;
            _six.transform.position += Vector3.down * velocity * Time.deltaTime;
            velocity += 9.81f * Time.deltaTime;

            // Clamps an overshoot by snapping to the full final position, x and z included. The y
            // value then equals the target, so the loop condition fails and the fall ends.
            if (_six.transform.position.y < _sixFinalPosition.position.y)
            {
                _six.transform.position = _sixFinalPosition.position;
            }
            yield return null;
        }

        yield return SetAndWaitAnimationEnd(_seven, _scaredAnimationRequest, Tracks.BASE, CharacterAnimationStates.Scared);

        if (_moveSevenBackwardCoroutine != null) 
        {
            StopCoroutine(_moveSevenBackwardCoroutine);
        }
        // Started rather than yielded, so the backward walk overlaps the companion stages. A
        // previous walk is stopped first so that two never move the character at once.
        _moveSevenBackwardCoroutine = StartCoroutine(MoveSevenBackward(
            _sevenWalkBackwardDistance1, returnToIdle: true, velocity: _sevenWalkBackwardVelocity1));

        yield return null;
    }

    /// <summary>
    /// Waits until _six is within _sixDistanceCrashAnimationBeforeFinalPosition of its final
    /// height. It then plays the crash animation once, counts deltaTime up to that animation's
    /// Duration, and switches to the looping death pose.
    /// </summary>
    IEnumerator ManageSixAnimation()
    {
        float timerCrashAnimation = 0;

        while (_six.transform.position.y > _sixFinalPosition.position.y + _sixDistanceCrashAnimationBeforeFinalPosition)
        {
            yield return null;
        }

        // loop is set before AnimationName so the crash plays once and does not repeat.
        _sixSkeletonAnimation.loop = false;
        _sixSkeletonAnimation.AnimationName = _sixFallDeathCrashAnimation.name;

        while (timerCrashAnimation <= _sixFallDeathCrashAnimation.Animation.Duration)
        {
            timerCrashAnimation += Time.deltaTime;
            yield return null;
        }

        _sixSkeletonAnimation.loop = true;
        _sixSkeletonAnimation.AnimationName = _sixDeathPoseAnimation.name;
    }

    /// <summary>
    /// Moves the character right by distance at velocity units per second, with the backward-walk
    /// animation sped up or slowed to match. When returnToIdle is false, the looping backward-walk
    /// animation is left playing.
    /// </summary>
    IEnumerator MoveSevenBackward(float distance, bool returnToIdle = true, float velocity = _WALK_VELOCITY)
    {
        float startPosition = _seven.transform.position.x;

        // Matches the animation speed to the ground speed. Example: velocity 1.5 gives a TimeScale
        // of 1.5 / 2.0 = 0.75.
        _walkBackwardAnimationRequest.TimeScale = velocity / _WALK_VELOCITY;
        yield return SetAndWaitAnimationStart(_seven, _walkBackwardAnimationRequest, Tracks.BASE, CharacterAnimationStates.WalkBackwardCutscene);

        // The distance is measured from the x where this call began, so restarting the coroutine
        // starts a fresh distance from the current spot.
        while (_seven.transform.position.x < startPosition + distance)
        {
            _seven.transform.position += Vector3.right * velocity * Time.deltaTime;
            yield return null;
        }

        _walkBackwardAnimationRequest.TimeScale = 1;

        if (returnToIdle)
        {
            yield return SetAndWaitAnimationStart(_seven, _idleAnimationRequest, Tracks.BASE, CharacterAnimationStates.Idle);
        }
    }

    /// <summary>
    /// The companion flies to its first on-camera point while alarm-flashing and rotates through a
    /// scan angle. It then holds the outer halo fully lit, turns toward _sixHead in a quarter
    /// second, and waits _companionMoveDownDelay.
    /// </summary>
    IEnumerator MoveCompanionOnCamera(Transform companion, SpriteRenderer innerHaloLight, SpriteRenderer outerHaloLight)
    {
        innerHaloLight.SetAlpha(1);
        // The inner halo fades out while the outer halo fades in, both in yoyo loops, so the two
        // alternate. The loop count is twice the whole number of flashes that fit into the move
        // time.
        _companionInnerLightTween = innerHaloLight.DOFade(0, _companionAlarmFlashTime / 2f).SetLoops(Mathf.FloorToInt(_companionMoveOnCameraTime / _companionAlarmFlashTime) * 2, LoopType.Yoyo);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionAlarmFlashTime / 2f).SetLoops(Mathf.FloorToInt(_companionMoveOnCameraTime / _companionAlarmFlashTime) * 2, LoopType.Yoyo);

        _companionMoveTween =
            companion.DOMove(_companionFirstPositionOnCamera.position, _companionMoveOnCameraTime)
            .SetEase(_companionMoveOnCameraCurve);

        // Rotation is set once toward the destination at the start of the move. It is not updated
        // while the tween runs.
        LookTo(companion, _companionFirstPositionOnCamera.position);

        yield return _companionMoveTween.WaitForCompletion();

        _companionRotationTween = companion.DORotate(new Vector3(0, 0, _companionFirstScanFinalAngle), _companionFirstScanTime);

        yield return _companionRotationTween.WaitForCompletion();

        _companionOuterLightTween.Kill(false);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionAlarmFlashTime / 2f);

        // Acos of the x component of the unit direction gives 0 to 180 degrees, and the sign is
        // flipped when the head is below. Example: head at dx = -1, dy = -1 gives acos(-0.707) =
        // 135, which becomes -135 degrees.
        float _rotationAngle = Mathf.Acos((_sixHead.position.x - companion.position.x) / Vector2.Distance(_sixHead.position, companion.position)) * Mathf.Rad2Deg;
        if (_sixHead.position.y - companion.position.y < 0)
        {
            _rotationAngle *= -1;
        }
        _companionRotationTween.Kill(false);
        _companionRotationTween = companion.DORotate(new Vector3(0, 0, _rotationAngle), 0.25f);

        yield return _companionRotationTween.WaitForCompletion();
        yield return new WaitForSeconds(_companionMoveDownDelay);

        yield return null;
    }

    /// <summary>
    /// Brings the companion down to _companionToSixPosition with a shrinking sideways wobble. It
    /// hovers and dips there, moves to touch _sixHead, starts the second backward walk of the
    /// character, then returns to the hover point with the inner halo lit again.
    /// </summary>
    IEnumerator MoveCompanionToSix(Transform companion, SpriteRenderer innerHaloLight, SpriteRenderer outerHaloLight)
    {
        float angleMovement = 0;
        float timer = 0;
        float swingOffset = 0;
        float distanceBino2d = Vector2.Distance(_companionFirstPositionOnCamera.position, _companionToSixPosition.position);

        innerHaloLight.SetAlpha(1);
        outerHaloLight.SetAlpha(0);
        _companionInnerLightTween.Kill(false);
        _companionOuterLightTween.Kill(false);
        // The inner loops are an even count, so the inner halo ends back at alpha 1. The outer
        // count is one less and odd, so the outer halo ends at its faded-in value. Example: with 2
        // and 0.3 these are 12 and 11 loops.
        _companionInnerLightTween = innerHaloLight.DOFade(0, _companionAlarmFlashTime / 2f).SetLoops(Mathf.FloorToInt(_companionMoveDownTime / _companionAlarmFlashTime) * 2, LoopType.Yoyo);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionAlarmFlashTime / 2f).SetLoops(Mathf.FloorToInt(_companionMoveDownTime / _companionAlarmFlashTime) * 2 - 1, LoopType.Yoyo);

        while (timer < _companionMoveDownTime)
        {
            // The sideways offset is sin(angle) times half the distance still left to the hover
            // point. The wobble therefore shrinks to zero on arrival, and the angle goes from 0 to
            // 360 degrees over the move. The angle is updated after the position, so each frame
            // uses the previous frame's angle.
            Vector3 target = Vector3.Lerp(_companionFirstPositionOnCamera.position, _companionToSixPosition.position, _companionMoveDownCurve.Evaluate(timer / _companionMoveDownTime));
            float distanceBinoHead2d = Vector2.Distance(target, _companionToSixPosition.position);
            companion.position = target - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * distanceBinoHead2d / 2f,
                0, 0);

            angleMovement = Mathf.Lerp(0, 360, _companionMoveDownCurve.Evaluate(timer / _companionMoveDownTime));
            LookTo(companion, _sixHead.position);

            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        angleMovement = 0;
        _companionOuterLightTween = outerHaloLight.DOFade(0, _companionTouchSixDelay / 2).SetEase(_companionTouchSixLightCurve);
        _companionMoveTween.Kill(false);
        // Tweens the local swingOffset from 0 up to _companionSwingOffset, so the hover orbit
        // grows in smoothly instead of popping to full size.
        _companionMoveTween = DOTween.To(() => swingOffset, x => swingOffset = x, _companionSwingOffset, _companionToSwingTime);
        // Dips the companion 50 degrees below its current z rotation and back, as two yoyo loops,
        // after an eighth of the delay.
        _companionRotationTween = companion.transform.DORotate(new Vector3(0, 0, companion.transform.rotation.eulerAngles.z - 50), _companionTouchSixDelay / 4f).SetLoops(2, LoopType.Yoyo).SetDelay(_companionTouchSixDelay / 8f);

        // The hover orbit uses sin(a) for x and sin(a + 45) for y, which traces an ellipse around
        // the hover point. The angle advances one degree per frame, so the orbit speed depends on
        // frame rate.
        while (timer < _companionTouchSixDelay)
        {
            companion.position = _companionToSixPosition.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);
            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }
            timer += Time.deltaTime;
            yield return null;
        }

        _companionInnerLightTween.Kill(false);
        _companionTouchTween.Kill(false);
        // The touch move and the inner fade to 0 share a duration, so the halo goes dark as the
        // companion reaches the head.
        _companionTouchTween = companion.DOMove(_sixHead.position + (Vector3)_companionTouchSixOffset, _companionTouchSixMovementTime).SetEase(_companionTouchSixCurve);
        _companionInnerLightTween = innerHaloLight.DOFade(0, _companionTouchSixMovementTime).SetEase(_companionTouchSixLightCurve);

        yield return _companionTouchTween.WaitForCompletion();

        // The second backward walk begins as the touch completes and replaces any walk still
        // running.
        if (_moveSevenBackwardCoroutine != null) 
        {
            StopCoroutine(_moveSevenBackwardCoroutine);
        }
        _moveSevenBackwardCoroutine = StartCoroutine(MoveSevenBackward(
            _sevenWalkBackwardDistance2, returnToIdle: true, velocity: _sevenWalkBackwardVelocity2));

        yield return new WaitForSeconds(_companionTouchSixTime);

        _companionInnerLightTween.Kill(false);
        _companionTouchTween.Kill(false);
        // Returns the companion to the hover point while fading the inner halo back to 1 over the
        // same time.
        _companionTouchTween = companion.DOMove(_companionToSixPosition.position, _companionTouchSixMovementTime).SetEase(_companionTouchSixCurve);
        _companionInnerLightTween = innerHaloLight.DOFade(1, _companionTouchSixMovementTime).SetEase(_companionTouchSixLightCurve);

        yield return _companionTouchTween.WaitForCompletion();
        yield return null;
    }

    /// <summary>
    /// The companion keeps orbiting the hover point while it flashes and freezes, then turns toward
    /// the character's eye point. After a delay it flies to _companionToSevenPosition1 with a
    /// one-cycle vertical bob, flashing _companionLookToSevenNumberFlashes times.
    /// </summary>
    IEnumerator MoveCompanionToSeven(Transform companion, SpriteRenderer innerHaloLight, SpriteRenderer outerHaloLight)
    {
        float timer = 0;
        float angleMovement = 0;
        float _rotationAngle = 0;
        float swingOffset = 0;

        _companionMoveTween.Kill(false);
        // swingOffset restarts at 0 in this stage and grows to _companionSwingOffset again.
        _companionMoveTween = DOTween.To(() => swingOffset, x => swingOffset = x, _companionSwingOffset, _companionToSwingTime);

        while (timer < _companionLookToSevenDelay)
        {
            companion.position = _companionToSixPosition.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);

            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            timer += Time.deltaTime;
            yield return null;
        }

        _companionOuterLightTween.Kill(false);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionMoveToSevenFlashTime / 2f);

        yield return new WaitForSeconds(_companionLookToSevenFreezingTime);

        // Same acos angle as LookTo, aimed at the collider center plus the eye offset. The sign
        // test below instead compares the character's transform plus offset against this
        // component's own transform.
        _rotationAngle = Mathf.Acos(((_seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter).x - companion.position.x) / Vector2.Distance(_seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter, companion.position)) * Mathf.Rad2Deg;

        if ((_seven.transform.position + (Vector3)_sevenOffsetEyeFromCenter).y - transform.position.y < 0)
        {
            _rotationAngle *= -1;
        }

        _companionRotationTween.Kill(false);
        _companionRotationTween = companion.DORotate(new Vector3(0, 0, _rotationAngle), _companionLookToSevenRotationTime);

        // Keeps the orbit running while the rotation tween plays, so the companion does not freeze
        // while turning.
        while (_companionRotationTween.IsPlaying())
        {
            companion.position = _companionToSixPosition.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);

            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            yield return null;
        }

        _companionOuterLightTween.Kill(false);
        _companionOuterLightTween = outerHaloLight.DOFade(0, _companionMoveToSevenFlashTime / 2f);

        timer = 0;
        while (timer < _companionMoveToSeven1Delay)
        {
            companion.position = _companionToSixPosition.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);

            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            
            // The timer only advances once the outer fade-out has finished, so the wait of
            // _companionMoveToSeven1Delay starts after the fade.
            if (!_companionOuterLightTween.IsPlaying())
            {
                timer += Time.deltaTime;
            }
            yield return null;
        }
        
        _companionOuterLightTween.Kill(false);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionMoveToSevenFlashTime / 2f).SetLoops(_companionLookToSevenNumberFlashes * 2, LoopType.Yoyo);

        timer = 0;
        angleMovement = 0;
        float distance;
        Vector2 target;
        while (timer < _companionMoveToSeven1Time)
        {
            distance = Vector3.Distance(companion.position, _companionToSevenPosition1.position);
            target = Vector3.Lerp(_companionToSixPosition.position, _companionToSevenPosition1.position, _companionMoveToSevenCurve.Evaluate(timer / _companionMoveToSeven1Time));
            // The vertical bob is a quarter of the companion's remaining distance to the target,
            // so it fades out on arrival. Because of the angle sweep, it completes one full
            // up-and-down cycle.
            companion.position = target + Vector2.up * (Mathf.Sin(angleMovement * Mathf.Deg2Rad) * (distance / 4));
            angleMovement = Mathf.Lerp(0, 360, _companionMoveToSevenCurve.Evaluate(timer / _companionMoveToSeven1Time));
            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            timer += Time.deltaTime;
            yield return null;
        }
        
        yield return null;
    }

    /// <summary>
    /// The companion traces a figure eight in front of the character, hovers, and arcs to
    /// _companionToSevenPosition2 while the third backward walk starts. It then holds there as the
    /// character plays its finger-touch animation, flashes both halos, and returns the character to
    /// idle.
    /// </summary>
    IEnumerator SevenTouchDC(Transform companion, SpriteRenderer innerHaloLight, SpriteRenderer outerHaloLight)
    {
        float timer = 0;
        float angleMovement = 0;
        float swingOffset = 0;

        _companionMoveTween.Kill(false);
        _companionMoveTween = DOTween.To(() => swingOffset, x => swingOffset = x, _companionSwingHappyOffset, _companionToSwingTime);
        // With 4 degrees per frame the loop runs 180 frames and ends at exactly 720. x uses sin(a)
        // and y uses sin(a / 2), so x makes two cycles while y makes one, giving a vertical figure
        // eight.
        while (angleMovement < 360 * 2)
        {
            companion.position = _companionToSevenPosition1.position + new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset / 2, 
                Mathf.Sin((angleMovement / 2) * Mathf.Deg2Rad) * swingOffset, 0);
            angleMovement += 4;
            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        swingOffset = 0;
        // Grows swingOffset to _companionSwingOffset and back over two loops of delay / 2.1 each.
        // That is about 95 percent of the delay, so the offset has returned to 0 before the loop
        // below ends.
        _companionMoveTween = DOTween.To(() => swingOffset, x => swingOffset = x, _companionSwingOffset, _companionMoveToSeven2Delay / 2.1f).SetLoops(2, LoopType.Yoyo);
        // Subtracting 720 brings the angle back to 0 after the figure-eight loop.
        angleMovement -= 720;
        while (timer < _companionMoveToSeven2Delay)
        {
            companion.position = _companionToSevenPosition1.position - new Vector3(
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset, 0);
            
            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        angleMovement = 0;

        // The handle is set to null after stopping so that the check inside the next loop starts
        // the third walk exactly once.
        if (_moveSevenBackwardCoroutine != null) 
        {
            StopCoroutine(_moveSevenBackwardCoroutine);
        }
        _moveSevenBackwardCoroutine = null;

        while (timer < _companionMoveToSeven2Time)
        {
            float distance = Vector3.Distance(companion.position, _companionToSevenPosition2.position);
            var target = Vector3.Lerp(_companionToSevenPosition1.position, _companionToSevenPosition2.position, _companionMoveToSevenCurve.Evaluate(timer / _companionMoveToSeven2Time));
            companion.position = target + Vector3.up * (Mathf.Sin(angleMovement * Mathf.Deg2Rad) * (distance / 4));
            angleMovement = Mathf.Lerp(0, 180, _companionMoveToSevenCurve.Evaluate(timer / _companionMoveToSeven2Time));
            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);

            // The third backward walk starts once 70 percent of the move time has passed. It is
            // told not to return to idle.
            if (timer > _companionMoveToSeven2Time * 0.7f && 
                _moveSevenBackwardCoroutine == null)
            {
                _moveSevenBackwardCoroutine = StartCoroutine(MoveSevenBackward(
                    _sevenWalkBackwardDistance3, returnToIdle: false, velocity: _sevenWalkBackwardVelocity3));
            }

            timer += Time.deltaTime;

            yield return null;
        }

        // The finger-touch request is queued without waiting for it to start, and the flash delay
        // below runs at the same time.
        _seven.NextAnimationDictionary[(int)Tracks.BASE].Clear();
        _seven.NextAnimationDictionary[(int)Tracks.BASE].Add(_fingerTouchAnimationRequest);

        yield return null;
        
        timer = 0;
        // swingOffset is already back at 0 here, so these hover loops hold the companion exactly
        // at _companionToSevenPosition2 while it keeps turning toward the eye point.
        while (timer < _companionSevenTouchFlashDelay)
        {
            companion.position = _companionToSevenPosition2.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset,
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);

            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            
            timer += Time.deltaTime;
            yield return null;
        }

        // Each flash is two yoyo loops of half the flash time. The loop below waits until both
        // tweens have finished.
        _companionInnerLightTween = innerHaloLight.DOFade(0, _companionSevenTouchFlashTime / 2).SetLoops(_companionSevenTouchNumberFlashes * 2, LoopType.Yoyo);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionSevenTouchFlashTime / 2).SetLoops(_companionSevenTouchNumberFlashes * 2, LoopType.Yoyo);

        while (_companionInnerLightTween.IsPlaying() || _companionOuterLightTween.IsPlaying())
        {
            companion.position = _companionToSevenPosition2.position - new Vector3(
                Mathf.Sin(angleMovement * Mathf.Deg2Rad) * swingOffset, 
                Mathf.Sin((angleMovement + 45) * Mathf.Deg2Rad) * swingOffset, 0);

            angleMovement++;
            if (angleMovement > 360)
            {
                angleMovement -= 360;
            }

            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            yield return null;
        }
        
        // The character returns to idle after the flashes, before CompanionHappyWithSeven begins.
        yield return SetAndWaitAnimationStart(_seven, _idleAnimationRequest, Tracks.BASE, CharacterAnimationStates.Idle);
        yield return null;
    }

    /// <summary>
    /// Moves the companion to a point above the character with a downward half-sine dip. It then
    /// circles that point along a horizontal figure eight while both halos flash, and ends with a
    /// small sideways nudge there and back.
    /// </summary>
    IEnumerator CompanionHappyWithSeven(Transform companion, SpriteRenderer innerHaloLight, SpriteRenderer outerHaloLight)
    {
        float timer = 0;
        float angleMovement = 0;

        // The target is recomputed from the character's collider every frame, so the approach
        // follows the character if it moves. The dip phase reads _companionMoveToSevenCurve, not
        // _companionToCenterCurve.
        while (timer < _companionToCenterTime)
        {
            float distance = Vector3.Distance(companion.position, _seven.GetCharacterCollider().bounds.center + (Vector3)_companionCenterOverSeven);
            var target = Vector3.Lerp(_companionToSevenPosition2.position, _seven.GetCharacterCollider().bounds.center + (Vector3)_companionCenterOverSeven, _companionToCenterCurve.Evaluate(timer / _companionToCenterTime));
            companion.position = target + Vector3.down * (Mathf.Sin(angleMovement * Mathf.Deg2Rad) * (distance / 4));
            angleMovement = Mathf.Lerp(0, 180, _companionMoveToSevenCurve.Evaluate(timer / _companionToCenterTime));

            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);

            timer += Time.deltaTime;
            yield return null;
        }

        // The loop count is the whole number of _companionMoveToSevenFlashTime periods in the
        // happy time, while each loop lasts half of _companionSevenTouchFlashTime. Example: 6 /
        // 0.5 gives 12, so 23 inner loops and 24 outer loops.
        _companionInnerLightTween = innerHaloLight.DOFade(0, _companionSevenTouchFlashTime / 2).SetLoops(Mathf.FloorToInt(_companionHappyTime / _companionMoveToSevenFlashTime) * 2 - 1, LoopType.Yoyo);
        _companionOuterLightTween = outerHaloLight.DOFade(1, _companionSevenTouchFlashTime / 2).SetLoops(Mathf.FloorToInt(_companionHappyTime / _companionMoveToSevenFlashTime) * 2, LoopType.Yoyo);

        // Each full figure eight takes 720 degrees, because x uses the half angle. With the
        // default 2 laps this is 360 × 2 × 2 + 270 = 1710 degrees.
        float totalAngle = 360 * _companionNumberInfinites * 2 + 270;
        angleMovement = 0;
        timer = 0;
        // The loop stops 10 degrees short of the total. If the curve never maps to values near 1,
        // the angle never gets that far and the loop does not end.
        while (angleMovement < totalAngle - 10)
        {
            companion.position = _seven.GetCharacterCollider().bounds.center +
                                 (Vector3)_companionCenterOverSeven +
                                 new Vector3(Mathf.Sin((angleMovement / 2) * Mathf.Deg2Rad) * _companionInfinitDimension,
                                             Mathf.Sin(angleMovement * Mathf.Deg2Rad) * _companionInfinitDimension / 2, 0);
            // The angle comes from the curve at timer / _companionHappyTime, so the curve's shape
            // sets the speed along the path. It is updated after the position, so each frame uses
            // the previous frame's angle.
            angleMovement = Mathf.Lerp(0, totalAngle, _companionInfinitesCurve.Evaluate(timer / _companionHappyTime));
            LookTo(companion, _seven.GetCharacterCollider().bounds.center + (Vector3)_sevenOffsetEyeFromCenter);
            timer += Time.deltaTime;
            yield return null;
        }

        _companionMoveTween.Kill(false);
        // Two yoyo loops move the companion left by _companionSmoothStopMovement and back to where
        // it started.
        _companionMoveTween = companion.DOMoveX(companion.position.x - _companionSmoothStopMovement, _companionSmoothStopTime).SetEase(_companionSmoothStopCurve).SetLoops(2, LoopType.Yoyo);
        
        yield return _companionMoveTween.WaitForCompletion();

        yield return null;
    }

    /// <summary>
    /// Sets a z rotation that points the given transform toward sightDestination at once, without a
    /// tween. The parameter shadows the component's own transform property.
    /// </summary>
    void LookTo(Transform transform, Vector3 sightDestination)
    {
        // Acos of the x component of the unit direction gives 0 to 180 degrees. It is negated when
        // the target is lower, so the result lies between -180 and 180. Example: a target straight
        // below gives acos(0) = 90, negated to -90.
        float _rotationAngle = Mathf.Acos((sightDestination.x - transform.position.x) / Vector2.Distance(sightDestination, transform.position)) * Mathf.Rad2Deg;
        if (sightDestination.y - transform.position.y < 0)
        {
            _rotationAngle *= -1;
        }
        transform.rotation = Quaternion.Euler(0, 0, _rotationAngle);
    }
}

}
