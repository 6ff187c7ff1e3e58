/*
 * MonoBehaviour that keeps a UI input controller reference, static thresholds for input strength,
 * repeat time and slider step, and cached button, slider and last-input fields.
 */
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class ProxySwitchInputUI : MonoBehaviour
    {
        [SerializeField]
        private UIInputController _uiInputController;

        private static float MIN_INPUT = 0.3f;
        private static float MIN_TIME_LAST_INPUT = 0.2f;
        private static float MIN_VALUE_SLIDER = 0.1f;

        private Button _button;
        private Slider _slider;
        private float _lastInput;

    }
}
