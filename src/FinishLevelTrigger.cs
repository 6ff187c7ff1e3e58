/*
 * Ends the level once, when a playable character enters the trigger: it checks the linked
 * achievement, then asks the GameManager to finish the level with the configured fade time.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class FinishLevelTrigger : MonoBehaviour
    {
        [SerializeField][Tooltip("Fade to black time. Set -1 to use the default time of Game Manager.")] private float _fadeTime = 1;
        [SerializeField] private AchievementEvent.AchievementTypes _connectedAchievement;
        /// <summary>
        /// Set after the first valid entry, so later entries are ignored.
        /// </summary>
        private bool _used = false;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && !_used)
            {
                AchievementEvent.CheckObtain.Trigger(_connectedAchievement);

                GameManager.Instance.FinishLevel(_fadeTime);
                _used = true;
            }
        }
    }
}
