/*
 * Stores a character's current input as plain settable values: movement and aim vectors, a status
 * for each action button, and the active input type along with the inspector type it falls back
 * to. The base ProcessInput does nothing and AimWithDirection returns false. Filling these values
 * is therefore left to subclasses or to other scripts through the public setters. ResetInput and
 * ResetInputType clear separate things and can be called independently.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CharacterInputController : MonoBehaviour
    {
        public InputStatus.InputType InitialCharacterInputType;
        public InputStatus.InputType CharacterInputType { get; set; }
        public Vector2 MovementInput { get; set; }
        public Vector2 AimInput { get; set; }
        public bool KeyboardIdleAim { get; set; }

        //key type forms

        public InputStatus.InputButtonStatus Jump { get; set; }
        public InputStatus.InputButtonStatus Activate { get; set; }
        public InputStatus.InputButtonStatus Hide { get; set; }
        public InputStatus.InputButtonStatus Return { get; set; }
        public InputStatus.InputButtonStatus Melee { get; set; }
        public InputStatus.InputButtonStatus Free { get; set; }
        public InputStatus.InputButtonStatus Suicide { get; set; }
        public InputStatus.InputButtonStatus EquipmentButton1 { get; set; }
        public InputStatus.InputButtonStatus EquipmentButton2 { get; set; }
        public InputStatus.InputButtonStatus SlowDownButton { get; set; }
        public InputStatus.InputButtonStatus AlternativeFire {get; set;}


        /// <summary>
        /// Serialized yet hidden, so the flag is stored with the object but cannot be edited in the
        /// inspector.
        /// </summary>
        [SerializeField] [HideInInspector] protected bool _initialized;
        public bool Initialized { get { return _initialized; } }


        protected virtual void Initialization()
        {
            //Este set se hace por incompatibilidad de Unity con los enums en editor
            CharacterInputType = InitialCharacterInputType;
            _initialized = true;
        }

        public virtual void ResetInput()
        {
            // Clears both vectors and sets all eleven buttons to Free; KeyboardIdleAim and the
            // input type are left unchanged.
            MovementInput = Vector2.zero;
            AimInput = Vector2.zero;
            Jump = InputStatus.InputButtonStatus.Free;
            Activate = InputStatus.InputButtonStatus.Free;
            Hide = InputStatus.InputButtonStatus.Free;
            Return = InputStatus.InputButtonStatus.Free;
            Melee = InputStatus.InputButtonStatus.Free;
            Free = InputStatus.InputButtonStatus.Free;
            Suicide = InputStatus.InputButtonStatus.Free;
            EquipmentButton1 = InputStatus.InputButtonStatus.Free;
            EquipmentButton2 = InputStatus.InputButtonStatus.Free;
            SlowDownButton = InputStatus.InputButtonStatus.Free;
            AlternativeFire = InputStatus.InputButtonStatus.Free;
        }

        public virtual void ResetInputType()
        {
            // Returns to the inspector value and undoes any earlier ChangeInputType call.
            CharacterInputType = InitialCharacterInputType;
        }

        public virtual void ChangeInputType(InputStatus.InputType newInputType)
        {
            // Any enum value, including the current one, is stored without a check.
            CharacterInputType = newInputType;
        }

        public virtual void ProcessInput()
        {

        }

        public virtual bool AimWithDirection()
        {
            return false;
        }
    }
}
