/*
 * Keeps the shared AI sound manager's per-character registries in step with this character's
 * state. It adds or removes its CharacterID as the character enters or leaves each of four
 * conditions: on screen, hunting, unable to reach its target and searching. Each bool records
 * whether the ID is currently registered, so add and remove calls happen once per transition
 * rather than every frame. Reset removes the ID from all four registries. The brain calls Reset at
 * start, on reset and on the first inactive frame.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AIFMODSoundController : AISoundController
    {
        private bool _isOnScreen = false;
        private bool _isHunting = false;
        private bool _cannotReach = false;
        private bool _isSearching = false;

        public override void ProcessSound()
        {
            // Visibility is tested by checking the collider bounds against the stored camera
            // frustum planes. Only AI characters on the enemy layer with the enemy tag take part.
            if(!GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _characterCollider.bounds) && _isOnScreen && gameObject.layer == GameLayersAndTags.L_AI_CHARACTER && gameObject.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION))
            {
                SoundManager.Instance.AISoundManager.RemoveFromEnemiesOnScreen(_brain.AICharacter.CharacterID);
                _isOnScreen = false;
            }
            else if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _characterCollider.bounds) && !_isOnScreen && gameObject.layer == GameLayersAndTags.L_AI_CHARACTER && gameObject.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION))
            {
                SoundManager.Instance.AISoundManager.AddToEnemiesOnScreen(_brain.AICharacter.CharacterID);
                _isOnScreen = true;
            }

            // Registration starts on Alerting, unless the character is in Script mode, and lasts
            // through Hunting and Attacking. It is removed only when the state is none of the
            // three.
            if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting && _brain.AICharacter.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script && !_isHunting)
            {
                SoundManager.Instance.AISoundManager.AddHuntingAI(_brain.AICharacter.CharacterID);
                _isHunting = true;
            }
            else if (_brain.AIActionState.CurrentState != AIStatus.AIActionStates.Hunting && _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Alerting && _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Attacking && _isHunting)
            {
                SoundManager.Instance.AISoundManager.RemoveHuntingAI(_brain.AICharacter.CharacterID);
                _isHunting = false;
            }

            // The ID is added only while Hunting with an unreachable enemy. It is removed when the
            // enemy becomes reachable during Hunting, or when the state leaves Hunting, Alerting
            // and Attacking. During Alerting or Attacking the flag is left as it is.
            if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting && _brain.AIPerceivedWorld.HuntingInfo.EnemyReachable == false && !_cannotReach)
            {
                SoundManager.Instance.AISoundManager.AddAICannotReach(_brain.AICharacter.CharacterID);
                _cannotReach = true;
            }
            else if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting && _brain.AIPerceivedWorld.HuntingInfo.EnemyReachable == true && _cannotReach)
            {
                SoundManager.Instance.AISoundManager.RemoveAICannotReach(_brain.AICharacter.CharacterID);
                _cannotReach = false;
            }
            else if (_brain.AIActionState.CurrentState != AIStatus.AIActionStates.Hunting && _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Alerting && _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Attacking && _cannotReach)
            {
                SoundManager.Instance.AISoundManager.RemoveAICannotReach(_brain.AICharacter.CharacterID);
                _cannotReach = false;
            }

            // Tracks the Searching state directly, adding on entry and removing on exit.
            if(_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching && !_isSearching)
            {
                SoundManager.Instance.AISoundManager.AddAISearching(_brain.AICharacter.CharacterID);
                _isSearching = true;
            }
            else if(_brain.AIActionState.CurrentState != AIStatus.AIActionStates.Searching && _isSearching)
            {
                SoundManager.Instance.AISoundManager.RemoveAISearching(_brain.AICharacter.CharacterID);
                _isSearching = false;
            }
        }

        /// <summary>
        /// Removes the ID from all registries whether or not it was registered, then clears every
        /// flag.
        /// </summary>
        public override void Reset()
        {
            SoundManager.Instance.AISoundManager.RemoveHuntingAI(_brain.AICharacter.CharacterID);
            _isHunting = false;
            SoundManager.Instance.AISoundManager.RemoveFromEnemiesOnScreen(_brain.AICharacter.CharacterID);
            _isOnScreen = false;
            SoundManager.Instance.AISoundManager.RemoveAICannotReach(_brain.AICharacter.CharacterID);
            _cannotReach = false;
            SoundManager.Instance.AISoundManager.RemoveAISearching(_brain.AICharacter.CharacterID);
            _isSearching = false;
        }
    }
}
