// Stand-in for the Input System (com.unity.inputsystem): UnityEngine.InputSystem.UI.InputSystemUIInputModule (the UI input module: holds its actions asset).
namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The UI input module. It keeps the actions asset the UI reads (navigate, submit, cancel,
    /// point, click); when none was assigned it makes the default one, as the real module does.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour
    {
        /// <summary>
        /// This default asset has a single UI map with Navigate, Submit, Cancel, Point and Click,
        /// bound only to keyboard, mouse and gamepad. The library's default UI actions also include
        /// ScrollWheel, MiddleClick, RightClick and tracked-device actions, none of which exist
        /// here.
        /// </summary>
        const string DefaultActionsJson = @"{
  ""name"": ""DefaultInputActions"",
  ""maps"": [ { ""name"": ""UI"", ""actions"": [
      { ""name"": ""Navigate"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"" },
      { ""name"": ""Submit"", ""type"": ""Button"" },
      { ""name"": ""Cancel"", ""type"": ""Button"" },
      { ""name"": ""Point"", ""type"": ""PassThrough"", ""expectedControlType"": ""Vector2"" },
      { ""name"": ""Click"", ""type"": ""PassThrough"", ""expectedControlType"": ""Button"" } ],
    ""bindings"": [
      { ""name"": ""Arrows"", ""path"": ""2DVector"", ""action"": ""Navigate"", ""isComposite"": true },
      { ""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isPartOfComposite"": true },
      { ""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isPartOfComposite"": true },
      { ""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isPartOfComposite"": true },
      { ""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""groups"": ""Keyboard"", ""action"": ""Navigate"", ""isPartOfComposite"": true },
      { ""path"": ""<Gamepad>/leftStick"", ""groups"": ""Gamepad"", ""action"": ""Navigate"" },
      { ""path"": ""<Gamepad>/dpad"", ""groups"": ""Gamepad"", ""action"": ""Navigate"" },
      { ""path"": ""<Keyboard>/enter"", ""groups"": ""Keyboard"", ""action"": ""Submit"" },
      { ""path"": ""<Gamepad>/buttonSouth"", ""groups"": ""Gamepad"", ""action"": ""Submit"" },
      { ""path"": ""<Keyboard>/escape"", ""groups"": ""Keyboard"", ""action"": ""Cancel"" },
      { ""path"": ""<Gamepad>/buttonEast"", ""groups"": ""Gamepad"", ""action"": ""Cancel"" },
      { ""path"": ""<Mouse>/position"", ""groups"": ""Keyboard"", ""action"": ""Point"" },
      { ""path"": ""<Mouse>/leftButton"", ""groups"": ""Keyboard"", ""action"": ""Click"" } ] } ],
  ""controlSchemes"": [
    { ""name"": ""Keyboard"", ""bindingGroup"": ""Keyboard"", ""devices"": [ { ""devicePath"": ""<Keyboard>"" }, { ""devicePath"": ""<Mouse>"" } ] },
    { ""name"": ""Gamepad"", ""bindingGroup"": ""Gamepad"", ""devices"": [ { ""devicePath"": ""<Gamepad>"" } ] } ]
}";

        InputActionAsset m_ActionsAsset;

        public InputActionAsset actionsAsset
        {
            get
            {
                if (m_ActionsAsset == null) m_ActionsAsset = InputActionAsset.FromJson(DefaultActionsJson);
                return m_ActionsAsset;
            }
            set
            {
                if (m_ActionsAsset == value) return;
                var wasEnabled = isActiveAndEnabled && m_ActionsAsset != null;
                if (wasEnabled) m_ActionsAsset.Disable();
                m_ActionsAsset = value;
                if (wasEnabled && m_ActionsAsset != null) m_ActionsAsset.Enable();
            }
        }

        void OnEnable() => actionsAsset.Enable();

        void OnDisable()
        {
            if (m_ActionsAsset != null) m_ActionsAsset.Disable();
        }
    }
}
