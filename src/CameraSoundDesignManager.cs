/*
 * Fits a 2D trigger box around the camera view plus a fixed margin. Each dark-light node that
 * enters or leaves the box is reported to the AI sound manager by its UUID. Awake must run before
 * SoundDesignSize or SetOuterBoundariesSize is used, because both read the collider it caches.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CameraSoundDesignManager : MonoBehaviour
    {
        [SerializeField] private float _maxDistance = 30;

        private Vector2 _supportVector = new Vector2(0, 0);
        private BoxCollider2D _soundDesignBoundaries;

        [HideInInspector]
        public float SoundDesignSize
        {
            get
            {
                // Only the width is reported; the height is derived separately in
                // SetOuterBoundariesSize.
                return _soundDesignBoundaries.size.x;
            }
        }

        private void Awake()
        {
            _soundDesignBoundaries = GetComponent<BoxCollider2D>();
        }

        public void SetOuterBoundariesSize(float lastOrtographicSize)
        {
            // The full view width is twice the orthographic size times the aspect ratio, and
            // _maxDistance is added to the total rather than to each side. Example: size 5 at 16:9
            // gives 5 * 1.778 * 2 + 30 ≈ 47.8 wide, and 5 * 2 + 30 = 40 high.
            _supportVector.x = lastOrtographicSize * CameraManager.Instance.CameraMain.aspect * 2 + _maxDistance;
            _supportVector.y = lastOrtographicSize * 2 + _maxDistance;

            _soundDesignBoundaries.size = _supportVector;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Both the layer and the tag must match. The node must carry a UUID component, whose
            // ID is the key used for both add and remove.
            if (other.gameObject.layer == GameLayersAndTags.L_CAMERA_FX_ELEMENT && other.CompareTag(GameLayersAndTags.T_DARK_LIGHT_NODE))
            {                                
                SoundManager.Instance.AISoundManager.AddDarkLightNear(other.GetComponent<UUID>().ID);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.layer == GameLayersAndTags.L_CAMERA_FX_ELEMENT && other.CompareTag(GameLayersAndTags.T_DARK_LIGHT_NODE))
            {
                SoundManager.Instance.AISoundManager.RemoveDarkLightNear(other.GetComponent<UUID>().ID);
            }
        }
    }
}
