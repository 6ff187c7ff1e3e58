/*
 * Turns raw Unity input into the shared state held by GenericInputController, with one reading
 * routine each for keyboard and mouse, a PS4 pad and an Xbox One pad. On Start, and again on
 * ChangeInputType, SetDelegateProcessInput scans the connected joystick names and picks one of the
 * three routines. It stores that routine in a delegate and sets InputType to match. Each
 * ProcessInput call then runs the chosen routine once, which rewrites every movement, aim and
 * button value for that frame. The Xbox routine also keeps trigger values from its previous call
 * in two fields, so that analog triggers can report button edges.
 */
using UnityEngine;

namespace SelveRa.EvbeLia {
  public class UniversalGenericInputController : GenericInputController {

    /// <summary>
    /// Signature shared by the three private reading routines, so any one of them can be stored and
    /// called through the same field.
    /// </summary>
    private delegate void DelegateProcessInput();
    
    /// <summary>
    /// Stays null until SetDelegateProcessInput runs, so ProcessInput must not be called before
    /// Start or ChangeInputType has run.
    /// </summary>
    private DelegateProcessInput _delegateProcessInput;
    /// <summary>
    /// A raw trigger axis value must be greater than this to count as held; exactly 0.9 counts as
    /// released.
    /// </summary>
    private readonly float TRIGGER_SENSITIVITY = 0.9f;
    
    /// <summary>
    /// Hold 0 or 1, which is the thresholded trigger value from the previous Xbox read. Both start
    /// at 0, so a trigger already held on the first read reports Down.
    /// </summary>
    float _previousLeftTriggerValue;
    float _previousRightTriggerValue;

    /// <summary>
    /// Unity calls Start once before this component's first Update, and this is where the input
    /// routine is first chosen.
    /// </summary>
    void Start() {
      Initialization();
    }

    protected override void Initialization() {
      base.Initialization();

      SetDelegateProcessInput();
    }

    /// <summary>
    /// After the base method stores the argument, SetDelegateProcessInput overwrites InputType with
    /// the detected type. The stored type therefore comes from the connected joysticks, and this
    /// call is also the only later point where a newly connected pad gets picked up.
    /// </summary>
    public override void ChangeInputType(InputStatus.InputType newInputType) {
      base.ChangeInputType(newInputType);
      
      SetDelegateProcessInput();
    }



    /// <summary>
    /// Reads the input for one frame. Call it once per frame, because the Up/Down edges from Unity
    /// and the trigger history here are both tied to frames.
    /// </summary>
    public override void ProcessInput() {
      _delegateProcessInput();
    }


    /// <summary>
    /// Keyboard and mouse mapping: movement comes from two keyboard axes, and each action comes
    /// from its own named button in the Unity input settings.
    /// </summary>
    private void KeyboardProcessInput() {
      MovementInput = new Vector2(Input.GetAxis("KeyboardLeftHorizontal"), Input.GetAxis("KeyboardLeftVertical"));
      // Unlike the pad routines, which give a stick direction, this converts the mouse's screen
      // position into a world-space point through the main camera from CameraManager.
      AimInput = CameraManager.Instance.CameraMain.ScreenToWorldPoint(Input.mousePosition);
      
      // Each button uses the same pattern: it is reset to Free and then tested in the order Down,
      // held, Up. Down comes first because Unity's GetButton is also true on the press frame. Up
      // is reached only on the release frame, when GetButton is already false. For a press lasting
      // three frames the sequence is Down, Pressed, Pressed, then Up on release, then Free.
      Activate = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton1")) {
        Activate = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton1")) {
        Activate = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton1")) {
        Activate = InputStatus.InputButtonStatus.Up;
      }
  
      Return = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton2")) {
        Return = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton2")) {
        Return = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton2")) {
        Return = InputStatus.InputButtonStatus.Up;
      }

