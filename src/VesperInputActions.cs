//------------------------------------------------------------------------------
// VesperInputActions: the actions class of the game's input actions asset, laid out as the
// Input System's code generator lays out such classes. The asset (its "Player" and "UI" maps,
// the default keyboard/mouse and gamepad bindings in the "Keyboard" and "Gamepad" control
// groups, each gamepad binding followed by its Switch Pro and Stadia ones, and the control
// schemes) is read from the JSON below. The Stadia pad is a HID joystick: numbered buttons,
// "stick", "hat", and its right stick as the two axes z and rz, read through a composite.
//------------------------------------------------------------------------------

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace SelveRa.EvbeLia
{
    public partial class @VesperInputActions: IInputActionCollection2, IDisposable
    {
        public InputActionAsset asset { get; }
        /// <summary>
        /// Builds a separate asset from the JSON each time it runs, so two instances never share
        /// actions, enabled state or binding overrides. After that it looks up both maps and all
        /// their actions by name with throwIfNotFound. A name here that no longer matches the JSON
        /// throws ArgumentException in this constructor, so it never leaves a field null to fail
        /// later. The lookups must come after FromJson, because the readonly fields can only be set
        /// here and each one points into that asset.
        /// </summary>
        public @VesperInputActions()
        {
            // Every button action is PassThrough, so it skips the press and release phase logic
            // and conflict resolution between its bindings. Each change of any bound control goes
            // straight to performed. The three Vector2 Value actions have initialStateCheck set,
            // so on Enable they read the controls' current state: a stick already held when the
            // map is enabled is reported at once, not after its next move. Composite header
            // bindings have empty groups, and their parts carry the group, which is how the
            // Keyboard and Gamepad masks pick them.
            asset = InputActionAsset.FromJson(@"{
        ""name"": ""VesperInputActions"",
        ""maps"": [
            {
                ""name"": ""Player"",
                ""id"": ""5d7c10e6-41a5-472b-b14b-da5c4dbe78cb"",
                ""actions"": [
                    {
                        ""name"": ""Move"",
                        ""type"": ""Value"",
                        ""id"": ""eb06c4d8-6f30-4d06-a03d-5ecd98fed94f"",
                        ""expectedControlType"": ""Vector2"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": true
                    },
                    {
                        ""name"": ""AimDirection"",
                        ""type"": ""Value"",
                        ""id"": ""5978acb3-5766-4894-9f62-e10be1e6c5ad"",
                        ""expectedControlType"": ""Vector2"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": true
                    },
                    {
                        ""name"": ""AimPosition"",
                        ""type"": ""Value"",
                        ""id"": ""8aeddf4e-2943-47f4-ad41-8a6042ee1805"",
                        ""expectedControlType"": ""Vector2"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": true
                    },
                    {
                        ""name"": ""Jump"",
                        ""type"": ""PassThrough"",
                        ""id"": ""b30cb06b-30a9-4eb7-be66-2c292b0aae29"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Activate"",
                        ""type"": ""PassThrough"",
                        ""id"": ""2efda300-ade4-4477-8602-2f7b89e4254d"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Melee"",
                        ""type"": ""PassThrough"",
                        ""id"": ""feb1007d-bb22-4ad6-bef6-aa7bac6a2434"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Hide"",
                        ""type"": ""PassThrough"",
                        ""id"": ""bb04dbfb-3fc3-442d-bf32-46efcc59b5ec"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""SlowDown"",
                        ""type"": ""PassThrough"",
                        ""id"": ""7b6ea8eb-3685-4e80-86e1-6bbc8ee0b043"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Free"",
                        ""type"": ""PassThrough"",
                        ""id"": ""c421c45a-3072-4f1c-a21a-cf343aedb6e8"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Suicide"",
                        ""type"": ""PassThrough"",
                        ""id"": ""28af8e66-eeca-49cc-b30b-3459cb23c4c6"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""EquipmentButton1"",
                        ""type"": ""PassThrough"",
                        ""id"": ""46901057-54d1-4e40-bab9-8ccc6c126fc8"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""EquipmentButton2"",
                        ""type"": ""PassThrough"",
                        ""id"": ""a47e5315-dc03-478b-8984-1dae88d0ffe3"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""CancelRebinding"",
                        ""type"": ""PassThrough"",
                        ""id"": ""c4b159e0-838f-4087-8d2c-ab16feb08e77"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    }
                ],
                ""bindings"": [
                    {
                        ""name"": ""WASD"",
                        ""id"": ""1280f160-5797-43c2-8e00-e572178f3196"",
                        ""path"": ""2DVector"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": """",
                        ""action"": ""Move"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""up"",
                        ""id"": ""2a3da60d-3d12-4b74-89b9-083ee1a96f46"",
                        ""path"": ""<Keyboard>/w"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""down"",
                        ""id"": ""14d6aa1f-af73-4b3f-a862-6c4bf58e207a"",
                        ""path"": ""<Keyboard>/s"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""left"",
                        ""id"": ""0f9ee7de-8df8-4ba8-90f1-47414ca21aea"",
                        ""path"": ""<Keyboard>/a"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""right"",
                        ""id"": ""eafc5a04-066f-487f-8c6d-422aa6cdc727"",
                        ""path"": ""<Keyboard>/d"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": """",
                        ""id"": ""9dc00240-9d25-45e4-9d31-92031e1f3ebb"",
                        ""path"": ""<Gamepad>/leftStick"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""9530fcd9-d6fd-4d9b-a203-2801b65c1c28"",
                        ""path"": ""<SwitchProControllerHID>/leftStick"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""2ad61d54-ff8f-435c-b7e0-6c7b2ebe5794"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/stick"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""088397bb-926a-4318-abeb-e551b92d3b7e"",
                        ""path"": ""<Gamepad>/dpad"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""ae80b07a-abbf-4b84-ab5c-138b31b03dd5"",
                        ""path"": ""<SwitchProControllerHID>/dpad"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""ffada062-c1fb-4cf7-b4b4-e566177f53c2"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/hat"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Move"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""c7482a53-2f29-4c69-a829-1e8e847fe74c"",
                        ""path"": ""<Gamepad>/rightStick"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""488b09ac-b4e1-4c74-8e6f-291a26bb9d18"",
                        ""path"": ""<SwitchProControllerHID>/rightStick"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""RightStick"",
                        ""id"": ""0341123c-c414-439d-ac13-f9abb97582c6"",
                        ""path"": ""2DVector(mode=2)"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": """",
                        ""action"": ""AimDirection"",
                        ""isComposite"": true,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": ""up"",
                        ""id"": ""b895579c-dda3-426b-b7bf-23b970fe21e4"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/rz"",
                        ""interactions"": """",
                        ""processors"": ""clamp(min=-1,max=0),invert"",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""down"",
                        ""id"": ""07362bea-1d97-4d8c-a29a-f482fce799cd"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/rz"",
                        ""interactions"": """",
                        ""processors"": ""clamp(min=0,max=1)"",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""left"",
                        ""id"": ""7dc67e9e-f54a-4756-ab2c-bd4c84533247"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/z"",
                        ""interactions"": """",
                        ""processors"": ""clamp(min=-1,max=0),invert"",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": ""right"",
                        ""id"": ""ae8de429-71b7-41cd-9860-055bbd38e7e2"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/z"",
                        ""interactions"": """",
                        ""processors"": ""clamp(min=0,max=1)"",
                        ""groups"": ""Gamepad"",
                        ""action"": ""AimDirection"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": true
                    },
                    {
                        ""name"": """",
                        ""id"": ""2fddc90a-1b0f-4d2d-ab95-773910e54e8f"",
                        ""path"": ""<Mouse>/position"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""AimPosition"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""e0d57fc7-c8e8-4bd9-ac3d-756b07d48781"",
                        ""path"": ""<Keyboard>/space"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Jump"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""a0eeb033-cd74-48e8-85c1-808cfc14d10b"",
                        ""path"": ""<Gamepad>/buttonSouth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Jump"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""fec0ca1d-f3f9-4aa1-bff0-32fa4dfa5465"",
                        ""path"": ""<SwitchProControllerHID>/buttonSouth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Jump"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""410027c7-c2b3-4b62-afee-4ee315ca51af"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/trigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Jump"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""f294e911-f989-41b1-81e4-9f350fd09a3d"",
                        ""path"": ""<Keyboard>/e"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Activate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""916d78c3-3301-445b-a9bc-f933374b28ac"",
                        ""path"": ""<Gamepad>/buttonNorth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Activate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""ae635d5f-285f-4fca-9c82-b800d7df8b33"",
                        ""path"": ""<SwitchProControllerHID>/buttonNorth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Activate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""13122e61-4e2b-447a-b5d1-bfe353adcaf5"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button5"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Activate"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""73fa610e-5066-4956-9c3f-fc49a2c2c265"",
                        ""path"": ""<Keyboard>/f"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Melee"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""bc04d044-9cb8-4e2c-b114-0334e5494a70"",
                        ""path"": ""<Gamepad>/buttonWest"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Melee"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""a9275e4e-5df3-4a37-a623-b9188ac6285a"",
                        ""path"": ""<SwitchProControllerHID>/buttonWest"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Melee"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""36b6eed9-ecb4-4274-8883-ad16e4c8ea32"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button4"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Melee"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""d6cf8612-2f81-408e-9da3-6989370ce72e"",
                        ""path"": ""<Keyboard>/c"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Hide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""e9afe54e-0dcb-4703-8b28-b41ca5c391ac"",
                        ""path"": ""<Gamepad>/buttonEast"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Hide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""be35f399-e510-4b78-96c4-19a250f068c7"",
                        ""path"": ""<SwitchProControllerHID>/buttonEast"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Hide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""3ef88840-18ce-447b-8f8f-2d8811d1fd36"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button2"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Hide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""60d5a17e-de3b-43b4-b54e-47d44dccc5eb"",
                        ""path"": ""<Keyboard>/leftShift"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""SlowDown"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""9c04a4ea-b01f-4ae1-acc8-cf17352925e9"",
                        ""path"": ""<Gamepad>/rightShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""SlowDown"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""272689a5-cc8f-4c8e-98b2-0ad3aa45fad9"",
                        ""path"": ""<SwitchProControllerHID>/rightShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""SlowDown"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""7d52a9c1-fdf2-4503-9903-53c6d1b3d79c"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button8"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""SlowDown"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""2c5db43a-2c74-4353-9ed1-94575615db62"",
                        ""path"": ""<Keyboard>/x"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Free"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""823e1755-b3a0-462c-b9fe-b0b5334563bc"",
                        ""path"": ""<Gamepad>/leftShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Free"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""8ff03dcd-4433-4624-88bd-7826dc170d4a"",
                        ""path"": ""<SwitchProControllerHID>/leftShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Free"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""32b51ef9-ecb6-4cb7-861c-7d08be272994"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button7"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Free"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""ca86f987-c28d-4ee3-b669-2033675f2b3e"",
                        ""path"": ""<Keyboard>/r"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Suicide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""bc2350f8-4319-42bb-8abc-3e0b1fd53c47"",
                        ""path"": ""<Gamepad>/rightStickPress"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Suicide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""c8e08149-7e92-407c-938d-017a17f5d3a6"",
                        ""path"": ""<SwitchProControllerHID>/rightStickPress"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Suicide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""530293fb-24a2-4aa3-a71f-a220277ebc9e"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button15"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Suicide"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""5995e435-5c18-4d8c-b1d3-c0b9240b1334"",
                        ""path"": ""<Mouse>/leftButton"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""0ed15e6d-a0dc-48c9-bcff-b32b9ca2af3c"",
                        ""path"": ""<Gamepad>/rightTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""9ab52a86-ab9e-4942-b2ab-412d7ac3e463"",
                        ""path"": ""<SwitchProControllerHID>/rightTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""79d03241-21a0-45d3-8891-d109f948287f"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button19"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""b112aea9-b899-4c13-b4d2-3c9fa31941e0"",
                        ""path"": ""<Mouse>/rightButton"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""2c9dc5bf-56e0-454e-bcba-c1c4897cb9ec"",
                        ""path"": ""<Gamepad>/leftTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""82435919-ff53-4527-8266-66778164dc3c"",
                        ""path"": ""<SwitchProControllerHID>/leftTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""cbdbaa0e-8837-4255-b9c9-6231c3d778c5"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button20"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""2efb0408-1731-41fb-a6cf-15675cc93d38"",
                        ""path"": ""<Keyboard>/escape"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""CancelRebinding"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""5d481b9c-5309-4c42-8282-18df01ef287d"",
                        ""path"": ""<Gamepad>/start"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""CancelRebinding"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""22f9cab4-a187-4177-95a3-b9c13e1b76aa"",
                        ""path"": ""<SwitchProControllerHID>/start"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""CancelRebinding"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""8ac89a22-a4d8-473a-903a-6da642ce340c"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button12"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""CancelRebinding"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    }
                ]
            },
            {
                ""name"": ""UI"",
                ""id"": ""8911bd28-7530-4aea-b01b-5ec540b014c7"",
                ""actions"": [
                    {
                        ""name"": ""Confirm"",
                        ""type"": ""PassThrough"",
                        ""id"": ""7c75e627-9bc6-46f7-a633-5c6c081e2d18"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Return"",
                        ""type"": ""PassThrough"",
                        ""id"": ""05c1b4f7-a5bb-4af6-936d-0dbaa9d3157f"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Pause"",
                        ""type"": ""PassThrough"",
                        ""id"": ""951829a6-fc4c-4c7d-9bfd-46f76b0a23b4"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""EquipmentButton1"",
                        ""type"": ""PassThrough"",
                        ""id"": ""7d418650-0399-4d87-9d6e-050fc00a26bb"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""EquipmentButton2"",
                        ""type"": ""PassThrough"",
                        ""id"": ""c83ea7a8-b265-4a3b-9231-70a68e2c3b40"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""NextPage"",
                        ""type"": ""PassThrough"",
                        ""id"": ""22a2b8e6-d575-46d7-b533-54bb1198221e"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""PreviousPage"",
                        ""type"": ""PassThrough"",
                        ""id"": ""beac5779-f72b-45d3-a11f-fe28583bff93"",
                        ""expectedControlType"": ""Button"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    },
                    {
                        ""name"": ""Point"",
                        ""type"": ""PassThrough"",
                        ""id"": ""5a1d56a0-877f-4533-9ad4-907aa5519378"",
                        ""expectedControlType"": ""Vector2"",
                        ""processors"": """",
                        ""interactions"": """",
                        ""initialStateCheck"": false
                    }
                ],
                ""bindings"": [
                    {
                        ""name"": """",
                        ""id"": ""a2d35aba-9722-4e9e-8387-cc67a7b95e9f"",
                        ""path"": ""<Keyboard>/enter"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Confirm"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""4d43f3a8-3aab-4ba4-a646-69c24301c2cb"",
                        ""path"": ""<Gamepad>/buttonSouth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Confirm"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""34e07c13-642a-4ead-bafb-6166a610b6be"",
                        ""path"": ""<SwitchProControllerHID>/buttonSouth"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Confirm"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""11086159-674d-4d55-8e55-b2becb762dbf"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/trigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Confirm"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""3d2c6885-961e-48db-bef7-7d42beb99c00"",
                        ""path"": ""<Keyboard>/backspace"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Return"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""5ab3f0ce-1732-40ba-a26f-6575ca16c5ef"",
                        ""path"": ""<Gamepad>/buttonEast"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Return"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""53645c31-d4e5-49be-9ccf-54a27808de4e"",
                        ""path"": ""<SwitchProControllerHID>/buttonEast"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Return"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""be3c3ee2-2f7d-488b-8644-68b94022756f"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button2"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Return"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""9b511a0a-a429-4bf8-ae4f-27baee60b0dc"",
                        ""path"": ""<Keyboard>/escape"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Pause"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""d66195ec-9bee-4f79-8114-aee3429fa86e"",
                        ""path"": ""<Gamepad>/start"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Pause"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""5765ce15-6f40-4ad3-9367-9f6c93091061"",
                        ""path"": ""<SwitchProControllerHID>/start"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Pause"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""e7b4be3b-3fba-413d-a2cd-992bdfc944f9"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button12"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""Pause"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""b8269ca3-d7d5-4106-a649-766041386981"",
                        ""path"": ""<Mouse>/leftButton"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""69ac3c43-ca3b-4de4-9eca-f09ced219486"",
                        ""path"": ""<Gamepad>/rightTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""defbb410-0ec9-4c07-88a4-5d295f0ed275"",
                        ""path"": ""<SwitchProControllerHID>/rightTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""7052ee96-5004-4b4f-b3f7-43a0736c4c80"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button19"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton1"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""1c389dbd-7967-4117-ac81-9d77b5542594"",
                        ""path"": ""<Mouse>/rightButton"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""0b4dbdb9-3d8e-43ad-adec-830876e46599"",
                        ""path"": ""<Gamepad>/leftTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""16f25dbb-c395-42de-896c-a8bd72dfa532"",
                        ""path"": ""<SwitchProControllerHID>/leftTrigger"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""53f68e61-fd3f-4ca2-94dc-ae860997e76c"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button20"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""EquipmentButton2"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""bd42fc3d-4d6e-43af-ab08-4b584b61b561"",
                        ""path"": ""<Keyboard>/e"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""NextPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""296d106b-fc1b-4c11-a841-cdb1629e056f"",
                        ""path"": ""<Gamepad>/rightShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""NextPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""6052e567-cfb3-4067-a8bf-3949b62148d1"",
                        ""path"": ""<SwitchProControllerHID>/rightShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""NextPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""863b8f43-938d-485b-bf4f-881489f0249b"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button8"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""NextPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""67b6b332-7480-4d38-8c61-a81d46c7d7c3"",
                        ""path"": ""<Keyboard>/q"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""PreviousPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""9b064a7e-933f-42e5-9807-849c7135f046"",
                        ""path"": ""<Gamepad>/leftShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""PreviousPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""d697f91e-656b-4b27-99b2-cf4f68d979a0"",
                        ""path"": ""<SwitchProControllerHID>/leftShoulder"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""PreviousPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""5f378898-4d90-430d-881e-c02e3886509c"",
                        ""path"": ""<HID::Google LLC Stadia Controller rev. A>/button7"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Gamepad"",
                        ""action"": ""PreviousPage"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    },
                    {
                        ""name"": """",
                        ""id"": ""daa28af9-9cb6-461e-8c74-d79f45ea2638"",
                        ""path"": ""<Mouse>/position"",
                        ""interactions"": """",
                        ""processors"": """",
                        ""groups"": ""Keyboard"",
                        ""action"": ""Point"",
                        ""isComposite"": false,
                        ""isPartOfComposite"": false
                    }
                ]
            }
        ],
        ""controlSchemes"": [
            {
                ""name"": ""Keyboard"",
                ""bindingGroup"": ""Keyboard"",
                ""devices"": [
                    {
                        ""devicePath"": ""<Keyboard>"",
                        ""isOptional"": false,
                        ""isOR"": false
                    },
                    {
                        ""devicePath"": ""<Mouse>"",
                        ""isOptional"": false,
                        ""isOR"": false
                    }
                ]
            },
            {
                ""name"": ""Gamepad"",
                ""bindingGroup"": ""Gamepad"",
                ""devices"": [
                    {
                        ""devicePath"": ""<Gamepad>"",
                        ""isOptional"": false,
                        ""isOR"": false
                    }
                ]
            }
        ]
    }");
            // Player
            m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
            // Move has the WASD composite, the gamepad and SwitchProControllerHID left sticks and
            // d-pads, and the HID pad's stick and hat. As a Value action it follows whichever
            // bound control is actuated most.
            m_Player_Move = m_Player.FindAction("Move", throwIfNotFound: true);
            // AimDirection has only pad bindings: both right sticks and the composite built from
            // the HID pad's z and rz axes. With keyboard and mouse, aiming comes through
            // AimPosition.
            m_Player_AimDirection = m_Player.FindAction("AimDirection", throwIfNotFound: true);
            // AimPosition has only <Mouse>/position, in the Keyboard group, so it carries a screen
            // position in pixels and no direction.
            m_Player_AimPosition = m_Player.FindAction("AimPosition", throwIfNotFound: true);
            // Jump is bound to space, buttonSouth on both pad layouts and the HID pad's trigger,
            // the same controls as UI Confirm apart from the key.
            m_Player_Jump = m_Player.FindAction("Jump", throwIfNotFound: true);
            // Activate uses E, which also drives UI NextPage, and buttonNorth, plus button5 on the
            // HID pad.
            m_Player_Activate = m_Player.FindAction("Activate", throwIfNotFound: true);
            // Melee is bound to F, buttonWest and the HID pad's button4.
            m_Player_Melee = m_Player.FindAction("Melee", throwIfNotFound: true);
            // Hide shares buttonEast and the HID pad's button2 with UI Return. On the keyboard it
            // uses C, while Return uses backspace.
            m_Player_Hide = m_Player.FindAction("Hide", throwIfNotFound: true);
            // SlowDown shares rightShoulder and the HID pad's button8 with UI NextPage. On the
            // keyboard it uses left shift.
            m_Player_SlowDown = m_Player.FindAction("SlowDown", throwIfNotFound: true);
            // Free shares leftShoulder and the HID pad's button7 with UI PreviousPage. On the
            // keyboard it uses X.
            m_Player_Free = m_Player.FindAction("Free", throwIfNotFound: true);
            // Suicide is bound to R, the right stick press on both pad layouts and the HID pad's
            // button15.
            m_Player_Suicide = m_Player.FindAction("Suicide", throwIfNotFound: true);
            // Bound to the left mouse button, the right triggers and the HID pad's button19. The
            // UI map has its own action with this name and the same controls.
            m_Player_EquipmentButton1 = m_Player.FindAction("EquipmentButton1", throwIfNotFound: true);
            // Bound to the right mouse button, the left triggers and the HID pad's button20,
            // matching UI EquipmentButton2.
            m_Player_EquipmentButton2 = m_Player.FindAction("EquipmentButton2", throwIfNotFound: true);
            // Uses escape, start and the HID pad's button12, the same controls as UI Pause. With
            // both maps enabled, one press drives both actions.
            m_Player_CancelRebinding = m_Player.FindAction("CancelRebinding", throwIfNotFound: true);
            // UI
            m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
            // UI lookups run after the Player ones. They throw for a missing name in the same way,
            // so a renamed UI action fails here too.
            m_UI_Confirm = m_UI.FindAction("Confirm", throwIfNotFound: true);
            // Return is bound to backspace, buttonEast and the HID pad's button2.
            m_UI_Return = m_UI.FindAction("Return", throwIfNotFound: true);
            // Pause is bound to escape, start and the HID pad's button12.
            m_UI_Pause = m_UI.FindAction("Pause", throwIfNotFound: true);
            // This is a different InputAction object from m_Player_EquipmentButton1, though it has
            // identical bindings. Enabling only the UI map still lets menus read the mouse buttons
            // and triggers while player actions stay off.
            m_UI_EquipmentButton1 = m_UI.FindAction("EquipmentButton1", throwIfNotFound: true);
            m_UI_EquipmentButton2 = m_UI.FindAction("EquipmentButton2", throwIfNotFound: true);
            // NextPage is bound to E, rightShoulder and the HID pad's button8.
            m_UI_NextPage = m_UI.FindAction("NextPage", throwIfNotFound: true);
            // PreviousPage is bound to Q, leftShoulder and the HID pad's button7.
            m_UI_PreviousPage = m_UI.FindAction("PreviousPage", throwIfNotFound: true);
            // Point has only the mouse position, in the Keyboard group, so on a pad it has no
            // bound control.
            m_UI_Point = m_UI.FindAction("Point", throwIfNotFound: true);
        }

        /// <summary>
        /// Object.Destroy is deferred to the end of the frame, so the asset and its actions are
        /// gone only after that. The cached m_ fields keep referring to them, so nothing should use
        /// this wrapper after Dispose.
        /// </summary>
        public void Dispose()
        {
            UnityEngine.Object.Destroy(asset);
        }

        /// <summary>
        /// Filters the bindings of both maps at once. For example, a mask of new InputBinding {
        /// groups = "Gamepad" } leaves the pad bindings active and drops WASD, the keys and the
        /// mouse, because their groups say Keyboard. Setting it to null lifts the filter.
        /// </summary>
        public InputBinding? bindingMask
        {
            get => asset.bindingMask;
            set => asset.bindingMask = value;
        }

        /// <summary>
        /// Limits the devices the asset binds to. A null value lets it use every device the Input
        /// System knows.
        /// </summary>
        public ReadOnlyArray<InputDevice>? devices
        {
            get => asset.devices;
            set => asset.devices = value;
        }

        /// <summary>
        /// Gives the two schemes from the JSON. Keyboard requires both a keyboard and a mouse,
        /// neither optional. Gamepad requires one &lt;Gamepad&gt; device.
        /// </summary>
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

        /// <summary>
        /// Tells whether the given action belongs to this wrapper's asset. An action from another
        /// instance gives false even when it has the same name.
        /// </summary>
        public bool Contains(InputAction action)
        {
            return asset.Contains(action);
        }

        /// <summary>
        /// Goes through every action of both maps, the 13 Player actions and the 8 UI actions. The
        /// two EquipmentButton actions therefore each appear twice, once per map.
        /// </summary>
        public IEnumerator<InputAction> GetEnumerator()
        {
            return asset.GetEnumerator();
        }

        /// <summary>
        /// The non-generic form hands off to the typed enumerator above, so both yield the same
        /// actions.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enables both maps together. Escape or start then drives CancelRebinding and Pause at
        /// once, and E drives both Activate and NextPage. Player.Enable or UI.Enable turns on just
        /// one map.
        /// </summary>
        public void Enable()
        {
            asset.Enable();
        }

        /// <summary>
        /// Disables every action of both maps, whatever state each map was left in by the struct
        /// views.
        /// </summary>
        public void Disable()
        {
            asset.Disable();
        }

        /// <summary>
        /// Lists the bindings of both maps, with each composite header followed by its part
        /// bindings. WASD, for example, gives five entries: the 2DVector header and its up, down,
        /// left and right parts.
        /// </summary>
        public IEnumerable<InputBinding> bindings => asset.bindings;

        /// <summary>
        /// Searches both maps. A bare name such as EquipmentButton1 exists in each map, so a
        /// map-qualified name like "UI/EquipmentButton1" picks one without relying on search order.
        /// With throwIfNotFound false, a missing action gives null.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        /// <summary>
        /// Gives the index of the first binding that matches the mask and returns its action
        /// through the out parameter. If no binding matches, it gives -1.
        /// </summary>
        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            return asset.FindBinding(bindingMask, out action);
        }

        // Player
        private readonly InputActionMap m_Player;
        /// <summary>
        /// Each of these readonly fields is set once in the constructor and then only read, through
        /// the PlayerActions properties.
        /// </summary>
        private readonly InputAction m_Player_Move;
        private readonly InputAction m_Player_AimDirection;
        private readonly InputAction m_Player_AimPosition;
        private readonly InputAction m_Player_Jump;
        private readonly InputAction m_Player_Activate;
        private readonly InputAction m_Player_Melee;
        private readonly InputAction m_Player_Hide;
        private readonly InputAction m_Player_SlowDown;
        private readonly InputAction m_Player_Free;
        private readonly InputAction m_Player_Suicide;
        private readonly InputAction m_Player_EquipmentButton1;
        private readonly InputAction m_Player_EquipmentButton2;
        private readonly InputAction m_Player_CancelRebinding;
        /// <summary>
        /// A value-type view of the Player map that holds only a reference to the wrapper. Building
        /// one allocates nothing, and every copy reads the same action objects from the wrapper's
        /// fields.
        /// </summary>
        public struct PlayerActions
        {
            private @VesperInputActions m_Wrapper;
            public PlayerActions(@VesperInputActions wrapper) { m_Wrapper = wrapper; }
            /// <summary>
            /// The WASD composite runs in its default normalized digital mode. W with D gives about
            /// (0.707, 0.707), and A with D cancel to 0 on x. The sticks give analog values.
            /// </summary>
            public InputAction @Move => m_Wrapper.m_Player_Move;
            /// <summary>
            /// For the HID pad, each half of an axis feeds one composite part. With rz at -0.6, the
            /// up part clamps to -0.6 and inverts to 0.6, while down clamps to 0, so y = 0.6. With
            /// z at 0.4, right gives 0.4 and left gives 0, so x = 0.4. mode=2 keeps these analog
            /// values as they are.
            /// </summary>
            public InputAction @AimDirection => m_Wrapper.m_Player_AimDirection;
            /// <summary>
            /// Gives the pointer in screen pixels from the Input System mouse, with its origin at
            /// the bottom left. Turning it into a direction is left to the caller.
            /// </summary>
            public InputAction @AimPosition => m_Wrapper.m_Player_AimPosition;
            /// <summary>
            /// As a PassThrough button, Jump reports performed on every change, release included,
            /// when the value drops to 0. Callers that want only the press must check the value.
            /// </summary>
            public InputAction @Jump => m_Wrapper.m_Player_Jump;
            /// <summary>
            /// Shares E with UI NextPage, so with both maps on, one key press is seen by both.
            /// </summary>
            public InputAction @Activate => m_Wrapper.m_Player_Activate;
            public InputAction @Melee => m_Wrapper.m_Player_Melee;
            /// <summary>
            /// On a pad, this control is also UI Return, so pressing it in a menu with the Player
            /// map still enabled triggers Hide too.
            /// </summary>
            public InputAction @Hide => m_Wrapper.m_Player_Hide;
            public InputAction @SlowDown => m_Wrapper.m_Player_SlowDown;
            public InputAction @Free => m_Wrapper.m_Player_Free;
            public InputAction @Suicide => m_Wrapper.m_Player_Suicide;
            /// <summary>
            /// On a pad this is a trigger, so ReadValue&lt;float&gt; can give partial values, such
            /// as 0.5 for a half-pulled trigger. Keys and mouse buttons give only 0 or 1.
            /// </summary>
            public InputAction @EquipmentButton1 => m_Wrapper.m_Player_EquipmentButton1;
            public InputAction @EquipmentButton2 => m_Wrapper.m_Player_EquipmentButton2;
            /// <summary>
            /// Shares escape, start and the HID pad's button12 with UI Pause. Which of the two
            /// reacts depends on which maps are enabled.
            /// </summary>
            public InputAction @CancelRebinding => m_Wrapper.m_Player_CancelRebinding;
            /// <summary>
            /// Returns the Player map itself, not a copy, so enabling it or changing its bindings
            /// is seen through every other view.
            /// </summary>
            public InputActionMap Get() { return m_Wrapper.m_Player; }
            /// <summary>
            /// Affects only the Player map and leaves the UI map's state as it was.
            /// </summary>
            public void Enable() { Get().Enable(); }
            public void Disable() { Get().Disable(); }
            public bool enabled => Get().enabled;
            public static implicit operator InputActionMap(PlayerActions set) { return set.Get(); }
        }
        /// <summary>
        /// Makes a new struct on each read. It is cheap, since it holds only this reference, and
        /// every copy points to the same actions.
        /// </summary>
        public PlayerActions @Player => new PlayerActions(this);

        // UI
        private readonly InputActionMap m_UI;
        /// <summary>
        /// Filled in the constructor and only read afterwards through UIActions.
        /// </summary>
        private readonly InputAction m_UI_Confirm;
        private readonly InputAction m_UI_Return;
        private readonly InputAction m_UI_Pause;
        private readonly InputAction m_UI_EquipmentButton1;
        private readonly InputAction m_UI_EquipmentButton2;
        private readonly InputAction m_UI_NextPage;
        private readonly InputAction m_UI_PreviousPage;
        private readonly InputAction m_UI_Point;
        /// <summary>
        /// The same kind of no-allocation view as PlayerActions, here over the UI map and its 8
        /// actions.
        /// </summary>
        public struct UIActions
        {
            private @VesperInputActions m_Wrapper;
            public UIActions(@VesperInputActions wrapper) { m_Wrapper = wrapper; }
            /// <summary>
            /// Confirm is bound to enter, buttonSouth and the HID pad's trigger, shared with Player
            /// Jump on the pad.
            /// </summary>
            public InputAction @Confirm => m_Wrapper.m_UI_Confirm;
            public InputAction @Return => m_Wrapper.m_UI_Return;
            /// <summary>
            /// Pause is reported on release as well, because it is PassThrough, so a handler that
            /// toggles on every performed callback would toggle twice per press.
            /// </summary>
            public InputAction @Pause => m_Wrapper.m_UI_Pause;
            public InputAction @EquipmentButton1 => m_Wrapper.m_UI_EquipmentButton1;
            public InputAction @EquipmentButton2 => m_Wrapper.m_UI_EquipmentButton2;
            public InputAction @NextPage => m_Wrapper.m_UI_NextPage;
            public InputAction @PreviousPage => m_Wrapper.m_UI_PreviousPage;
            /// <summary>
            /// Point is a Vector2 PassThrough, so it reports every mouse move as performed with the
            /// new screen position.
            /// </summary>
            public InputAction @Point => m_Wrapper.m_UI_Point;
            /// <summary>
            /// Returns the UI map itself, so any change made through it is shared with every
            /// UIActions copy.
            /// </summary>
            public InputActionMap Get() { return m_Wrapper.m_UI; }
            /// <summary>
            /// Enables only the UI map, for example to drive menus while the Player map stays
            /// disabled.
            /// </summary>
            public void Enable() { Get().Enable(); }
            public void Disable() { Get().Disable(); }
            public bool enabled => Get().enabled;
            public static implicit operator InputActionMap(UIActions set) { return set.Get(); }
        }
        public UIActions @UI => new UIActions(this);
    }
}
