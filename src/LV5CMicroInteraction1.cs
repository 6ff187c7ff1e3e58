/*
 * Plays a one-time lightning sequence when the player character enters this trigger, and records
 * in the save data, under this object's UUID, whether it has finished. Entering starts
 * PlayMicroInteraction and disables the collider. The coroutine waits until the first lightning
 * sprites have faded and the character has passed a marker, then switches the character to Script
 * mode. It queues a waking animation on key 1 of the character's next-animation dictionary, fires
 * the dark light spawners after a delay and queues idle near the end. Finally it returns the
 * character to Normal mode and sets _end to 1. LoadGame restores either the untriggered or the
 * finished state through ResetMicroInteraction or SetFinished, which differ only in _end and
 * whether the collider is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.DeExtensions;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D), typeof(UUID))]
    public class LV5CMicroInteraction1 : MonoBehaviour,
        MMEventListener<GameEvents.LoadGame>,
        MMEventListener<GameEvents.SaveGame>
    {
        [SerializeField] private List<DarkLightSpawnerV2> _darkLightSpawners = new List<DarkLightSpawnerV2>();
        [SerializeField] private List<SpriteRenderer> _firstLightningSprites = new List<SpriteRenderer>();        
        [SerializeField] private Transform _finalLightningPosition;
        [SerializeField] private List<SpriteRenderer> _lastLightningSprites = new List<SpriteRenderer>();
        [SerializeField] private float _darkLightSpawnerDelayActivation;
        [SerializeField] private GameObject _firstLightningAnimator;
        [SerializeField] private GameObject _lastLightningAnimator;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        private AnimationStructs.AnimationRequest _tempAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WakingFromFainting, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _idleAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false);
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0f, 1f, 0.2f, 1f, true, true);

        /// <summary>
        /// Saved progress flag: 0 while untriggered, 1 once the sequence completes or the finished
        /// state is loaded.
        /// </summary>
        private int _end;
        private string _uuid;

        /// <summary>
        /// Length in seconds of the timed phase after the mode switch. The spawner delay is
        /// measured within it, and idle starts being queued 0.5 s before it ends.
        /// </summary>
        private float _animationDuration = 11.25f;

        private Character _seven;
        private Coroutine _interactionCoroutine;
        private Collider2D _collider;

        private void Start()
        {
            // Both are cached only here, so the save, load and reset paths rely on Start having
            // run for _uuid and _collider.
            _collider = GetComponent<Collider2D>();
            _uuid = GetComponent<UUID>().ID;
        }
        
        /// <summary>
        /// Returns to the untriggered state: any running sequence stops, the collider is re-enabled
        /// so the trigger can fire again, and both lightning animators and all lightning sprites
        /// are hidden.
        /// </summary>
        private void ResetMicroInteraction()
        {
            if (_interactionCoroutine != null)
            {
                StopCoroutine(_interactionCoroutine);
            }

            _end = 0;
            _seven = null;
            _collider.enabled = true;
            _firstLightningAnimator.SetActive(false);
            _lastLightningAnimator.SetActive(false);
            
            foreach (var sprite in _firstLightningSprites)
            {
                sprite.SetAlpha(0f);
            }
            
            foreach (var sprite in _lastLightningSprites)
            {
                sprite.SetAlpha(0f);
            }
            
        }

        /// <summary>
        /// Same cleanup as ResetMicroInteraction, but marks the sequence done and leaves the
        /// collider off so it cannot start again.
        /// </summary>
        private void SetFinished()
        {
            if (_interactionCoroutine != null)
            {
                StopCoroutine(_interactionCoroutine);
            }

            _end = 1;
            _seven = null;
            _collider.enabled = false;
            _firstLightningAnimator.SetActive(false);
            _lastLightningAnimator.SetActive(false);
            
            foreach (var sprite in _firstLightningSprites)
            {
                sprite.SetAlpha(0f);
            }
            
            foreach (var sprite in _lastLightningSprites)
            {
                sprite.SetAlpha(0f);
            }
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

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only the playable-character layer starts the sequence. The collider is disabled
            // right after, so the trigger fires once until a load resets it.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                _seven = collision.gameObject.GetComponent<Character>();
                // A new entry replaces any earlier run rather than running two sequences at once.
                if (_interactionCoroutine != null)
                {
                    StopCoroutine(_interactionCoroutine);
                }
                
                _interactionCoroutine = StartCoroutine(PlayMicroInteraction());
                _collider.enabled = false;
            }
        }

        private IEnumerator PlayMicroInteraction()
        {
            // lightning animation and player movement
            _firstLightningAnimator.SetActive(true);

            var spritesInvisible = false;
            // Loops while any first-lightning sprite still has alpha above zero or the character
            // is left of the marker. spritesInvisible starts false, so at least one frame passes.
            // With an empty sprite list, only the position check remains.
            while (!spritesInvisible || _seven.transform.position.x < _finalLightningPosition.position.x)
            {
                spritesInvisible = true;
                
                // The && spritesInvisible condition stops scanning at the first visible sprite.
                for (var i = 0; i < _firstLightningSprites.Count && spritesInvisible; i++)
                {
                    if (_firstLightningSprites[i].color.a > 0f)
                    {
                        spritesInvisible = false;
                    }
                }

                yield return _waitForEndOfFrame;
            }
            _firstLightningAnimator.gameObject.SetActive(false);
            
            // seven to be moved
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            
            // The mode change is only requested. The do-while yields at least one frame, then
            // waits until the character reports Script mode before any animation is queued.
            do
            {
                yield return _waitForEndOfFrame;
            } while (_seven.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script);
            
            // Key 1 may be absent, so it is created before being cleared. Key 0 is used below
            // without such a check.
            if (!_seven.NextAnimationDictionary.ContainsKey(1))
            {
                _seven.NextAnimationDictionary.Add(1, new List<AnimationStructs.AnimationRequest>());
            }
            
            _seven.NextAnimationDictionary[1].Clear();
            _seven.NextAnimationDictionary[1].Add(_tempAnimationRequest);
            _seven.NextAnimationDictionary[1].Add(_emptyAnimationRequest);

            var timer = 0f;
            var spawnerActivated = false;
            
            _lastLightningAnimator.gameObject.SetActive(true);
            
            while (timer < _animationDuration)
            {
                // Spawners fire once, on the first frame the timer exceeds the delay. A delay at
                // or above _animationDuration means they never fire. Because of the else-if, that
                // frame skips the idle branch.
                if (!spawnerActivated && timer > _darkLightSpawnerDelayActivation)
                {
                    spawnerActivated = true;
                    
                    foreach (var darkLightSpawner in _darkLightSpawners)
                    {
                        darkLightSpawner.SpawnObject();
                    }
                }
                else if(timer > _animationDuration - 0.5f)
                {
                    // From timer 10.75 s to 11.25 s, key 0's queue is replaced with idle on every
                    // frame, about 30 times at 60 fps.
                    _seven.NextAnimationDictionary[0].Clear();
                    _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
                }
                
                // Time.deltaTime is scaled, so a zero timeScale halts the timer.
                timer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
            
            // seven get up from the floor
            // empty request animation gets consumed which makes idle
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(_idleAnimationRequest);
            // _end is set only after the full sequence, so a save taken mid-sequence stores 0 and
            // a later load resets it.
            _end = 1;
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            yield return null;
        }

        #region Events
        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // A save aimed at another scene's path is ignored. With an empty PathScene, every
            // listener writes its entry.
            if (eventType.PathScene != "" && !eventType.PathScene.Equals(gameObject.scene.path))
            {
                return;
            }
            
            // Overwrites any earlier value stored for this UUID.
            eventType.GameSave.Cutscenes[_uuid] = _end;
        }
        
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "" && !eventType.PathScene.Equals(gameObject.scene.path))
            {
                return;
            }
            
            // No saved entry and value 0 both reset, 1 restores the finished state, and any other
            // value leaves the current state untouched.
            if (eventType.GameSave.Cutscenes.ContainsKey(_uuid))
            {
                var cutsceneValue = eventType.GameSave.Cutscenes[_uuid];
                switch (cutsceneValue)
                {
                    case 0:
                        ResetMicroInteraction();
                        break;
                    case 1:
                        SetFinished();
                        break;
                }
            }
            else
            {
                ResetMicroInteraction();
            }
        }
        #endregion
    }
}
