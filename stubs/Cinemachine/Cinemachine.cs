// Stand-in for Cinemachine 2.x (camera system): virtual cameras, the brain that picks the live one by Priority,
// smooth paths and the tracked dolly, blender settings, impulse sources (recorded). Nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;

        public static LensSettings Default => new LensSettings
        {
            FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f,
        };
    }

    /// <summary>Blends between named cameras (an asset).</summary>
    public class CinemachineBlenderSettings : ScriptableObject
    {
    }

    /// <summary>Base of the virtual cameras. The enabled ones are known in the order they were enabled.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_Enabled = new List<CinemachineVirtualCameraBase>();
        static bool s_Hooked;

        public int m_Priority = 10;

        public string Name => name;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public bool IsValid => this != null;

        public bool PreviousStateIsValid { get; set; }

        // Computes this camera's state for the frame (moves its transform where its components put it).
        internal virtual void UpdateCameraState()
        {
        }

        internal virtual LensSettings Lens => LensSettings.Default;

        void OnEnable()
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.OnReset += () => s_Enabled.Clear();
            }
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        void OnDisable()
        {
            s_Enabled.Remove(this);
            PreviousStateIsValid = false;
        }
    }

    /// <summary>A virtual camera: priority, targets, lens and its pipeline components (on a child "cm" object).</summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        internal override LensSettings Lens => m_Lens;

        Transform ComponentOwner(bool create)
        {
            Transform owner = transform.Find("cm");
            if (owner == null && create)
            {
                owner = new GameObject("cm").transform;
                owner.SetParent(transform, false);
            }
            return owner;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T c = GetComponent<T>();
            if (c != null) return c;
            Transform owner = ComponentOwner(false);
            return owner != null ? owner.GetComponent<T>() : null;
        }

        /// <summary>
        /// An existing component of type T is returned as is, and no other component is touched.
        /// The library's method removes any pipeline component already at the new component's stage
        /// before adding the new one.
        /// </summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T c = GetCinemachineComponent<T>();
            return c != null ? c : ComponentOwner(true).gameObject.AddComponent<T>();
        }

        internal override void UpdateCameraState()
        {
            foreach (CinemachineComponentBase c in GetComponentsInChildren<CinemachineComponentBase>())
                if (c.GetComponentInParent<CinemachineVirtualCameraBase>() == this) c.MutateCameraState(this);
            PreviousStateIsValid = true;
        }
    }

    /// <summary>A stage of a virtual camera's pipeline.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        internal virtual void MutateCameraState(CinemachineVirtualCamera vcam)
        {
        }
    }

    /// <summary>Places the virtual camera at m_PathPosition (in m_PositionUnits) on m_Path, plus m_PathOffset.</summary>
    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public CinemachinePathBase m_Path;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
        public float m_PathPosition;
        public Vector3 m_PathOffset = Vector3.zero;

        internal override void MutateCameraState(CinemachineVirtualCamera vcam)
        {
            if (m_Path == null) return;
            m_PathPosition = m_Path.StandardizeUnit(m_PathPosition, m_PositionUnits);
            // The offset is added in world axes, and the camera is placed outright on each update.
            // In the library, m_PathOffset is relative to the path at that point: X is
            // perpendicular to the path, Y is up and Z is along it. The library's dolly also damps
            // the move when the previous state is valid.
            vcam.transform.position = m_Path.EvaluatePositionAtUnit(m_PathPosition, m_PositionUnits) + m_PathOffset;
        }
    }

    /// <summary>A path in world space. Native units are waypoint indices; Distance is world length; Normalized is 0..1.</summary>
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        public int m_Resolution = 20;

        public abstract float MinPos { get; }
        public abstract float MaxPos { get; }
        public abstract bool Looped { get; }

        /// <summary>The world position at a native path position.</summary>
        public abstract Vector3 EvaluatePosition(float pos);

        public virtual float StandardizePos(float pos)
        {
            if (Looped && MaxPos > 0)
            {
                pos = pos % MaxPos;
                if (pos < 0) pos += MaxPos;
                return pos;
            }
            return Mathf.Clamp(pos, MinPos, MaxPos);
        }

        public float PathLength
        {
            get
            {
                BuildDistanceTable(out _, out float[] dist);
                return dist[dist.Length - 1];
            }
        }

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units) => EvaluatePosition(ToNativePathUnits(pos, units));

        public float StandardizeUnit(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return StandardizePos(pos);
            float len = PathLength;
            if (units == PositionUnits.Normalized) return len <= 0 ? 0 : StandardizePathDistance(pos * len) / len;
            return StandardizePathDistance(pos);
        }

        float StandardizePathDistance(float distance)
        {
            float len = PathLength;
            if (len < 1e-4f) return 0;
            if (Looped)
            {
                distance = distance % len;
                if (distance < 0) distance += len;
                return distance;
            }
            return Mathf.Clamp(distance, 0, len);
        }

        public float FromPathNativeUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return pos;
            BuildDistanceTable(out float[] p, out float[] d);
            pos = StandardizePos(pos);
            float distance = Interpolate(p, d, pos);
            if (units == PositionUnits.Normalized)
            {
                float len = d[d.Length - 1];
                return len <= 0 ? 0 : distance / len;
            }
            return distance;
        }

        public float ToNativePathUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return pos;
            BuildDistanceTable(out float[] p, out float[] d);
            float len = d[d.Length - 1];
            if (len < 1e-4f) return MinPos;
            if (units == PositionUnits.Normalized) pos *= len;
            pos = StandardizePathDistance(pos);
            return Interpolate(d, p, pos);
        }

        /// <summary>The native path position nearest p, searching searchRadius segments around startSegment (all when negative).</summary>
        public virtual float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            float start = MinPos, end = MaxPos;
            if (searchRadius >= 0)
            {
                int r = Mathf.FloorToInt(Mathf.Min(searchRadius, (end - start) / 2f));
                start = startSegment - r;
                end = startSegment + r + 1;
                if (!Looped)
                {
                    start = Mathf.Max(start, MinPos);
                    end = Mathf.Min(end, MaxPos);
                }
            }
            stepsPerSegment = Mathf.Max(1, stepsPerSegment);
            float step = 1f / stepsPerSegment;
            float best = start, bestDist = float.MaxValue;
            for (float f = start; f <= end + step * 0.5f; f += step)
            {
                float pos = Mathf.Min(f, end);
                float dist = (EvaluatePosition(pos) - p).sqrMagnitude;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = pos;
                }
            }
            return StandardizePos(best);
        }

        // Samples the path: native positions and the world distance covered up to each of them.
        void BuildDistanceTable(out float[] positions, out float[] distances)
        {
            int steps = Mathf.Max(1, m_Resolution);
            float min = MinPos, max = MaxPos;
            int count = Mathf.Max(1, Mathf.RoundToInt((max - min) * steps)) + 1;
            positions = new float[count];
            distances = new float[count];
            Vector3 prev = EvaluatePosition(min);
            for (int i = 0; i < count; i++)
            {
                float pos = count == 1 ? min : Mathf.Lerp(min, max, i / (float)(count - 1));
                Vector3 point = EvaluatePosition(pos);
                positions[i] = pos;
                distances[i] = i == 0 ? 0 : distances[i - 1] + Vector3.Distance(prev, point);
                prev = point;
            }
        }

        static float Interpolate(float[] from, float[] to, float value)
        {
            if (value <= from[0]) return to[0];
            for (int i = 1; i < from.Length; i++)
            {
                if (value <= from[i])
                {
                    float span = from[i] - from[i - 1];
                    float t = span <= 0 ? 0 : (value - from[i - 1]) / span;
                    return Mathf.Lerp(to[i - 1], to[i], t);
                }
            }
            return to[to.Length - 1];
        }
    }

    /// <summary>A path through its waypoints (local to its transform), smoothed as a Catmull-Rom spline.</summary>
    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override float MinPos => 0;

        public override float MaxPos
        {
            get
            {
                int count = m_Waypoints == null ? 0 : m_Waypoints.Length;
                if (count < 2) return 0;
                return m_Looped ? count : count - 1;
            }
        }

        public override bool Looped => m_Looped;

        /// <summary>
        /// Between waypoints this Catmull-Rom curve differs from the library's smooth path. The
        /// library fits second-order continuous Bezier segments through the waypoints, so only the
        /// positions at whole waypoint indices match. Waypoint roll is also absent here.
        /// </summary>
        public override Vector3 EvaluatePosition(float pos)
        {
            int count = m_Waypoints == null ? 0 : m_Waypoints.Length;
            if (count == 0) return transform.position;
            if (count == 1) return transform.TransformPoint(m_Waypoints[0].position);
            pos = StandardizePos(pos);
            int a = Mathf.FloorToInt(pos);
            if (!m_Looped && a >= count - 1) return transform.TransformPoint(m_Waypoints[count - 1].position);
            float t = pos - a;
            Vector3 p1 = Point(a), p2 = Point(a + 1);
            // At the open ends the missing neighbour is mirrored, so evenly spaced points on a line give a straight, even path.
            Vector3 p0 = (!m_Looped && a == 0) ? 2f * p1 - p2 : Point(a - 1);
            Vector3 p3 = (!m_Looped && a + 2 > count - 1) ? 2f * p2 - p1 : Point(a + 2);
            float t2 = t * t, t3 = t2 * t;
            Vector3 local = 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
            return transform.TransformPoint(local);
        }

        Vector3 Point(int index)
        {
            int count = m_Waypoints.Length;
            index %= count;
            if (index < 0) index += count;
            return m_Waypoints[index].position;
        }
    }

    /// <summary>
    /// Puts the output camera where the live virtual camera is: the enabled one with the highest Priority (ties: the
    /// most recently enabled), recomputed each frame. Blends are cuts here.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        static readonly List<CinemachineBrain> s_Brains = new List<CinemachineBrain>();
        static bool s_Hooked;

        public CinemachineBlenderSettings m_CustomBlends;

        ICinemachineCamera live;

        public CinemachineBrain()
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.PostUpdate += UpdateAll;
                EngineLoop.OnReset += () => s_Brains.Clear();
            }
            s_Brains.Add(this);
        }

        public Camera OutputCamera => GetComponent<Camera>();

        /// <summary>The live virtual camera as of the last update (computed now if there is none yet).</summary>
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                if (live == null || !live.IsValid) live = ChooseLive();
                return live;
            }
        }

        static void UpdateAll()
        {
            s_Brains.RemoveAll(b => b == null);
            foreach (CinemachineBrain b in s_Brains.ToArray())
                if (b != null && b.isActiveAndEnabled) b.ManualUpdate();
        }

        void LateUpdate() => ManualUpdate();

        /// <summary>Recomputes the live camera, updates the enabled virtual cameras and moves the output camera.</summary>
        public void ManualUpdate()
        {
            foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.s_Enabled.ToArray())
                if (vcam != null && vcam.isActiveAndEnabled) vcam.UpdateCameraState();
            live = ChooseLive();
            if (!(live is CinemachineVirtualCameraBase v) || v == null) return;
            transform.position = v.transform.position;
            transform.rotation = v.transform.rotation;
            Camera cam = OutputCamera;
            if (cam != null)
            {
                // Only the field of view or the orthographic size reaches the Camera here. The
                // library's brain also pushes the rest of the lens to the output camera, including
                // the near and far clip planes, so those keep whatever the Camera already had.
                LensSettings lens = v.Lens;
                if (cam.orthographic) cam.orthographicSize = lens.OrthographicSize;
                else cam.fieldOfView = lens.FieldOfView;
            }
        }

        static ICinemachineCamera ChooseLive()
        {
            CinemachineVirtualCameraBase best = null;
            // Every enabled virtual camera competes here, whatever its layer. The library's brain
            // only considers virtual cameras on layers included in its output camera's culling
            // mask.
            foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.s_Enabled)
            {
                if (vcam == null || !vcam.isActiveAndEnabled) continue;
                // Later in the list = enabled more recently, so >= lets it win ties.
                if (best == null || vcam.Priority >= best.Priority) best = vcam;
            }
            return best;
        }
    }

    /// <summary>The shape of an impulse: gains and its time envelope.</summary>
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
        public CinemachineImpulseManager.EnvelopeDefinition m_TimeEnvelope = CinemachineImpulseManager.EnvelopeDefinition.Default();
    }

    /// <summary>Keeps the impulses generated (no listener shakes anything here).</summary>
    public class CinemachineImpulseManager
    {
        [Serializable]
        public struct EnvelopeDefinition
        {
            public float m_SustainTime;
            public float m_DecayTime;
            public bool m_ScaleWithImpact;

            public static EnvelopeDefinition Default() => new EnvelopeDefinition { m_DecayTime = 0.7f, m_SustainTime = 0.2f, m_ScaleWithImpact = true };
        }

        /// <summary>One generated impulse, as it was when generated.</summary>
        public class ImpulseEvent
        {
            public CinemachineImpulseSource m_Source;
            public float m_StartTime;
            public Vector3 m_Position;
            public Vector3 m_Velocity;
            public float m_AmplitudeGain;
            public float m_FrequencyGain;
            public EnvelopeDefinition m_Envelope;
        }

        static CinemachineImpulseManager s_Instance;

        public static CinemachineImpulseManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CinemachineImpulseManager();
                    EngineLoop.OnReset += () => s_Instance.m_GeneratedEvents.Clear();
                }
                return s_Instance;
            }
        }

        /// <summary>Every impulse generated, in order.</summary>
        public readonly List<ImpulseEvent> m_GeneratedEvents = new List<ImpulseEvent>();
    }

    /// <summary>Generates camera impulses (recorded in CinemachineImpulseManager.Instance.m_GeneratedEvents).</summary>
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();
        public Vector3 m_DefaultVelocity = Vector3.down;

        public void GenerateImpulseAt(Vector3 position, Vector3 velocity)
        {
            CinemachineImpulseDefinition d = m_ImpulseDefinition ?? new CinemachineImpulseDefinition();
            CinemachineImpulseManager.Instance.m_GeneratedEvents.Add(new CinemachineImpulseManager.ImpulseEvent
            {
                m_Source = this,
                m_StartTime = Time.time,
                m_Position = position,
                m_Velocity = velocity,
                m_AmplitudeGain = d.m_AmplitudeGain,
                m_FrequencyGain = d.m_FrequencyGain,
                m_Envelope = d.m_TimeEnvelope,
            });
        }

        public void GenerateImpulse(Vector3 velocity) => GenerateImpulseAt(transform.position, velocity);

        public void GenerateImpulse() => GenerateImpulse(m_DefaultVelocity);
    }
}
