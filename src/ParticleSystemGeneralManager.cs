/*
 * Sizes the attached BoxCollider2D to the camera's visible area plus a fixed margin, using the
 * orthographic size the caller passes in.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Rendering.PostProcessing;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class ParticleSystemGeneralManager : MonoBehaviour
    {
        #region Fields

        // Serialize
        [SerializeField] private float _maxDistance = 30f;
        private BoxCollider2D _particleManagerBoundaries;

        // Private
        private Vector2 _supportVector = new Vector2(0f, 0f);

        #endregion

        #region MonoBehaviour Callbacks

        private void Awake()
        {
            _particleManagerBoundaries = GetComponent<BoxCollider2D>();
        }
        #endregion

        #region Private Callbacks

        public void SetOuterBoundariesSize(float lastOrtographicSize)
        {
            // Orthographic size is half the view height, so doubling it gives the full height and
            // the aspect turns that into width. _maxDistance is added to the total, which puts
            // half of it on each side. Example: size 5 at aspect 16:9 gives 5 × 1.778 × 2 + 30 ≈
            // 47.8 wide and 5 × 2 + 30 = 40 high.
            _supportVector.x = lastOrtographicSize * CameraManager.Instance.CameraMain.aspect * 2f + _maxDistance;
            _supportVector.y = lastOrtographicSize * 2f + _maxDistance;
            _particleManagerBoundaries.size = _supportVector;
        }
        #endregion

    }
}
