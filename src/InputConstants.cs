/*
 * Maps input names for three device families, keyboard with mouse, PS4 and Xbox One, to string
 * constants, each value being its constant's name in PascalCase, such as PS4_BUTTON_1 giving
 * Ps4Button1; changing a value changes the text any lookup receives, while renaming a constant
 * alone changes nothing at run time.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class InputConstants
    {
        /// <summary>
        /// The keyboard has only a left horizontal and vertical pair, with no right pair, and
        /// twelve numbered buttons.
        /// </summary>
        public const string KEYBOARD_LEFT_HORIZONTAL = "KeyboardLeftHorizontal";
        public const string KEYBOARD_LEFT_VERTICAL = "KeyboardLeftVertical";
        public const string KEYBOARD_BUTTON_1 = "KeyboardButton1";
        public const string KEYBOARD_BUTTON_2 = "KeyboardButton2";
        public const string KEYBOARD_BUTTON_3 = "KeyboardButton3";
        public const string KEYBOARD_BUTTON_4 = "KeyboardButton4";
        public const string KEYBOARD_BUTTON_5 = "KeyboardButton5";
        public const string KEYBOARD_BUTTON_6 = "KeyboardButton6";
        public const string KEYBOARD_BUTTON_7 = "KeyboardButton7";
        public const string KEYBOARD_BUTTON_8 = "KeyboardButton8";
        public const string KEYBOARD_BUTTON_9 = "KeyboardButton9";
        public const string KEYBOARD_BUTTON_10 = "KeyboardButton10";
        public const string KEYBOARD_BUTTON_11 = "KeyboardButton11";
        public const string KEYBOARD_BUTTON_12 = "KeyboardButton12";

        /// <summary>
        /// Mouse buttons carry the Keyboard prefix, so they belong to the keyboard set.
        /// </summary>
        public const string KEYBOARD_MOUSE_LEFT = "KeyboardMouseLeft";
        public const string KEYBOARD_MOUSE_RIGHT = "KeyboardMouseRight";

        /// <summary>
        /// PS4 has left and right axis pairs and nine buttons, with no separate trigger names.
        /// </summary>
        public const string PS4_LEFT_HORIZONTAL = "Ps4LeftHorizontal";
        public const string PS4_LEFT_VERTICAL = "Ps4LeftVertical";
        public const string PS4_RIGHT_HORIZONTAL = "Ps4RightHorizontal";
        public const string PS4_RIGHT_VERTICAL = "Ps4RightVertical";
        /// <summary>
        /// Buttons are numbered 1 to 9; which physical button each number means is not set here.
        /// </summary>
        public const string PS4_BUTTON_1 = "Ps4Button1";
        public const string PS4_BUTTON_2 = "Ps4Button2";
        public const string PS4_BUTTON_3 = "Ps4Button3";
        public const string PS4_BUTTON_4 = "Ps4Button4";
        public const string PS4_BUTTON_5 = "Ps4Button5";
        public const string PS4_BUTTON_6 = "Ps4Button6";
        public const string PS4_BUTTON_7 = "Ps4Button7";
        public const string PS4_BUTTON_8 = "Ps4Button8";
        public const string PS4_BUTTON_9 = "Ps4Button9";

        /// <summary>
        /// Xbox One has left and right axis pairs and eight numbered buttons.
        /// </summary>
        public const string XBOX_ONE_LEFT_HORIZONTAL = "XboxOneLeftHorizontal";
        public const string XBOX_ONE_LEFT_VERTICAL = "XboxOneLeftVertical";
        public const string XBOX_ONE_RIGHT_HORIZONTAL = "XboxOneRightHorizontal";
        public const string XBOX_ONE_RIGHT_VERTICAL = "XboxOneRightVertical";
        public const string XBOX_ONE_BUTTON_1 = "XboxOneButton1";
        public const string XBOX_ONE_BUTTON_2 = "XboxOneButton2";
        public const string XBOX_ONE_BUTTON_3 = "XboxOneButton3";
        public const string XBOX_ONE_BUTTON_4 = "XboxOneButton4";
        public const string XBOX_ONE_BUTTON_5 = "XboxOneButton5";
        public const string XBOX_ONE_BUTTON_6 = "XboxOneButton6";
        public const string XBOX_ONE_BUTTON_7 = "XboxOneButton7";
        public const string XBOX_ONE_BUTTON_8 = "XboxOneButton8";
        /// <summary>
        /// The triggers have names of their own, which the PS4 set lacks.
        /// </summary>
        public const string XBOX_ONE_RIGHT_TRIGGER = "XboxOneRightTrigger";
        public const string XBOX_ONE_LEFT_TRIGGER = "XboxOneLeftTrigger";

    }
}
