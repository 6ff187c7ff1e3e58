/*
 * Ends the level when switched by either kind of activator: each Switch overload starts a
 * coroutine that waits 0.2 seconds, then calls GameManager.FinishLevel with the serialized fade
 * time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelveRa.EvbeLia
{
    public class FinishLevelActiveTrigger : ActiveElement
    {
        [SerializeField]
        [Tooltip("Fade to black time. Set -1 to use the default time of Game Manager.")]
        private float _fadeTime = 1;
        
        public override void Switch(InteractiveElement activator)
        {
            StartCoroutine(FinishLevelCoroutine());
        }

        public override void Switch(ActiveElement activator)
        {
            StartCoroutine(FinishLevelCoroutine());
        }
        
        IEnumerator FinishLevelCoroutine()
        {
            yield return new WaitForSeconds(0.2f);
            GameManager.Instance.FinishLevel(_fadeTime);
        }
    }
}
