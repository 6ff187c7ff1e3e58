// Stand-in for the Input System (com.unity.inputsystem): InputBinding and InputControlScheme.
using System;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A binding of an action to a control path. overridePath, when set, replaces path (effectivePath).
    /// As a mask (MaskByGroup), only its set fields are compared.
    /// </summary>
    public struct InputBinding : IEquatable<InputBinding>
    {
        public const char Separator = ';';

        string m_Id;

        public string name { get; set; }

        public Guid id
        {
            get => string.IsNullOrEmpty(m_Id) ? default : new Guid(m_Id);
            set => m_Id = value.ToString();
        }

        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public string interactions { get; set; }
        public string overrideInteractions { get; set; }
        public string effectiveInteractions => overrideInteractions ?? interactions;
        public string processors { get; set; }
        public string overrideProcessors { get; set; }
        public string effectiveProcessors => overrideProcessors ?? processors;
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        internal bool hasId => !string.IsNullOrEmpty(m_Id);

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>The binding's control as a person reads it ("Space", "Left Button").</summary>
        public string ToDisplayString()
        {
            if (isComposite) return name ?? string.Empty;
            return InputControlPath.ToHumanReadableString(effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
        }

        // True if this binding is in one of the mask's groups (and agrees with the mask's other set fields).
        internal bool MatchesMask(InputBinding mask)
        {
            if (mask.hasId && mask.id != id) return false;
            if (mask.path != null && !string.Equals(mask.path, effectivePath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(mask.path, path, StringComparison.OrdinalIgnoreCase)) return false;
            if (mask.action != null && !string.Equals(mask.action, action, StringComparison.OrdinalIgnoreCase)) return false;
            if (mask.name != null && !string.Equals(mask.name, name, StringComparison.OrdinalIgnoreCase)) return false;
            if (mask.groups != null)
            {
                if (string.IsNullOrEmpty(groups)) return false;
                var found = false;
                foreach (var wanted in mask.groups.Split(Separator))
                    foreach (var group in groups.Split(Separator))
                        if (string.Equals(wanted.Trim(), group.Trim(), StringComparison.OrdinalIgnoreCase)) found = true;
                if (!found) return false;
            }
            return true;
        }

        public bool Equals(InputBinding other) =>
            string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase)
            && string.Equals(effectiveInteractions, other.effectiveInteractions)
            && string.Equals(effectiveProcessors, other.effectiveProcessors)
            && string.Equals(groups, other.groups)
            && string.Equals(action, other.action);

        public override bool Equals(object obj) => obj is InputBinding other && Equals(other);

        public override int GetHashCode() => (effectivePath ?? string.Empty).ToLowerInvariant().GetHashCode();

        public override string ToString()
        {
            var text = action != null ? action + ":" : string.Empty;
            text += effectivePath;
            if (!string.IsNullOrEmpty(groups)) text += "[" + groups + "]";
            return text;
        }
    }

    /// <summary>A control scheme: a binding group and the devices it needs.</summary>
    public struct InputControlScheme : IEquatable<InputControlScheme>
    {
        /// <summary>
        /// This stub holds no device requirements, unlike the Input System's InputControlScheme,
        /// which also lists the devices a scheme needs.
        /// </summary>
        public InputControlScheme(string name, string bindingGroup)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }

        public string name { get; }
        public string bindingGroup { get; set; }

        public bool Equals(InputControlScheme other) => string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is InputControlScheme other && Equals(other);
        public override int GetHashCode() => (name ?? string.Empty).ToLowerInvariant().GetHashCode();
        public override string ToString() => name;
    }
}
