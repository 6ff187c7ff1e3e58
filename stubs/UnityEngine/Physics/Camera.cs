// Stand-in for UnityEngine (rendering camera): Camera with orthographic/perspective viewport, screen and world conversions. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A camera component that maps points between world space, the viewport (0..1 over its rect)
    /// and screen pixels. It goes through the transform's inverse rotation and position, then
    /// either an orthographic box of half-height orthographicSize or a perspective frustum from
    /// fieldOfView. The aspect comes from pixelRect and the Screen size unless it is set.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts orthographic, whereas a camera added in Unity starts in perspective.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        private float m_Aspect = -1f;

        /// <summary>The first enabled, active camera tagged "MainCamera", else any enabled active camera.</summary>
        public static Camera main
        {
            get
            {
                // Unity returns null when no enabled camera carries the MainCamera tag, instead of
                // falling back to another camera.
                Camera any = null;
                foreach (Camera c in allCamerasOrdered())
                {
                    if (c.CompareTag("MainCamera")) return c;
                    if (any == null) any = c;
                }
                return any;
            }
        }

        private static List<Camera> allCamerasOrdered()
        {
            var l = new List<Camera>();
            foreach (Camera c in Object.FindObjectsOfType<Camera>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) l.Add(c);
            return l;
        }

        /// <summary>Normalized viewport rectangle on the screen (each value clamped to 0..1).</summary>
        public Rect rect
        {
            get => m_Rect;
            set
            {
                float x = Mathf.Clamp01(value.x), y = Mathf.Clamp01(value.y);
                m_Rect = new Rect(x, y, Mathf.Clamp(value.width, 0f, 1f - x), Mathf.Clamp(value.height, 0f, 1f - y));
            }
        }

        public Rect pixelRect
        {
            get => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);
            set
            {
                float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => (int)Math.Round(m_Rect.width * Screen.width);
        public int pixelHeight => (int)Math.Round(m_Rect.height * Screen.height);

        /// <summary>Width over height: from the pixel size unless set explicitly (ResetAspect goes back).</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                int w = pixelWidth, h = pixelHeight;
                return w > 0 && h > 0 ? (float)w / h : 16f / 9f;
            }
            set => m_Aspect = value;
        }

        // -------------------------------------------------------------- conversions
        private Vector3 ToLocal(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        private Vector3 ToWorld(Vector3 local) => transform.position + transform.rotation * local;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = ToLocal(position);
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return new Vector3(w != 0f ? p.x / (2f * w) + 0.5f : 0.5f, h != 0f ? p.y / (2f * h) + 0.5f : 0.5f, p.z);
            }
            float tanV = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(p.z) < 1e-7f ? 1e-7f : p.z;
            return new Vector3(p.x / (z * tanV * aspect) * 0.5f + 0.5f, p.y / (z * tanV) * 0.5f + 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return ToWorld(new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z));
            }
            float tanV = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = position.z;
            return ToWorld(new Vector3((position.x - 0.5f) * 2f * tanV * aspect * z, (position.y - 0.5f) * 2f * tanV * z, z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f, pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
    }
}
