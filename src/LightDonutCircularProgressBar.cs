/*
 * Drives a radial mask on the sprite by turning a 0–100 percentage into a mask angle passed to the
 * shader through a MaterialPropertyBlock. Start prepares the renderer and block and applies the
 * first value. Later changes arrive through the Percentage setter or, when _enableUpdate is set,
 * through a per-frame loop that reapplies only changed values.
 */
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// This script enable to change the progress of the mask of the light donut
    /// </summary>

    [RequireComponent(typeof(SpriteRenderer))]
    public class LightDonutCircularProgressBar : MonoBehaviour
    {
        /// <summary>
        /// Read only in OnEnable, so toggling it takes effect on the next enable.
        /// </summary>
        [SerializeField]
        private bool _enableUpdate;

        [SerializeField]
        [Range(0, 100)]
        private float _percentage = 100;

        private float _angle;

        private SpriteRenderer _lightDonut;
        private MaterialPropertyBlock _newPropertyBlock;
        /// <summary>
        /// Set to -1 in Start so the polling loop treats any valid percentage as changed.
        /// </summary>
        private float _lastValue;
        /// <summary>
        /// Set by OnDisable to end the polling loop, and cleared in OnEnable before a new loop
        /// starts.
        /// </summary>
        private bool _exit;

        [SerializeField]
        [HideInInspector]
        private bool _initialized;

        private void Start()
        {
            _lastValue = -1;
            _lightDonut = GetComponent<SpriteRenderer>();
            if (_newPropertyBlock == null)
            {
                _newPropertyBlock = new MaterialPropertyBlock();
            }
            _initialized = true;
            SetProgressBar();
        }

        private void OnEnable()
        {
            _exit = false;
            if (_enableUpdate)
            {
                StartCoroutine(UpdateCoroutine());
            }
        }

        private void OnDisable()
        {
            _exit = true;
        }

        private IEnumerator UpdateCoroutine()
        {
            while (!_exit)
            {
                if (_initialized && _percentage != _lastValue)
                {
                    SetProgressBar();
                }
                yield return null;
            }
        }

        private void SetProgressBar()
        {
            if (!_initialized) return;
            // For example, 25 gives 360 - 90 = 270, 100 gives 0 and 0 gives 360.
            _angle = 360 - (3.6f * _percentage);
            _lastValue = _percentage;
            _newPropertyBlock.SetFloat("_AngleMask", _angle);
            _newPropertyBlock.SetTexture("_MainTex", _lightDonut.sprite.texture);
            _lightDonut.SetPropertyBlock(_newPropertyBlock);
        }

        private void OnValidate()
        {
            // Reapplies after inspector edits, but SetProgressBar returns early unless
            // _initialized is true.
            if (TryGetComponent(out _lightDonut))
            {
                SetProgressBar();
            }
        }

        public float Percentage
        {
            get
            {
                return _percentage;
            }

            set
            {
                // Values outside 0–100 are dropped rather than clamped, and an unchanged value
                // skips the shader update.
                if (value >= 0 && value <= 100 && value != _percentage)
                {
                    _percentage = value;
                    SetProgressBar();
                }
            }
        }
    }
}
