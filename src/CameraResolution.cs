/*
 * Letterboxes or pillarboxes the main camera to keep a 16:9 picture, recomputing the viewport rect
 * whenever the screen size changes and, outside the editor, clearing the full screen to black
 * before each cull.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CameraResolution : MonoBehaviour
    {
        /// <summary>
        /// Last screen size handled. Both start at 0, so the first call always computes a rect.
        /// </summary>
        private int ScreenSizeX;
        private int ScreenSizeY;
        private float _targetaspect = 16.0f / 9.0f;
        private float windowaspect;
        private float scaleheight;
        private Rect _rect;
        private Rect _oldRect;
        private Rect _fullScreenRect = new Rect(0, 0, 1, 1);

        void RescaleCamera()
        {
            if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY)
                return;

            // Example: 1920x1200 gives an aspect of 1.6 and a scale of 0.9, so the rect is 0.9
            // high with y = 0.05, producing bars above and below.
            windowaspect = (float)Screen.width / (float)Screen.height;
            scaleheight = windowaspect / _targetaspect;

            if (scaleheight < 1.0f)
            {
                _rect = CameraManager.Instance.CameraMain.rect;

                _rect.width = 1.0f;
                _rect.height = scaleheight;
                _rect.x = 0;
                _rect.y = (1.0f - scaleheight) / 2.0f;

                CameraManager.Instance.CameraMain.rect = _rect;
            }
            else
            {
                // Example: 2560x1080 gives a scale of about 1.333, so the rect is 0.75 wide with x
                // = 0.125, producing bars at the sides.
                float scalewidth = 1.0f / scaleheight;
                _rect = CameraManager.Instance.CameraMain.rect;

                _rect.width = scalewidth;
                _rect.height = 1.0f;
                _rect.x = (1.0f - scalewidth) / 2.0f;
                _rect.y = 0;

                CameraManager.Instance.CameraMain.rect = _rect;
            }
            ScreenSizeX = Screen.width;
            ScreenSizeY = Screen.height;
        }

        void OnPreCull()
        {
            // Unity calls this on camera scripts before culling. The full-screen clear paints the
            // bars black, and the viewport rect is then restored for rendering.
            if (Application.isEditor) return;
            _oldRect = Camera.main.rect;
            Camera.main.rect = _fullScreenRect;
            GL.Clear(true, true, Color.black);
            Camera.main.rect = _oldRect;
        }

        void Start()
        {
            RescaleCamera();
        }

        /// <summary>
        /// Runs every frame, but the size check at the top makes the calls cheap until the window
        /// changes.
        /// </summary>
        void Update()
        {
            RescaleCamera();
        }
    }
}
