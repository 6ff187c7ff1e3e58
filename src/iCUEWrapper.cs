/*
 * Declares P/Invoke bindings to the native cgSDK.x64_2019 library, together with the error enum,
 * the LED id enum and the handshake result struct those calls use. The class holds no state and no
 * instance logic, so callers use the static externs directly. The calls cover a protocol
 * handshake, taking and releasing control, naming the game, setting and clearing named states,
 * firing named events (optionally on one LED key), and showing, updating and hiding named progress
 * bars. The library is resolved on the first call, so a missing binary surfaces as
 * DllNotFoundException at that call rather than at load.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class iCUEWrapper : MonoBehaviour
    {
    
        /// <summary>
        /// No CharSet or calling convention is given, so the defaults apply; each bool return is
        /// marshalled as a 4-byte Win32 BOOL, where nonzero means true.
        /// </summary>
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetState(string stateName);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkClearState(string stateName);
        /// <summary>
        /// The key is passed as the enum's underlying int, so the enum numbering must match the
        /// native ids.
        /// </summary>
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetStateWithKey(
            string stateName, iCUEWrapper.CgSdkLedId key);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkClearStateWithKey(
            string stateName, iCUEWrapper.CgSdkLedId key);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkClearAllStates();
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetEvent(string eventName);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetEventWithKey(
            string eventName, iCUEWrapper.CgSdkLedId key);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkClearAllEvents();
        /// <summary>
        /// Show, set value and hide all address a progress bar by the same name.
        /// </summary>
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkShowProgressBar(string progressBarName);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetProgressBarValue(
            string progressBarName, int value);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkHideProgressBar(string progressBarName);
        /// <summary>
        /// The struct is returned by value, and its string fields are marshalled from native memory
        /// into managed strings.
        /// </summary>
        [DllImport("cgSDK.x64_2019")] public static extern iCUEWrapper.CgSdkProtocolDetails
            CgSdkPerformProtocolHandshake();
        /// <summary>
        /// The native int result is read through CgSdkError, so it depends on that enum keeping its
        /// numbering.
        /// </summary>
        [DllImport("cgSDK.x64_2019")] public static extern iCUEWrapper.CgSdkError CgSdkGetLastError();
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkRequestControl();
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkSetGame(string gameName);
        [DllImport("cgSDK.x64_2019")] public static extern bool CgSdkReleaseControl();
        
        /// <summary>
        /// Members count up from CgSdkE_Success = 0 in declaration order, so CgSdkE_ServerNotFound
        /// is 1 and CgSdkE_NotSet is 8; inserting or reordering a member shifts every later value
        /// away from the native codes.
        /// </summary>
        public enum CgSdkError {
            CgSdkE_Success = 0,
            CgSdkE_ServerNotFound,
            CgSdkE_NoControl,
            CgSdkE_ProtocolHandshakeMissing,
            CgSdkE_IncompatibleProtocol,
            CgSdkE_InvalidArguments,
            CgSdkE_GameContextMissing,
            CgSdkE_UnknownName,
            CgSdkE_NotSet
        };
        
        /// <summary>
        /// Ids count up from CgSdkLI_Invalid = 0, so CgSdkLK_Escape is 1 and CgSdkLK_F1 is 2; each
        /// later member is one more than the one before, and the order must stay in step with the
        /// native library.
        /// </summary>
        public enum CgSdkLedId {
            CgSdkLI_Invalid = 0,
            CgSdkLK_Escape,
            CgSdkLK_F1,
            CgSdkLK_F2,
            CgSdkLK_F3,
            CgSdkLK_F4,
            CgSdkLK_F5,
            CgSdkLK_F6,
            CgSdkLK_F7,
            CgSdkLK_F8,
            CgSdkLK_F9,
            CgSdkLK_F10,
            CgSdkLK_F11,
            CgSdkLK_GraveAccentAndTilde,
            CgSdkLK_1,
            CgSdkLK_2,
            CgSdkLK_3,
            CgSdkLK_4,
            CgSdkLK_5,
            CgSdkLK_6,
            CgSdkLK_7,
            CgSdkLK_8,
            CgSdkLK_9,
            CgSdkLK_0,
            CgSdkLK_MinusAndUnderscore,
            CgSdkLK_Tab,
            CgSdkLK_Q,
            CgSdkLK_W,
            CgSdkLK_E,
            CgSdkLK_R,
            CgSdkLK_T,
            CgSdkLK_Y,
            CgSdkLK_U,
            CgSdkLK_I,
            CgSdkLK_O,
            CgSdkLK_P,
            CgSdkLK_BracketLeft,
            CgSdkLK_CapsLock,
            CgSdkLK_A,
            CgSdkLK_S,
            CgSdkLK_D,
            CgSdkLK_F,
            CgSdkLK_G,
            CgSdkLK_H,
            CgSdkLK_J,
            CgSdkLK_K,
            CgSdkLK_L,
            CgSdkLK_SemicolonAndColon,
            CgSdkLK_ApostropheAndDoubleQuote,
            CgSdkLK_LeftShift,
            CgSdkLK_NonUsBackslash,
            CgSdkLK_Z,
            CgSdkLK_X,
            CgSdkLK_C,
            CgSdkLK_V,
            CgSdkLK_B,
            CgSdkLK_N,
            CgSdkLK_M,
            CgSdkLK_CommaAndLessThan,
            CgSdkLK_PeriodAndBiggerThan,
            CgSdkLK_SlashAndQuestionMark,
            CgSdkLK_LeftCtrl,
            CgSdkLK_LeftGui,
            CgSdkLK_LeftAlt,
            CgSdkLK_Lang2,
            CgSdkLK_Space,
            CgSdkLK_Lang1,
            CgSdkLK_International2,
            CgSdkLK_RightAlt,
            CgSdkLK_RightGui,
            CgSdkLK_Application,
            CgSdkLK_LedProgramming,
            CgSdkLK_Brightness,
            /// <summary>
            /// F12 comes after the keys placed here rather than after F11, so the ids do not follow
            /// keyboard order and F12 is not F11 + 1.
            /// </summary>
            CgSdkLK_F12,
            CgSdkLK_PrintScreen,
            CgSdkLK_ScrollLock,
            CgSdkLK_PauseBreak,
            CgSdkLK_Insert,
            CgSdkLK_Home,
            CgSdkLK_PageUp,
            CgSdkLK_BracketRight,
            CgSdkLK_Backslash,
            CgSdkLK_NonUsTilde,
            CgSdkLK_Enter,
            CgSdkLK_International1,
            CgSdkLK_EqualsAndPlus,
            CgSdkLK_International3,
            CgSdkLK_Backspace,
            CgSdkLK_Delete,
            CgSdkLK_End,
            CgSdkLK_PageDown,
            CgSdkLK_RightShift,
            CgSdkLK_RightCtrl,
            CgSdkLK_UpArrow,
            CgSdkLK_LeftArrow,
            CgSdkLK_DownArrow,
            CgSdkLK_RightArrow,
            CgSdkLK_WinLock,
            CgSdkLK_Mute,
            CgSdkLK_Stop,
            CgSdkLK_ScanPreviousTrack,
            CgSdkLK_PlayPause,
            CgSdkLK_ScanNextTrack,
            CgSdkLK_NumLock,
            CgSdkLK_KeypadSlash,
            CgSdkLK_KeypadAsterisk,
            CgSdkLK_KeypadMinus,
            CgSdkLK_KeypadPlus,
            CgSdkLK_KeypadEnter,
            CgSdkLK_Keypad7,
            CgSdkLK_Keypad8,
            CgSdkLK_Keypad9,
            CgSdkLK_KeypadComma,
            CgSdkLK_Keypad4,
            CgSdkLK_Keypad5,
            CgSdkLK_Keypad6,
            CgSdkLK_Keypad1,
            CgSdkLK_Keypad2,
            CgSdkLK_Keypad3,
            CgSdkLK_Keypad0,
            CgSdkLK_KeypadPeriodAndDelete,
            CgSdkLK_G1,
            CgSdkLK_G2,
            CgSdkLK_G3,
            CgSdkLK_G4,
            CgSdkLK_G5,
            CgSdkLK_G6,
            CgSdkLK_G7,
            CgSdkLK_G8,
            CgSdkLK_G9,
            CgSdkLK_G10,
            CgSdkLK_VolumeUp,
            CgSdkLK_VolumeDown,
            CgSdkLK_MR,
            CgSdkLK_M1,
            CgSdkLK_M2,
            CgSdkLK_M3,
            CgSdkLK_G11,
            CgSdkLK_G12,
            CgSdkLK_G13,
            CgSdkLK_G14,
            CgSdkLK_G15,
            CgSdkLK_G16,
            CgSdkLK_G17,
            CgSdkLK_G18,
            CgSdkLK_International5,
            CgSdkLK_International4,
            CgSdkLK_Fn,
            /// <summary>
            /// Members under the other prefixes continue the same single numbering.
            /// </summary>
            CgSdkLM_1,
            CgSdkLM_2,
            CgSdkLM_3,
            CgSdkLM_4,
            CgSdkLH_LeftLogo,
            CgSdkLH_RightLogo,
            CgSdkLK_Logo,
            CgSdkLMM_Zone1,
            CgSdkLMM_Zone2,
            CgSdkLMM_Zone3,
            CgSdkLMM_Zone4,
            CgSdkLMM_Zone5,
            CgSdkLMM_Zone6,
            CgSdkLMM_Zone7,
            CgSdkLMM_Zone8,
            CgSdkLMM_Zone9,
            CgSdkLMM_Zone10,
            CgSdkLMM_Zone11,
            CgSdkLMM_Zone12,
            CgSdkLMM_Zone13,
            CgSdkLMM_Zone14,
            CgSdkLMM_Zone15,
            CgSdkLKLP_Zone1,
            CgSdkLKLP_Zone2,
            CgSdkLKLP_Zone3,
            CgSdkLKLP_Zone4,
            CgSdkLKLP_Zone5,
            CgSdkLKLP_Zone6,
            CgSdkLKLP_Zone7,
            CgSdkLKLP_Zone8,
            CgSdkLKLP_Zone9,
            CgSdkLKLP_Zone10,
            CgSdkLKLP_Zone11,
            CgSdkLKLP_Zone12,
            CgSdkLKLP_Zone13,
            CgSdkLKLP_Zone14,
            CgSdkLKLP_Zone15,
            CgSdkLKLP_Zone16,
            CgSdkLKLP_Zone17,
            CgSdkLKLP_Zone18,
            CgSdkLKLP_Zone19,
            CgSdkLM_5,
            CgSdkLM_6,
            CgSdkLHSS_Zone1,
            CgSdkLHSS_Zone2,
            CgSdkLHSS_Zone3,
            CgSdkLHSS_Zone4,
            CgSdkLHSS_Zone5,
            CgSdkLHSS_Zone6,
            CgSdkLHSS_Zone7,
            CgSdkLHSS_Zone8,
            CgSdkLHSS_Zone9,
            /// <summary>
            /// Last is an alias of the final member, not a new id, so the valid ids run from 1 to
            /// CgSdkLI_Last; ToString on that value may return either name.
            /// </summary>
            CgSdkLI_Last = CgSdkLHSS_Zone9
        };
        
        /// <summary>
        /// Without a StructLayout attribute, a C# struct is laid out sequentially, so these fields
        /// must keep the native struct's order and types.
        /// </summary>
        public struct CgSdkProtocolDetails {
            public string sdkVersion;
            public string serverVersion;
            public int sdkProtocolVersion;
            public int serverProtocolVersion;
            /// <summary>
            /// A bool field in a marshalled struct defaults to a 4-byte Win32 BOOL.
            /// </summary>
            public bool breakingChanges;
        };
      
    }
}
