/*
 * Broadcasts an EnemyAlarmSignal once per Hunting or Alerting phase so other drives can react. It
 * also broadcasts when this character, on the controlled layer in Script mode, is driven by a
 * non-AI character. Each ProcessDrive reads the driver and the current enemy, then runs both
 * checks. _signalLaunched stops repeats; it is re-armed in Patrolling or Searching and by
 * ResetDrive.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(AIEnemyRaySensorV2))]
    public class AISignalEnemy : AIDrive
    {
        private bool _signalLaunched;
        private Character _characterDriver;
        private Character _currentEnemy;

        public override void ResetDrive()
        {
            base.ResetDrive();
            _signalLaunched = false;
        }

        public override void ProcessDrive()
        {
            base.ProcessDrive();
            CheckPermission();
        }

        private void CheckPermission()
        {
            // Skips everything when dead, paused, sleeping, waiting for activation, or when
            // CanAlert is off.
            if (_aiBrain.AICharacter.CharacterMode.CurrentState.Equals(CharacterStatus.CharacterModes.Dead) ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Paused ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Sleeping ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.WaitActivation ||
                !_aiBrain.CanAlert)
            {
                return;
            }

            _characterDriver = _aiBrain.AICharacter.GetCharacterDriver();
            _currentEnemy = _aiBrain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy();
            LaunchAlarmSignal();
            RememberControllingEnemy();
        }

        private void LaunchAlarmSignal()
        {
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching)
            {
                if (_signalLaunched)
                {
                    // Back in Patrolling or Searching, so the next Hunting or Alerting phase may
                    // signal again.
                    _signalLaunched = false;
                }
            }
            else
            {
                if (!gameObject.layer.Equals(GameLayersAndTags.L_CONTROLLED_CHARACTER))
                {
                    if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting ||
                        _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting)
                    {
                        // Only one signal per phase; the event carries this character and its
                        // current enemy.
                        if (!_signalLaunched && !_aiBrain.AIPerceivedWorld.Equals(null) && _currentEnemy != null)
                        {
                            GameEvents.EnemyAlarmSignal.Trigger(_aiBrain.AICharacter, _currentEnemy);
                            _signalLaunched = true;
                        }
                    }
                }
            }
        }

        private void RememberControllingEnemy()
        {
            if (gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER &&
                _aiBrain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script &&
                _characterDriver != null && !_characterDriver.gameObject.layer.Equals(GameLayersAndTags.L_AI_CHARACTER))
            {
                // Signals whenever the driver differs from the remembered enemy, then stores the
                // driver as the enemy, so later frames find them equal and send nothing more.
                if (_currentEnemy == null || !_currentEnemy.Equals(_characterDriver))
                {
                    GameEvents.EnemyAlarmSignal.Trigger(_aiBrain.AICharacter, _characterDriver);
                    _aiBrain.AIPerceivedWorld.HuntingInfo.SetCurrentEnemy(_characterDriver);
                    _signalLaunched = true;
                }
            }
        }
    }
}
