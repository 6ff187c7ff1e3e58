// Stand-in for UnityEngine (engine core): Transform (hierarchy and spatial maths), Space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        public bool hasChanged { get; set; }

        // ---- local values ----
        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---- world values ----
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : QMul(m_Parent.rotation, m_LocalRotation);
            set => localRotation = m_Parent == null ? value : QMul(QInv(m_Parent.rotation), value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Scales are multiplied axis by axis and rotation is ignored, so under a rotated parent
        /// with non-uniform scale this can differ from Unity's lossyScale, which comes from the
        /// world matrix.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 right => QRot(rotation, new Vector3(1f, 0f, 0f));
        public Vector3 up => QRot(rotation, new Vector3(0f, 1f, 0f));
        public Vector3 forward => QRot(rotation, new Vector3(0f, 0f, 1f));

        // ---- conversions ----
        Vector3 LocalToParent(Vector3 p)
        {
            var s = new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            return m_LocalPosition + QRot(m_LocalRotation, s);
        }

        Vector3 ParentToLocal(Vector3 p)
        {
            Vector3 v = QRot(QInv(m_LocalRotation), p - m_LocalPosition);
            return new Vector3(SafeDiv(v.x, m_LocalScale.x), SafeDiv(v.y, m_LocalScale.y), SafeDiv(v.z, m_LocalScale.z));
        }

        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = LocalToParent(position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return ParentToLocal(p);
        }

        public Vector3 TransformDirection(Vector3 direction) => QRot(rotation, direction);

        // ---- movement ----
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position = position + translation;
            else position = position + TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = QMul(m_LocalRotation, q);
            else rotation = QMul(q, rotation);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        // ---- hierarchy ----
        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Transform p = parent;
            if (IsNull(p)) p = null;
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: cannot parent an object to one of its children"); return; }
            GameObject go = m_GameObject;
            bool wasActive = go != null && go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            int oldScene = go != null ? go.scene.handle : 0;

            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else if (go != null) go.m_SceneHandle = oldScene;

            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                if (p == null) localScale = ws;
                else
                {
                    Vector3 ps = p.lossyScale;
                    localScale = new Vector3(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z));
                }
            }
            // Unity sends OnTransformParentChanged and OnTransformChildrenChanged on each
            // reparent, but nothing here does; only a change in the object's active state is
            // passed on.
            hasChanged = true;
            if (go != null)
            {
                bool nowActive = go.activeInHierarchy;
                if (wasActive != nowActive) EngineLoop.HierarchyActiveChanged(go, nowActive);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            if (IsNull(parent)) return false;
            for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            string[] parts = n.Split('/');
            Transform cur = this;
            foreach (string part in parts)
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = cur.m_Parent;
                else
                    foreach (Transform c in cur.m_Children)
                        if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        /// <summary>
        /// This iterates over a copy of the child list, so reparenting children inside the loop
        /// does not change what is visited. Unity's enumerator reads children by index from the
        /// live list.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        // ---- quaternion helpers (unit quaternions) ----
        internal static Quaternion QMul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion QInv(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        internal static Vector3 QRot(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Vector3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }

        // ---- engine internals ----
        internal void CopyFrom(Transform t)
        {
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
        }

        internal void ReplaceWith(Transform other)
        {
            other.m_Parent = m_Parent;
            if (m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(this);
                if (i >= 0) m_Parent.m_Children[i] = other;
            }
            foreach (Transform c in m_Children) { c.m_Parent = other; other.m_Children.Add(c); }
            m_Children.Clear();
            m_Parent = null;
            m_Destroyed = true;
        }
    }
}
