// Stand-in for the Input System (com.unity.inputsystem): InputAction (+CallbackContext), InputActionType, InputActionPhase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        /// <summary>Continuous value: started+performed when actuated, performed on each change, canceled back at rest.</summary>
        Value,
        /// <summary>Button: started+performed when pressed past the press point, canceled when released.</summary>
        Button,
        /// <summary>Performed on every change of any bound control (release included); never canceled by the controls.</summary>
        PassThrough,
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    /// <summary>
    /// An action in a map. Once enabled, each input update reads the controls its bindings resolve
    /// to (honouring overrides and the binding masks of its map and asset) and raises
    /// started/performed/canceled.
    /// </summary>
    public sealed class InputAction
    {
        internal InputActionMap m_ActionMap;
        internal readonly List<int> m_BindingIndices = new List<int>();
        string m_Id;

        bool m_Enabled;
        InputActionPhase m_Phase = InputActionPhase.Waiting;
        object m_Value;
        InputControl m_ActiveControl;
        bool m_Pressed;
        bool m_WaitForRelease;
        readonly Dictionary<(int, InputControl), object> m_PassThroughValues = new Dictionary<(int, InputControl), object>();

        internal InputAction(string name, InputActionType type, string id, string expectedControlType)
        {
            this.name = name;
            this.type = type;
            m_Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
            this.expectedControlType = expectedControlType;
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id => new Guid(m_Id);
        public string expectedControlType { get; set; }
        public InputActionMap actionMap => m_ActionMap;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public bool enabled => m_Enabled;

        /// <summary>This action's bindings (composites with their parts), in map order.</summary>
        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                var result = new InputBinding[m_BindingIndices.Count];
                for (var i = 0; i < result.Length; i++) result[i] = m_ActionMap.m_Bindings[m_BindingIndices[i]];
                return new ReadOnlyArray<InputBinding>(result);
            }
        }

        public void Enable()
        {
            if (m_Enabled) return;
            InputSystem.EnsureInitialized();
            ResetState(disable: false);
            m_Enabled = true;
            InputSystem.s_EnabledActions.Add(this);
            // Button and pass-through actions do not react to what is already held when enabled;
            // value actions pick up the current state in the next update.
            if (type != InputActionType.Value)
            {
                float actuation = 0f;
                foreach (var candidate in Evaluate())
                {
                    m_PassThroughValues[candidate.key] = candidate.value;
                    actuation = Math.Max(actuation, candidate.magnitude);
                }
                m_Pressed = actuation >= ButtonControl.DefaultPressPoint;
                m_WaitForRelease = m_Pressed;
            }
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            InputSystem.s_EnabledActions.Remove(this);
            var wasInProgress = m_Phase != InputActionPhase.Waiting;
            var control = m_ActiveControl;
            m_Enabled = false;
            if (wasInProgress)
            {
                m_Phase = InputActionPhase.Canceled;
                Fire(canceled, InputActionPhase.Canceled, control, null);
            }
            ResetState(disable: true);
        }

        internal void ResetState(bool disable)
        {
            if (disable) m_Enabled = false;
            m_Phase = InputActionPhase.Waiting;
            m_Value = null;
            m_ActiveControl = null;
            m_Pressed = false;
            m_WaitForRelease = false;
            m_PassThroughValues.Clear();
        }

        public override string ToString() => m_ActionMap != null ? m_ActionMap.name + "/" + name : name;

        // ---- evaluation ----

        internal struct Candidate
        {
            public (int, InputControl) key;
            public InputControl control;
            public object value;
            public float magnitude;
        }

        bool PassesMask(int bindingIndex)
        {
            var binding = m_ActionMap.m_Bindings[bindingIndex];
            var asset = m_ActionMap.m_Asset;
            var assetMask = asset is null ? null : asset.bindingMask;
            if (assetMask.HasValue && !binding.MatchesMask(assetMask.Value)) return false;
            var mapMask = m_ActionMap.bindingMask;
            if (mapMask.HasValue && !binding.MatchesMask(mapMask.Value)) return false;
            return true;
        }

        List<Candidate> Evaluate()
        {
            var result = new List<Candidate>();
            var all = m_ActionMap.m_Bindings;
            foreach (var index in m_BindingIndices)
            {
                var binding = all[index];
                if (binding.isPartOfComposite) continue;
                if (binding.isComposite)
                {
                    if (TryEvaluateComposite(index, out var composite)) result.Add(composite);
                    continue;
                }
                if (!PassesMask(index)) continue;
                // Interactions and processors on a plain binding are not applied here: the
                // control's raw value and magnitude go straight into the candidate. The Input
                // System instead runs the binding's processors and lets interactions such as Hold
                // or Tap decide when the phases fire.
                foreach (var control in m_ActionMap.Resolve(binding.effectivePath))
                {
                    result.Add(new Candidate
                    {
                        key = (index, control),
                        control = control,
                        value = control.ReadValueAsObject(),
                        magnitude = control.EvaluateMagnitude(),
                    });
                }
            }
            return result;
        }

        // 2DVector/Dpad composites (parts up/down/left/right, normalized) and 1DAxis (negative/positive).
        bool TryEvaluateComposite(int compositeIndex, out Candidate candidate)
        {
            candidate = default;
            var all = m_ActionMap.m_Bindings;
            var kind = all[compositeIndex].effectivePath ?? string.Empty;
            var paren = kind.IndexOf('(');
            // Composite parameters in parentheses, such as the 2DVector mode or the 1DAxis
            // minValue and maxValue, are cut off and never used, unlike in the Input System.
            if (paren >= 0) kind = kind.Substring(0, paren);

            float up = 0, down = 0, left = 0, right = 0, negative = 0, positive = 0;
            InputControl best = null, first = null;
            float bestMagnitude = 0f;
            var anyPart = false;
            for (var i = compositeIndex + 1; i < all.Length && all[i].isPartOfComposite; i++)
            {
                if (!PassesMask(i)) continue;
                float partValue = 0f;
                foreach (var control in m_ActionMap.Resolve(all[i].effectivePath))
                {
                    anyPart = true;
                    first ??= control;
                    var magnitude = PartValue(control, all[i].effectiveProcessors);
                    partValue = Math.Max(partValue, magnitude);
                    // The most actuated part wins; on a tie, the one pressed last.
                    if (magnitude > bestMagnitude || (magnitude > 0f && magnitude == bestMagnitude && PressedLater(control, best)))
                    {
                        bestMagnitude = magnitude;
                        best = control;
                    }
                }
                switch ((all[i].name ?? string.Empty).ToLowerInvariant())
                {
                    case "up": up = Math.Max(up, partValue); break;
                    case "down": down = Math.Max(down, partValue); break;
                    case "left": left = Math.Max(left, partValue); break;
                    case "right": right = Math.Max(right, partValue); break;
                    case "negative": negative = Math.Max(negative, partValue); break;
                    case "positive": positive = Math.Max(positive, partValue); break;
                }
            }
            if (!anyPart) return false;

            var control0 = best ?? (m_ActiveControl != null && m_ActiveControl.device != null ? m_ActiveControl : first);
            if (string.Equals(kind, "2DVector", StringComparison.OrdinalIgnoreCase) || string.Equals(kind, "Dpad", StringComparison.OrdinalIgnoreCase))
            {
                // Part values enter as analog amounts and the vector is then normalized, so a
                // right part held at 0.3 alone gives (1, 0). The Input System's default 2DVector
                // mode reads each part as pressed or not against the press point, so that part
                // would give (0, 0).
                var x = right - left;
                var y = up - down;
                var length = (float)Math.Sqrt(x * x + y * y);
                if (length > 0f)
                {
                    x /= length;
                    y /= length;
                }
                candidate = new Candidate { key = (compositeIndex, null), control = control0, value = new Vector2(x, y), magnitude = length > 0f ? 1f : 0f };
                return true;
            }
            if (string.Equals(kind, "1DAxis", StringComparison.OrdinalIgnoreCase) || string.Equals(kind, "Axis", StringComparison.OrdinalIgnoreCase))
            {
                var value = positive - negative;
                candidate = new Candidate { key = (compositeIndex, null), control = control0, value = value, magnitude = Math.Abs(value) };
                return true;
            }
            // Any other composite kind, such as 3DVector or the Input System's modifier
            // composites, yields no candidate, so its parts never drive the action.
            return false;
        }

        // A part's actuation: the control's magnitude or, with processors (half of an axis), its value
        // through "clamp(min=..,max=..)" and "invert".
        static float PartValue(InputControl control, string processors)
        {
            if (string.IsNullOrEmpty(processors) || !(control.ReadValueAsObject() is float value)) return control.EvaluateMagnitude();
            // Only invert and clamp with min and max take effect; any other processor name matches
            // the pattern but leaves the value as it is. The Input System applies each registered
            // processor.
            foreach (Match processor in Regex.Matches(processors, @"(\w+)(?:\(min=([-\d.]+),max=([-\d.]+)\))?"))
            {
                if (processor.Groups[1].Value == "invert") value = -value;
                else if (processor.Groups[1].Value == "clamp")
                    value = Math.Clamp(value, float.Parse(processor.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(processor.Groups[3].Value, CultureInfo.InvariantCulture));
            }
            return value;
        }

        static bool PressedLater(InputControl control, InputControl than)
            => control is ButtonControl a && than is ButtonControl b && a.m_PressedInUpdate > b.m_PressedInUpdate;

        internal void Process()
        {
            var candidates = Evaluate();

            // Actuation across all bound controls.
            float actuation = 0f;
            foreach (var candidate in candidates) actuation = Math.Max(actuation, candidate.magnitude);
            // Pressed is judged against the fixed DefaultPressPoint for every control. The Input
            // System compares against each button's own press point, or the default press point
            // from its settings.
            var pressed = actuation >= ButtonControl.DefaultPressPoint;
            m_Pressed = pressed;

            switch (type)
            {
                case InputActionType.PassThrough:
                {
                    var seen = new HashSet<(int, InputControl)>();
                    foreach (var candidate in candidates)
                    {
                        seen.Add(candidate.key);
                        var known = m_PassThroughValues.TryGetValue(candidate.key, out var old);
                        m_PassThroughValues[candidate.key] = candidate.value;
                        // A control newly in reach (mask, override or device change) only counts if it is actuated.
                        if (known ? Equals(old, candidate.value) : candidate.magnitude <= 0f) continue;
                        m_Value = candidate.value;
                        m_ActiveControl = candidate.control;
                        m_Phase = InputActionPhase.Performed;
                        Fire(performed, InputActionPhase.Performed, candidate.control, candidate.value);
                        if (!m_Enabled) return;
                    }
                    foreach (var key in new List<(int, InputControl)>(m_PassThroughValues.Keys))
                        if (!seen.Contains(key)) m_PassThroughValues.Remove(key);
                    break;
                }
                case InputActionType.Button:
                {
                    if (m_WaitForRelease)
                    {
                        if (!pressed) m_WaitForRelease = false;
                        break;
                    }
                    var best = Best(candidates);
                    if (pressed && m_Phase == InputActionPhase.Waiting)
                    {
                        m_ActiveControl = best.control;
                        m_Value = best.value;
                        m_Phase = InputActionPhase.Started;
                        Fire(started, InputActionPhase.Started, best.control, best.value);
                        if (!m_Enabled) return;
                        m_Phase = InputActionPhase.Performed;
                        Fire(performed, InputActionPhase.Performed, best.control, best.value);
                    }
                    else if (!pressed && m_Phase != InputActionPhase.Waiting)
                    {
                        var control = m_ActiveControl;
                        m_Phase = InputActionPhase.Waiting;
                        m_Value = null;
                        Fire(canceled, InputActionPhase.Canceled, control, null);
                    }
                    break;
                }
                default:
                {
                    var best = Best(candidates);
                    if (best.control != null && best.magnitude > 0f)
                    {
                        if (m_Phase == InputActionPhase.Waiting)
                        {
                            m_ActiveControl = best.control;
                            m_Value = best.value;
                            m_Phase = InputActionPhase.Started;
                            Fire(started, InputActionPhase.Started, best.control, best.value);
                            if (!m_Enabled) return;
                            Fire(performed, InputActionPhase.Performed, best.control, best.value);
                        }
                        else if (!Equals(best.value, m_Value) || best.control != m_ActiveControl)
                        {
                            m_ActiveControl = best.control;
                            m_Value = best.value;
                            Fire(performed, InputActionPhase.Performed, best.control, best.value);
                        }
                    }
                    else if (m_Phase != InputActionPhase.Waiting)
                    {
                        var control = m_ActiveControl;
                        m_Phase = InputActionPhase.Waiting;
                        m_Value = null;
                        Fire(canceled, InputActionPhase.Canceled, control, null);
                    }
                    break;
                }
            }
        }

        // The most actuated candidate; on a tie the control already driving the action keeps it.
        Candidate Best(List<Candidate> candidates)
        {
            Candidate best = default;
            var found = false;
            foreach (var candidate in candidates)
            {
                if (!found || candidate.magnitude > best.magnitude
                    || (candidate.magnitude == best.magnitude && candidate.control == m_ActiveControl && best.control != m_ActiveControl))
                {
                    best = candidate;
                    found = true;
                }
            }
            return best;
        }

        void Fire(Action<CallbackContext> handlers, InputActionPhase callbackPhase, InputControl control, object value)
        {
            if (handlers == null) return;
            var context = new CallbackContext(this, control, callbackPhase, value);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(context); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
            }
        }

        internal static TValue ConvertValue<TValue>(object value, InputControl control, InputAction action) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue typed) return typed;
            // Reading a Vector2 as float gives its length, and reading a float as Vector2 gives
            // (f, 0), so (3, 4) reads as 5. The Input System throws InvalidOperationException for
            // such mismatched types instead of converting.
            if (typeof(TValue) == typeof(float) && value is Vector2 v)
                return (TValue)(object)(float)Math.Sqrt(v.x * v.x + v.y * v.y);
            if (typeof(TValue) == typeof(Vector2) && value is float f)
                return (TValue)(object)new Vector2(f, 0f);
            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from control '{control?.path}' bound to action '{action}' (control is a '{control?.GetType().Name}' with value type '{value.GetType().Name}')");
        }

        /// <summary>What a started/performed/canceled callback receives.</summary>
        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputControl m_Control;
            readonly InputActionPhase m_Phase;
            readonly object m_Value;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, object value)
            {
                m_Action = action;
                m_Control = control;
                m_Phase = phase;
                m_Value = value;
            }

            public InputControl control => m_Control;

            public TValue ReadValue<TValue>() where TValue : struct => ConvertValue<TValue>(m_Value, m_Control, m_Action);

            /// <summary>True if the value reaches the button press point (the control's, or 0.5).</summary>
            public bool ReadValueAsButton()
            {
                var pressPoint = m_Control is ButtonControl button ? button.pressPointOrDefault : ButtonControl.DefaultPressPoint;
                switch (m_Value)
                {
                    case float f: return f >= pressPoint;
                    case Vector2 v: return Math.Sqrt(v.x * v.x + v.y * v.y) >= pressPoint;
                    default: return false;
                }
            }

            public override string ToString() => $"{{ action={m_Action} phase={m_Phase} control={m_Control} value={m_Value} }}";
        }
    }
}
