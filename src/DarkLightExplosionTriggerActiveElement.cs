/*
 * Plays a timed explosion that swaps intact wall objects for destroyed ones, and saves and
 * restores which of the two states the scene is in. Either Switch overload starts
 * PlayMicroInteracion. After an optional delay it marks the element Active and fires sound,
 * controller vibration, camera impulses, particles and a post-processing flash, then swaps the
 * walls, requests an A* graph update and spawns a dark light. Reset and SetDestroyed jump straight
 * to the intact or destroyed end state without effects. LoadGame picks between them from the saved
 * Active flag, which SaveGame writes under ElementID.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using SelveRa.EvbeLia;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
    public class DarkLightExplosionTriggerActiveElement : ActiveElement
    {
        [SerializeField]
        private List<GameObject> _intactWalls = new List<GameObject>();
        [SerializeField]
        private List<GameObject> _destroyedWalls = new List<GameObject>();

        /// <summary>
        /// Seconds between the explosion effects and the wall swap; zero swaps the walls in the
        /// same frame as the effects.
        /// </summary>
        [SerializeField]
        [Min(0)]
        private float _swapWallsDelay = 0.2f;
        [Header("General")]
        [SerializeField]
        [Tooltip("Can be null")]
        private DarkLightSpawnerV2 _darkLightSpawner;
        [SerializeField]
        private List<ParticleSystem> _explosionParticles;

        [SerializeField]
        [Tooltip("Can be null. The foreground panel is also used as bounds to update the Astar graph")]
        private Collider2D _foregroundPanel;

        [Header("Camera Impulse")]
        [SerializeField]
        [Tooltip("Can be null")]
        private CinemachineImpulseSource _impulseBeforeExplosion;
        [SerializeField]
        [Tooltip("Can be null")]
        private CinemachineImpulseSource _impulseExplosion;

        [FMODUnity.EventRef]
        public string _explosionSound = "";

        [Header("Post-Processing")]
        [SerializeField]
        [Tooltip("Can be null")]
        private PostProcessVolume _ppVolume;
        /// <summary>
        /// Each of the two flashes sets the volume weight to its configured weight and tweens it
        /// down to 0 over its duration, shaped by its curve.
        /// </summary>
        [SerializeField]
        [Min(0)]
        private float _ppVolumeBeforeExplosionDuration = 0.3f;
        [SerializeField]
        [Range(0, 1)]
        private float _ppVolumeBeforeExplosionWeight = 0.3f;
        [SerializeField]
        private AnimationCurve _ppVolumeBeforeExplosionCurve = new AnimationCurve();
        [SerializeField]
        [Min(0)]
        private float _ppVolumeExplosionDuration = 1f;
        [SerializeField]
        [Range(0, 1)]
        private float _ppVolumeExplosionWeight = 1f;
        [SerializeField]
        private AnimationCurve _ppVolumeExplosionCurve = new AnimationCurve();

        [SerializeField]
        [Header("Attached Element on explosion")]
        private List<ActiveElement> _attachedElements = new List<ActiveElement>();

        /// <summary>
        /// Seconds PlayMicroInteracion waits before doing anything; Active stays false during this
        /// wait.
        /// </summary>
        [SerializeField]
        private float _activationDelay;

        /// <summary>
        /// Reused by every run of the coroutine instead of allocating a new wait object each time.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private Collider2D _collider;
        /// <summary>
        /// Handle of the running explosion coroutine, kept so Switch, Reset and SetDestroyed can
        /// stop it before starting again or forcing a state.
        /// </summary>
        private Coroutine _microInteractionCoroutine;
        /// <summary>
        /// Current post-processing tween; every place that starts a new one kills this first, so
        /// two tweens never write the volume weight at once.
        /// </summary>
        private Tween _ppTween;
        private FMOD.Studio.EventInstance _explosionSoundInstance;

        protected override void LateInitialization()
        {
            base.LateInitialization();
            // The sound instance is created once here and only started by the coroutine; its 3D
            // position is taken from the GameObject's transform at this point.
            _explosionSoundInstance = FMODUnity.RuntimeManager.CreateInstance(_explosionSound);
            _explosionSoundInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            _collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Forces the intact state without effects: stops any running explosion, zeroes the flash,
        /// shows the intact walls, re-enables the collider and clears Active so the element can be
        /// switched again.
        /// </summary>
        private void Reset()
        {
            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            if (_ppTween != null)
            {
                _ppTween.Kill();
            }
            if (_ppVolume != null)
            {
                _ppVolume.weight = 0;
            }
            // Clear as well as Stop, so particles already emitted vanish at once instead of living
            // out their lifetime.
            foreach (ParticleSystem particle in _explosionParticles)
            {
                particle.Stop();
                particle.Clear();
            }
            foreach (GameObject go in _destroyedWalls)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in _intactWalls)
            {
                go.SetActive(true);
            }
            _collider.enabled = true;
            Active = false;
        }

        /// <summary>
        /// Forces the exploded end state without effects, mirroring Reset; it also requests the
        /// same A* graph update over the foreground panel that the coroutine sends after its wall
        /// swap, and disables the collider.
        /// </summary>
        private void SetDestroyed()
        {
            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            if (_ppTween != null)
            {
                _ppTween.Kill();
            }
            if (_ppVolume != null)
            {
                _ppVolume.weight = 0;
            }
            foreach (GameObject go in _destroyedWalls)
            {
                go.SetActive(true);
            }
            foreach (GameObject go in _intactWalls)
            {
                go.SetActive(false);
            }
            if (_foregroundPanel != null)
            {
                GameEvents.UpdateAstarGraph.Trigger(_foregroundPanel.bounds);
            }
            _collider.enabled = false;
            Active = true;
        }

        /// <summary>
        /// Ignored once Active is set, but Active only turns true after _activationDelay, so a
        /// second call during that delay restarts the coroutine and the delay. Example: with a 2 s
        /// delay, calls at 0 s and 1.5 s explode at 3.5 s.
        /// </summary>
        public override void Switch(InteractiveElement activator)
        {
            if (Active)
            {
                return;
            }

            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            _microInteractionCoroutine = StartCoroutine(PlayMicroInteracion());
        }

        /// <summary>
        /// Same guard and restart as the InteractiveElement overload.
        /// </summary>
        public override void Switch(ActiveElement activator)
        {
            if (Active)
            {
                return;
            }

            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            _microInteractionCoroutine = StartCoroutine(PlayMicroInteracion());
        }

        private IEnumerator PlayMicroInteracion()
        {
            yield return new WaitForSeconds(_activationDelay);
            // Set before the effects, so any later Switch returns early and a save taken during
            // the rest of the run records the exploded state.
            Active = true;
            _explosionSoundInstance.start();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                InputStatus.VibrationPulseType.HighFineImpact,
                InputStatus.VibrationPriority.High,
                1f);
            if (_impulseBeforeExplosion != null)
            {
                _impulseBeforeExplosion.GenerateImpulse();
                if (_ppVolume != null)
                {
                    if (_ppTween != null)
                    {
                        _ppTween.Kill();
                    }
                    // DOTween.To reads its start value from the getter and tweens to 0, so the
                    // weight jumps to _ppVolumeBeforeExplosionWeight and fades out over
                    // _ppVolumeBeforeExplosionDuration; this flash is only started when the
                    // before-explosion impulse is assigned.
                    _ppTween = DOTween.To(() => _ppVolumeBeforeExplosionWeight, (float x) => _ppVolume.weight = x, 0, _ppVolumeBeforeExplosionDuration)
                    .SetEase(_ppVolumeBeforeExplosionCurve);
                }
            }
            foreach (ParticleSystem particle in _explosionParticles)
            {
                particle.Play();
            }
            if (_impulseExplosion != null)
            {
                _impulseExplosion.GenerateImpulse();
            }
            if (_ppVolume != null)
            {
                if (_ppTween != null)
                {
                    _ppTween.Kill();
                }
                // Example: a weight of 1 and a duration of 1 s set the volume weight to 1 and
                // bring it to 0 one second later, following _ppVolumeExplosionCurve.
                _ppTween = DOTween.To(() => _ppVolumeExplosionWeight, (float x) => _ppVolume.weight = x, 0, _ppVolumeExplosionDuration)
                .SetEase(_ppVolumeExplosionCurve);
            }
            // Skipping the wait when the delay is zero keeps the swap in this frame, since
            // yielding any WaitForSeconds, even of 0, resumes no earlier than the next frame.
            if (_swapWallsDelay != 0)
            {
                yield return new WaitForSeconds(_swapWallsDelay);
            }
            foreach (GameObject go in _destroyedWalls)
            {
                go.SetActive(true);
            }
            foreach (GameObject go in _intactWalls)
            {
                go.SetActive(false);
            }
            // The A* update and the dark light spawn run only at the end of the frame in which the
            // walls were swapped.
            yield return _waitForEndOfFrame;
            if (_foregroundPanel != null)
            {
                GameEvents.UpdateAstarGraph.Trigger(_foregroundPanel.bounds);
            }
            if (_darkLightSpawner != null)
            {
                _darkLightSpawner.SpawnObject();
            }

            yield return null;
        }

        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene applies the event to every scene; otherwise only an element in
            // the matching scene responds.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // Nothing is saved before initialization.
            if (!_initialized)
            {
                return;
            }

            // Removed first because Dictionary.Add throws on an existing key, so this overwrites
            // any earlier entry.
            if (eventType.GameSave.ActiveElementsDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.ActiveElementsDictionary.Remove(ElementID);
            }

            eventType.GameSave.ActiveElementsDictionary.Add(ElementID, Active);
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            base.OnMMEvent(eventType);
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // A saved true restores the exploded state, a saved false the intact one; a missing
            // entry also counts as never exploded and resets to intact.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool value))
            {
                if (!value)
                {
                    Reset();
                }
                else
                {
                    SetDestroyed();
                }
            }
            else
            {
                Reset();
            }
        }

    }
}
