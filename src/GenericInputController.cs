/*
 * Keeps the per-frame input state that other code reads: movement and aim vectors plus the status
 * of each named action button. Setters are protected, so only subclasses fill these values, and
 * they keep their values between ProcessInput calls. Initialization copies the serialized starting
 * type into InputType.
 */
using UnityEngine;

namespace SelveRa.EvbeLia {
  public class GenericInputController : MonoBehaviour {

    public InputStatus.InputType InitialCharacterInputType;
    public InputStatus.InputType InputType { get; protected set; }
    public Vector2 MovementInput { get; protected set; }
    public Vector2 AimInput { get; protected set; }
    public InputStatus.InputButtonStatus Jump { get; protected set; }
    public InputStatus.InputButtonStatus Activate { get; protected set; }
    public InputStatus.InputButtonStatus Hide { get; protected set; }
    public InputStatus.InputButtonStatus Return { get; protected set; }
    public InputStatus.InputButtonStatus Melee { get; protected set; }
    public InputStatus.InputButtonStatus Free { get; protected set; }
    public InputStatus.InputButtonStatus Suicide { get; protected set; }
    public InputStatus.InputButtonStatus EquipmentButton1 { get; protected set; }
    public InputStatus.InputButtonStatus EquipmentButton2 { get; protected set; }
    public InputStatus.InputButtonStatus SlowDownButton { get; protected set; }
    public InputStatus.InputButtonStatus AlternativeFire { get; protected set; }

    /// <summary>
    /// Nothing in this class calls this method; a subclass has to call it, for example from a Unity
    /// Start method.
    /// </summary>
    protected virtual void Initialization() {
      InputType = InitialCharacterInputType;
    }

    public virtual void ChangeInputType(InputStatus.InputType newInputType) {
      InputType = newInputType;
    }

    /// <summary>
    /// Empty in the base class, so every property keeps its default until a subclass override
    /// writes it.
    /// </summary>
    public virtual void ProcessInput() {
    }

  }
}
