/*
 * Chooses among three FMOD parameter triggers from two enemy-count events, with hunting taking
 * priority over the on-screen and off-screen states.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class FMODEnemyParameterTrigger : MonoBehaviour, MMEventListener<GameEvents.UpdateEnemiesOnScreen>, MMEventListener<GameEvents.UpdateEnemiesHunting>
    {
        [SerializeField]
        private FMODUnity.StudioParameterTrigger _onScreenTrigger;
        [SerializeField]
        private FMODUnity.StudioParameterTrigger _huntingTrigger;
        [SerializeField]
        private FMODUnity.StudioParameterTrigger _offScreenTrigger;
        private int _enemiesOnScreen;
        /// <summary>
        /// Last hunting count, cached so that on-screen updates can defer to it.
        /// </summary>
        private int _enemiesHunting;

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.UpdateEnemiesOnScreen>();
            this.MMEventStartListening<GameEvents.UpdateEnemiesHunting>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.UpdateEnemiesOnScreen>();
            this.MMEventStopListening<GameEvents.UpdateEnemiesHunting>();
        }

        public void OnMMEvent(GameEvents.UpdateEnemiesOnScreen eventType)
        {
            _enemiesOnScreen = eventType.EnemiesOnScreen;
            // While any enemy hunts, neither on-screen nor off-screen is triggered. Example:
            // hunting 2 followed by on-screen 3 triggers nothing here; after hunting drops to 0,
            // the next on-screen event with 3 triggers the on-screen parameters.
            if (eventType.EnemiesOnScreen > 0 && _enemiesHunting < 1)
            {
                _onScreenTrigger.TriggerParameters();
            }
            else if (eventType.EnemiesOnScreen < 1 && _enemiesHunting < 1)
            {
                _offScreenTrigger.TriggerParameters();
            }
        }

        public void OnMMEvent(GameEvents.UpdateEnemiesHunting eventType)
        {
            _enemiesHunting = eventType.EnemiesHunting;
            // A drop to 0 triggers nothing by itself; the music changes only on the next on-screen
            // update.
            if (eventType.EnemiesHunting > 0)
            {
                _huntingTrigger.TriggerParameters();
            }
        }
    }
}
