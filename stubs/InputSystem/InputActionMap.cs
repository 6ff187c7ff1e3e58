// Stand-in for the Input System (com.unity.inputsystem): IInputActionCollection(2), InputActionMap, InputActionAsset (with FromJson).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding mask, out InputAction action);
    }

    /// <summary>A named set of actions and their bindings (the bindings live in the map, in order).</summary>
    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        internal InputBinding[] m_Bindings = Array.Empty<InputBinding>();
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;
        string m_Id;
        ReadOnlyArray<InputDevice>? m_Devices;

        readonly Dictionary<string, List<InputControl>> m_ResolveCache = new Dictionary<string, List<InputControl>>(StringComparer.OrdinalIgnoreCase);
        int m_ResolveVersion = -1;

        public InputActionMap(string name = null)
        {
            this.name = name;
            m_Id = Guid.NewGuid().ToString();
        }

        internal InputActionMap(string name, string id) : this(name)
        {
            if (!string.IsNullOrEmpty(id)) m_Id = id;
        }

        public string name { get; }
        public Guid id => new Guid(m_Id);
        public InputActionAsset asset => m_Asset;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>((InputBinding[])m_Bindings.Clone());
        IEnumerable<InputBinding> IInputActionCollection2.bindings => bindings;

        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputDevice>? devices
        {
            get => m_Devices ?? m_Asset?.devices;
            set
            {
                m_Devices = value;
                m_ResolveCache.Clear();
            }
        }

        public ReadOnlyArray<InputControlScheme> controlSchemes =>
            m_Asset is not null ? m_Asset.controlSchemes : new ReadOnlyArray<InputControlScheme>(Array.Empty<InputControlScheme>());

        /// <summary>True if any action of the map is enabled.</summary>
        public bool enabled
        {
            get
            {
                foreach (var action in m_Actions)
                    if (action.enabled) return true;
                return false;
            }
        }

        public void Enable()
        {
            foreach (var action in m_Actions) action.Enable();
        }

        public void Disable()
        {
            foreach (var action in m_Actions) action.Disable();
        }

        public void Dispose() => Disable();

        public bool Contains(InputAction action) => action != null && action.m_ActionMap == this;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            var text = actionNameOrId.Trim('{', '}');
            foreach (var action in m_Actions)
            {
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(action.id.ToString(), text, StringComparison.OrdinalIgnoreCase))
                    return action;
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return null;
        }

        /// <summary>Index (within the action's bindings) of the first binding matching the mask, or -1.</summary>
        public int FindBinding(InputBinding mask, out InputAction action)
        {
            for (var i = 0; i < m_Bindings.Length; i++)
            {
                if (!m_Bindings[i].MatchesMask(mask)) continue;
                action = FindAction(m_Bindings[i].action);
                if (action == null) continue;
                return action.m_BindingIndices.IndexOf(i);
            }
            action = null;
            return -1;
        }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => m_Asset is not null ? m_Asset.name + ":" + name : name;

        // ---- building ----

        internal InputAction AddAction(string actionName, InputActionType type, string id, string expectedControlType)
        {
            var action = new InputAction(actionName, type, id, expectedControlType) { m_ActionMap = this };
            m_Actions.Add(action);
            return action;
        }

        internal void AddBinding(InputBinding binding)
        {
            var list = new List<InputBinding>(m_Bindings) { binding };
            m_Bindings = list.ToArray();
            var index = m_Bindings.Length - 1;
            var action = binding.action != null ? FindAction(binding.action) : null;
            action?.m_BindingIndices.Add(index);
        }

        // ---- resolution ----

        internal List<InputControl> Resolve(string path)
        {
            if (m_ResolveVersion != InputSystem.s_DevicesVersion)
            {
                m_ResolveCache.Clear();
                m_ResolveVersion = InputSystem.s_DevicesVersion;
            }
            if (string.IsNullOrEmpty(path)) return new List<InputControl>();
            if (m_ResolveCache.TryGetValue(path, out var cached)) return cached;

            var restriction = devices;
            IEnumerable<InputDevice> source = InputSystem.s_Devices;
            if (restriction.HasValue)
            {
                var allowed = new List<InputDevice>();
                foreach (var device in restriction.Value)
                    if (device != null && device.added) allowed.Add(device);
                source = allowed;
            }
            var result = new List<InputControl>();
            InputControlPath.FindControls(source, path, result);
            m_ResolveCache[path] = result;
            return result;
        }

        internal void InvalidateResolution() => m_ResolveCache.Clear();
    }

    /// <summary>An asset holding action maps and control schemes, usually read from the JSON of a .inputactions file.</summary>
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();
        ReadOnlyArray<InputDevice>? m_Devices;

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_ControlSchemes.ToArray());

        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputDevice>? devices
        {
            get => m_Devices;
            set
            {
                m_Devices = value;
                foreach (var map in m_ActionMaps) map.InvalidateResolution();
            }
        }

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                foreach (var map in m_ActionMaps)
                    foreach (var binding in map.bindings)
                        yield return binding;
            }
        }

        public void Enable()
        {
            foreach (var map in m_ActionMaps) map.Enable();
        }

        public void Disable()
        {
            foreach (var map in m_ActionMaps) map.Disable();
        }

        public bool Contains(InputAction action) => action?.actionMap != null && ReferenceEquals(action.actionMap.m_Asset, this);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null) throw new ArgumentNullException(nameof(nameOrId));
            var text = nameOrId.Trim('{', '}');
            foreach (var map in m_ActionMaps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(map.id.ToString(), text, StringComparison.OrdinalIgnoreCase))
                    return map;
            }
            if (throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return null;
        }

        /// <summary>Finds "Action", "Map/Action" or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            var slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
            {
                var map = FindActionMap(actionNameOrId.Substring(0, slash));
                var action = map?.FindAction(actionNameOrId.Substring(slash + 1));
                if (action != null) return action;
            }
            else
            {
                foreach (var map in m_ActionMaps)
                {
                    var action = map.FindAction(actionNameOrId);
                    if (action != null) return action;
                }
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return null;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var map in m_ActionMaps)
            {
                var index = map.FindBinding(mask, out action);
                if (index >= 0) return index;
            }
            action = null;
            return -1;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (var map in m_ActionMaps)
                foreach (var action in map.m_Actions)
                    yield return action;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Builds an asset from the JSON of a .inputactions file:
        /// { "name", "maps": [ { "name", "id", "actions": [ { "name", "type", "id", "expectedControlType" } ],
        ///   "bindings": [ { "name", "id", "path", "groups", "action", "isComposite", "isPartOfComposite", "interactions", "processors" } ] } ],
        ///   "controlSchemes": [ { "name", "bindingGroup", "devices": [ { "devicePath", "isOptional", "isOR" } ] } ] }
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            var asset = CreateInstance<InputActionAsset>();
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = document.RootElement;
            asset.name = Text(root, "name") ?? string.Empty;

            if (root.TryGetProperty("maps", out var maps))
            {
                foreach (var mapJson in maps.EnumerateArray())
                {
                    var map = new InputActionMap(Text(mapJson, "name"), Text(mapJson, "id")) { m_Asset = asset };
                    if (mapJson.TryGetProperty("actions", out var actions))
                    {
                        foreach (var actionJson in actions.EnumerateArray())
                        {
                            var type = InputActionType.Value;
                            var typeText = Text(actionJson, "type");
                            if (!string.IsNullOrEmpty(typeText)) type = (InputActionType)Enum.Parse(typeof(InputActionType), typeText, true);
                            // Only name, type, id and expectedControlType are read for an action.
                            // Action-level interactions, processors and the initial state check
                            // flag from a .inputactions file are dropped, unlike in the Input
                            // System.
                            map.AddAction(Text(actionJson, "name"), type, Text(actionJson, "id"), Text(actionJson, "expectedControlType"));
                        }
                    }
                    if (mapJson.TryGetProperty("bindings", out var bindings))
                    {
                        foreach (var bindingJson in bindings.EnumerateArray())
                        {
                            var binding = new InputBinding
                            {
                                name = Text(bindingJson, "name"),
                                path = Text(bindingJson, "path"),
                                groups = Text(bindingJson, "groups"),
                                action = Text(bindingJson, "action"),
                                interactions = Text(bindingJson, "interactions"),
                                processors = Text(bindingJson, "processors"),
                                isComposite = Flag(bindingJson, "isComposite"),
                                isPartOfComposite = Flag(bindingJson, "isPartOfComposite"),
                            };
                            var id = Text(bindingJson, "id");
                            binding.id = string.IsNullOrEmpty(id) ? Guid.NewGuid() : new Guid(id);
                            map.AddBinding(binding);
                        }
                    }
                    asset.m_ActionMaps.Add(map);
                }
            }

            if (root.TryGetProperty("controlSchemes", out var schemes))
            {
                foreach (var schemeJson in schemes.EnumerateArray())
                {
                    // A scheme keeps only its name and binding group: the devices array is not
                    // read, so the device requirements the Input System would store with the
                    // scheme are absent.
                    asset.m_ControlSchemes.Add(new InputControlScheme(Text(schemeJson, "name"), Text(schemeJson, "bindingGroup")));
                }
            }
            return asset;
        }

        static string Text(JsonElement element, string property)
        {
            if (!element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.String) return null;
            return value.GetString();
        }

        static bool Flag(JsonElement element, string property)
            => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.True;
    }
}
