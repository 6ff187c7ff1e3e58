/*
 * Tutorial step for attacking a controlled enemy. The prompt shows while the spawner's current
 * object exists and is on the controlled-character layer. The step completes when that object is
 * back on the AI character layer or is gone.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialMeleeAttack : TutorialTrigger
    {
        [SerializeField] EnemySpawner _spawner = null;
        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
        }
        protected override bool ExternalShowEvent()
        {
            return _spawner.Spawned && _spawner.CurrentSpawnedObject != null && !_spawner.CurrentSpawnedObject.Equals(null) && _spawner.CurrentSpawnedObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER;
        }

        protected override bool ExternalCompleteEvent()
        {
            // The Equals(null) test catches a destroyed Unity object whose C# reference is still
            // set. A missing or destroyed spawn also completes the step.
            if (_spawner.Spawned && _spawner.CurrentSpawnedObject != null && !_spawner.CurrentSpawnedObject.Equals(null))
            {
                if (_spawner.CurrentSpawnedObject.layer == GameLayersAndTags.L_AI_CHARACTER)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }
    }
}
