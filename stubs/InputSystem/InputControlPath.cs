// Stand-in for the Input System (com.unity.inputsystem): InputControlPath (matching "<Layout>/control" paths against controls).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Control paths: "/deviceName/control", "&lt;Layout&gt;/control/child", with "*" wildcards.
    /// A "&lt;Layout&gt;" component matches a device of that layout (or one based on it) or a control of that layout;
    /// a plain component matches a device or control by name (case-insensitive) or alias.
    /// </summary>
    public static class InputControlPath
    {
        public const char Separator = '/';

        [Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 1 << 1,
            UseShortNames = 1 << 2,
        }

        internal static string[] Split(string path)
        {
            if (string.IsNullOrEmpty(path)) return Array.Empty<string>();
            var parts = new List<string>();
            var start = path[0] == Separator ? 1 : 0;
            var depth = 0;
            var current = new StringBuilder();
            for (var i = start; i < path.Length; i++)
            {
                var c = path[i];
                if (c == '<') depth++;
                else if (c == '>') depth--;
                if (c == Separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.Length > 0) parts.Add(current.ToString());
            return parts.ToArray();
        }

        static bool Wildcard(string pattern, string value)
        {
            if (pattern == "*") return true;
            if (value == null) return false;
            if (pattern.IndexOf('*') < 0) return string.Equals(pattern, value, StringComparison.OrdinalIgnoreCase);
            var pieces = pattern.Split('*');
            var index = 0;
            for (var i = 0; i < pieces.Length; i++)
            {
                var piece = pieces[i];
                if (piece.Length == 0) continue;
                var found = value.IndexOf(piece, index, StringComparison.OrdinalIgnoreCase);
                if (found < 0 || (i == 0 && found != 0)) return false;
                index = found + piece.Length;
            }
            return pattern.EndsWith("*") || index == value.Length;
        }

        internal static bool MatchesName(string component, InputControl control)
        {
            if (Wildcard(component, control.name)) return true;
            foreach (var alias in control.m_Aliases)
                if (Wildcard(component, alias)) return true;
            return false;
        }

        static bool MatchesComponent(string component, InputControl control)
        {
            if (component.Length > 1 && component[0] == '<' && component[component.Length - 1] == '>')
            {
                var layout = component.Substring(1, component.Length - 2);
                if (control is InputDevice device)
                {
                    foreach (var l in device.m_Layouts)
                        if (Wildcard(layout, l)) return true;
                    return false;
                }
                return Wildcard(layout, control.layout);
            }
            if (component.StartsWith("{")) return false; // usages are not kept by this stand-in
            return MatchesName(component, control);
        }

        static List<InputControl> Chain(InputControl control)
        {
            var chain = new List<InputControl>();
            for (var c = control; c != null; c = c.parent) chain.Insert(0, c);
            return chain;
        }

        /// <summary>True if the path matches the control or one of its parents ("&lt;Gamepad&gt;" matches every gamepad control).</summary>
        public static bool MatchesPrefix(string expected, InputControl control)
        {
            if (control == null || string.IsNullOrEmpty(expected)) return false;
            var parts = Split(expected);
            var chain = Chain(control);
            if (parts.Length == 0 || parts.Length > chain.Count) return false;
            for (var i = 0; i < parts.Length; i++)
                if (!MatchesComponent(parts[i], chain[i])) return false;
            return true;
        }

        /// <summary>Finds the first control under (and including) root whose path, starting at root, matches.</summary>
        public static InputControl TryFindControl(InputControl control, string path, int indexInPath = 0)
        {
            if (control == null || string.IsNullOrEmpty(path)) return null;
            var parts = Split(path);
            if (indexInPath >= parts.Length) return null;
            return Find(control, parts, indexInPath);
        }

        static InputControl Find(InputControl control, string[] parts, int index)
        {
            if (!MatchesComponent(parts[index], control)) return null;
            if (index == parts.Length - 1) return control;
            foreach (var child in control.m_Children)
            {
                var found = Find(child, parts, index + 1);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Every control of the given devices matching the path.</summary>
        internal static void FindControls(IEnumerable<InputDevice> devices, string path, List<InputControl> result)
        {
            var parts = Split(path);
            if (parts.Length == 0) return;
            foreach (var device in devices)
                Collect(device, parts, 0, result);
        }

        static void Collect(InputControl control, string[] parts, int index, List<InputControl> result)
        {
            if (!MatchesComponent(parts[index], control)) return;
            if (index == parts.Length - 1)
            {
                if (!result.Contains(control)) result.Add(control);
                return;
            }
            foreach (var child in control.m_Children)
                Collect(child, parts, index + 1, result);
        }

        /// <summary>The layout named by the device part of a path ("&lt;Gamepad&gt;/buttonSouth" gives "Gamepad").</summary>
        public static string TryGetDeviceLayout(string path)
        {
            var parts = Split(path);
            if (parts.Length == 0) return null;
            var first = parts[0];
            if (first.Length > 1 && first[0] == '<' && first[first.Length - 1] == '>')
                return first.Substring(1, first.Length - 2);
            if (first.Length > 0 && first != "*" && first[0] != '{')
            {
                foreach (var device in InputSystem.s_Devices)
                    if (string.Equals(device.name, first, StringComparison.OrdinalIgnoreCase)) return device.layout;
            }
            return null;
        }

        /// <summary>"&lt;Keyboard&gt;/space" gives "Space [Keyboard]" (or "Space" with OmitDevice).</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            var parts = Split(path);
            if (parts.Length == 0) return string.Empty;

            var deviceLayout = TryGetDeviceLayout(path);
            var template = control?.device ?? InputSystem.GetTemplateDevice(deviceLayout);
            var found = template != null ? TryFindControl(template, path) : null;

            string controlText;
            if (found != null && parts.Length > 1)
                controlText = (options & HumanReadableStringOptions.UseShortNames) != 0 ? found.shortDisplayName : found.displayName;
            else
            {
                var names = new List<string>();
                for (var i = 1; i < parts.Length; i++) names.Add(Prettify(parts[i]));
                controlText = string.Join("/", names);
            }

            if (parts.Length == 1)
                return Prettify(parts[0]);
            if ((options & HumanReadableStringOptions.OmitDevice) != 0)
                return controlText;
            return controlText + " [" + Prettify(parts[0]) + "]";
        }

        static string Prettify(string component)
        {
            if (component.Length > 1 && component[0] == '<' && component[component.Length - 1] == '>')
                component = component.Substring(1, component.Length - 2);
            if (component.Length == 0) return component;
            return char.ToUpperInvariant(component[0]) + component.Substring(1);
        }
    }
}
