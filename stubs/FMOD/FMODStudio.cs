// Stand-in for FMOD Studio (audio engine, studio API): System, EventInstance, EventDescription, Bus, parameters.
// Nothing is heard: instances and buses only keep the state set on them, so it can be read back.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY,
        SCHEDULE_DELAY,
        SCHEDULE_LOOKAHEAD,
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
    }

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
        public float minimum;
        public float maximum;
        public float defaultvalue;
    }

    // The studio data that stands in for the loaded banks: parameter ids by name, event lengths, buses.
    internal static class StudioData
    {
        internal static readonly Dictionary<string, PARAMETER_ID> IdsByName = new Dictionary<string, PARAMETER_ID>();
        internal static readonly Dictionary<ulong, string> NamesById = new Dictionary<ulong, string>();
        internal static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        internal static readonly Dictionary<string, BusData> Buses = new Dictionary<string, BusData>();

        static ulong Key(PARAMETER_ID id) => ((ulong)id.data1 << 32) | id.data2;

        // A stable id per parameter name (FNV-1a hashes of the name), remembered so an id maps back to its name.
        internal static PARAMETER_ID IdOf(string name)
        {
            name = name ?? "";
            if (IdsByName.TryGetValue(name, out PARAMETER_ID id)) return id;
            uint h1 = 2166136261u, h2 = 2166136261u ^ 0x5bd1e995u;
            foreach (char c in name)
            {
                h1 = (h1 ^ c) * 16777619u;
                h2 = (h2 ^ char.ToLowerInvariant(c)) * 16777619u;
            }
            id = new PARAMETER_ID { data1 = h1, data2 = h2 | 1u };
            while (NamesById.ContainsKey(Key(id))) id.data2 += 2;
            IdsByName[name] = id;
            NamesById[Key(id)] = name;
            return id;
        }

        internal static string NameOf(PARAMETER_ID id) => NamesById.TryGetValue(Key(id), out string n) ? n : null;

        internal static PARAMETER_DESCRIPTION Describe(string name) => new PARAMETER_DESCRIPTION
        {
            name = name ?? "", id = IdOf(name), minimum = 0f, maximum = 1f, defaultvalue = 0f,
        };

        internal static void Clear()
        {
            GlobalParameters.Clear();
            Buses.Clear();
        }
    }

    internal sealed class InstanceData
    {
        internal string Path;
        internal PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        internal bool Paused;
        internal bool Released;
        internal bool Destroyed;
        internal float Volume = 1f;
        internal int TimelinePosition;
        internal FMOD.ATTRIBUTES_3D Attributes;
        internal readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        internal readonly Dictionary<EVENT_PROPERTY, float> Properties = new Dictionary<EVENT_PROPERTY, float>();

        // A released instance is destroyed once it is stopped.
        internal void CheckRelease()
        {
            if (Released && State == PLAYBACK_STATE.STOPPED) Destroyed = true;
        }
    }

    internal sealed class BusData
    {
        internal float Volume = 1f;
    }

    /// <summary>The studio system; RuntimeManager.StudioSystem gives it. Global parameters are kept here.</summary>
    public struct System
    {
        /// <summary>
        /// Any name is accepted and described with range 0 to 1 and default 0. FMOD returns
        /// ERR_EVENT_NOTFOUND for a parameter its banks lack, and gives the real range for one they
        /// have.
        /// </summary>
        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = StudioData.Describe(name);
            return RESULT.OK;
        }

        /// <summary>
        /// A global parameter that was never set reads as 0 with OK here. FMOD reports an error for
        /// a name it does not know.
        /// </summary>
        public RESULT getParameterByName(string name, out float value)
        {
            StudioData.GlobalParameters.TryGetValue(name ?? "", out value);
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            string name = StudioData.NameOf(id);
            if (name == null) return RESULT.ERR_INVALID_PARAM;
            StudioData.GlobalParameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// Every non-empty path counts as an event here. FMOD answers ERR_EVENT_NOTFOUND for a path
        /// missing from the loaded banks.
        /// </summary>
        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = new EventDescription { path = path };
            return string.IsNullOrEmpty(path) ? RESULT.ERR_EVENT_NOTFOUND : RESULT.OK;
        }

        /// <summary>
        /// An unknown bus path is created on first request, with volume 1, instead of failing as it
        /// does in FMOD.
        /// </summary>
        public RESULT getBus(string path, out Bus bus)
        {
            bus = default;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_EVENT_NOTFOUND;
            if (!StudioData.Buses.TryGetValue(path, out BusData data))
                StudioData.Buses[path] = data = new BusData();
            bus = new Bus { data = data };
            return RESULT.OK;
        }
    }

    /// <summary>An event in the (absent) banks, known by its path. The length (ms) comes from RuntimeManager.EventLengths.</summary>
    public struct EventDescription
    {
        internal string path;

        public bool isValid() => !string.IsNullOrEmpty(path);

        public RESULT getPath(out string path)
        {
            path = this.path;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getLength(out int length)
        {
            length = 0;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager.EventLengths.TryGetValue(path, out length);
            return RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            if (!isValid())
            {
                parameter = default;
                return RESULT.ERR_INVALID_HANDLE;
            }
            parameter = StudioData.Describe(name);
            return RESULT.OK;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            instance = new EventInstance { data = new InstanceData { Path = path } };
            FMODUnity.RuntimeManager.CreatedInstances.Add(instance);
            return RESULT.OK;
        }
    }

    /// <summary>A playing (or ready) event. It keeps the parameters, properties, volume, pause and playback state set on it.</summary>
    public struct EventInstance
    {
        internal InstanceData data;

        public bool isValid() => data != null && !data.Destroyed;

        /// <summary>
        /// Playback jumps straight to PLAYING. In FMOD a started instance reports STARTING until
        /// the next system update.
        /// </summary>
        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.State = PLAYBACK_STATE.PLAYING;
            data.TimelinePosition = 0;
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored, so ALLOWFADEOUT also stops at once. FMOD passes through STOPPING
        /// while the fade-out plays.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.State = PLAYBACK_STATE.STOPPED;
            data.CheckRelease();
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Released = true;
            data.CheckRelease();
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = PLAYBACK_STATE.STOPPED;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state = data.State;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Paused = paused;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            description = new EventDescription { path = data.Path };
            return RESULT.OK;
        }

        /// <summary>
        /// Any name is stored, even one the event has no parameter for, where FMOD rejects it.
        /// ignoreseekspeed has no effect, because values always apply at once here.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            StudioData.IdOf(name);
            data.Parameters[name ?? ""] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Parameters.TryGetValue(name ?? "", out value);
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            string name = StudioData.NameOf(id);
            if (name == null) return RESULT.ERR_INVALID_PARAM;
            data.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(FMOD.ATTRIBUTES_3D attributes)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.TimelinePosition = position;
            return RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Properties[index] = value;
            return RESULT.OK;
        }
    }

    /// <summary>A mixer bus, known by its path ("bus:/Master"...). It keeps its volume, mute and pause.</summary>
    public struct Bus
    {
        internal BusData data;

        public bool isValid() => data != null;

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            volume = data.Volume;
            return RESULT.OK;
        }
    }
}
