/*
 * Adds and removes border triggers in the brain's perceived-world collection of current triggers,
 * and returns the enemy spawner ID stored on the brain's character.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AIBorderSensor : AISensor
    {
        public void SetCurrentBorder(AIBorderTrigger trigger)
        {
            // When the collection is null both calls do nothing instead of throwing.
            if (_aiBrain.AIPerceivedWorld.CurrentTriggers != null)
            {
                _aiBrain.AIPerceivedWorld.CurrentTriggers.Add(trigger);
            }
        }

        public void RemoveCurrentBorder(AIBorderTrigger trigger)
        {
            if (_aiBrain.AIPerceivedWorld.CurrentTriggers != null)
            {
                _aiBrain.AIPerceivedWorld.CurrentTriggers.Remove(trigger);
            }
        }

        public string GetEnemySpawnerID()
        {
            return _aiBrain.AICharacter.EnemySpawnerID;
        }
    }
}
