/*
 * Watches for a playable character colliding with this object, then runs a per-frame coroutine
 * that mirrors the Active flags of two LightMachinery objects into the "Up" and "Down" animator
 * bools. The same coroutine fades an interaction hint (sprite plus text) in or out depending on
 * where _seven stands relative to the capsule and whether the capsule layer is in its open state.
 * StopUpdate only raises a flag; the coroutine sees it on its next frame, fades the hint out and
 * clears its handle, which lets a later collision start it again. The capsule-closing and
 * state-query methods are for outside callers to drive and poll.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Start fetches this Collider2D without a null check, and the attribute makes sure one is on
    /// the object.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class LV5EFinalCutscenePart1 : MonoBehaviour
    {
        [SerializeField]
        private Animator            _animator;
        [SerializeField]
        private LightMachinery      _leftMachinery;
        [SerializeField]
        private LightMachinery      _rightMachinery;
        [Header("Capsule")]
        [SerializeField]
        private Transform           _capsule;
        [Space]
        [SerializeField]
        private SpriteRenderer      _interactTutorialSprite;
        [SerializeField]
        private TMPro.TextMeshPro   _interactTutorialText;
        [Space]
        [SerializeField]
        private float               _interactButtonDistance =       5.0f;
        /// <summary>
        /// Read once per coroutine iteration, so a stop request takes effect on the next frame, not
        /// at once.
        /// </summary>
        private bool                _exitUpdate;
        private Coroutine           _updateCoroutine;
        /// <summary>
        /// Last values sent to the animator, so SetBool is called only when a machinery flag
        /// changes. Because Start sets them false, machinery that is already active shows up on the
        /// first frame.
        /// </summary>
        private bool                _upCoreActive;
        private bool                _downCoreActive;
        /// <summary>
        /// Keeps a fade from restarting every frame while the hint's target visibility is
        /// unchanged.
        /// </summary>
        private bool                _interactButtonVisible;
        private Collider2D          _collider;
        private Character           _seven;
        private Tween               _tutorialSpriteTween;
        private Tween               _tutorialTextTween;
        private const string        _ANIMATOR_PARAMETER_UP =        "Up";
        private const string        _ANIMATOR_PARAMETER_DOWN =      "Down";
        private const string        _ANIMATOR_TRIGGER_CLOSE_CAPSULE =   "CloseCapsule";

        private const string        _ANIMATOR_LAYER_CAPSULE =           "Capsule";
        private const string        _ANIMATOR_STATE_CAPSULE_OPEN =      "CapsuleOpen";
        private const string        _ANIMATOR_STATE_CAPSULE_CLOSED =    "CapsuleClosedWithSeven";

        private void Start()
        {
            _upCoreActive = false;
            _downCoreActive = false;
            _interactButtonVisible = false;
            _updateCoroutine = null;
            _collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Does not check whether a coroutine is already running. The collision handler checks
        /// UpdateRunning before it calls this.
        /// </summary>
        public void StartUpdate()
        {
            _exitUpdate = false;
            _updateCoroutine = StartCoroutine(UpdateCoroutine());
        }

        public void StopUpdate()
        {
            _exitUpdate = true;
        }

        /// <summary>
        /// True from StartUpdate until the coroutine reaches its end and clears the handle.
        /// </summary>
        public bool UpdateRunning()
        {
            return (_updateCoroutine != null);
        }

        private IEnumerator UpdateCoroutine()
        {
            // _seven must be set before this loop runs, because the range test reads its position
            // every frame.
            while (!_exitUpdate)
            {

                // Animator

                if (_leftMachinery.Active != _upCoreActive)
                {
                    _upCoreActive = _leftMachinery.Active;
                    _animator.SetBool(_ANIMATOR_PARAMETER_UP, _upCoreActive);
                }

                if (_rightMachinery.Active != _downCoreActive)
                {
                    _downCoreActive = _rightMachinery.Active;
                    _animator.SetBool(_ANIMATOR_PARAMETER_DOWN, _downCoreActive);
                }

                // Interact tutorial visibility

                if ((_seven.transform.position.x > (_capsule.position.x - _interactButtonDistance)) &&
                    (_seven.transform.position.x < (_capsule.position.x + _interactButtonDistance)))
                {
                    // Looks up the capsule layer by name each frame. The hint shows only while
                    // that layer's current state is CapsuleOpen, so it fades out once the capsule
                    // leaves that state, even with the character in range.
                    if (   _animator.GetCurrentAnimatorStateInfo(
                                        _animator.GetLayerIndex(_ANIMATOR_LAYER_CAPSULE)
                                     ).IsName(
                                        _ANIMATOR_STATE_CAPSULE_OPEN
                                     )
                        )
                    {
                        if (!_interactButtonVisible)
                        {
                            // Fade in
                            
                            if (_tutorialSpriteTween != null)
                                _tutorialSpriteTween.Kill();
                            _tutorialSpriteTween = _interactTutorialSprite.DOFade(
                                endValue:               1.0f, 
                                duration:               0.50f
                            );

                            if (_tutorialTextTween != null)
                                _tutorialTextTween.Kill();
                            _tutorialTextTween = _interactTutorialText.DOFade(
                                endValue:               1.0f, 
                                duration:               0.50f
                            );

                            _interactButtonVisible = true;
                        }
                    }
                    else
                    {
                        if (_interactButtonVisible)
                        {
                            // Fade out

                            if (_tutorialSpriteTween != null)
                                _tutorialSpriteTween.Kill();
                            _tutorialSpriteTween = _interactTutorialSprite.DOFade(
                                endValue:               0.0f, 
                                duration:               0.50f
                            );

                            if (_tutorialTextTween != null)
                                _tutorialTextTween.Kill();
                            _tutorialTextTween = _interactTutorialText.DOFade(
                                endValue:               0.0f, 
                                duration:               0.50f
                            );

                            _interactButtonVisible = false;
                        }
                    }
                }
                else
                {
                    if (_interactButtonVisible)
                    {
                        // Fade out
                            
                        if (_tutorialSpriteTween != null)
                            _tutorialSpriteTween.Kill();
                        _tutorialSpriteTween = _interactTutorialSprite.DOFade(
                            endValue:               0.0f, 
                            duration:               0.50f
                        );

                        if (_tutorialTextTween != null)
                            _tutorialTextTween.Kill();
                        _tutorialTextTween = _interactTutorialText.DOFade(
                            endValue:               0.0f, 
                            duration:               0.50f
                        );

                        _interactButtonVisible = false;
                    }
                }

                yield return null;
            }

            // Runs after a stop, whether or not the hint was visible. These tweens are not stored
            // in the tween fields.
            _interactTutorialSprite.DOFade(
                endValue:               0.0f, 
                duration:               0.50f
            );
            _interactTutorialText.DOFade(
                endValue:               0.0f, 
                duration:               0.50f
            );

            // Clearing the handle makes UpdateRunning false, so the next qualifying collision can
            // start a new run.
            _updateCoroutine = null;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Only a collision from the playable-character layer while no run is active selects
            // the character. Later collisions during a run are ignored and keep the existing
            // _seven.
            if ((collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER) && !UpdateRunning())
            {
                _seven = collision.gameObject.GetComponent<Character>();
                StartUpdate();
            }
        }

        /// <summary>
        /// With the collider off, OnCollisionEnter2D no longer fires, so no new run can start after
        /// the current one stops.
        /// </summary>
        public void DisableCollier()
        {
            _collider.enabled = false;
        }

        public void RemoveCapsuleWithSeven(Character seven)
        {
            // Passing true keeps the character's world position, so it is attached where it stands
            // and then moves with the capsule.
            seven.transform.SetParent(
                    _capsule.transform, 
                    true
                );

            // Closing is left to the animator. Callers can poll IsCapsuleClosed to learn when the
            // capsule layer has reached its closed state.
            _animator.SetTrigger(_ANIMATOR_TRIGGER_CLOSE_CAPSULE);
        }

        public bool IsCapsuleClosed()
        {
            // Reports the layer's current state, so it stays false until the animator has fully
            // entered that state.
            return _animator.GetCurrentAnimatorStateInfo(
                                _animator.GetLayerIndex(_ANIMATOR_LAYER_CAPSULE)
                            ).IsName(
                                _ANIMATOR_STATE_CAPSULE_CLOSED
                            );
        }

        public bool IsCapsuleOpen()
        {
            return _animator.GetCurrentAnimatorStateInfo(
                                _animator.GetLayerIndex(_ANIMATOR_LAYER_CAPSULE)
                            ).IsName(
                                _ANIMATOR_STATE_CAPSULE_OPEN
                            );
        }
    }
}
