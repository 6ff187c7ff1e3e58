/*
 * Makes a character tagged as the player, or as marked to die, kill itself once it has spent more
 * than _waitBeforeSuicide seconds ready for idle. GoToIdle first lets go of ledges, waits for
 * ground contact unless it can fly, and waits for any interaction to end. Only frames where
 * GoToIdle returns true add to the timer.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class AISuicide : AIDrive
    {
        [SerializeField]
        private float _waitBeforeSuicide = 5.0f;
        private float _timer;

        protected override void Start()
        {
            base.Start();
            _timer = 0.0f;
        }

        public override void ResetDrive()
        {
            base.ResetDrive();
            _timer = 0.0f;
        }

        public override void ProcessDrive()
        {
            base.ProcessDrive();
            CheckPermission();
        }

        private void CheckPermission()
        {
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER) || gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH))
            {
                if (GoToIdle()) { Suicide(); }
            }
        }

        private bool GoToIdle()
        {
            if (_aiBrain.AICharacter.CharacterActionState.CurrentState.Equals(CharacterStatus.CharacterActionStates.LedgeHanging))
            {
                // Unhook is sent each frame while hanging, and the frame returns false so the
                // timer does not count it.
                _aiBrain.AIOutputController.Unhook();
                return false;
            }

            if (!_aiBrain.AIPerceivedWorld.CollisionInfo.Below && !_aiBrain.CanFly)
            {
                return false;
            }

            if (_aiBrain.AICharacter.CharacterActionState.CurrentState.Equals(CharacterStatus.CharacterActionStates.Interacting))
            {
                return false;
            }

            return true;
        }

        private void Suicide()
        {
            // Example: with 5 seconds at 60 frames per second, Suicide fires after about 300
            // qualifying frames and again on every later one, since the timer is not reset here.
            if (_timer > _waitBeforeSuicide)
            {
                _aiBrain.AIOutputController.Suicide();
            }
            else
            {
                _timer += Time.deltaTime;
            }
        }
    }
}
