/*
 * Unlocks an achievement once, after a delay: the first collider to enter this object's 2D trigger
 * sets a flag and starts a coroutine that waits _delay seconds and then fires
 * AchievementEvent.CheckObtain with the chosen achievement.
 */
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class AchievementTrigger : MonoBehaviour
    {
        [SerializeField] private AchievementEvent.AchievementTypes _achievement;
        [SerializeField] private float _delay;

        private bool _unlocked;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Later entries do nothing, even while the first delay is still counting down.
            if (_unlocked) return;

            _unlocked = true;
            StartCoroutine(UnlockAchievement());
        }

        private IEnumerator UnlockAchievement()
        {
            yield return new WaitForSeconds(_delay);
            AchievementEvent.CheckObtain.Trigger(_achievement);
        }
    }
}
