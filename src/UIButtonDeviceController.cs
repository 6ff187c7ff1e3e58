/*
 * Shows the image and label that fit the input device in use: PlayStation and Xbox have their own
 * sprite and text, and any other device gets the PC pair. The button is set on Awake, again on
 * each OnEnable, and whenever a ChangeInputDevice event arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class that modifies functional buttons depending on the input device
    /// </summary>
    public class UIButtonDeviceController : MonoBehaviour, MMEventListener<UIEvents.ChangeInputDevice>
    {
        [SerializeField] Image _buttonImage;
        [SerializeField] TextMeshProUGUI _buttonText;
        [SerializeField] string _xboxText = "";
        [SerializeField] string _psText = "";
        [SerializeField] string _pcText = "";
        [SerializeField] Sprite _xboxSprite;
        [SerializeField] Sprite _psSprite;
        [SerializeField] Sprite _pcSprite;

        protected virtual void Awake()
        {
            SetButton();
        }

        /// <summary>
        /// Reads the current device from InputDeviceManager.Instance each time, so calling it on
        /// every event keeps the button in step.
        /// </summary>
        void SetButton()
        {
            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS)
            {
                SetupButton(_psSprite, _psText);
            }
            else if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox)
            {
                SetupButton(_xboxSprite, _xboxText);
            }
            else
            {
                SetupButton(_pcSprite, _pcText);
            }
        }

        /// <summary>
        /// Assigns both values as given, so an empty serialized string clears the label.
        /// </summary>
        protected void SetupButton(Sprite sprite, string text)
        {
            _buttonImage.sprite = sprite;
            _buttonText.text = text;
        }

        protected void OnEnable()
        {
            this.MMEventStartListening<UIEvents.ChangeInputDevice>();
            // Refreshes here because device changes that happen while the object is disabled are
            // not received.
            SetButton();
        }

        protected void OnDisable()
        {
            this.MMEventStopListening<UIEvents.ChangeInputDevice>();
        }

        public void OnMMEvent(UIEvents.ChangeInputDevice eventType)
        {
            SetButton();
        }
    }
}
