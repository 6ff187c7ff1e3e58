/*
 * Switches an AI character's tag between the player faction and the enemy faction around illegal
 * actions. Ability messages start and end the switch, optionally after a coroutine delay. Alarm
 * and observation events that name this character, while it is tagged as player faction or
 * to-death, mark it compromised. A compromised character keeps its player-faction tag until
 * ManageTag, running each frame, has counted just over a second without a new alarm, then switches
 * it back.
 */
using System.Collections;

using MoreMountains.Tools;

using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This ability manage faction tag of AI
    /// </summary>
    public class FactionTagAbility : CharacterAbility, MMEventListener<GameEvents.EnemyAlarmSignal>, MMEventListener<GameEvents.CharacterObservationEvent>
    {
        /// <summary>
        /// Seconds to wait before reverting to the enemy faction when FinishIllegalActionWithDelay
        /// arrives.
        /// </summary>
        [SerializeField] private float _delayChangeOnEndIllegalAction = 0.1f;

        private float _timerTag;
        /// <summary>
        /// While true, requests to go back to the enemy faction are ignored; only ManageTag clears
        /// it.
        /// </summary>
        private bool _compromised;

        private const float _ALARM_SIGNAL_TIME = 1f;

        protected override void LateInitialization()
        {
            ConnectAbility();

            _compromised = false;
            _timerTag = 0f;
        }

        public override void ProcessAbility()
        {
            base.ProcessAbility();

            ManageTag();
        }
        
        /// <summary>
        /// Resetting clears the compromise and the timer through LateInitialization but leaves the
        /// current tag unchanged.
        /// </summary>
        public override void ResetAbility(bool Instantly = false)
        {
            LateInitialization();
        }

        public void ChangeTagToPlayerFaction()
        {
           gameObject.tag = GameLayersAndTags.T_AI_PLAYER_FACTION;
        }

        public void ChangeTagToEnemyFaction(float delay = 0f)
        {
            // A compromised character keeps its player-faction tag; ManageTag reverts it once the
            // compromise expires.
            if (!_compromised)
            {
                if (delay == 0)
                {
                    gameObject.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
                }
                else
                {
                    StartCoroutine(ChangeTagToEnemyFactionWithDelay(delay));
                }

            }
       }

        /// <summary>
        /// Manage the end of alarm state.
        /// </summary>
        private void ManageTag()
        {
            if (gameObject.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION) && _compromised)
            {
                _timerTag += Time.deltaTime;

                // Because one frame's deltaTime is added to the one-second limit, at 60 fps the
                // tag reverts after about 1.017 s, roughly 62 frames, counted from the last alarm
                // or observation.
                if (_timerTag > _ALARM_SIGNAL_TIME + Time.deltaTime)
                {
                    _compromised = false;
                    _timerTag = 0;
                    ChangeTagToEnemyFaction();
                }
            }
        }

        public override CharacterMessages.AbilityMessages SendAbilityMessage(CharacterAbility sender, CharacterMessages.AbilityMessages message)
        {
            if(message == CharacterMessages.AbilityMessages.StartIllegalAction)
            {
                ChangeTagToPlayerFaction();
            }
            else if(message == CharacterMessages.AbilityMessages.FinishIllegalAction)
            {
                ChangeTagToEnemyFaction();
            }
            else if (message == CharacterMessages.AbilityMessages.FinishIllegalActionWithDelay)
            {
                ChangeTagToEnemyFaction(_delayChangeOnEndIllegalAction);

            }
            return CharacterMessages.AbilityMessages.NoAnswer;
        }

        public IEnumerator ChangeTagToEnemyFactionWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The compromise is checked again after the wait, so an alarm that arrives during the
            // delay keeps the player-faction tag.
            if (!_compromised)
            {
                gameObject.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
            }
        }

        #region Events
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.EnemyAlarmSignal>();
            this.MMEventStartListening<GameEvents.CharacterObservationEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.EnemyAlarmSignal>();
            this.MMEventStopListening<GameEvents.CharacterObservationEvent>();
            // Disabling always leaves the character tagged as enemy faction.
            gameObject.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
        }

        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            if (gameObject.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
            {
                // Each alarm that names this character restarts the timer, so repeated alarms keep
                // it compromised.
                if (eventType.Enemy.Equals(_character))
                {
                    _compromised = true;
                    _timerTag = 0;
                }
            }
        }

        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            if (gameObject.CompareTag(GameLayersAndTags.T_AI_PLAYER_FACTION) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
            {
                // Observation events match by CharacterID rather than by character reference, with
                // the same effect.
                if (eventType.ObservedUUID.Equals(_character.CharacterID))
                {
                    _compromised = true;
                    _timerTag = 0;
                }
            }
        }
        #endregion
    }
}
