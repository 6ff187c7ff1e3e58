// Stand-in for FMOD for Unity (FMODUnity integration): RuntimeManager, RuntimeUtils, EventRefAttribute,
// StudioEventEmitter, StudioParameterTrigger. Nothing is heard; what the game sets can be read back.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Marks a string field as an FMOD event path ("event:/...").</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        static FMOD.Studio.System s_StudioSystem = new FMOD.Studio.System();

        // Engine reset (between tests) forgets the sound state too.
        static RuntimeManager() => EngineLoop.OnReset += Reset;

        /// <summary>Every instance created (CreateInstance, PlayOneShot, emitters), in order.</summary>
        public static readonly List<EventInstance> CreatedInstances = new List<EventInstance>();

        /// <summary>Event lengths in milliseconds by path (EventDescription.getLength); 0 when not set.</summary>
        public static readonly Dictionary<string, int> EventLengths = new Dictionary<string, int>();

        /// <summary>Paths of the one-shots played, in order.</summary>
        public static readonly List<string> PlayedOneShots = new List<string>();

        public static FMOD.Studio.System StudioSystem => s_StudioSystem;

        public static EventDescription GetEventDescription(string path)
        {
            // The result code of getEvent is ignored, so an unknown path returns whatever
            // description the call left behind. FMOD for Unity's GetEventDescription throws
            // EventNotFoundException instead, and CreateInstance and PlayOneShot inherit that
            // behaviour.
            s_StudioSystem.getEvent(path, out EventDescription description);
            return description;
        }

        public static EventInstance CreateInstance(string path)
        {
            GetEventDescription(path).createInstance(out EventInstance instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(path);
            // An invalid instance ends the call quietly and leaves PlayedOneShots unchanged. FMOD
            // for Unity raises EventNotFoundException for a path it cannot find instead of
            // returning.
            if (!instance.isValid()) return;
            PlayedOneShots.Add(path);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            EventInstance instance = CreateInstance(path);
            if (!instance.isValid()) return;
            PlayedOneShots.Add(path);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            instance.start();
            instance.release();
        }

        public static Bus GetBus(string path)
        {
            // A missing bus throws InvalidOperationException here, whereas FMOD for Unity throws
            // its own BusNotFoundException. Catch blocks written for that type do not see this
            // one.
            if (s_StudioSystem.getBus(path, out Bus bus) != FMOD.RESULT.OK)
                throw new InvalidOperationException("FMOD bus not found: " + path);
            return bus;
        }

        /// <summary>Forgets every instance, one-shot, bus and global parameter (between tests).</summary>
        public static void Reset()
        {
            CreatedInstances.Clear();
            PlayedOneShots.Clear();
            EventLengths.Clear();
            StudioData.Clear();
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.VECTOR ToFMODVector(this Vector3 vec) => new FMOD.VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new FMOD.ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = new FMOD.VECTOR { z = 1f },
            up = new FMOD.VECTOR { y = 1f },
        };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Transform transform) => new FMOD.ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
        };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this GameObject go) => go.transform.To3DAttributes();
    }

    /// <summary>The moments at which an emitter (or a trigger) acts by itself.</summary>
    public enum EmitterGameEvent
    {
        /// <summary>
        /// Only None and four object lifecycle moments exist in this stub. FMOD for Unity's enum
        /// also has trigger and collision moments, so no emitter or trigger here reacts to contact.
        /// </summary>
        None,
        ObjectStart,
        ObjectDestroy,
        ObjectEnable,
        ObjectDisable,
    }

    [Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
    }

    [Serializable]
    public class EmitterRef
    {
        public StudioEventEmitter Target;
        public ParamRef[] Params;
    }

    /// <summary>Plays the event at path Event on its object, creating the instance on the first Play.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event = "";
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public bool AllowFadeout = true;
        public bool OverrideAttenuation = false;
        public float OverrideMaxDistance = -1f;
        public ParamRef[] Params = new ParamRef[0];

        // The instance belongs to this component only (a clone of the object starts without one).
        sealed class Holder { internal EventInstance instance; }
        static readonly ConditionalWeakTable<StudioEventEmitter, Holder> s_Instances = new ConditionalWeakTable<StudioEventEmitter, Holder>();

        EventInstance instance
        {
            get => s_Instances.GetValue(this, _ => new Holder()).instance;
            set => s_Instances.GetValue(this, _ => new Holder()).instance = value;
        }

        public EventInstance EventInstance => instance;

        void Start() => HandleGameEvent(EmitterGameEvent.ObjectStart);

        void OnEnable() => HandleGameEvent(EmitterGameEvent.ObjectEnable);

        void OnDisable() => HandleGameEvent(EmitterGameEvent.ObjectDisable);

        void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (instance.isValid()) instance.release();
        }

        void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (PlayEvent == gameEvent && gameEvent != EmitterGameEvent.None) Play();
            if (StopEvent == gameEvent && gameEvent != EmitterGameEvent.None) Stop();
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(Event);
            if (!instance.isValid()) return;
            if (Params != null)
                foreach (ParamRef p in Params)
                    if (p != null) instance.setParameterByName(p.Name, p.Value);
            if (OverrideAttenuation) instance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, OverrideMaxDistance);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            instance.start();
        }

        public void Stop()
        {
            if (instance.isValid())
                instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
        }

        public bool IsPlaying()
        {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value)
        {
            var list = new List<ParamRef>(Params ?? new ParamRef[0]);
            ParamRef p = list.Find(x => x != null && x.Name == name);
            if (p == null) list.Add(p = new ParamRef { Name = name });
            p.Value = value;
            Params = list.ToArray();
            if (instance.isValid()) instance.setParameterByName(name, value);
        }
    }

    /// <summary>Sets the listed parameters on the listed emitters when TriggerParameters is called (or at TriggerEvent).</summary>
    public class StudioParameterTrigger : MonoBehaviour
    {
        public EmitterRef[] Emitters = new EmitterRef[0];
        public EmitterGameEvent TriggerEvent = EmitterGameEvent.None;

        void Start() => HandleGameEvent(EmitterGameEvent.ObjectStart);

        void OnEnable() => HandleGameEvent(EmitterGameEvent.ObjectEnable);

        void OnDisable() => HandleGameEvent(EmitterGameEvent.ObjectDisable);

        void OnDestroy() => HandleGameEvent(EmitterGameEvent.ObjectDestroy);

        void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (TriggerEvent == gameEvent && gameEvent != EmitterGameEvent.None) TriggerParameters();
        }

        public void TriggerParameters()
        {
            if (Emitters == null) return;
            foreach (EmitterRef emitter in Emitters)
            {
                if (emitter == null || emitter.Target == null || emitter.Params == null) continue;
                foreach (ParamRef p in emitter.Params)
                    if (p != null) emitter.Target.SetParameter(p.Name, p.Value);
            }
        }
    }
}
