/*
 * Runs a scripted five-phase boss sequence and stores its progress in the save system as a state
 * tier of 0, 1 or 2 under this object's UUID. When the player's character enters this object's
 * trigger, PlayBossFight starts and chains the phase coroutines. Each of phases 1 to 3 waits for
 * its timeline to reach its end. It then waits until its spawned dark-light agents are no longer
 * active and enabled, and finally calls PlayExplosionHotspot and swaps the machinery sprites. The
 * _end field is the shared state: phase 4 sets it to 1 and phase 5 sets it to 2. SaveGame events
 * write _end out, and LoadGame events map it back through Reset, SetEnd1 or SetEnd2 to rebuild the
 * scene. Those three methods stop every running coroutine and tween before writing scene state,
 * and they put back the spawner movement values that Start captured and phase 4 overrides.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using DG.DeExtensions;
using FMODUnity;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The final boss fight of LV5.
    /// Phases 1 to 3 each play a timeline, spawn darklight agents and destroy
    /// one light hotspot together with part of the light machinery once the
    /// agents are gone. Phase 4 spawns every agent with faster movement and
    /// hands out light bullets when the player has too few of them. Phase 5
    /// makes Seven walk exhausted until he collapses.
    /// <br/>
    /// State tiers (UUID Cutscenes int):
    /// 0 - initial state (boss fight not played)
    /// 1 - phases 1 to 4 completed, mid save
    /// 2 - phase 5 completed, final save
    /// </summary>
    public class LV5FinalBossFight : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {
        /// <summary>
        /// The three explosion triggers are each switched with a null element: right-top in phase
        /// 2, left in phase 3 and right in phase 4. Phases 1 to 4 spawn or wait on agents from the
        /// four spawners. Phase 4 overwrites the spawners' movement settings, and Reset, SetEnd1
        /// and SetEnd2 restore the values read in Start.
        /// </summary>
        [Header("Darklight")]
        [SerializeField] private DarkLightExplosionTriggerActiveElement _darkLightExplosionTriggerLeft;
        [SerializeField] private DarkLightExplosionTriggerActiveElement _darkLightExplosionTriggerRightTop;
        [SerializeField] private DarkLightExplosionTriggerActiveElement _darkLightExplosionTriggerRight;
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerLeft;
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerLeftTop;
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerCenterTop;
        [SerializeField] private DarkLightSpawnerV2 _darklightSpawnerRightTop;

        /// <summary>
        /// The visible hotspots are switched on and off from phase to phase. Left, right and center
        /// are exploded and deactivated in phases 1, 2 and 3, in that order. Both machinery
        /// hotspots are switched off at every explosion, and phase 4 adds their bullet counts to
        /// its tally.
        /// </summary>
        [Header("Lighthotspot")]
        [SerializeField] private LightHotspot _lightHotspotLeft;
        [SerializeField] private LightHotspot _lightHotspotLeftMachinery;
        [SerializeField] private LightHotspot _lightHotspotCenter;
        [SerializeField] private LightHotspot _lightHotspotRight;
        [SerializeField] private LightHotspot _lightHotspotRightMachinery;
        [Space]
        [SerializeField] private LightHotspot _lightHotspotLeftInvisible;
        [SerializeField] private LightHotspot _lightHotspotCenterInvisible;
        [SerializeField] private LightHotspot _lightHotspotRightInvisible;
        [SerializeField] private SpriteRenderer _lightHotspotLLockSprite;
        [SerializeField] private SpriteRenderer _lightHotspotCLockSprite;
        [SerializeField] private SpriteRenderer _lightHotspotRLockSprite;
        [Space]
        [SerializeField] private ParticleSystem _lightHotspotLeftSparks;
        [SerializeField] private ParticleSystem _lightHotspotCenterSparks;
        [SerializeField] private ParticleSystem _lightHotspotRightSparks;
        [Space]
        [SerializeField] private ParticleSystem _lightHotspotExplosionParticles;
        [SerializeField] private SpriteRenderer _lightHotspotDonutSprite;

        [Header("Light machinery")]
        [SerializeField] private LightMachinery _leftMachinery;
        [SerializeField] private LightMachinery _rightMachinery;
        /// <summary>
        /// Phase 3 shuts down the collider, sparks and donut manager the first time the gun holds
        /// exactly two bullets, then flashes the fake donut out.
        /// </summary>
        [SerializeField] private UnityEngine.Collider2D _lightMachineryCollider;
        [SerializeField] private ParticleSystem _lightMachinerySparks;
        [SerializeField] private GameObject _lightMachineryDonutManager;
        [SerializeField] private SpriteRenderer _lightMachineryFakeDonut;
        /// <summary>
        /// The intact base and horns give way to stage 1 after phase 1, and the horns move to stage
        /// 2 after phase 2. After phase 3 only the stage 2 base stays visible, which is also the
        /// layout SetEnd1 and SetEnd2 rebuild.
        /// </summary>
        [SerializeField] private SpriteRenderer _lightMachineryBase;
        [SerializeField] private SpriteRenderer _lightMachineryHornLeft;
        [SerializeField] private SpriteRenderer _lightMachineryHornRight;
        [SerializeField] private SpriteRenderer _lightMachineryBaseDestroyed1;
        [SerializeField] private SpriteRenderer _lightMachineryBaseDestroyed2;
        [SerializeField] private SpriteRenderer _lightMachineryHornLeftDestroyed1;
        [SerializeField] private SpriteRenderer _lightMachineryHornLeftDestroyed2;
        [SerializeField] private SpriteRenderer _lightMachineryHornRightDestroyed1;
        [SerializeField] private SpriteRenderer _lightMachineryHornRightDestroyed2;
        [SerializeField] private ParticleSystem _lightMachineryDirtFallParticle1;
        [SerializeField] private ParticleSystem _lightMachineryDirtFallParticle2;
        /// <summary>
        /// This ripple post-process volume is hidden at weight 0. Phase 4 raises its weight to 1
        /// while handing out bullets and drops it back to 0 when the fade-out tween completes.
        /// </summary>
        [SerializeField] private PostProcessVolume _ppRippleVolume;
        /// <summary>
        /// The flash and halo sprites by each invisible hotspot blink once when a bullet appears
        /// there. Every reset path puts them back to alpha 0.
        /// </summary>
        [SerializeField] private SpriteRenderer _bulletFlashLeft;
        [SerializeField] private SpriteRenderer _bulletHaloFlashLeft;
        [SerializeField] private SpriteRenderer _bulletFlashCenter;
        [SerializeField] private SpriteRenderer _bulletHaloFlashCenter;
        [SerializeField] private SpriteRenderer _bulletFlashRight;
        [SerializeField] private SpriteRenderer _bulletHaloFlashRight;

        [Header("Other")]
        [SerializeField] private UnityEngine.Collider2D _initialSaveTrigger;
        [SerializeField] private UnityEngine.Collider2D _midSaveTrigger;
        [SerializeField] private UnityEngine.Collider2D _finalSaveTrigger;
        /// <summary>
        /// The forced-walk collider is on while phase 5 runs and in the tier 1 layout, and off
        /// otherwise.
        /// </summary>
        [SerializeField] private UnityEngine.Collider2D _forceWalkCollider;
        /// <summary>
        /// Each of the five phases plays its own timeline. Reset binds and evaluates all five in
        /// phase order.
        /// </summary>
        [SerializeField] private TimelineAsset _firstPhaseTimeline;
        [SerializeField] private TimelineAsset _secondPhaseTimeline;
        [SerializeField] private TimelineAsset _thirdPhaseTimeline;
        [SerializeField] private TimelineAsset _fourthPhaseTimeline;
        [SerializeField] private TimelineAsset _fifthPhaseTimeline;
        /// <summary>
        /// The chase emitter is enabled in tier 1 and disabled once phase 5 has taken control of
        /// the character, and in tier 2. After any method here sets them, at most one parameter
        /// trigger is active: the fourth before the fight has started, the fifth from phase 1 and
        /// the sixth from phase 5 or tier 1.
        /// </summary>
        [SerializeField] private StudioEventEmitter _chaseSoundEmitter;
        [SerializeField] private StudioParameterTrigger _fourthPhaseSoundTrigger;
        [SerializeField] private StudioParameterTrigger _fifthPhaseSoundTrigger;
        [SerializeField] private StudioParameterTrigger _sixthPhaseSoundTrigger;

        /// <summary>
        /// These are the phase 4 overrides for all four spawners: the pause between moves, the
        /// duration of a move and the nodes crossed per move. With the defaults, every agent pauses
        /// 0.2 s, moves for 0.2 s and crosses 2 nodes.
        /// </summary>
        [SerializeField] [Min(0)] private float _darkLightAgentMovementPauseTime = 0.2f;
        [SerializeField] [Min(0)] private float _darkLightAgentMovementTime = 0.2f;
        [SerializeField] [Min(1)] private int _darkLightNumberNodesPerMovement = 2;

        /// <summary>
        /// Blobs whose clouds are reactivated if they are inactive. First-phase blobs are
        /// reactivated from phase 2 onward, second-phase blobs from phase 3 and third-phase blobs
        /// in phase 4.
        /// </summary>
        [SerializeField] private List<DarkLightBlob> _firstPhaseBlobs = new List<DarkLightBlob>();
        [SerializeField] private List<DarkLightBlob> _secondPhaseBlobs = new List<DarkLightBlob>();
        [SerializeField] private List<DarkLightBlob> _thirdPhaseBlobs = new List<DarkLightBlob>();

        /// <summary>
        /// Phase 5 pushes these requests under key 0 of the character's NextAnimationDictionary.
        /// The same instances are reused every frame rather than built anew.
        /// </summary>
        private AnimationStructs.AnimationRequest _idleTiredAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.IdleTired, true,0, 1.0f, 0.05f, 1.0f, false, false);
        private AnimationStructs.AnimationRequest _walkTiredAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkTired, true,0, 1.0f, 0.05f, 1.0f, false, false);
        private AnimationStructs.AnimationRequest _fallExhaustedFinalBattleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.FallExhaustedFinalBattle, false, 0, 1.0f, 0.2f, 1.0f, false, false);

        /// <summary>
        /// These particle systems start when the right hotspot explodes (phase 2) and when the
        /// center one explodes (phase 3). Reset, SetEnd1 and SetEnd2 stop them all.
        /// </summary>
        [SerializeField] private List<ParticleSystem> _lightMachineryParticlesPhase2 = new List<ParticleSystem>();
        [SerializeField] private List<ParticleSystem> _lightMachineryParticlesPhase3 = new List<ParticleSystem>();

        [Header("Light bullets")]
        [SerializeField] [Min(0)] private float _lightBulletsDelay = 5.0f;
        /// <summary>
        /// Pause in seconds between phases 1 to 4 and after the 5.5 s intro wait.
        /// </summary>
        [SerializeField] private float _timeBetweenPhases = 2.5f;
        /// <summary>
        /// Seconds waited after the fall animation state is first seen, before the character gets
        /// control back.
        /// </summary>
        [SerializeField] private float _sevenExhaustedFallsAnimationTime = 6.4f;
        /// <summary>
        /// Walking speed in units per second, scaled each frame by the rhythm curve.
        /// </summary>
        [SerializeField] private float _sevenExhaustedWalkVelocity = 2.25f;
        /// <summary>
        /// This curve is sampled at the walk-cycle position from 0 to 1, so speed varies within one
        /// tired step.
        /// </summary>
        [SerializeField] private AnimationCurve _sevenExhaustedWalkRhythmCurve = new AnimationCurve();
        /// <summary>
        /// Length in seconds of one tired walk cycle. The phase 5 timer wraps at this value.
        /// </summary>
        [SerializeField] private float _sevenExhaustedWalkAnimationTime = 2.8333f;

        [Header("Sounds")]
        [EventRef]
        public string _lightAppearanceSound = "";

        /// <summary>
        /// Plays each phase's timeline in turn. Awake fetches it from this GameObject.
        /// </summary>
        private PlayableDirector _playableDirector;
        /// <summary>
        /// The character and its drive gun are taken from the collider that entered. Reset, SetEnd1
        /// and SetEnd2 clear them, and PlayBossFight stops before any phase whose check finds
        /// either one null.
        /// </summary>
        private Character _seven;
        private DriveGunEquipment _driveGun;
        private UnityEngine.Collider2D _collider;
        /// <summary>
        /// These handles let Reset and the end-state methods stop a running fight, phase or
        /// explosion before they rewrite the scene.
        /// </summary>
        private Coroutine _bossFightCoroutine;
        private Coroutine _phaseCoroutine;
        private Coroutine _hotspotExplosionCoroutine;
        /// <summary>
        /// These flash tween handles are killed the same way, so an old flash cannot fade a sprite
        /// after a rebuild.
        /// </summary>
        private Tween _lightHotspotDonutFlashTween;
        private Tween _lightMachineryDonutFlashTween;
        /// <summary>
        /// Phase 4 requests these bullets from the level pool, one per invisible hotspot. Every
        /// rebuild hands them to ResetAndDestroy and clears the references.
        /// </summary>
        private LightBullet _bulletL;
        private LightBullet _bulletC;
        private LightBullet _bulletR;

        /// <summary>
        /// A single cached yield instruction shared by every per-frame wait.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Dead zone on horizontal input in phase 5. An absolute value of 0.1 or less counts as
        /// standing still.
        /// </summary>
        private readonly float _WALK_MIN_INPUT = 0.1f;

        //scales of lightHotspots reference
        private float _lightHotspotLockSpriteScale;

        //saved parameters of darkLightSpawner
        private float _agentMovementPauseTimeAgentLeft;
        private float _agentMovementPauseTimeAgentLeftTop;
        private float _agentMovementPauseTimeAgentCenterTop;
        private float _agentMovementPauseTimeAgentRightTop;
        private float _agentMovementPauseTimeAgentRight;
        private float _agentMovementTimeAgentLeft;
        private float _agentMovementTimeAgentLeftTop;
        private float _agentMovementTimeAgentCenterTop;
        private float _agentMovementTimeAgentRightTop;
        private float _agentMovementTimeAgentRight;
        private int _numberNodesPerMovementAgentLeft;
        private int _numberNodesPerMovementAgentLeftTop;
        private int _numberNodesPerMovementAgentCenterTop;
        private int _numberNodesPerMovementAgentRightTop;
        private int _numberNodesPerMovementAgentRight;

        /// <summary>
        /// State tier saved under the UUID. It is 0 before the fight, 1 once phase 4 ends and 2
        /// once phase 5 ends, and it also decides which block of PlayBossFight runs.
        /// </summary>
        private int _end;

        /// <summary>
        /// Key into GameSave.Cutscenes, read in Awake from the UUID component.
        /// </summary>
        private string _uuid;

        /// <summary>
        /// Set to true when PlayBossFight starts, so a later Reset activates the fifth-phase sound
        /// trigger instead of the fourth. It is kept only in memory, and Start sets it to false.
        /// </summary>
        private bool _playedOneTime;

        /// <summary>
        /// Awake method.
        /// Setting references.
        /// </summary>
        private void Awake()
        {
            //References
            _uuid = GetComponent<UUID>().ID;
            // This object's collider is the start trigger. It is disabled on entry and enabled
            // again by Reset or SetEnd1.
            _collider = GetComponent<UnityEngine.Collider2D>();
            _playableDirector = GetComponent<PlayableDirector>();
        }

        /// <summary>
        /// Start method.
        /// Setting initial references values.
        /// </summary>
        private void Start()
        {
            //Set starting values
            _lightHotspotLockSpriteScale = _lightHotspotLLockSprite.transform.localScale.x;
            // Captures the spawners' editor values before phase 4 can overwrite them. Reset,
            // SetEnd1 and SetEnd2 write these values back.
            _agentMovementPauseTimeAgentLeft = _darklightSpawnerLeft.AgentMovementPauseTime;
            _agentMovementPauseTimeAgentLeftTop = _darklightSpawnerLeftTop.AgentMovementPauseTime;
            _agentMovementPauseTimeAgentCenterTop = _darklightSpawnerCenterTop.AgentMovementPauseTime;
            _agentMovementPauseTimeAgentRightTop = _darklightSpawnerRightTop.AgentMovementPauseTime;
            _agentMovementTimeAgentLeft = _darklightSpawnerLeft.AgentMovementTime;
            _agentMovementTimeAgentLeftTop = _darklightSpawnerLeftTop.AgentMovementTime;
            _agentMovementTimeAgentCenterTop = _darklightSpawnerCenterTop.AgentMovementTime;
            _agentMovementTimeAgentRightTop = _darklightSpawnerRightTop.AgentMovementTime;
            _numberNodesPerMovementAgentLeft = _darklightSpawnerLeft.NumberNodesPerMovement;
            _numberNodesPerMovementAgentLeftTop = _darklightSpawnerLeftTop.NumberNodesPerMovement;
            _numberNodesPerMovementAgentCenterTop = _darklightSpawnerCenterTop.NumberNodesPerMovement;
            _numberNodesPerMovementAgentRightTop = _darklightSpawnerRightTop.NumberNodesPerMovement;

            _playedOneTime = false;

            // Running Reset last gives the scene the tier 0 layout even before any LoadGame event
            // arrives.
            Reset();
        }

        /// <summary>
        /// Object reset.
        /// </summary>
        private void Reset()
        {
            // Stopping coroutines and killing tweens first keeps a phase that is still running
            // from writing to the scene after the rebuild.
            if (_bossFightCoroutine != null) StopCoroutine(_bossFightCoroutine);
            if (_phaseCoroutine != null) StopCoroutine(_phaseCoroutine);
            if (_hotspotExplosionCoroutine != null) StopCoroutine(_hotspotExplosionCoroutine);
            if (_lightHotspotDonutFlashTween != null) _lightHotspotDonutFlashTween.Kill();
            if (_lightMachineryDonutFlashTween != null) _lightMachineryDonutFlashTween.Kill();

            // Tier 0 layout, in which the fight has not started.
            _end = 0;

            //Triggers in the Cutscene Collider
            _initialSaveTrigger.enabled = true;
            _midSaveTrigger.enabled = false;
            _finalSaveTrigger.enabled = false;

            // The start trigger is armed and the forced walk is off.
            _collider.enabled = true;
            _forceWalkCollider.enabled = false;

            _seven = null;
            _driveGun = null;

            //Light Hotspots
            _lightHotspotLeft.gameObject.SetActive(true);
            // The hotspots are present but switched off until phase 1 turns them on. Only the left
            // sparks run, which marks the first target.
            _lightHotspotLeft.Switch(false);
            _lightHotspotCenter.gameObject.SetActive(true);
            _lightHotspotCenter.Switch(false);
            _lightHotspotRight.gameObject.SetActive(true);
            _lightHotspotRight.Switch(false);
            _lightHotspotLeftSparks.Play();
            _lightHotspotCenterSparks.Stop();
            _lightHotspotRightSparks.Stop();
            _lightHotspotExplosionParticles.Stop();
            _lightHotspotDonutSprite.SetAlpha(0.0f);
            // The lock sprites are hidden by zero scale until phase 4 sets their scale.
            _lightHotspotLLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotCLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotRLockSprite.transform.localScale = Vector3.zero;

            // Each invisible hotspot is switched off only while it is active, and then
            // deactivated.
            if (_lightHotspotLeftInvisible.gameObject.activeSelf)
            {
                _lightHotspotLeftInvisible.Switch(false);
            }

            if (_lightHotspotCenterInvisible.gameObject.activeSelf)
            {
                _lightHotspotCenterInvisible.Switch(false);
            }

            if (_lightHotspotRightInvisible.gameObject.activeSelf)
            {
                _lightHotspotRightInvisible.Switch(false);
            }

            _lightHotspotLeftInvisible.gameObject.SetActive(false);
            _lightHotspotCenterInvisible.gameObject.SetActive(false);
            _lightHotspotRightInvisible.gameObject.SetActive(false);

            // The ripple volume and all bullet flash sprites go back to invisible.
            _ppRippleVolume.weight = 0.0f;
            _bulletFlashLeft.SetAlpha(0.0f);
            _bulletFlashCenter.SetAlpha(0.0f);
            _bulletFlashRight.SetAlpha(0.0f);
            _bulletHaloFlashLeft.SetAlpha(0.0f);
            _bulletHaloFlashCenter.SetAlpha(0.0f);
            _bulletHaloFlashRight.SetAlpha(0.0f);

            _lightMachinerySparks.Stop();
            // The machinery collider is re-enabled; phase 3 and both end states disable it.
            _lightMachineryCollider.enabled = true;

            // Bullets handed out in phase 4 are released and their references cleared, so a later
            // rebuild finds nothing left to release.
            if(_bulletL != null)
            {
                _bulletL.ResetAndDestroy();
                _bulletL = null;
            }

            if (_bulletC != null)
            {
                _bulletC.ResetAndDestroy();
                _bulletC = null;
            }

            if (_bulletR != null)
            {
                _bulletR.ResetAndDestroy();
                _bulletR = null;
            }

            // Restores the spawner settings captured in Start, undoing the phase 4 overrides.
            _darklightSpawnerLeft.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentRightTop;
            _darklightSpawnerLeft.AgentMovementTime = _agentMovementTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementTime = _agentMovementTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementTime = _agentMovementTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementTime = _agentMovementTimeAgentRightTop;
            _darklightSpawnerLeft.NumberNodesPerMovement = _numberNodesPerMovementAgentLeft;
            _darklightSpawnerLeftTop.NumberNodesPerMovement = _numberNodesPerMovementAgentLeftTop;
            _darklightSpawnerCenterTop.NumberNodesPerMovement = _numberNodesPerMovementAgentCenterTop;
            _darklightSpawnerRightTop.NumberNodesPerMovement = _numberNodesPerMovementAgentRightTop;

            // The intact machinery sprites come back on and every destroyed stage goes off.
            _lightMachineryBase.enabled = true;
            _lightMachineryHornLeft.enabled = true;
            _lightMachineryHornRight.enabled = true;
            _lightMachineryBaseDestroyed1.enabled = false;
            _lightMachineryBaseDestroyed2.enabled = false;
            _lightMachineryHornLeftDestroyed1.enabled = false;
            _lightMachineryHornLeftDestroyed2.enabled = false;
            _lightMachineryHornRightDestroyed1.enabled = false;
            _lightMachineryHornRightDestroyed2.enabled = false;

            // Restores the donut manager and a fully opaque fake donut, which phase 3 hides.
            _lightMachineryDonutManager.SetActive(true);
            _lightMachineryFakeDonut.color = _lightMachineryFakeDonut.color.SetAlpha(1.0f);
            _lightMachineryDirtFallParticle1.Stop();
            _lightMachineryDirtFallParticle2.Stop();

            //Playables
            _playableDirector.Stop();
            // Rewinds the director to 0. It then binds each phase timeline in order, evaluates it
            // once and stops it, so that every timeline's tracks are applied at the start time
            // before a fight begins.
            _playableDirector.time = 0;

            _playableDirector.playableAsset = _firstPhaseTimeline;
            _playableDirector.Evaluate();
            _playableDirector.Stop();

            _playableDirector.playableAsset = _secondPhaseTimeline;
            _playableDirector.Evaluate();
            _playableDirector.Stop();

            _playableDirector.playableAsset = _thirdPhaseTimeline;
            _playableDirector.Evaluate();
            _playableDirector.Stop();

            _playableDirector.playableAsset = _fourthPhaseTimeline;
            _playableDirector.Evaluate();
            _playableDirector.Stop();

            _playableDirector.playableAsset = _fifthPhaseTimeline;
            _playableDirector.Evaluate();
            _playableDirector.Stop();

            //Particle Systems
            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase2)
            {
                lightMachineryParticles.Stop();
            }

            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase3)
            {
                lightMachineryParticles.Stop();
            }

            //Sound
            if (!_playedOneTime)
            {
                // The fight has not started in this session, so the fourth-phase trigger is
                // active. The else branch matches what phase 1 sets, for a Reset that follows a
                // started fight.
                _fourthPhaseSoundTrigger.gameObject.SetActive(true);
                _fifthPhaseSoundTrigger.gameObject.SetActive(false);
                _sixthPhaseSoundTrigger.gameObject.SetActive(false);
            }
            else
            {
                _fourthPhaseSoundTrigger.gameObject.SetActive(false);
                _fifthPhaseSoundTrigger.gameObject.SetActive(true);
                _sixthPhaseSoundTrigger.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the tier 1 layout, with phases 1 to 4 done: hotspots gone, machinery at its
        /// last destroyed stage, chase emitter on and sixth-phase trigger active. The start
        /// collider is re-armed at the end, so entering it runs PlayBossFight, which goes straight
        /// to phase 5 because _end is 1.
        /// </summary>
        private void SetEnd1()
        {
            if (_bossFightCoroutine != null) StopCoroutine(_bossFightCoroutine);
            if (_phaseCoroutine != null) StopCoroutine(_phaseCoroutine);
            if (_hotspotExplosionCoroutine != null) StopCoroutine(_hotspotExplosionCoroutine);
            if (_lightHotspotDonutFlashTween != null) _lightHotspotDonutFlashTween.Kill();
            if (_lightMachineryDonutFlashTween != null) _lightMachineryDonutFlashTween.Kill();

            _end = 1;

            //Triggers in the Cutscene Collider
            _initialSaveTrigger.enabled = false;
            _midSaveTrigger.enabled = false;
            _finalSaveTrigger.enabled = false;

            // The forced-walk collider stays on in tier 1, as it is during phase 5.
            _forceWalkCollider.enabled = true;

            _seven = null;
            _driveGun = null;

            //Light Hotspots
            _lightHotspotLeft.Switch(false);
            _lightHotspotLeft.gameObject.SetActive(false);
            _lightHotspotCenter.Switch(false);
            _lightHotspotCenter.gameObject.SetActive(false);
            _lightHotspotRight.Switch(false);
            _lightHotspotRight.gameObject.SetActive(false);
            _lightHotspotLeftSparks.Stop();
            _lightHotspotCenterSparks.Stop();
            _lightHotspotRightSparks.Stop();
            _lightHotspotExplosionParticles.Stop();
            _lightHotspotDonutSprite.SetAlpha(0.0f);
            _lightHotspotLLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotCLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotRLockSprite.transform.localScale = Vector3.zero;

            if (_lightHotspotLeftInvisible.gameObject.activeSelf)
            {
                _lightHotspotLeftInvisible.Switch(false);
            }

            if (_lightHotspotCenterInvisible.gameObject.activeSelf)
            {
                _lightHotspotCenterInvisible.Switch(false);
            }

            if (_lightHotspotRightInvisible.gameObject.activeSelf)
            {
                _lightHotspotRightInvisible.Switch(false);
            }

            _lightHotspotLeftInvisible.gameObject.SetActive(false);
            _lightHotspotCenterInvisible.gameObject.SetActive(false);
            _lightHotspotRightInvisible.gameObject.SetActive(false);

            _ppRippleVolume.weight = 0.0f;
            _bulletFlashLeft.SetAlpha(0.0f);
            _bulletFlashCenter.SetAlpha(0.0f);
            _bulletFlashRight.SetAlpha(0.0f);
            _bulletHaloFlashLeft.SetAlpha(0.0f);
            _bulletHaloFlashCenter.SetAlpha(0.0f);
            _bulletHaloFlashRight.SetAlpha(0.0f);

            _lightMachinerySparks.Stop();
            // The machinery collider is off, as it is after phase 3.
            _lightMachineryCollider.enabled = false;

            if (_bulletL != null)
            {
                _bulletL.ResetAndDestroy();
                _bulletL = null;
            }

            if (_bulletC != null)
            {
                _bulletC.ResetAndDestroy();
                _bulletC = null;
            }

            if (_bulletR != null)
            {
                _bulletR.ResetAndDestroy();
                _bulletR = null;
            }

            _darklightSpawnerLeft.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentRightTop;
            _darklightSpawnerLeft.AgentMovementTime = _agentMovementTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementTime = _agentMovementTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementTime = _agentMovementTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementTime = _agentMovementTimeAgentRightTop;
            _darklightSpawnerLeft.NumberNodesPerMovement = _numberNodesPerMovementAgentLeft;
            _darklightSpawnerLeftTop.NumberNodesPerMovement = _numberNodesPerMovementAgentLeftTop;
            _darklightSpawnerCenterTop.NumberNodesPerMovement = _numberNodesPerMovementAgentCenterTop;
            _darklightSpawnerRightTop.NumberNodesPerMovement = _numberNodesPerMovementAgentRightTop;

            // Only the stage 2 base sprite is shown, matching the sprites after phase 3.
            _lightMachineryBase.enabled = false;
            _lightMachineryHornLeft.enabled = false;
            _lightMachineryHornRight.enabled = false;
            _lightMachineryBaseDestroyed1.enabled = false;
            _lightMachineryBaseDestroyed2.enabled = true;
            _lightMachineryHornLeftDestroyed1.enabled = false;
            _lightMachineryHornLeftDestroyed2.enabled = false;
            _lightMachineryHornRightDestroyed1.enabled = false;
            _lightMachineryHornRightDestroyed2.enabled = false;

            // The donut manager is off and the fake donut fully transparent, as when the phase 3
            // flash ends.
            _lightMachineryDonutManager.SetActive(false);
            _lightMachineryFakeDonut.color = _lightMachineryFakeDonut.color.SetAlpha(0.0f);
            _lightMachineryDirtFallParticle1.Stop();
            _lightMachineryDirtFallParticle2.Stop();

            //Particle Systems
            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase2)
            {
                lightMachineryParticles.Stop();
            }

            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase3)
            {
                lightMachineryParticles.Stop();
            }

            //Sound
            _chaseSoundEmitter.enabled = true;
            _fourthPhaseSoundTrigger.gameObject.SetActive(false);
            _fifthPhaseSoundTrigger.gameObject.SetActive(false);
            _sixthPhaseSoundTrigger.gameObject.SetActive(true);

            // The start trigger is re-armed only after every other part of the state has been
            // written.
            _collider.enabled = true;
        }

        /// <summary>
        /// Rebuilds the tier 2 layout, with the fight finished. It matches tier 1 except that the
        /// start and forced-walk colliders and the chase emitter are off and no sound trigger is
        /// active, so the fight cannot start again.
        /// </summary>
        private void SetEnd2()
        {
            if (_bossFightCoroutine != null) StopCoroutine(_bossFightCoroutine);
            if (_phaseCoroutine != null) StopCoroutine(_phaseCoroutine);
            if (_hotspotExplosionCoroutine != null) StopCoroutine(_hotspotExplosionCoroutine);
            if (_lightHotspotDonutFlashTween != null) _lightHotspotDonutFlashTween.Kill();
            if (_lightMachineryDonutFlashTween != null) _lightMachineryDonutFlashTween.Kill();

            _end = 2;
            //Triggers in the Cutscene Collider

            _initialSaveTrigger.enabled = false;
            _midSaveTrigger.enabled = false;
            _finalSaveTrigger.enabled = false;

            _collider.enabled = false;
            _forceWalkCollider.enabled = false;

            _seven = null;
            _driveGun = null;

            //Light Hotspots
            _lightHotspotLeft.Switch(false);
            _lightHotspotLeft.gameObject.SetActive(false);
            _lightHotspotCenter.Switch(false);
            _lightHotspotCenter.gameObject.SetActive(false);
            _lightHotspotRight.Switch(false);
            _lightHotspotRight.gameObject.SetActive(false);
            _lightHotspotLeftSparks.Stop();
            _lightHotspotCenterSparks.Stop();
            _lightHotspotRightSparks.Stop();
            _lightHotspotExplosionParticles.Stop();
            _lightHotspotDonutSprite.SetAlpha(0.0f);
            _lightHotspotLLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotCLockSprite.transform.localScale = Vector3.zero;
            _lightHotspotRLockSprite.transform.localScale = Vector3.zero;

            if (_lightHotspotLeftInvisible.gameObject.activeSelf)
            {
                _lightHotspotLeftInvisible.Switch(false);
            }

            if (_lightHotspotCenterInvisible.gameObject.activeSelf)
            {
                _lightHotspotCenterInvisible.Switch(false);
            }

            if (_lightHotspotRightInvisible.gameObject.activeSelf)
            {
                _lightHotspotRightInvisible.Switch(false);
            }

            _lightHotspotLeftInvisible.gameObject.SetActive(false);
            _lightHotspotCenterInvisible.gameObject.SetActive(false);
            _lightHotspotRightInvisible.gameObject.SetActive(false);

            _ppRippleVolume.weight = 0.0f;
            _bulletFlashLeft.SetAlpha(0.0f);
            _bulletFlashCenter.SetAlpha(0.0f);
            _bulletFlashRight.SetAlpha(0.0f);
            _bulletHaloFlashLeft.SetAlpha(0.0f);
            _bulletHaloFlashCenter.SetAlpha(0.0f);
            _bulletHaloFlashRight.SetAlpha(0.0f);

            _lightMachinerySparks.Stop();
            _lightMachineryCollider.enabled = false;

            if (_bulletL != null)
            {
                _bulletL.ResetAndDestroy();
                _bulletL = null;
            }

            if (_bulletC != null)
            {
                _bulletC.ResetAndDestroy();
                _bulletC = null;
            }

            if (_bulletR != null)
            {
                _bulletR.ResetAndDestroy();
                _bulletR = null;
            }

            _darklightSpawnerLeft.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementPauseTime = _agentMovementPauseTimeAgentRightTop;
            _darklightSpawnerLeft.AgentMovementTime = _agentMovementTimeAgentLeft;
            _darklightSpawnerLeftTop.AgentMovementTime = _agentMovementTimeAgentLeftTop;
            _darklightSpawnerCenterTop.AgentMovementTime = _agentMovementTimeAgentCenterTop;
            _darklightSpawnerRightTop.AgentMovementTime = _agentMovementTimeAgentRightTop;
            _darklightSpawnerLeft.NumberNodesPerMovement = _numberNodesPerMovementAgentLeft;
            _darklightSpawnerLeftTop.NumberNodesPerMovement = _numberNodesPerMovementAgentLeftTop;
            _darklightSpawnerCenterTop.NumberNodesPerMovement = _numberNodesPerMovementAgentCenterTop;
            _darklightSpawnerRightTop.NumberNodesPerMovement = _numberNodesPerMovementAgentRightTop;

            _lightMachineryBase.enabled = false;
            _lightMachineryHornLeft.enabled = false;
            _lightMachineryHornRight.enabled = false;
            _lightMachineryBaseDestroyed1.enabled = false;
            _lightMachineryBaseDestroyed2.enabled = true;
            _lightMachineryHornLeftDestroyed1.enabled = false;
            _lightMachineryHornLeftDestroyed2.enabled = false;
            _lightMachineryHornRightDestroyed1.enabled = false;
            _lightMachineryHornRightDestroyed2.enabled = false;

            _lightMachineryDonutManager.SetActive(false);
            _lightMachineryFakeDonut.color = _lightMachineryFakeDonut.color.SetAlpha(0.0f);
            _lightMachineryDirtFallParticle1.Stop();
            _lightMachineryDirtFallParticle2.Stop();

            //Particle Emitters
            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase2)
            {
                lightMachineryParticles.Stop();
            }

            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase3)
            {
                lightMachineryParticles.Stop();
            }

            //Sound
            _chaseSoundEmitter.enabled = false;
            _fourthPhaseSoundTrigger.gameObject.SetActive(false);
            _fifthPhaseSoundTrigger.gameObject.SetActive(false);
            _sixthPhaseSoundTrigger.gameObject.SetActive(false);
        }

        /// <summary>
        /// OnEnable method.
        /// MoreMountains listener start.
        /// </summary>
        private void OnEnable()
        {
            // Listens only while enabled, so a disabled object neither writes nor restores its
            // tier.
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.SaveGame>();
        }

        /// <summary>
        /// OnDisable method.
        /// MoreMountains listener stop.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.SaveGame>();
        }

        /// <summary>
        /// OnTriggerEnter2D method.
        /// LV5FinalBossFight Logic.
        /// </summary>
        /// <param name="collision">Generic Collider used to trigger.</param>
        private void OnTriggerEnter2D(UnityEngine.Collider2D collision)
        {
            // Only the player-tagged object on the playable-character layer starts the fight.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && collision.gameObject.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                // Disarmed at once so that further overlaps do not start a second fight coroutine.
                _collider.enabled = false;
                _seven = collision.gameObject.GetComponent<Character>();
                _driveGun = (DriveGunEquipment)_seven.GetEquipment();
                _bossFightCoroutine = StartCoroutine(PlayBossFight());
            }
        }

        /// <summary>
        /// OnMMEvent GameSave method.
        /// MMEventListener callback.
        /// </summary>
        /// <param name="eventType">Save Game variables.</param>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene applies the event to every scene. Otherwise only an object in the
            // matching scene answers.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // Adds or overwrites the tier for this UUID with the current _end.
            eventType.GameSave.Cutscenes[_uuid] = _end;
        }

        /// <summary>
        /// OnMMEvent LoadGame method.
        /// MMEventListener callback.
        /// </summary>
        /// <param name="eventType">Load Game variables.</param>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // A missing key and tier 0 both rebuild the initial layout. Stored values other than
            // 0, 1 or 2 leave the scene as it is.
            if (eventType.GameSave.Cutscenes.ContainsKey(_uuid))
            {
                if (eventType.GameSave.Cutscenes[_uuid] == 0)
                {
                    Reset();
                }
                else if (eventType.GameSave.Cutscenes[_uuid] == 1)
                {
                    SetEnd1();
                }
                else if (eventType.GameSave.Cutscenes[_uuid] == 2)
                {
                    SetEnd2();
                }
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// PlayBossFight CoRoutine method.
        /// Boss Fight animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayBossFight()
        {
            // Reset reads this flag afterwards to pick the sound trigger.
            _playedOneTime = true;

            // Tier 0 runs phases 1 to 4. Phase 4 sets _end to 1, so the block below also runs in
            // the same pass and goes on into phase 5. A load at tier 1 enters straight at that
            // block.
            if (_end == 0)
            {
                //Save initial triggers disabled
                _initialSaveTrigger.enabled = false;

                //Waits intro
                yield return new WaitForSeconds(5.5f);

                //Phase 1
                if (_seven != null && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && _driveGun != null)
                {
                    // Each phase starts only if the character is alive and the gun was found.
                    // Otherwise the coroutine ends with no further phase run.
                    _phaseCoroutine = StartCoroutine(PlayPhase1());
                    // Yielding the started coroutine waits until that phase has finished.
                    yield return _phaseCoroutine;
                }
                else
                {
                    yield break;
                }

                //Waits phases
                yield return new WaitForSeconds(_timeBetweenPhases);

                //Phase 2
                if (_seven != null && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && _driveGun != null)
                {
                    _phaseCoroutine = StartCoroutine(PlayPhase2());
                    yield return _phaseCoroutine;
                }
                else
                {
                    yield break;
                }

                //Waits phases
                yield return new WaitForSeconds(_timeBetweenPhases);

                //Phase 3
                if (_seven != null && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && _driveGun != null)
                {
                    _phaseCoroutine = StartCoroutine(PlayPhase3());
                    yield return _phaseCoroutine;
                }
                else
                {
                    yield break;
                }

                //Waits phases
                yield return new WaitForSeconds(_timeBetweenPhases);

                //Phase 4
                _driveGun.AlternativeFireTiredEndAnimation = true;

                // AlternativeFireTiredEndAnimation, set just above, stays true through phase 4 and
                // is cleared once phase 4 returns.
                if (_seven != null && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && _driveGun != null)
                {
                    _phaseCoroutine = StartCoroutine(PlayPhase4());
                    yield return _phaseCoroutine;
                }
                else
                {
                    yield break;
                }

                _driveGun.AlternativeFireTiredEndAnimation = false;
            }

            // Reached either after phase 4 in this same run or directly after a load at tier 1.
            if (_end == 1)
            {
                //Phase 5
                if (_seven != null && _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && _driveGun != null)
                {
                    _phaseCoroutine = StartCoroutine(PlayPhase5());
                    yield return _phaseCoroutine;
                }
                else
                {
                    yield break;
                }

                // A death during phase 5 ends the coroutine here.
                if (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                {
                    yield break;
                }
            }

            yield return null;
        }

        /// <summary>
        /// PlayPhase1 CoRoutine method.
        /// Phase 1 animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayPhase1()
        {
            // A dead character skips the whole phase, and PlayBossFight's next check stops the
            // fight.
            if (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                yield break;
            }

            //Sound
            _fourthPhaseSoundTrigger.gameObject.SetActive(false);
            // From phase 1 on, the fifth-phase sound trigger is the active one.
            _fifthPhaseSoundTrigger.gameObject.SetActive(true);
            _sixthPhaseSoundTrigger.gameObject.SetActive(false);

            // Hold keeps the director's time at the duration once the end is reached, which is the
            // value the loop below waits for.
            _playableDirector.Play(_firstPhaseTimeline, DirectorWrapMode.Hold);

            while (_playableDirector.time != _firstPhaseTimeline.duration)
            {
                yield return _waitForEndOfFrame;
            }

            _playableDirector.Stop();

            // Phase 1 spawns only the left-top and center-top agents.
            _darklightSpawnerLeftTop.SpawnObject();
            _darklightSpawnerCenterTop.SpawnObject();

            _lightHotspotLeft.Switch(true);
            _lightHotspotCenter.Switch(true);
            _lightHotspotRight.Switch(true);

            // One frame passes before the spawned objects are read through CurrentSpawnedObject.
            yield return _waitForEndOfFrame;

            DarkLightAgentV2 darkLightAgent = _darklightSpawnerCenterTop.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();
            DarkLightAgentV2 darkLightAgent2 = _darklightSpawnerLeftTop.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();

            // Ends only when both agents are no longer active and enabled.
            while (darkLightAgent.isActiveAndEnabled || darkLightAgent2.isActiveAndEnabled)
            {
                yield return _waitForEndOfFrame;
            }

            // If _driveGun has been cleared meanwhile, the explosion and sprite changes are
            // skipped.
            if (_driveGun == null)
            {
                yield break;
            }

            yield return _waitForEndOfFrame;

            // The explosion runs alongside, and the rest of this method finishes in the same
            // frame.
            _hotspotExplosionCoroutine = StartCoroutine(PlayExplosionHotspot(_lightHotspotLeft));

            _lightHotspotLeft.Switch(false);
            _lightHotspotCenter.Switch(false);
            _lightHotspotRight.Switch(false);
            _lightHotspotLeftMachinery.Switch(false);
            _lightHotspotRightMachinery.Switch(false);
            _lightHotspotLeftSparks.Stop();
            _lightHotspotLeft.gameObject.SetActive(false);

            //Animated by the lightHotspotLeft explosion animation
            _lightMachineryBase.enabled = false;
            _lightMachineryHornLeft.enabled = false;
            _lightMachineryHornRight.enabled = false;
            // Base and both horns move to destroyed stage 1.
            _lightMachineryBaseDestroyed1.enabled = true;
            _lightMachineryHornLeftDestroyed1.enabled = true;
            _lightMachineryHornRightDestroyed1.enabled = true;
            _lightMachineryDirtFallParticle1.Play();
            _lightMachineryDirtFallParticle2.Play();

            // The right sparks mark the target for phase 2.
            _lightHotspotRightSparks.Play();

            yield return null;
        }

        /// <summary>
        /// PlayPhase2 CoRoutine method.
        /// Phase 2 animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayPhase2()
        {
            if (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                yield break;
            }

            Debug.Log("START PHASE 2");

            // Only center and right are switched back on, because phase 1 deactivated the left
            // hotspot.
            _lightHotspotCenter.Switch(true);
            _lightHotspotRight.Switch(true);

            foreach (DarkLightBlob darkLightBlob in _firstPhaseBlobs)
            {
                // Only inactive blobs are reactivated, and active blobs are left as they are.
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            _playableDirector.Play(_secondPhaseTimeline, DirectorWrapMode.Hold);

            while (_playableDirector.time != _secondPhaseTimeline.duration)
            {
                yield return _waitForEndOfFrame;
            }

            _playableDirector.Stop();

            // The right-top explosion trigger is switched with a null element. The loop then polls
            // the right-top spawner until it reports Spawned before reading its object.
            _darkLightExplosionTriggerRightTop.Switch((ActiveElement)null);

            while (!_darklightSpawnerRightTop.Spawned)
            {
                yield return _waitForEndOfFrame;
            }

            DarkLightAgentV2 darkLightAgent = _darklightSpawnerRightTop.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();

            while (darkLightAgent.isActiveAndEnabled)
            {
                yield return _waitForEndOfFrame;
            }

            if (_driveGun == null)
            {
                yield break;
            }

            yield return _waitForEndOfFrame;

            // The right hotspot explodes. The machinery hotspots go off and the right hotspot
            // object is deactivated.
            _hotspotExplosionCoroutine = StartCoroutine(PlayExplosionHotspot(_lightHotspotRight));

            _lightHotspotRight.Switch(false);
            _lightHotspotCenter.Switch(false);
            _lightHotspotLeftMachinery.Switch(false);
            _lightHotspotRightMachinery.Switch(false);
            _lightHotspotRightSparks.Stop();
            _lightHotspotRight.gameObject.SetActive(false);

            //Animated by the lightHotspotRight explosion animation
            _lightMachineryHornLeftDestroyed1.enabled = false;
            // The horns move from stage 1 to stage 2, and the base stays at stage 1.
            _lightMachineryHornRightDestroyed1.enabled = false;
            _lightMachineryHornLeftDestroyed2.enabled = true;
            _lightMachineryHornRightDestroyed2.enabled = true;
            _lightMachineryDirtFallParticle1.Play();
            _lightMachineryDirtFallParticle2.Play();

            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase2)
            {
                lightMachineryParticles.Play();
            }

            // The center sparks mark the phase 3 target. The machinery sparks run until phase 3
            // shuts the machinery down or a rebuild stops them.
            _lightHotspotCenterSparks.Play();
            _lightMachinerySparks.Play();

            yield return null;
        }

        /// <summary>
        /// PlayPhase3 CoRoutine method.
        /// Phase 3 animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayPhase3()
        {
            // Latch that makes the machinery shutdown below happen at most once per run.
            bool machineryDisable = false;

            if (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                yield break;
            }

            // First- and second-phase blobs get their clouds back if they are inactive.
            foreach (DarkLightBlob darkLightBlob in _firstPhaseBlobs)
            {
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            foreach (DarkLightBlob darkLightBlob in _secondPhaseBlobs)
            {
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            _lightHotspotCenter.Switch(true);

            _playableDirector.Play(_thirdPhaseTimeline, DirectorWrapMode.Hold);

            while (_playableDirector.time != _thirdPhaseTimeline.duration)
            {
                yield return _waitForEndOfFrame;
            }

            _playableDirector.Stop();

            // The left explosion trigger is switched, then the left spawner is polled until it
            // reports Spawned.
            _darkLightExplosionTriggerLeft.Switch((ActiveElement)null);

            while (!_darklightSpawnerLeft.Spawned)
            {
                yield return _waitForEndOfFrame;
            }

            DarkLightAgentV2 darkLightAgent = _darklightSpawnerLeft.CurrentSpawnedObject.GetComponent<DarkLightAgentV2>();

            while (darkLightAgent.isActiveAndEnabled)
            {
                // The shutdown fires on the first frame the gun holds exactly two bullets while
                // the agent is still active. For example, at 1 or 3 bullets nothing happens, and
                // after it has fired once the latch blocks any repeat.
                if (!machineryDisable && _driveGun.GetCurrentBulletCount() == 2)
                {
                    machineryDisable = true;
                    _lightMachineryCollider.enabled = false;
                    _lightMachinerySparks.Stop();
                    _lightMachineryDonutManager.SetActive(false);
                    _lightMachineryFakeDonut.color = _lightMachineryFakeDonut.color.SetAlpha(1.0f);
                    // The fake donut fades to 0 in 0.15 s after a 0.5 s delay, yoyo-looped 5
                    // times: 1→0, 0→1, 1→0, 0→1, 1→0. It ends invisible about 1.25 s after the
                    // start, and the handle lets Reset kill it early.
                    _lightMachineryDonutFlashTween = _lightMachineryFakeDonut.DOFade(0.0f, 0.15f).SetDelay(0.5f).SetLoops(5, LoopType.Yoyo);
                }

                yield return _waitForEndOfFrame;
            }

            yield return _waitForEndOfFrame;

            if (_driveGun == null)
            {
                yield break;
            }

            // The center hotspot explodes last, and with it all three visible hotspots are gone.
            _hotspotExplosionCoroutine = StartCoroutine(PlayExplosionHotspot(_lightHotspotCenter));

            _lightHotspotCenter.Switch(false);
            _lightHotspotLeftMachinery.Switch(false);
            _lightHotspotRightMachinery.Switch(false);
            _lightHotspotCenterSparks.Stop();
            _lightHotspotCenter.gameObject.SetActive(false);

            //Animated by the lightHotspotCenter explosion animation
            _lightMachineryBaseDestroyed1.enabled = false;
            // Only the stage 2 base stays visible and both horns are hidden.
            _lightMachineryBaseDestroyed2.enabled = true;
            _lightMachineryHornLeftDestroyed2.enabled = false;
            _lightMachineryHornRightDestroyed2.enabled = false;

            foreach (ParticleSystem lightMachineryParticles in _lightMachineryParticlesPhase3)
            {
                lightMachineryParticles.Play();
            }

            yield return null;
        }

        /// <summary>
        /// PlayPhase4 CoRoutine method.
        /// Phase 4 animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayPhase4()
        {
            // Assigned only when the volume profile holds RippleEffect settings.
            RippleEffect ppRippleEffect;
            List<DarkLightAgentV2> darkLightAgents = new List<DarkLightAgentV2>();
            bool areAllKilled = false;
            // Light bullets already in play, counted once after the delay.
            int bulletInGame = 0;

            if (_seven.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
            {
                yield break;
            }

            foreach (DarkLightBlob darkLightBlob in _firstPhaseBlobs)
            {
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            // Second- and third-phase blobs follow the same rule as the first: only inactive blobs
            // get their clouds back.
            foreach (DarkLightBlob darkLightBlob in _secondPhaseBlobs)
            {
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            foreach (DarkLightBlob darkLightBlob in _thirdPhaseBlobs)
            {
                if (!darkLightBlob.Active)
                {
                    darkLightBlob.ActivateClouds();
                }
            }

            _playableDirector.Play(_fourthPhaseTimeline, DirectorWrapMode.Hold);

            while (_playableDirector.time != _fourthPhaseTimeline.duration)
            {
                yield return _waitForEndOfFrame;
            }

            _playableDirector.Stop();

            // All four spawners switch to the phase 4 movement settings before spawning, so the
            // new agents use them. Reset, SetEnd1 or SetEnd2 restore the values captured in Start.
            _darklightSpawnerLeft.AgentMovementPauseTime = _darkLightAgentMovementPauseTime;
            _darklightSpawnerLeftTop.AgentMovementPauseTime = _darkLightAgentMovementPauseTime;
            _darklightSpawnerCenterTop.AgentMovementPauseTime = _darkLightAgentMovementPauseTime;
            _darklightSpawnerRightTop.AgentMovementPauseTime = _darkLightAgentMovementPauseTime;
            _darklightSpawnerLeft.AgentMovementTime = _darkLightAgentMovementTime;
            _darklightSpawnerLeftTop.AgentMovementTime = _darkLightAgentMovementTime;
            _darklightSpawnerCenterTop.AgentMovementTime = _darkLightAgentMovementTime;
            _darklightSpawnerRightTop.AgentMovementTime = _darkLightAgentMovementTime;
            _darklightSpawnerLeft.NumberNodesPerMovement = _darkLightNumberNodesPerMovement;
            _darklightSpawnerLeftTop.NumberNodesPerMovement = _darkLightNumberNodesPerMovement;
            _darklightSpawnerCenterTop.NumberNodesPerMovement = _darkLightNumberNodesPerMovement;
            _darklightSpawnerRightTop.NumberNodesPerMovement = _darkLightNumberNodesPerMovement;

            // Phase 4 uses SpawnObject's return value directly, while phase 1 reads
            // CurrentSpawnedObject a frame later. The four agents make up the list that the end
            // loop watches.
            darkLightAgents.Add(_darklightSpawnerLeft.SpawnObject().GetComponent<DarkLightAgentV2>());
            darkLightAgents.Add(_darklightSpawnerLeftTop.SpawnObject().GetComponent<DarkLightAgentV2>());
            darkLightAgents.Add(_darklightSpawnerCenterTop.SpawnObject().GetComponent<DarkLightAgentV2>());
            darkLightAgents.Add(_darklightSpawnerRightTop.SpawnObject().GetComponent<DarkLightAgentV2>());

            // The right explosion trigger is switched with a null element, like the triggers of
            // phases 2 and 3.
            _darkLightExplosionTriggerRight.Switch((ActiveElement)null);

            yield return new WaitForSeconds(_lightBulletsDelay);

            // Adds the bullets held by the gun, both machinery hotspots and both machineries. For
            // example, gun 1 and left machinery 1 with the rest 0 gives 2.
            bulletInGame += _driveGun.GetCurrentBulletCount();
            bulletInGame += _lightHotspotLeftMachinery.BulletsCount;
            bulletInGame += _lightHotspotRightMachinery.BulletsCount;
            bulletInGame += _leftMachinery.BulletsCount;
            bulletInGame += _rightMachinery.BulletsCount;

            if (_ppRippleVolume.profile.TryGetSettings(out ppRippleEffect))
            {
                // Centres the ripple on the center invisible hotspot in viewport space. Clamping
                // to 0..1 moves an off-screen point onto the edge, so x 1.3 becomes 1.
                Vector2 centerViewPort = CameraManager.Instance.CameraMain.WorldToViewportPoint(_lightHotspotCenterInvisible.transform.position);
                centerViewPort.x = Mathf.Clamp(centerViewPort.x, 0, 1);
                centerViewPort.y = Mathf.Clamp(centerViewPort.y, 0, 1);
                ppRippleEffect.CenterX.value = centerViewPort.x;
                ppRippleEffect.CenterY.value = centerViewPort.y;
                ppRippleEffect.Amount.value = 0;
            }

            // The volume weight is raised only when at least one bullet was counted.
            if (bulletInGame > 0)
            {
                _ppRippleVolume.weight = 1.0f;
            }

            // Tops the bullets up to three: below 3 adds the center one, below 2 also the left one
            // and below 1 also the right one. For example, 2 counted adds one bullet (center), 1
            // adds center and left, and 0 adds all three.
            if (bulletInGame < 3)
            {
                // The ripple amount tweens to 7.5 over 0.5 s while the first flash starts.
                DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 7.5f, 0.5f);
                yield return new WaitForSeconds(0.2f);
                RuntimeManager.PlayOneShotAttached(_lightAppearanceSound, _bulletFlashCenter.gameObject);
                // Fades to 1 in 0.3 s and back again over 2 yoyo loops, 0.6 s in total.
                _bulletFlashCenter.DOFade(1.0f, 0.3f).SetLoops(2, LoopType.Yoyo);
                _bulletHaloFlashCenter.DOFade(1.0f, 0.3f).SetLoops(2, LoopType.Yoyo);
                yield return new WaitForSeconds(0.2f);
                // The hotspot is activated before a pooled bullet is typed Normal, bound to it and
                // added to it.
                _lightHotspotCenterInvisible.gameObject.SetActive(true);
                _bulletC = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, null, true).GetComponent<LightBullet>();
                _bulletC.SetLightBullet(LightBulletStatus.LightBulletType.Normal, null, _lightHotspotCenterInvisible, 0);
                _lightHotspotCenterInvisible.TryAddLightBullet(_bulletC);
                yield return null;
            }

            if (bulletInGame < 2)
            {
                RuntimeManager.PlayOneShotAttached(_lightAppearanceSound, _bulletFlashLeft.gameObject);
                _bulletFlashLeft.DOFade(1.0f, 0.3f).SetLoops(2, LoopType.Yoyo);
                _bulletHaloFlashLeft.DOFade(1.0f, 0.3f).SetLoops(2, LoopType.Yoyo);
                yield return new WaitForSeconds(0.2f);
                _lightHotspotLeftInvisible.gameObject.SetActive(true);
                _bulletL = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, null, true).GetComponent<LightBullet>();
                _bulletL.SetLightBullet(LightBulletStatus.LightBulletType.Normal, null, _lightHotspotLeftInvisible, 0);
                _lightHotspotLeftInvisible.TryAddLightBullet(_bulletL);
                yield return null;
            }

            if (bulletInGame < 1)
            {
                // The right bullet comes after a longer 0.5 s pause, and its halo only reaches 0.6
                // alpha.
                yield return new WaitForSeconds(0.5f);
                RuntimeManager.PlayOneShotAttached(_lightAppearanceSound, _bulletFlashRight.gameObject);
                _bulletFlashRight.DOFade(1.0f, 0.3f).SetLoops(2, LoopType.Yoyo);
                _bulletHaloFlashRight.DOFade(0.6f, 0.3f).SetLoops(2, LoopType.Yoyo);
                yield return new WaitForSeconds(0.2f);
                _lightHotspotRightInvisible.gameObject.SetActive(true);
                _bulletR = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, null, true).GetComponent<LightBullet>();
                _bulletR.SetLightBullet(LightBulletStatus.LightBulletType.Normal, null, _lightHotspotRightInvisible, 0);
                _lightHotspotRightInvisible.TryAddLightBullet(_bulletR);
                yield return null;
            }

            // The ripple fades to 0 over 0.75 s, and the volume weight drops to 0 when that tween
            // completes.
            if (bulletInGame > 0)
            {
                DOTween.To(() => ppRippleEffect.Amount.value, x => ppRippleEffect.Amount.value = x, 0.0f, 0.75f).OnComplete(() => _ppRippleVolume.weight = 0.0f); ;
            }

            yield return _waitForEndOfFrame;

            // Lock sprites are shown at the x scale read in Start, with z set to 0.
            _lightHotspotLLockSprite.transform.localScale = new Vector3(_lightHotspotLockSpriteScale, _lightHotspotLockSpriteScale, 0);
            _lightHotspotCLockSprite.transform.localScale = new Vector3(_lightHotspotLockSpriteScale, _lightHotspotLockSpriteScale, 0);
            _lightHotspotRLockSprite.transform.localScale = new Vector3(_lightHotspotLockSpriteScale, _lightHotspotLockSpriteScale, 0);

            while (!areAllKilled)
            {
                // Each invisible hotspot is deactivated once it is active and its BulletsCount
                // reaches 0.
                if (_lightHotspotLeftInvisible.gameObject.activeSelf && _lightHotspotLeftInvisible.BulletsCount == 0)
                {
                    _lightHotspotLeftInvisible.gameObject.SetActive(false);
                }

                if (_lightHotspotCenterInvisible.gameObject.activeSelf && _lightHotspotCenterInvisible.BulletsCount == 0)
                {
                    _lightHotspotCenterInvisible.gameObject.SetActive(false);
                }

                if (_lightHotspotRightInvisible.gameObject.activeSelf && _lightHotspotRightInvisible.BulletsCount == 0)
                {
                    _lightHotspotRightInvisible.gameObject.SetActive(false);
                }

                // Starts by assuming every agent is gone. The scan stops at the first agent still
                // active and enabled, and the check repeats every frame.
                areAllKilled = true;

                for (int i = 0; i < darkLightAgents.Count && areAllKilled; i++)
                {
                    if (darkLightAgents[i].isActiveAndEnabled)
                    {
                        areAllKilled = false;
                    }
                }

                yield return _waitForEndOfFrame;
            }

            // Tier 1 is set even if the character died, but the mid-save trigger is armed only for
            // a living character.
            _end = 1;
            if (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                _midSaveTrigger.enabled = true;
            }

            // The mid-save trigger stays armed for two frames and is then disabled.
            yield return null;
            yield return null;
            _midSaveTrigger.enabled = false;
            yield return null;
        }

        /// <summary>
        /// PlayPhase5 CoRoutine method.
        /// Phase 5 animation logic.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator PlayPhase5()
        {
            // Wrap mode None, and unlike phases 1 to 4 this timeline is not awaited: the walk
            // logic below runs while it plays.
            _playableDirector.Play(_fifthPhaseTimeline, DirectorWrapMode.None);
            _forceWalkCollider.enabled = true;

            CharacterInputController input = _seven.gameObject.GetComponent<CharacterInputController>();
            // The walk distance is measured from here, and the walk loop ends once it reaches 10
            // units.
            Vector3 startingPosition = _seven.transform.position;

            // Waits until Seven is free (not using equipment, in Ready or Normal mode) before
            // forcing Script mode.
            while (_seven.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.UsingEquipment ||
                (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Ready &&
                _seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal))
            {
                yield return null;
            }

            // Script mode is requested every frame until the character reports it.
            while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
                yield return null;
            }

            // The chase emitter stops and the sixth-phase trigger becomes the only active one.
            _chaseSoundEmitter.enabled = false;
            _fourthPhaseSoundTrigger.gameObject.SetActive(false);
            _fifthPhaseSoundTrigger.gameObject.SetActive(false);
            _sixthPhaseSoundTrigger.gameObject.SetActive(true);

            float timer = 0;

            // Re-applies the current facing for script mode.
            _seven.SetFlipScriptMode(_seven.IsFlip(), true);

            // Player input still chooses the direction, but this loop moves the transform itself,
            // so the walk speed follows the curve.
            while (Vector3.Distance(startingPosition, _seven.transform.position) < 10.0f)
            {
                // Input beyond the 0.1 dead zone walks. Otherwise the cycle timer resets and
                // IdleTired is requested.
                if (Mathf.Abs(input.MovementInput.x) > _WALK_MIN_INPUT)
                {
                    timer += Time.deltaTime;

                    float dirSing = Mathf.Sign(input.MovementInput.x);

                    // The timer wraps by subtraction so the leftover time carries over. For
                    // example, 2.9 s becomes about 0.067 s with the default 2.8333 s cycle.
                    if (timer > _sevenExhaustedWalkAnimationTime)
                    {
                        timer -= _sevenExhaustedWalkAnimationTime;
                    }

                    // Sign of the input × curve value at the cycle position × velocity × frame
                    // time. For example, a curve value of 0.5, velocity 2.25 and a 0.02 s frame
                    // give 0.0225 units, to the left when the input is negative.
                    float distanceTravelled = dirSing * _sevenExhaustedWalkRhythmCurve.Evaluate(timer / _sevenExhaustedWalkAnimationTime) * _sevenExhaustedWalkVelocity * Time.deltaTime;

                    // A request is queued only when key 0 is not already WalkTired. The list under
                    // key 0 is created or cleared so this request is the only one in it.
                    if (!_seven.CurrentAnimationStateDictionary.ContainsKey(0) || _seven.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.WalkTired)
                    {
                        if (!_seven.NextAnimationDictionary.ContainsKey(0))
                        {
                            _seven.NextAnimationDictionary.Add(0, new List<AnimationStructs.AnimationRequest>());
                        }
                        else
                        {
                            _seven.NextAnimationDictionary[0].Clear();
                        }

                        _seven.NextAnimationDictionary[0].Add(_walkTiredAnimationRequest);
                    }

                    _seven.transform.position += Vector3.right * distanceTravelled;

                    // IsFlip's int is compared with the sign of -1 or 1, so the character flips
                    // only when the walking direction changes.
                    if (_seven.IsFlip() != (int)dirSing)
                    {
                        _seven.SetFlipTiredScriptMode((int)dirSing, true);
                    }
                }
                else
                {
                    timer = 0;

                    // Same queueing rule as for walking, with IdleTired as the state checked.
                    if (!_seven.CurrentAnimationStateDictionary.ContainsKey(0) || _seven.CurrentAnimationStateDictionary[0] != CharacterStatus.CharacterAnimationStates.IdleTired)
                    {
                        if (!_seven.NextAnimationDictionary.ContainsKey(0))
                        {
                            _seven.NextAnimationDictionary.Add(0, new List<AnimationStructs.AnimationRequest>());
                        }
                        else
                        {
                            _seven.NextAnimationDictionary[0].Clear();
                        }

                        _seven.NextAnimationDictionary[0].Add(_idleTiredAnimationRequest);
                    }
                }

                yield return null;
            }

            // The fall request is queued again each frame until key 0 of the current states shows
            // the fall state.
            do
            {
                if (!_seven.NextAnimationDictionary.ContainsKey(0))
                {
                    _seven.NextAnimationDictionary.Add(0, new List<AnimationStructs.AnimationRequest>());
                }
                else
                {
                    _seven.NextAnimationDictionary[0].Clear();
                }

                _seven.NextAnimationDictionary[0].Add(_fallExhaustedFinalBattleAnimationRequest);
                yield return _waitForEndOfFrame;
            } while (!_seven.CurrentAnimationStateDictionary.ContainsKey(0) || _seven.CurrentAnimationStateDictionary[0] != _fallExhaustedFinalBattleAnimationRequest.AnimationState);

            timer = 0;

            // Then waits the fall duration, counted from the frame the fall state was seen.
            while (timer < _sevenExhaustedFallsAnimationTime)
            {
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            // Control returns to Normal mode, the forced walk goes off and tier 2 is reached. The
            // final save trigger is then armed for 0.5 s.
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            _forceWalkCollider.enabled = false;

            _end = 2;

            _finalSaveTrigger.enabled = true;

            yield return new WaitForSeconds(0.5f);

            _finalSaveTrigger.enabled = false;

            yield return null;
        }

        /// <summary>
        /// Plays one explosion: emits a single particle at the hotspot, flashes the shared donut
        /// sprite and keeps the donut on that particle until the particle's lifetime ends.
        /// </summary>
        private IEnumerator PlayExplosionHotspot(LightHotspot lightHotspot)
        {
            // One-slot buffer, since GetParticles copies at most one particle into it.
            ParticleSystem.Particle[] particle = new ParticleSystem.Particle[1];

            _lightHotspotExplosionParticles.transform.position = lightHotspot.transform.position;
            _lightHotspotExplosionParticles.Emit(1);

            _lightHotspotDonutSprite.transform.position = lightHotspot.transform.position;
            _lightHotspotDonutSprite.color = _lightHotspotDonutSprite.color.SetAlpha(1.0f);
            // The donut goes opaque, then after 2.5 s fades out and back in 7 yoyo loops of 0.15
            // s. An odd loop count ends invisible, 3.55 s after the start.
            _lightHotspotDonutFlashTween = _lightHotspotDonutSprite.DOFade(0.0f, 0.15f).SetDelay(2.5f).SetLoops(7, LoopType.Yoyo);

            _lightHotspotExplosionParticles.GetParticles(particle);

            // The loop ends once the copied particle's remaining lifetime reaches 0, and the donut
            // follows the particle's position each frame until then.
            while (particle[0].remainingLifetime > 0.0f)
            {
                _lightHotspotExplosionParticles.GetParticles(particle);
                _lightHotspotDonutSprite.transform.position = particle[0].position;

                yield return _waitForEndOfFrame;
            }

            yield return null;
        }
    }
}
