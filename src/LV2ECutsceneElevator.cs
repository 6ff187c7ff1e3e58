/*
 * When the player enters this trigger, three scripted sequences start at once, one for each
 * spawned enemy. The first enemy waits until it is in Script mode and on camera, then walks left
 * while it stays visible. The second gets the sight light attached to its equipment and is pushed
 * left until it reaches the Dead state. The third is simply put into Script mode and idles.
 * Leaving the trigger stops all three coroutines, and a LoadGame event calls Reset, which also
 * puts the light back on this object with zero intensity.
 */
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class LV2ECutsceneElevator : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        /// <summary>
        /// Its CurrentSpawnedObject must already exist when the player enters, because the
        /// Character is looked up on that object without a null check.
        /// </summary>
        [SerializeField] private EnemySpawner _enemy1;
        
        /// <summary>
        /// Units per second, applied every frame. At 7 and 60 fps the enemy moves about 0.117 units
        /// per frame.
        /// </summary>
        [SerializeField] private float _velocityEnemy1 = 7f;

        /// <summary>
        /// Passed to the walk request in the same argument position where StartAnimation3 passes
        /// 1f.
        /// </summary>
        [SerializeField] private float _timeScaleAnimation1 = 0.7f;

        [Space]
        [SerializeField] private EnemySpawner _enemy2;

        /// <summary>
        /// Lives under this object with intensity 0 when idle. During StartAnimation2 it is
        /// reparented to the second enemy's equipment and lit.
        /// </summary>
        [SerializeField] private Light2D _lightSightEnemy2;

        [SerializeField] private float _velocityEnemy2 = 10f;

        [SerializeField] private float _timeScaleAnimation2 = 0.7f;
        
        [Space]
        [SerializeField] private EnemySpawner _enemy3;

        
        /// <summary>
        /// These handles are kept so that Reset and OnTriggerExit2D can stop the coroutines. A new
        /// player entry overwrites them.
        /// </summary>
        private Coroutine _coroutine1;

        private Coroutine _coroutine2;
        
        private Coroutine _coroutine3;
        
        /// <summary>
        /// A single cached instance, reused by every yield in StartAnimation1, StartAnimation3 and
        /// the last loop of StartAnimation2.
        /// </summary>
        private WaitForEndOfFrame w = new WaitForEndOfFrame();

        /// <summary>
        /// Unity also sends Reset in the editor, but at runtime it is reached through OnMMEvent.
        /// </summary>
        private void Reset()
        {
            if (_coroutine1 != null)
            {
                StopCoroutine(_coroutine1);
            }
            if (_coroutine2 != null)
            {
                StopCoroutine(_coroutine2);
            }
            if (_coroutine3 != null)
            {
                StopCoroutine(_coroutine3);
            }
            // worldPositionStays is false, so the light keeps its local offset and is placed
            // relative to this object rather than where it was in the world.
            _lightSightEnemy2.transform.SetParent(transform, false);
            _lightSightEnemy2.intensity = 0;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
        }
        
        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                // GetComponentInChildren searches the spawned object itself and then its
                // descendants for the Character.
                _coroutine1 = StartCoroutine(StartAnimation1(_enemy1.CurrentSpawnedObject.GetComponentInChildren<Character>()));
                _coroutine2 = StartCoroutine(StartAnimation2(_enemy2.CurrentSpawnedObject.GetComponentInChildren<Character>()));
                _coroutine3 = StartCoroutine(StartAnimation3(_enemy3.CurrentSpawnedObject.GetComponentInChildren<Character>()));
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                // Stopping does not undo anything: the enemies keep whatever mode and queued
                // animation they had at that moment.
                StopCoroutine(_coroutine1);
                StopCoroutine(_coroutine2);
                StopCoroutine(_coroutine3);
            }
        }
        
        private System.Collections.IEnumerator StartAnimation1(Character enemy)
        {
            // The mode change is only requested here. The loop below waits until it has taken
            // effect and the enemy is visible.
            enemy.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            while (enemy.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script || !IsOnCamera(enemy))
            {
                yield return w;
            }
            
            enemy.SetFlipScriptMode(-1);
            
            // Clearing slot 0 first leaves the walk request as the only entry in that slot.
            enemy.NextAnimationDictionary[0].Clear();
            enemy.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(
                CharacterStatus.CharacterAnimationStates.WalkForward,
                true,
                0f,
                1f,
                0.2f,
                _timeScaleAnimation1,
                false,
                false
            ));
            
            // Movement ends as soon as the collider bounds leave the frustum. The enemy stays in
            // Script mode with the walk request still queued.
            while (IsOnCamera(enemy))
            {
                enemy.transform.position += Vector3.left *  _velocityEnemy1 * Time.deltaTime;
                yield return w;
            }
        }
        
        private System.Collections.IEnumerator StartAnimation2(Character enemy)
        {
            // The light is lit and attached before the wait, so it follows the enemy even while it
            // is off camera.
            _lightSightEnemy2.intensity = 1;
            _lightSightEnemy2.transform.SetParent(enemy.GetEquipment().transform, false);

            enemy.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            while (enemy.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script
                   || !IsOnCamera(enemy))
                
            {
                yield return new WaitForEndOfFrame();
            }
            
            enemy.NextAnimationDictionary[0].Clear();
            enemy.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(
                CharacterStatus.CharacterAnimationStates.WalkBackward,
                true,
                0f,
                1f,
                0.2f,
                _timeScaleAnimation2,
                false,
                false
                )
            );
            
            // Unlike the first enemy, this one keeps moving whether or not it is visible, until it
            // is dead.
            while (enemy.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
            {
                enemy.transform.position += Vector3.left *  _velocityEnemy2 * Time.deltaTime;
                yield return w;
            }
            
            // This only runs when the enemy dies. If the coroutine is stopped first, the light
            // stays attached until Reset runs.
            _lightSightEnemy2.transform.SetParent(transform, false);
            _lightSightEnemy2.intensity = 0f;
        }
        
        private System.Collections.IEnumerator StartAnimation3(Character enemy)
        {
            enemy.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // There is no camera check here, so the idle request is issued even while this enemy
            // is off screen.
            while (enemy.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                yield return w;
            }
            
            enemy.SetFlipScriptMode(-1);

            enemy.NextAnimationDictionary[0].Clear();
            enemy.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(
                CharacterStatus.CharacterAnimationStates.Idle,
                true,
                0f,
                1f,
                0.2f,
                1f,
                false,
                false
                )
            );
        }
        
        public virtual void OnMMEvent(GameEvents.LoadGame eventType)
        {
            Reset();
        }

        private bool IsOnCamera(Character character)
        {
            // True when the collider bounds intersect or lie inside the stored frustum planes.
            return GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes,
                character.GetCharacterCollider().bounds);
        }
    }
}