      Hide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton3")) {
        Hide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton3")) {
        Hide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton3")) {
        Hide = InputStatus.InputButtonStatus.Up;
      }
      
      Jump = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton4")) {
        Jump = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton4")) {
        Jump = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton4")) {
        Jump = InputStatus.InputButtonStatus.Up;
      }

      Free = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton5")) {
        Free = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton5")) {
        Free = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton5")) {
        Free = InputStatus.InputButtonStatus.Up;
      }

      Suicide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton6")) {
        Suicide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton6")) {
        Suicide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton6")) {
        Suicide = InputStatus.InputButtonStatus.Up;
      }

      Melee = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton7")) {
        Melee = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton7")) {
        Melee = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton7")) {
        Melee = InputStatus.InputButtonStatus.Up;
      }

      EquipmentButton1 = InputStatus.InputButtonStatus.Free;
      // The two equipment buttons are driven by the virtual buttons named for the left and right
      // mouse buttons.
      if (Input.GetButtonDown("KeyboardMouseLeft")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardMouseLeft")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardMouseLeft")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Up;
      }
      
      EquipmentButton2 = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardMouseRight")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardMouseRight")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardMouseRight")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Up;
      }
      
      SlowDownButton = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton8")) {
        SlowDownButton = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton8")) {
        SlowDownButton = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton8")) {
        SlowDownButton = InputStatus.InputButtonStatus.Up;
      }
      
      AlternativeFire = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("KeyboardButton12")) {
        AlternativeFire = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("KeyboardButton12")) {
        AlternativeFire = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("KeyboardButton12")) {
        AlternativeFire = InputStatus.InputButtonStatus.Up;
      }
    }

    /// <summary>
    /// PS4 pad mapping. SetDelegateProcessInput selects it when a joystick name contains "Wireless"
    /// and no Xbox name came earlier in the list.
    /// </summary>
    private void Ps4ControllerProcessInput() {
      MovementInput = new Vector2(Input.GetAxis("Ps4LeftHorizontal"), Input.GetAxis("Ps4LeftVertical"));
      // The right stick axes give aim as a direction vector, not as a world position.
      AimInput = new Vector2(Input.GetAxis("Ps4RightHorizontal"), Input.GetAxis("Ps4RightVertical"));

      Activate = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button1")) {
        Activate = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button1")) {
        Activate = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button1")) {
        Activate = InputStatus.InputButtonStatus.Up;
      }
      
      Jump = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button2")) {
        Jump = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button2")) {
        Jump = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button2")) {
        Jump = InputStatus.InputButtonStatus.Up;
      }
      
      Return = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button3")) {
        Return = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button3")) {
        Return = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button3")) {
        Return = InputStatus.InputButtonStatus.Up;
      }
      
      Melee = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button3")) {
        Melee = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button3")) {
        Melee = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button3")) {
        Melee = InputStatus.InputButtonStatus.Up;
      }
      
      Hide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button4")) {
        Hide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button4")) {
        Hide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button4")) {
        Hide = InputStatus.InputButtonStatus.Up;
      }
      
      Free = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button5")) {
        Free = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button5")) {
        Free = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button5")) {
        Free = InputStatus.InputButtonStatus.Up;
      }

      Suicide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button6")) {
        Suicide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button6")) {
        Suicide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button6")) {
        Suicide = InputStatus.InputButtonStatus.Up;
      }
      
      EquipmentButton1 = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button7")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button7")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button7")) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Up;
      }
      
      EquipmentButton2 = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button8")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button8")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button8")) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Up;
      }

      AlternativeFire = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("Ps4Button3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("Ps4Button3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("Ps4Button3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Up;
      }
    }

    /// <summary>
    /// Xbox One pad mapping. It follows the same button pattern, except that the two equipment
    /// buttons are read from the analog triggers.
    /// </summary>
    private void XboxOneControllerProcessInput() {
      MovementInput = new Vector2(Input.GetAxis("XboxOneLeftHorizontal"), Input.GetAxis("XboxOneLeftVertical"));
      AimInput = new Vector2(Input.GetAxis("XboxOneRightHorizontal"), Input.GetAxis("XboxOneRightVertical"));

      Activate = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton1")) {
        Activate = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton1")) {
        Activate = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton1")) {
        Activate = InputStatus.InputButtonStatus.Up;
      }
      
      Jump = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton2")) {
        Jump = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton2")) {
        Jump = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton2")) {
        Jump = InputStatus.InputButtonStatus.Up;
      }
      
      Return = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton3")) {
        Return = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton3")) {
        Return = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton3")) {
        Return = InputStatus.InputButtonStatus.Up;
      }
      
      Melee = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton3")) {
        Melee = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton3")) {
        Melee = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton3")) {
        Melee = InputStatus.InputButtonStatus.Up;
      }
      
      Hide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton4")) {
        Hide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton4")) {
        Hide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton4")) {
        Hide = InputStatus.InputButtonStatus.Up;
      }
      
      Free = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton5")) {
        Free = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton5")) {
        Free = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton5")) {
        Free = InputStatus.InputButtonStatus.Up;
      }

      Suicide = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton6")) {
        Suicide = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton6")) {
        Suicide = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton6")) {
        Suicide = InputStatus.InputButtonStatus.Up;
      }
      
      EquipmentButton1 = InputStatus.InputButtonStatus.Free;
      // The analog trigger is reduced to 0 or 1 so it can be compared with the previous value. For
      // example, a raw 0.95 becomes 1, while 0.9 or 0.5 becomes 0.
      float equipmentButton1 = Input.GetAxisRaw("XboxOneLeftTrigger") > TRIGGER_SENSITIVITY ? 1 : 0;
      // Edge detection over two calls: 0 then 1 gives Down, 1 then 1 gives Pressed, 1 then 0 gives
      // Up, and 0 then 0 leaves Free. Exact float equality is reliable here because only 0 and 1
      // are ever assigned.
      if (equipmentButton1 == 1f && _previousLeftTriggerValue == 0f) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Down;
      } else if (equipmentButton1 == 1f && _previousLeftTriggerValue == 1f) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Pressed;
      } else if (equipmentButton1 == 0f && _previousLeftTriggerValue == 1f) {
        EquipmentButton1 = InputStatus.InputButtonStatus.Up;
      }
      // Saved after the comparison so the next call compares against this frame; if this ran
      // before the checks, Down and Up could never occur.
      _previousLeftTriggerValue = equipmentButton1;
      
      EquipmentButton2 = InputStatus.InputButtonStatus.Free;
      // Right trigger, handled the same way as the left, with its own history field.
      float equipmentButton2 = Input.GetAxisRaw("XboxOneRightTrigger") > TRIGGER_SENSITIVITY ? 1 : 0;
      if (equipmentButton2 == 1f && _previousRightTriggerValue == 0f) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Down;
      } else if (equipmentButton2 == 1f && _previousRightTriggerValue == 1f) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Pressed;
      } else if (equipmentButton2 == 0f && _previousRightTriggerValue == 1f) {
        EquipmentButton2 = InputStatus.InputButtonStatus.Up;
      }
      _previousRightTriggerValue = equipmentButton2;
      
      AlternativeFire = InputStatus.InputButtonStatus.Free;
      if (Input.GetButtonDown("XboxOneButton3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Down;
      } else if (Input.GetButton("XboxOneButton3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Pressed;
      } else if (Input.GetButtonUp("XboxOneButton3")) {
        AlternativeFire = InputStatus.InputButtonStatus.Up;
      }
    }

    /// <summary>
    /// Chooses the reading routine from the connected joystick names and sets InputType to Gamepad
    /// or Keyboard to match.
    /// </summary>
    private void SetDelegateProcessInput() {
      string[] joystickNames = Input.GetJoystickNames();
      // Names are checked in the order Unity returns them, and the first name that matches wins.
      // Within one name, Xbox is tested before "Wireless". The Contains checks are case-sensitive,
      // so only the two spellings shown match Xbox. Names that match neither test are skipped.
      foreach (string joystickName in joystickNames) {
        if (joystickName.Contains("Xbox") || joystickName.Contains("XBOX")) {
          _delegateProcessInput = XboxOneControllerProcessInput;
          InputType = InputStatus.InputType.Gamepad;
          return;
        }
    
        if (joystickName.Contains("Wireless")) {
          _delegateProcessInput = Ps4ControllerProcessInput;
          InputType = InputStatus.InputType.Gamepad;
          return;
        }
      }
    
      // Reached when the name list is empty or no name matched; keyboard and mouse becomes the
      // input source.
      _delegateProcessInput = KeyboardProcessInput;
      InputType = InputStatus.InputType.Keyboard;
    }
    
  }
}
