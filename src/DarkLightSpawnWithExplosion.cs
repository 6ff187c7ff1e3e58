/*
 * Turns a wall into rubble the first time a playable or controlled character enters its trigger,
 * and keeps that outcome across saves. Entering starts a coroutine. It plays sound, camera
 * impulses, particles, a controller vibration and a fading post-processing weight. It then swaps
 * the intact wall objects for the destroyed ones, refreshes the A* graph over the foreground panel
 * and asks an optional spawner for an object. The field _end (0 intact, 1 destroyed) gates the
 * trigger and is written under this object's UUID on save. On load it chooses between Reset and
 * SetDestroyed, which set the same objects directly without effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SocialPlatforms;

namespace SelveRa.EvbeLia
{

    [RequireComponent(typeof(UUID), typeof(Collider2D))]
    public class DarkLightSpawnWithExplosion : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {

        [SerializeField]
        private List<GameObject> _intactWalls = new List<GameObject>();

        [SerializeField]
        private List<GameObject> _destroyedWalls = new List<GameObject>();

        /// <summary>
        /// Seconds between the start of the effects and the wall swap; 0 skips the wait entirely,
        /// so the swap runs in the same frame the coroutine starts.
        /// </summary>
        [SerializeField][Min(0)]
        private float _swapWallsDelay = 0.2f;

        [Header("General")]
        [SerializeField]
        [Tooltip("Can be null")]
        private DarkLightSpawnerV2 _darkLightSpawner;
        
        [SerializeField] 
        private List<ParticleSystem> _explosionParticles;

        [FMODUnity.EventRef]
        public string _explosionSound = "";
        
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
        
        [Header("Post-Processing")]
        [SerializeField]
        [Tooltip("Can be null")]
        private PostProcessVolume _ppVolume;

        /// <summary>
        /// Duration, start weight and easing of the short pre-explosion fade of _ppVolume, which
        /// only runs when _impulseBeforeExplosion is also assigned.
        /// </summary>
        [SerializeField][Min(0)]
        private float _ppVolumeBeforeExplosionDuration = 0.3f;
        
        [SerializeField][Range(0,1)]
        private float _ppVolumeBeforeExplosionWeight = 0.3f;
        
        [SerializeField] 
        private AnimationCurve _ppVolumeBeforeExplosionCurve = new AnimationCurve();

        [SerializeField][Min(0)]
        private float _ppVolumeExplosionDuration = 1f;
        
        [SerializeField][Range(0,1)]
        private float _ppVolumeExplosionWeight = 1f;
        
        [SerializeField]
        private AnimationCurve _ppVolumeExplosionCurve = new AnimationCurve();
        
        [Header("Attached Element on explosion")]
        [SerializeField]
        private List<ActiveElement> _attachedElements = new List<ActiveElement>();
        
        /// <summary>
        /// Save key, read from the required UUID component in Start.
        /// </summary>
        private string _uuid;
        
        /// <summary>
        /// 0 while the wall stands and 1 once destroyed; this is also the exact value stored in the
        /// save's Cutscenes dictionary.
        /// </summary>
        private int _end;
        
        private Collider2D _collider;
        
        private Coroutine _microInteractionCoroutine;
        
        private Character _seven;

        /// <summary>
        /// Cached so that each end-of-frame wait in the coroutine reuses one object.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        
        /// <summary>
        /// Current post-processing fade, kept so a newer fade, Reset or SetDestroyed can kill it
        /// before it writes the weight again.
        /// </summary>
        private Tween _ppTween;

        private FMOD.Studio.EventInstance _explosionSoundInstance;
        
        private void Start()
        {
            // The instance is made once and placed at this object, so each run of the sequence
            // restarts the same event at the same spot.
            _explosionSoundInstance = RuntimeManager.CreateInstance(_explosionSound);
            _explosionSoundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            
            _uuid = GetComponent<UUID>().ID;
            _collider = GetComponent<Collider2D>();
            _end = 0;
        }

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
        /// Restores the intact state without effects. It stops any running sequence and fade,
        /// zeroes the volume weight, and stops and clears the particles. It reactivates the intact
        /// walls and re-enables the trigger, so the explosion can happen again.
        /// </summary>
        private void Reset()
        {
            if (_microInteractionCoroutine != null) StopCoroutine(_microInteractionCoroutine);
            if (_ppTween != null) _ppTween.Kill();
            if(_ppVolume != null) _ppVolume.weight = 0;
            foreach (ParticleSystem particle in _explosionParticles)
            {
                particle.Stop();
                particle.Clear();
            }
            foreach (GameObject destroyedWall in _destroyedWalls) destroyedWall.SetActive(false);
            foreach (GameObject intactWall in _intactWalls) intactWall.SetActive(true);
            _seven = null;
            _end = 0;
            _collider.enabled = true;
        }

        /// <summary>
        /// Puts the wall straight into its destroyed state, as when loading a save value of 1. No
        /// sound or particles play, but the A* graph is still refreshed over the foreground panel
        /// and the trigger collider is turned off.
        /// </summary>
        private void SetDestroyed()
        {
            if (_microInteractionCoroutine != null) StopCoroutine(_microInteractionCoroutine);
            if (_ppTween != null) _ppTween.Kill();
            if(_ppVolume != null) _ppVolume.weight = 0;
            foreach (GameObject destroyedWall in _destroyedWalls) destroyedWall.SetActive(true);
            foreach (GameObject intactWall in _intactWalls) intactWall.SetActive(false);
            if (_foregroundPanel != null) GameEvents.UpdateAstarGraph.Trigger(_foregroundPanel.bounds);
            _seven = null;
            _end = 1;
            _collider.enabled = false;
        }
        
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER || collision.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                // _end turns 1 only near the end of the sequence. A second entry during the swap
                // delay therefore stops the running sequence and starts it over, replaying its
                // sound and effects.
                if (_end == 0)
                {
                    
                    _seven = collision.gameObject.GetComponent<Character>();
                    if (_microInteractionCoroutine != null) StopCoroutine(_microInteractionCoroutine);
                    _microInteractionCoroutine = StartCoroutine(PlayMicroInteracion());
                }
            }
        }

        /// <summary>
        /// A DOTween.To call here fades the volume from the configured weight down to 0 over its
        /// duration, shaped by the curve. For example, weight 1 over 1 second drops the effect to
        /// nothing in one second. The explosion fade kills any earlier fade, so the last one
        /// started owns _ppVolume.weight.
        /// </summary>
        private IEnumerator PlayMicroInteracion()
        {
            _explosionSoundInstance.start();
            
            if (_impulseBeforeExplosion != null)
            {
                _impulseBeforeExplosion.GenerateImpulse();

                if (_ppVolume != null)
                {
                    if (_ppTween != null) _ppTween.Kill();
                    _ppTween = DOTween.To(() => _ppVolumeBeforeExplosionWeight, x => _ppVolume.weight = x, 0, _ppVolumeBeforeExplosionDuration).SetEase(_ppVolumeBeforeExplosionCurve);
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

            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighFineImpact,
                InputStatus.VibrationPriority.High, 1);
            
            if (_ppVolume != null)
            {
                if (_ppTween != null) _ppTween.Kill();
                _ppTween = DOTween.To(() => _ppVolumeExplosionWeight, x => _ppVolume.weight = x, 0, _ppVolumeExplosionDuration).SetEase(_ppVolumeExplosionCurve);
            }
            
            if (_swapWallsDelay != 0) yield return new WaitForSeconds(_swapWallsDelay);
            foreach (GameObject destroyedWall in _destroyedWalls) destroyedWall.SetActive(true);
            foreach (GameObject intactWall in _intactWalls) intactWall.SetActive(false);
            
            // Waits until the end of the frame after the swap, so the A* update is triggered with
            // the destroyed wall objects already active.
            yield return _waitForEndOfFrame; 
            if (_foregroundPanel != null) GameEvents.UpdateAstarGraph.Trigger(_foregroundPanel.bounds);
            // Marked destroyed only after the swap, so a save taken during the delay still records
            // 0 and reloads the intact wall.
            _end = 1;
            if (_darkLightSpawner != null) _darkLightSpawner.SpawnObject();
            yield return null;
        }

        /// <summary>
        /// An empty PathScene makes every listener save its state; otherwise only objects in the
        /// named scene write theirs.
        /// </summary>
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            if (eventType.PathScene != "" )
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            
            eventType.GameSave.Cutscenes[_uuid] = _end;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "" )
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            
            // A stored 0 or a missing key resets the wall to intact, and 1 restores the rubble;
            // any other stored value leaves the current state untouched.
            if (eventType.GameSave.Cutscenes.ContainsKey(_uuid))
            {
                if (eventType.GameSave.Cutscenes[_uuid] == 0) 
                    Reset();
                else if (eventType.GameSave.Cutscenes[_uuid] == 1) 
                    SetDestroyed();
            }
            else Reset();        
        }
        
    }
}
