// Stand-in for the Input System (com.unity.inputsystem): InputActionRebindingExtensions (binding overrides, display strings, interactive rebinding).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Writes and clears override fields on the binding arrays of action maps, builds readable
    /// strings for an action's bindings, and runs interactive rebinding. For an action, a binding
    /// index is mapped through its m_BindingIndices to the binding in its map's array. A
    /// RebindingOperation is set up with the With and On methods and then started, which registers
    /// it in InputSystem.s_Rebindings. After that, OnInputUpdate hands it the buttons pressed in
    /// each update. Complete then writes the chosen control's generalized path as an override on
    /// the target binding.
    /// </summary>
    public static class InputActionRebindingExtensions
    {
        // ---- overrides ----

        /// <summary>Overrides the path of the action's binding at bindingIndex (an index into action.bindings).</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
            => ApplyBindingOverride(action, bindingIndex, new InputBinding { overridePath = path });

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (bindingIndex < 0 || bindingIndex >= action.m_BindingIndices.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Binding index {bindingIndex} is out of range for action '{action}'");
            ApplyBindingOverride(action.actionMap, action.m_BindingIndices[bindingIndex], bindingOverride);
        }

        /// <summary>Overrides the binding at bindingIndex of the map (an index into map.bindings).</summary>
        public static void ApplyBindingOverride(this InputActionMap actionMap, int bindingIndex, InputBinding bindingOverride)
        {
            if (actionMap == null) throw new ArgumentNullException(nameof(actionMap));
            if (bindingIndex < 0 || bindingIndex >= actionMap.m_Bindings.Length)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Binding index {bindingIndex} is out of range for map '{actionMap}'");
            ref var binding = ref actionMap.m_Bindings[bindingIndex];
            // Only the override fields are written here and nothing is re-resolved, whereas the
            // Input System re-resolves the action's controls so that the new path takes effect.
            binding.overridePath = bindingOverride.overridePath;
            binding.overrideInteractions = bindingOverride.overrideInteractions;
            binding.overrideProcessors = bindingOverride.overrideProcessors;
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (var map in Maps(actions))
                for (var i = 0; i < map.m_Bindings.Length; i++) ClearOverride(map, i);
        }

        /// <summary>Removes the overrides of the given bindings (found by id, or by action and path when they have none).</summary>
        public static void RemoveBindingOverrides(this IInputActionCollection2 actions, IEnumerable<InputBinding> overrides)
        {
            if (overrides == null) throw new ArgumentNullException(nameof(overrides));
            foreach (var wanted in overrides)
            {
                foreach (var map in Maps(actions))
                {
                    for (var i = 0; i < map.m_Bindings.Length; i++)
                    {
                        var binding = map.m_Bindings[i];
                        var same = wanted.hasId
                            ? binding.id == wanted.id
                            : string.Equals(binding.action, wanted.action, StringComparison.OrdinalIgnoreCase)
                              && string.Equals(binding.path, wanted.path, StringComparison.OrdinalIgnoreCase);
                        if (same) ClearOverride(map, i);
                    }
                }
            }
        }

        static void ClearOverride(InputActionMap map, int index)
        {
            ref var binding = ref map.m_Bindings[index];
            binding.overridePath = null;
            binding.overrideInteractions = null;
            binding.overrideProcessors = null;
        }

        static IEnumerable<InputActionMap> Maps(IInputActionCollection2 actions)
        {
            switch (actions)
            {
                case null: throw new ArgumentNullException(nameof(actions));
                case InputActionMap map: return new[] { map };
                case InputActionAsset asset: return asset.m_ActionMaps;
            }
            var maps = new List<InputActionMap>();
            foreach (var action in actions)
                if (action.actionMap != null && !maps.Contains(action.actionMap)) maps.Add(action.actionMap);
            return maps;
        }

        // ---- display strings ----

        /// <summary>The action's bindings matching the mask as a person reads them: "Space | Button South"; a composite as "W/S/A/D".</summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding bindingMask)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var all = action.actionMap.m_Bindings;
            var texts = new List<string>();
            for (var i = 0; i < action.m_BindingIndices.Count; i++)
            {
                var index = action.m_BindingIndices[i];
                var binding = all[index];
                if (binding.isPartOfComposite) continue;
                string text;
                if (binding.isComposite)
                {
                    var parts = new List<string>();
                    for (var j = index + 1; j < all.Length && all[j].isPartOfComposite; j++)
                        if (all[j].MatchesMask(bindingMask)) parts.Add(all[j].ToDisplayString());
                    if (parts.Count == 0) continue;
                    text = string.Join("/", parts);
                }
                else
                {
                    if (!binding.MatchesMask(bindingMask)) continue;
                    text = binding.ToDisplayString();
                }
                if (!string.IsNullOrEmpty(text)) texts.Add(text);
            }
            return string.Join(" | ", texts);
        }

        // ---- interactive rebinding ----

        /// <summary>Starts setting up an interactive rebinding of the action (call Start on the result).</summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            // Only the action and the target binding are set here. The Input System also adds
            // defaults at this point, such as a short wait for a better match and excluding
            // pointer position and delta controls.
            var operation = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0) operation.WithTargetBinding(bindingIndex);
            return operation;
        }

        /// <summary>
        /// Listens for a control to bind. While started, each input update hands it the buttons
        /// pressed in that update (the host or a test presses them on a stand-in device): those that
        /// pass the include/exclude paths become candidates, selectedControl is the first one,
        /// OnPotentialMatch is called (it may Complete or Cancel); without that callback the
        /// operation completes at once, or after OnMatchWaitForAnother seconds. Complete applies the
        /// control's path as an override on the target binding and calls OnComplete.
        /// </summary>
        public sealed class RebindingOperation : IDisposable
        {
            InputAction m_Action;
            int m_TargetBindingIndex = -1;
            readonly List<string> m_IncludePaths = new List<string>();
            readonly List<string> m_ExcludePaths = new List<string>();
            /// <summary>
            /// Nothing in this stub fills this list, since it has no WithCancelingThrough, so the
            /// cancel check never fires. The Input System lets a control path set this way cancel
            /// the rebind.
            /// </summary>
            readonly List<string> m_CancelPaths = new List<string>();
            readonly List<InputControl> m_Candidates = new List<InputControl>();
            float m_WaitSecondsAfterMatch;
            double m_LastMatchTime = -1;
            Action<RebindingOperation> m_OnPotentialMatch;
            Action<RebindingOperation> m_OnComplete;
            Action<RebindingOperation> m_OnCancel;
            bool m_Started, m_Completed, m_Canceled, m_Disposed;

            public InputControl selectedControl => m_Candidates.Count > 0 ? m_Candidates[0] : null;

            public RebindingOperation WithAction(InputAction action)
            {
                ThrowIfStarted();
                m_Action = action;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                ThrowIfStarted();
                m_TargetBindingIndex = bindingIndex;
                return this;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path)
            {
                m_IncludePaths.Add(path);
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                m_ExcludePaths.Add(path);
                return this;
            }

            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                m_WaitSecondsAfterMatch = seconds;
                return this;
            }

            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback)
            {
                m_OnPotentialMatch = callback;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (m_Started && !m_Completed && !m_Canceled) return this;
                if (m_Action == null) throw new InvalidOperationException("Must set action to rebind (WithAction) before starting");
                if (m_Action.enabled)
                    throw new InvalidOperationException($"Cannot rebind action '{m_Action}' while it is enabled");
                InputSystem.EnsureInitialized();
                m_Started = true;
                m_Completed = false;
                m_Canceled = false;
                m_Candidates.Clear();
                m_LastMatchTime = -1;
                if (!InputSystem.s_Rebindings.Contains(this)) InputSystem.s_Rebindings.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!m_Started || m_Completed || m_Canceled) return;
                m_Canceled = true;
                InputSystem.s_Rebindings.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Complete()
            {
                if (!m_Started || m_Completed || m_Canceled) return;
                m_Completed = true;
                InputSystem.s_Rebindings.Remove(this);
                ApplySelectedControl();
                m_OnComplete?.Invoke(this);
            }

            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                InputSystem.s_Rebindings.Remove(this);
            }

            void ThrowIfStarted()
            {
                if (m_Started && !m_Completed && !m_Canceled)
                    throw new InvalidOperationException("Cannot reconfigure a rebinding operation while it is running");
            }

            // The input update hands over the buttons pressed in it.
            internal void OnInputUpdate(List<ButtonControl> pressed)
            {
                // Candidates come only from the button presses handed in here. The Input System
                // instead watches incoming input events for any actuated control, whatever its
                // type.
                if (!m_Started || m_Completed || m_Canceled) return;

                var changed = false;
                foreach (var control in pressed)
                {
                    if (control.noisy) continue;
                    foreach (var cancelPath in m_CancelPaths)
                    {
                        if (cancelPath != null && InputControlPath.MatchesPrefix(cancelPath, control))
                        {
                            Cancel();
                            return;
                        }
                    }
                    if (m_IncludePaths.Count > 0 && !m_IncludePaths.Exists(p => InputControlPath.MatchesPrefix(p, control))) continue;
                    if (m_ExcludePaths.Exists(p => InputControlPath.MatchesPrefix(p, control))) continue;
                    if (m_Candidates.Contains(control)) continue;
                    // Real controls before synthetic ones (a key before "anyKey").
                    if (control.synthetic) m_Candidates.Add(control);
                    else
                    {
                        var at = m_Candidates.FindIndex(c => c.synthetic);
                        if (at < 0) m_Candidates.Add(control);
                        else m_Candidates.Insert(at, control);
                    }
                    changed = true;
                }

                if (changed)
                {
                    if (m_OnPotentialMatch != null)
                    {
                        m_OnPotentialMatch(this);
                        if (m_Completed || m_Canceled) return;
                    }
                    if (m_WaitSecondsAfterMatch <= 0f)
                    {
                        Complete();
                        return;
                    }
                    m_LastMatchTime = Time.unscaledTime;
                    return;
                }

                if (m_LastMatchTime >= 0 && Time.unscaledTime >= m_LastMatchTime + m_WaitSecondsAfterMatch)
                    Complete();
            }

            void ApplySelectedControl()
            {
                var control = selectedControl;
                if (control == null || m_Action == null) return;
                var index = m_TargetBindingIndex;
                if (index < 0)
                {
                    var bindings = m_Action.bindings;
                    for (var i = 0; i < bindings.Count; i++)
                    {
                        if (!bindings[i].isComposite && !bindings[i].isPartOfComposite)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index < 0 && bindings.Count > 0) index = 0;
                }
                if (index < 0) return;
                m_Action.ApplyBindingOverride(index, GeneralizedPath(control));
            }

            // "/Keyboard/space" becomes "<Keyboard>/space"; a gamepad control becomes "<Gamepad>/buttonSouth".
            static string GeneralizedPath(InputControl control)
            {
                var relative = control.path.Substring(control.device.path.Length);
                var chainTop = control;
                while (chainTop.parent != null && chainTop.parent != control.device) chainTop = chainTop.parent;
                var layout = chainTop.m_DefiningLayout ?? control.device.layout;
                return "<" + layout + ">" + relative;
            }
        }
    }
}
