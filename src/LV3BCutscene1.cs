/*
 * Runs a one-shot cutscene when a playable character enters this trigger. A villager runs left,
 * and a drone spawned from an enemy spawner chases it and aims its drive gun at it. If the drone
 * gets a character driver during any phase, the villager flees to the guardian house, which is
 * then activated, and the saved state becomes 2. Otherwise the villager's light bullet is pulled
 * out and the villager explodes, and the saved state becomes 1. The state is written into save
 * data under this object's UUID, and on load it decides whether the trigger and the house are
 * active. ResetCutscene stops every coroutine and puts the scene back, so it needs Start to have
 * cached the collider and the villager's position first.
 */
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.Tools;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The collider is both the trigger and a one-shot latch: it is switched off when the cutscene
    /// starts and switched on again only by a reset, or by a load whose state is 0.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV3BCutscene1 : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {
        /// <summary>
        /// The spawner stays inactive until the run delay has passed; its spawned instance becomes
        /// the drone.
        /// </summary>
        [SerializeField][HideInInspector] private EnemySpawner _enemySpawner = default;
        /// <summary>
        /// Seconds the villager runs before the drone spawns; with 0 the spawn happens on the
        /// coroutine's first frame.
        /// </summary>
        [SerializeField][HideInInspector] private float _droneDelayOnStart = default;
        /// <summary>
        /// Leftward speed of the drone while it closes in, in units per second, against the
        /// villager's own run speed.
        /// </summary>
        [SerializeField][HideInInspector] private float _droneFlyVelocity = 11f;
        [SerializeField][HideInInspector] private SkeletonAnimation _villager = default;
        [SerializeField][HideInInspector] private string _villagerRunAnimationName = "";
        /// <summary>
        /// The durations of the start-control, end-control and start-suicide animations are read
        /// from the villager's skeleton data to time those phases.
        /// </summary>
        [SerializeField][HideInInspector] private string _villagerStartControlAnimationName = "";
        [SerializeField][HideInInspector] private string _villagerIdleControlAnimationName = "";
        [SerializeField][HideInInspector] private string _villagerEndControlAnimationName = "";
        [SerializeField][HideInInspector] private string _villagerStartSuicideAnimationName = "";
        [SerializeField][HideInInspector] private string _villagerIdleSuicideAnimationName = "";
        [SerializeField][HideInInspector] private string _villagerAfraidAnimationName = "";
        [SerializeField][HideInInspector] private float _villagerRunVelocity = 10f;
        /// <summary>
        /// Measured from the start of the start-control animation, because the timer is not reset
        /// between the two control waits; it is also passed as the lightdrive effect duration.
        /// </summary>
        [SerializeField][HideInInspector] private float _villagerLightDriveTime = 10f;
        /// <summary>
        /// Counted from the start of the start-suicide animation, since the timer carries on; if it
        /// is shorter than that animation, the idle-suicide wait is skipped.
        /// </summary>
        [SerializeField][HideInInspector] private float _villagerSuicideTime = 3f;
        [SerializeField][HideInInspector] private float _villagerAfraidTime = 3.5f;
        [SerializeField][HideInInspector] private float _guardianHouseToActivateDelay = 1.5f;
        /// <summary>
        /// The drone aims at this point every frame, and the extracted bullet ends up parented
        /// here.
        /// </summary>
        [SerializeField][HideInInspector] private Transform _villagerAimPoint = default;
        [SerializeField][HideInInspector] private GameObject _guardianHouseToActivate = default;
        // START SUICIDE
        [SerializeField] private List<ParticleSystem> _villagerExplosionParticles = default;
        /// <summary>
        /// Disabled at the explosion so that only the particles stay visible.
        /// </summary>
        [SerializeField] private MeshRenderer _villagerCharacterMeshes = default;
        /// <summary>
        /// A single particle is emitted here, and the eye sprite follows its position and rotation.
        /// </summary>
        [SerializeField] private ParticleSystem _villagerHeadExplosionParticle = default;
        [SerializeField] private SpriteRenderer _villagerEyeExplosion = default;
        [SerializeField] private float _villagerEyeFlashTime = 0.25f;
        [SerializeField] private float _villagerEyeFlashDelay = 3f;
        /// <summary>
        /// The fade tween loops twice per flash; for example 2 flashes of 0.25 s give 4 loops
        /// lasting 1 s.
        /// </summary>
        [SerializeField] private int _villagerEyeNumberFlashes = 2;
        [SerializeField] private float _villagerEyeSwichOffTime = 0.5f;
        [SerializeField] private AnimationCurve _villagerEyeSwitchOffCurve = new AnimationCurve();
        // END SUICIDE
        [EventRef] public string _audioEvent = "";
        /// <summary>
        /// Cutscene state as saved: 0 not played, 1 villager exploded, 2 villager reached the
        /// house.
        /// </summary>
        private int _end = default;
        /// <summary>
        /// Key of this cutscene in the save's cutscene dictionary.
        /// </summary>
        private string _uuid = "";
        private Collider2D _collider = default;
        /// <summary>
        /// The coroutine handles are kept so that ResetCutscene can stop any phase still running.
        /// </summary>
        private Coroutine _playCutsceneCoroutine = default;
        private Coroutine _playVillagerOnTheRunCoroutine = default;
        private Coroutine _playExplosionCoroutine = default;
        private Character _drone = default;
        /// <summary>
        /// The light bullet taken from the drive gun; it is cleared whenever the drone gets a
        /// driver or the bullet is released.
        /// </summary>
        private LightBullet _lightBullet = default;
        /// <summary>
        /// One cached wait object, reused every frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Queued on the drone once it is in script mode, so that it plays the flying-forward
        /// animation during the chase.
        /// </summary>
        private AnimationStructs.AnimationRequest _flyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FlyingForward, true, 0f, 1f, 0.2f, 1f, false, false);
        /// <summary>
        /// Kept so that a reset can kill the eye flash tween.
        /// </summary>
        private Sequence _eyeSequence = default;
        /// <summary>
        /// Captured in Start, before the villager moves, and restored on every reset.
        /// </summary>
        private Vector3 _villagerInitialPosition = Vector3.zero;

        /// <summary>
        /// The order matters: the collider and the initial position are cached before ResetCutscene
        /// reads them, and the reset hides the villager until the cutscene runs.
        /// </summary>
        private void Start()
        {
            _collider = GetComponent<Collider2D>();
            _uuid = GetComponent<UUID>().ID;
            _villagerInitialPosition = _villager.transform.position;
            _end = 0;
            ResetCutscene();
        }

        /// <summary>
        /// Listening follows the enabled state, so a disabled object ignores save and load events.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.SaveGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.SaveGame>();
        }

        /// <summary>
        /// Puts everything back to the unplayed look and re-enables the trigger; callers that
        /// restore a finished state switch the collider off again afterwards.
        /// </summary>
        private void ResetCutscene()
        {
            // STOP COROUTINES
            if (_playCutsceneCoroutine != null)
                StopCoroutine(_playCutsceneCoroutine);
            if (_playVillagerOnTheRunCoroutine != null)
                StopCoroutine(_playVillagerOnTheRunCoroutine);
            if (_playExplosionCoroutine != null)
                StopCoroutine(_playExplosionCoroutine);

            // RECOVER LIGHTBULLET
            if (_lightBullet != null)
                if (_lightBullet.transform.parent == this.transform || _lightBullet.transform.parent == _villagerAimPoint)
                    _lightBullet.ChangeOwnerAndMove(null);
            _lightBullet = null;
            // START COLLIDER
            _collider.enabled = true;
            // DE ACTIVATE HOUSE
            _guardianHouseToActivate.SetActive(false);
            // START CHARACTER SPINE RENDERER PARTS
            _villagerCharacterMeshes.enabled = true;
            // RESET SUICIDE
            foreach (ParticleSystem ps in _villagerExplosionParticles)
                ps.Stop();
            _villagerHeadExplosionParticle.Stop();
            // An alpha of zero hides the eye sprite until the explosion sets it to 1.
            _villagerEyeExplosion.SetAlpha(0f);
            // RESET CHARACTER POSITION
            _villager.transform.position = _villagerInitialPosition;
            // DEACTIVATE CHARACTER
            _villager.gameObject.SetActive(false);
            // RESET DOTWEEN SEQUENCE
            if (_eyeSequence != null)
                _eyeSequence.Kill();
            // DESTROY ENEMY
            if (_enemySpawner.Spawned)
                _enemySpawner.GiveBackCurrentObjectInstance(true);
            // The spawner is disabled so that nothing spawns before the cutscene reaches the drone
            // phase.
            _enemySpawner.gameObject.SetActive(false);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Reacts only to the playable-character layer and only while the latch is open;
            // turning the collider off right away stops a second start.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && _collider.enabled)
            {
                // DE ACTIVATE COLLIDER
                _collider.enabled = false;
                _playCutsceneCoroutine = StartCoroutine(PlayCutscene());
            }
        }

        #region CUTSCENE STATE SAVE / LOAD EVENTS
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty scene path applies to every scene; otherwise only the scene this object
            // belongs to is handled.
            if (eventType.PathScene != "")
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                    return;
            // Overwrites any earlier entry for this UUID with the current state.
            eventType.GameSave.Cutscenes[_uuid] = _end;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                    return;
            // A missing entry or 0 means not played: the cutscene is reset and can be triggered
            // again. Values other than 0, 1 or 2 change nothing.
            if (!eventType.GameSave.Cutscenes.ContainsKey(_uuid) || eventType.GameSave.Cutscenes[_uuid] == 0)
            {
                ResetCutscene();
                _collider.enabled = true;
                _end = 0;
                return;
            }
            if (eventType.GameSave.Cutscenes[_uuid] == 1)
            {
                ResetCutscene();
                // Exploded outcome: the house stays off and the trigger stays closed, so the
                // cutscene cannot replay.
                _guardianHouseToActivate.SetActive(false);
                _collider.enabled = false;
                _end = 1;
                return;
            }
            if (eventType.GameSave.Cutscenes[_uuid] == 2)
            {
                ResetCutscene();
                // Fled outcome: the villager is already gone and the house is active.
                _guardianHouseToActivate.SetActive(true);
                _collider.enabled = false;
                _end = 2;
                return;
            }
        }
        #endregion

        #region CUTSCENE COROUTINES
        private IEnumerator PlayCutscene()
        {
            // The sound starts at the villager's position and is stopped with a fade-out on every
            // flee branch.
            EventInstance _audioInstance = RuntimeManager.CreateInstance(_audioEvent);
            _audioInstance.set3DAttributes(RuntimeUtils.To3DAttributes(_villager.transform.position));
            _audioInstance.start();

            _villager.gameObject.SetActive(true);
            _villager.AnimationName = _villagerRunAnimationName;
            float timer = 0f;
            // Opening run: the villager moves left each frame until the drone delay has passed.
            while (timer < _droneDelayOnStart)
            {
                timer += Time.deltaTime;
                _villager.transform.position += Vector3.left * _villagerRunVelocity * Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            _enemySpawner.gameObject.SetActive(true);
            _enemySpawner.SpawnObject();
            _drone = _enemySpawner.CurrentSpawnedObject.GetComponent<Character>();
            _villager.transform.position += Vector3.left * _villagerRunVelocity * Time.deltaTime;
            yield return _waitForEndOfFrame;
            // Script mode is only requested; the loop waits until the drone's mode state has
            // actually switched, while the villager keeps running.
            _drone.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            while (_drone.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                _lightBullet = null;
                _villager.transform.position += Vector3.left * _villagerRunVelocity * Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            // The drone is turned to face left, the way both of them travel.
            _drone.SetFlipScriptMode(-1);
            DriveGunEquipment driveGun = (DriveGunEquipment)_drone.GetEquipment();
            DriveGunVisualEffects driveGunVfx = driveGun.GetComponent<DriveGunVisualEffects>();
            _drone.NextAnimationDictionary[0].Add(_flyAnimationRequest);
            float maxDistance = _drone.GetComponent<AIBrain>().MaxDistanceDriveGun;
            AIOutputController aiOutput = _drone.GetComponent<AIBrain>().AIOutputController;
            float distance;
            // Chase: both move left while the drone aims and fires each frame. It ends when the
            // gap reaches MaxDistanceDriveGun or the drone gets a driver. For example, at speeds
            // of 10 and 11 a gap of 8 closes to 5 in about 3 seconds.
            do
            {
                _villager.transform.position += Vector3.left * _villagerRunVelocity * Time.deltaTime;
                _drone.transform.position += Vector3.left * _droneFlyVelocity * Time.deltaTime;
                aiOutput.Aim(_villagerAimPoint.position);
                _drone.UseEquipmentInScriptMode();
                distance = Vector2.Distance(_villager.transform.position, _drone.transform.position);
                yield return _waitForEndOfFrame;
            }
            while (distance > maxDistance && _drone.GetCharacterDriver() == null);
            // A driver, checked here and after each later wait, sends the villager fleeing and
            // ends this coroutine.
            if (_drone.GetCharacterDriver() != null)
            {
                _lightBullet = null;
                _playVillagerOnTheRunCoroutine = StartCoroutine(PlayVillagerOnTheRun());
                _audioInstance.stop(STOP_MODE.ALLOWFADEOUT);
                yield break;
            }
            else
            {
                // In range: the gun's bullet is taken and the lightdrive effect runs on the aim
                // point in Control mode. The villager stops moving from here on.
                _lightBullet = driveGun.GetBullet();
                driveGunVfx.StartLightdriveEffects(_lightBullet.VisualEffects, _villagerAimPoint, _villagerAimPoint, _villagerLightDriveTime, DriveGunStatus.GunModes.Control);
                _villager.AnimationName = _villagerStartControlAnimationName;
                timer = 0f;
                // Waits out the start-control animation and stops early if a driver appears.
                while (timer < _villager.skeletonDataAsset.GetAnimationStateData().SkeletonData.FindAnimation(_villagerStartControlAnimationName).Duration
                 && _drone.GetCharacterDriver() == null)
                {
                    timer += Time.deltaTime;
                    aiOutput.Aim(_villagerAimPoint.position);
                    _drone.UseEquipmentInScriptMode();
                    yield return _waitForEndOfFrame;
                }
                if (_drone.GetCharacterDriver() != null)
                {
                    driveGunVfx.StopLightdriveEffects(_lightBullet.VisualEffects);
                    _playVillagerOnTheRunCoroutine = StartCoroutine(PlayVillagerOnTheRun());
                    _audioInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    yield break;
                }
                else
                {
                    _villager.AnimationName = _villagerIdleControlAnimationName;
                    // The timer carries on, so the remaining wait is LightDriveTime minus the
                    // animation length; for example 10 − 1.5 gives 8.5 more seconds.
                    while (timer < _villagerLightDriveTime && _drone.GetCharacterDriver() == null)
                    {
                        timer += Time.deltaTime;
                        aiOutput.Aim(_villagerAimPoint.position);
                        _drone.UseEquipmentInScriptMode();
                        yield return _waitForEndOfFrame;
                    }
                    if (_drone.GetCharacterDriver() != null)
                    {
                        driveGunVfx.StopLightdriveEffects(_lightBullet.VisualEffects);
                        _playVillagerOnTheRunCoroutine = StartCoroutine(PlayVillagerOnTheRun());
                        _audioInstance.stop(STOP_MODE.ALLOWFADEOUT);
                        yield break;
                    }
                    else
                    {
                        // Extraction: the effects end, the bullet leaves the gun and moves to the
                        // aim point. From here on no driver check remains, so the explosion path
                        // is fixed.
                        driveGunVfx.StartEndLightdriveEffects(_lightBullet.VisualEffects, _villagerAimPoint);
                        driveGunVfx.StopLightdriveEffects(_lightBullet.VisualEffects, true);
                        driveGun.TryRemoveLightBullet(_lightBullet);
                        _lightBullet.MoveBulletTo(_villagerAimPoint);
                        // The bullet is parented here while it moves, then to the aim point at
                        // zero local position so that it sits on the villager.
                        _lightBullet.transform.SetParent(this.transform);
                        while (_lightBullet.IsMoving)
                        {
                            aiOutput.Aim(_villagerAimPoint.position);
                            _drone.UseEquipmentInScriptMode();
                            yield return _waitForEndOfFrame;
                        }
                        _lightBullet.transform.SetParent(_villagerAimPoint);
                        _lightBullet.transform.localPosition = Vector3.zero;
                        _villager.AnimationName = _villagerEndControlAnimationName;
                        timer = 0f;
                        // During the end-control animation the drone only aims and does not fire.
                        while (timer < _villager.skeletonDataAsset.GetAnimationStateData().SkeletonData.FindAnimation(_villagerEndControlAnimationName).Duration)
                        {
                            timer += Time.deltaTime;
                            aiOutput.Aim(_villagerAimPoint.position);
                            yield return _waitForEndOfFrame;
                        }
                        _villager.AnimationName = _villagerStartSuicideAnimationName;
                        timer = 0f;
                        // The switch to the idle-suicide animation comes 0.05 s before the start
                        // animation ends.
                        while (timer < _villager.skeletonDataAsset.GetAnimationStateData().SkeletonData.FindAnimation(_villagerStartSuicideAnimationName).Duration - 0.05f)
                        {
                            timer += Time.deltaTime;
                            aiOutput.Aim(_villagerAimPoint.position);
                            _drone.UseEquipmentInScriptMode();
                            yield return _waitForEndOfFrame;
                        }
                        _villager.AnimationName = _villagerIdleSuicideAnimationName;
                        while (timer < _villagerSuicideTime)
                        {
                            timer += Time.deltaTime;
                            aiOutput.Aim(_villagerAimPoint.position);
                            _drone.UseEquipmentInScriptMode();
                            yield return _waitForEndOfFrame;
                        }
                        // The bullet is released with no owner, the explosion starts, and the
                        // drone goes back to Normal mode; the state becomes 1 only once that mode
                        // is in effect.
                        _lightBullet.ChangeOwnerAndMove(null);
                        _lightBullet = null;
                        _playExplosionCoroutine = StartCoroutine(ExplodeSuicideCoroutine());
                        _drone.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
                        while (_drone.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal)
                        {
                            yield return _waitForEndOfFrame;
                        }
                        _end = 1;
                        // The villager is hidden 15 seconds later and the audio instance is
                        // released.
                        yield return new WaitForSeconds(15f);
                        _villager.gameObject.SetActive(false);
                        _audioInstance.release();

                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Flee path: the villager plays the afraid animation for _villagerAfraidTime, then runs
        /// left until its x is at or past the house's x. Over the first second the speed ramps
        /// linearly from 0; for example at 0.5 s with a run velocity of 10 it moves at 5 units/s,
        /// and after that at full speed. The villager is hidden, the house is switched on after the
        /// delay, and only then does the state become 2, so a save during the delay keeps the
        /// previous value.
        /// </summary>
        private IEnumerator PlayVillagerOnTheRun()
        {
            float timer = 0f;
            _villager.AnimationName = _villagerAfraidAnimationName;
            while (timer < _villagerAfraidTime)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            _villager.AnimationName = _villagerRunAnimationName;
            float velocity = 0f;
            timer = 0f;
            do
            {
                if(timer < 1f)
                {
                    timer += Time.deltaTime;
                    velocity = Mathf.Lerp(0f, _villagerRunVelocity, timer);
                }
                else if (velocity != _villagerRunVelocity)
                    velocity = _villagerRunVelocity;
                _villager.transform.position += Vector3.left * velocity * Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            while (_villager.transform.position.x > _guardianHouseToActivate.transform.position.x);
            _villager.gameObject.SetActive(false);
            yield return new WaitForSeconds(_guardianHouseToActivateDelay);
            _guardianHouseToActivate.SetActive(true);
            _villager.gameObject.SetActive(false);
            _end = 2;
            yield return null;
        }

        /// <summary>
        /// Plays the body explosion particles and hides the villager meshes. One head particle is
        /// emitted, and the code waits a frame so that it exists before being read into the
        /// one-slot array. The eye sprite becomes opaque and then tracks that particle's position
        /// and inverted rotation until its lifetime runs out.
        /// </summary>
        private IEnumerator ExplodeSuicideCoroutine()
        {
            ParticleSystem.Particle[] particle = new ParticleSystem.Particle[1];
            foreach (ParticleSystem ps in _villagerExplosionParticles)
                ps.Play();
            _villagerCharacterMeshes.enabled = false;
            _villagerHeadExplosionParticle.Emit(1);
            yield return _waitForEndOfFrame;
            _villagerHeadExplosionParticle.GetParticles(particle);
            _villagerEyeExplosion.SetAlpha(1f);
            _eyeSequence = DOTween.Sequence();
            // The flashes start after the flash delay. The switch-off fade is inserted at the
            // sequence's current end; for example with a delay of 3, 2 flashes of 0.25 s and 0.5 s
            // off, the flashes run from 3 s to 4 s and the fade from 4 s to 4.5 s.
            _eyeSequence.Insert(_villagerEyeFlashDelay, _villagerEyeExplosion.DOFade(0f, _villagerEyeFlashTime).SetLoops(2 * _villagerEyeNumberFlashes));
            _eyeSequence.Insert(_eyeSequence.Duration(), _villagerEyeExplosion.DOFade(0f, _villagerEyeSwichOffTime).SetEase(_villagerEyeSwitchOffCurve));
            while (particle[0].remainingLifetime > 0f)
            {
                _villagerHeadExplosionParticle.GetParticles(particle);
                _villagerEyeExplosion.transform.position = particle[0].position;
                _villagerEyeExplosion.transform.rotation = Quaternion.Euler(-particle[0].rotation3D);
                yield return _waitForEndOfFrame;
            }
        }
        #endregion
    }
}
