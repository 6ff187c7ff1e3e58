/*
 * Shows four particle effects while no registered moving platform is near this node and stops them
 * while one is. Each frame, Update measures the distance from the node to every platform added
 * through RegisterMovingPlatform. If any platform is closer than _platformMinDistance, all four
 * systems stop; if none is, all four start. The isPlaying checks keep a running system from being
 * restarted every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MovingPlatformPathNode : MonoBehaviour
    {
        [SerializeField]
        private float _platformMinDistance = 1f;
        
        public float WaitingTime;
        public bool Stop;
        public Transform NextNodeTransform;
        public Transform PreviousNodeTransform;
        
        [SerializeField]
        private ParticleSystem _nextParticles;
        [SerializeField]
        private ParticleSystem _nextParticlesBack;
        [SerializeField]
        private ParticleSystem _previousParticles;
        [SerializeField]
        private ParticleSystem _previousParticlesBack;

        /// <summary>
        /// Filled only through RegisterMovingPlatform; a platform registered twice is measured
        /// twice.
        /// </summary>
        private List<MovingPlatform> _platformList = new();
        private float _currentPlatformDistance;
        private float _currentMinDistance;

        private void Update()
        {
            // Reset each frame to infinity. After the loop it stays infinite unless some platform
            // lies within _platformMinDistance, so with an empty list the effects play.
            _currentMinDistance = Mathf.Infinity;
            
            foreach (var platform in _platformList)
            {
                _currentPlatformDistance = Vector3.Distance(transform.position, platform.transform.position);
                // With a threshold of 1, platforms at 3 and then 0.4 leave the minimum at infinity
                // and then 0.4, so the effects stop and the play branch below is skipped.
                if (_currentPlatformDistance < _currentMinDistance && _currentPlatformDistance < _platformMinDistance)
                {
                    _currentMinDistance = _currentPlatformDistance;
                    
                    if(_nextParticles.isPlaying)
                    {
                        _nextParticles.Stop();
                    }
                    if(_nextParticlesBack.isPlaying)
                    {
                        _nextParticlesBack.Stop();
                    }
                    if(_previousParticles.isPlaying)
                    {
                        _previousParticles.Stop();
                    }
                    if(_previousParticlesBack.isPlaying)
                    {
                        _previousParticlesBack.Stop();
                    }
                }
            }

            // True only when the loop found no platform in range, because after the loop the
            // minimum is either infinity or below the threshold.
            if (_currentMinDistance > _platformMinDistance)
            {
                if (!_nextParticles.isPlaying)
                {
                    _nextParticles.Play();
                }
                if (!_nextParticlesBack.isPlaying)
                {
                    _nextParticlesBack.Play();
                }
                if(!_previousParticles.isPlaying)
                {
                    _previousParticles.Play();
                }
                if(!_previousParticlesBack.isPlaying)
                {
                    _previousParticlesBack.Play();
                }
            }
        }

        public void RegisterMovingPlatform(MovingPlatform platform)
        {
            _platformList.Add(platform);
        }
    }
}
