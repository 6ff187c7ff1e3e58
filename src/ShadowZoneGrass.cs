/*
 * Sends the player character's position, hunted state, light state and smoothed speed to grass
 * shader properties every frame. These go to one shadow-zone material and a list of sway
 * materials. The event handlers maintain the shared state: an observation marks the player hunted,
 * a light event sets _sevenUnderLight, and a reset clears the cached character so that Update
 * fetches it again from the level manager. On quit, every property is written back to a neutral
 * value.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class ShadowZoneGrass : MonoBehaviour, MMEventListener<GameEvents.CharacterObservationEvent>, MMEventListener<GameEvents.ResetElements>, MMEventListener<GameEvents.SevenUnderLight>
    {
        private const string _SZ_SEVEN_POSITION = "_SevenPosition";
        private const string _SZ_NOT_HUNTED = "_NotHunted";
        private const string _SZ_SEVEN_UNDER_LIGHT = "_SevenUnderLight";
        private const string _GS_SEVEN_POSITION_NOW = "_SevenPositionNow";
        private const string _GS_SEVEN_VELOCITY = "_SevenVelocity";

        [SerializeField]
        private Material _grassShadowZoneMaterial = null;
        [SerializeField]
        private List<Material> _grassSwayMaterials = null;

        /// <summary>
        /// Frame number of the last observation. The hunted state lapses once more than two frames
        /// pass without a new one.
        /// </summary>
        private int _lastFrameSevenObserved = 0;
        private bool _sevenHunted = false;
        private bool _sevenUnderLight = false;

        /// <summary>
        /// Largest change in _sevenSpeed allowed per frame, which smooths the speed sent to the
        /// sway shaders.
        /// </summary>
        private float _SEVEN_MAX_ACCELERATION = 0.1f;

        private Character _seven = null;
        private Vector3 _sevenLastPosition = new Vector3();
        private float _sevenSpeed = 0;
        private float _sevenAcceleration = 0;

        private void Start()
        {
            _seven = null;
            _sevenSpeed = 0;
        }

        // Update is called once per frame
        void Update()
        {
            if (_seven == null && LevelManager.Instance.PlayerInstance != null)
            {
                _seven = LevelManager.Instance.PlayerInstance.GetComponent<Character>();
            }

            // Example: if the player was last observed at frame 100, the flag holds through frame
            // 102 and clears at 103, so observers must report almost every frame.
            if (_sevenHunted && (Time.frameCount - _lastFrameSevenObserved > 2))
            {
                _sevenHunted = false;
            }

            // The position sent is the character's transform position plus half its collider
            // height. The hunted value is inverted, so 1 means not hunted.
            if (_seven != null)
            {
                // Seven position
                _grassShadowZoneMaterial.SetVector(_SZ_SEVEN_POSITION, _seven.transform.position + Vector3.up * _seven.GetCharacterCollider().bounds.size.y / 2);
                _grassShadowZoneMaterial.SetInt(_SZ_NOT_HUNTED, _sevenHunted ? 0 : 1);
                _grassShadowZoneMaterial.SetInt(_SZ_SEVEN_UNDER_LIGHT, _sevenUnderLight ? 1 : 0);

                // Seven movement
                if (Time.deltaTime != 0)
                {
                    // Acceleration is the measured speed minus the current speed. Measured speed
                    // is the distance between collider centres divided by frame time, and the
                    // zero-delta check above avoids dividing by zero.
                    _sevenAcceleration = Vector3.Distance(_sevenLastPosition, _seven.GetCharacterCollider().bounds.center) / Time.deltaTime - _sevenSpeed;
                    // The step is clamped to plus or minus 0.1 per frame. Example: with speed 0
                    // and a measured speed of 5, the result is 0.1, then 0.2, and reaches 5 only
                    // after 50 frames. A large jump measured from a stale last position also moves
                    // the speed by at most 0.1.
                    _sevenSpeed += Mathf.Sign(_sevenAcceleration) * Mathf.Clamp(Mathf.Abs(_sevenAcceleration), 0, _SEVEN_MAX_ACCELERATION);

                    foreach (Material material in _grassSwayMaterials)
                    {
                        material.SetVector(_GS_SEVEN_POSITION_NOW, _seven.GetCharacterCollider().bounds.center);
                        material.SetFloat(_GS_SEVEN_VELOCITY, _sevenSpeed);
                    }
                }
                // Updated even on zero-delta frames, so the next measurement spans a single frame.
                _sevenLastPosition = _seven.GetCharacterCollider().bounds.center;
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.CharacterObservationEvent>();
            this.MMEventStartListening<GameEvents.ResetElements>();
            this.MMEventStartListening<GameEvents.SevenUnderLight>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.CharacterObservationEvent>();
            this.MMEventStopListening<GameEvents.ResetElements>();
            this.MMEventStopListening<GameEvents.SevenUnderLight>();
        }

        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            // Only observations of the current player's UUID, made by an observer that is on
            // camera, count.
            if (eventType.ObservedUUID.Equals(LevelManager.Instance.PlayerInstance.GetComponent<UUID>().ID) && eventType.ObserverOnCamera)
            {
                _lastFrameSevenObserved = Time.frameCount;
                _sevenHunted = true;
            }
        }

        public void OnMMEvent(GameEvents.ResetElements eventType)
        {
            // Dropping the cache makes Update look the character up again on the next frame.
            _seven = null;
        }

        public void OnMMEvent(GameEvents.SevenUnderLight eventType)
        {
            _sevenUnderLight = eventType.IsUnderLight;
        }

        private void OnApplicationQuit()
        {
            // Resets the materials so their shared values do not keep the last frame's player data
            // after play stops.
            _grassShadowZoneMaterial.SetVector(_SZ_SEVEN_POSITION, Vector2.zero);
            _grassShadowZoneMaterial.SetInt(_SZ_NOT_HUNTED, 1);
            _grassShadowZoneMaterial.SetInt(_SZ_SEVEN_UNDER_LIGHT, 0);

            foreach (Material material in _grassSwayMaterials)
            {
                material.SetVector(_GS_SEVEN_POSITION_NOW, Vector2.zero);
                material.SetFloat(_GS_SEVEN_VELOCITY, 0);
            }
        }
    }
}
