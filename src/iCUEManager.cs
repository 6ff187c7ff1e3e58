/*
 * Opens an SDK session through iCUEWrapper as a singleton. It performs the handshake, treats a
 * last-error value of 0 as success, requests control, then registers the configured game name.
 * Initialized stays true only if both the handshake and the registration succeed, and OnDestroy
 * releases control only in that case.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class iCUEManager : MonoBehaviour
    {
        public enum iCUEProfiles
        {
            SDKL_StaticWhite,
            SDKL_Crimson,
            SDKL_UnderwaterBlue,
            SDKL_UnderwaterCyan,
            SDKL_EnvDarkBlue,
            SDKL_Poison,
            SDKL_Brimstone,
            SDKL_EnvDarkGreen,
            SDKL_EnvDarkRed,
            SDKL_Corrosive,
            SDKL_EnvDarkGrey,
            SDKL_Sunset,
            SDKL_Neon,
            SDKL_Cobalt,
            SDKL_FirePurple,
            SDKL_Smoke,
            SDKL_Titanium,
            SDKL_TVNoise,
            SDKL_SplashWhite,
            SDKL_SparksWhite,
            SDKL_SparksPurple,
            SDKL_ShockBlue
        }

        public static iCUEManager Instance;

        [SerializeField]
        private string _gameName = "Vesper";

        private bool _initialized;
        public bool Initialized => _initialized;

        private void Awake()
        {
            // Destroy is deferred, so a duplicate returns here before the SDK calls below.
            if (Instance == null) { Instance = this; } else { Destroy(gameObject); return; }

            iCUEWrapper.CgSdkPerformProtocolHandshake();
            var error = iCUEWrapper.CgSdkGetLastError();

            if (error == 0)
            {
                _initialized = true;
            }

            iCUEWrapper.CgSdkRequestControl();

            // The game name is checked only after a successful handshake. A failed lookup clears
            // the flag and releases control at once.
            if (_initialized && !iCUEWrapper.CgSdkSetGame(_gameName))
            {
                _initialized = false;
                iCUEWrapper.CgSdkReleaseControl();
                Debug.Log("No game with name " + _gameName + " found");
                return;
            }
        }

        /// <summary>
        /// Only initialized instances release control, so a destroyed duplicate, which returns
        /// early in Awake, makes no SDK call.
        /// </summary>
        private void OnDestroy()
        {
            if (_initialized)
            {
                iCUEWrapper.CgSdkReleaseControl();
            }
        }
    }
}
