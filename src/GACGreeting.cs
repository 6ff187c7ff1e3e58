/*
 * Plays a one-shot Spine greeting animation when a playable character enters the trigger, then
 * switches the skeleton back to its idle animation once the greeting's duration has elapsed.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class GACGreeting : MonoBehaviour
    {
        [SerializeField] private Collider2D _collider;

        [SerializeField] private SkeletonAnimation _skeleton;
        [SerializeField] private AnimationReferenceAsset _idleAnimation;
        [SerializeField] private AnimationReferenceAsset _greetingAnimation;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                // Disabling the trigger collider stops further enter events, so the greeting
                // cannot restart while the collider stays off.
                _collider.enabled = false; //Call once
                _skeleton.AnimationName = _greetingAnimation.name;
                StartCoroutine(RemoveAnimation());
            }
        }

        private IEnumerator RemoveAnimation()
        {
            yield return new WaitForSeconds(_greetingAnimation.Animation.Duration);
            _skeleton.AnimationName = _idleAnimation.name;
        }
    }
}
