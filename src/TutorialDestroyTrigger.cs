/*
 * Tutorial trigger that shows while its activator element is active, gated on campaign completion.
 * It completes when the player dies or is on the AI character layer. Each frame it also moves the
 * tutorial UI to follow the player with a fixed offset.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialDestroyTrigger : TutorialTrigger
    {
        [SerializeField] Vector2 _offsetPosition = Vector2.zero;
        [Header("External complete event")]
        [SerializeField] InteractiveElement _activator = null;
        /// <summary>
        /// Selects which campaign state allows showing: true requires a completed campaign, false
        /// an uncompleted one.
        /// </summary>
        [SerializeField] bool _isFree = false;
        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
        }

        protected override void Update()
        {
            base.Update();
            // Adds the offset in world units to the player's position every frame; skipped while
            // _player is null.
            if (_player != null) _tutorialUI.transform.position = _player.transform.position + (Vector3)_offsetPosition;

        }

        protected override bool ExternalShowEvent()
        {
            if (_isFree)
            {
                if (_activator.Active && GameManager.Instance.IsCampaignCompleted()) return true;
            }
            else
            {
                if (_activator.Active && !GameManager.Instance.IsCampaignCompleted()) return true;
            }
            return false;
        }

        protected override bool ExternalCompleteEvent()
        {
            if (_player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead || _player.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
            {
                return true;
            }

            return false;
        }
    }
}
