/*
 * Drives a SkeletonAnimation by hand at a reduced rate: the component's own updates are turned
 * off, and Update advances the skeleton in whole fixed steps of accumulated time. The step is 1/10
 * s by default and becomes _maxFrameDeltaTime while the object is inside a trigger on the
 * camera-threat layer. LateUpdate rebuilds the mesh only after a step when frameskip mesh updates
 * are on.
 */
using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class FrameRateLimiter : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private float _maxFrameDeltaTime = 1f / 15f;
        [SerializeField] private int _maxFrameSkip = 4;
        [SerializeField] private bool _frameskipMeshUpdate = true;
        [SerializeField] private SkeletonAnimation _skeletonAnimation;
        #endregion

        private float _currentFrameDeltaTime = 1f / 60f;
        private readonly float _MIN_FRAME_DELTA_TIME = 1f / 10f;
        private float _accumulatedTime = 0f;
        private float _frames = 0f;
        private bool _requiresNewMesh = false;
        private int _startingLayer;

        private void OnValidate()
        {
            // Keeps both settings in a usable range when edited in the inspector: a step size
            // above 0 and at least one step per frame.
            if(_maxFrameDeltaTime <= 0)
            {
                _maxFrameDeltaTime = 1f / 60f;
            }

            if(_maxFrameSkip < 1)
            {
                _maxFrameSkip = 1;
            }
        }

        private void Awake()
        {
            _requiresNewMesh = true;
            // A random starting offset gives each instance its own phase, so separate objects do
            // not all step on the same frame.
            _accumulatedTime = UnityEngine.Random.Range(0.0f, _maxFrameDeltaTime);
            _currentFrameDeltaTime = _MIN_FRAME_DELTA_TIME;
            _startingLayer = this.gameObject.layer;
        }

        private void Update()
        {
            if (_skeletonAnimation.enabled)
            {
                // The component stays disabled so that only this script's explicit Update and
                // LateUpdate calls advance and redraw it.
                _skeletonAnimation.enabled = false;
            }

            _accumulatedTime += Time.deltaTime;

            _frames = 0f;

            // Whole steps are counted and their time removed; for example, 0.25 s accumulated at a
            // 0.1 s step gives 2 steps, an update of 0.2 s, and 0.05 s carried over. Once the
            // count passes _maxFrameSkip the loop stops, and the remaining time carries into later
            // frames.
            while (_accumulatedTime >= _currentFrameDeltaTime)
            {
                _frames++;
                if (_frames > _maxFrameSkip)
                {
                    break;
                }

                _accumulatedTime -= _currentFrameDeltaTime;
            }

            if (_frames > 0)
            {
                _skeletonAnimation.Update(_frames * _currentFrameDeltaTime);
                _requiresNewMesh = true;
            }
        }

        private void LateUpdate()
        {
            if (_frameskipMeshUpdate)
            {
                // When frameskip mesh updates are on, frames without a step skip the mesh rebuild;
                // Awake sets the flag so the first LateUpdate always builds.
                if (!_requiresNewMesh)
                {
                    return;
                }
            }

            _skeletonAnimation.LateUpdate();
            _requiresNewMesh = false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CAMERA_THREAT_OBJECT)
            {
                _currentFrameDeltaTime = _maxFrameDeltaTime;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CAMERA_THREAT_OBJECT)
            {
                // Leaving the trigger restores the 1/10 s step only if the object is still on its
                // starting layer; otherwise it keeps the _maxFrameDeltaTime step.
                if(this.gameObject.layer == _startingLayer)
                {
                    _currentFrameDeltaTime = _MIN_FRAME_DELTA_TIME;

                    return;
                }

                _currentFrameDeltaTime = _maxFrameDeltaTime;
            }
        }
    }
}
