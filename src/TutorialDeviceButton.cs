/*
 * Swaps a tutorial prompt's image and text to match the current input device reported by
 * InputDeviceManager. The prompt is set in Start and on enable, and again whenever a
 * ChangeInputDevice UI event arrives while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class TutorialDeviceButton : MonoBehaviour, MoreMountains.Tools.MMEventListener<UIEvents.ChangeInputDevice>
    {
        [SerializeField] Image _tutorialImage = null;
        [SerializeField] TextMeshProUGUI _tutorialText = null;
        [SerializeField] Sprite _keyboardImage = null;
        [SerializeField] string _keyboardText = null;
        [SerializeField] Sprite _xboxImage = null;
        [SerializeField] string XboxText = null;
        [SerializeField] Sprite _ps4Image = null;
        [SerializeField] string _ps4Text = null;
        void Start()
        {
            SetTutorialButton();
        }

        /// <summary>
        /// PS and Xbox each have their own sprite and text. Any other device value falls back to
        /// the keyboard pair.
        /// </summary>
        void SetTutorialButton()
        {
            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS)
            {
                _tutorialImage.sprite = _ps4Image;
                _tutorialText.text = _ps4Text;
            }
            else if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox)
            {
                _tutorialImage.sprite = _xboxImage;
                _tutorialText.text = XboxText;
            }
            else
            {
                _tutorialImage.sprite = _keyboardImage;
                _tutorialText.text = _keyboardText;
            }
        }

        #region Listener
        void OnEnable()
        {
            this.MMEventStartListening<UIEvents.ChangeInputDevice>();
            // Refreshing here as well as in Start covers a device change made while the object was
            // disabled and not listening.
            SetTutorialButton();
        }
        void OnDisable()
        {
            this.MMEventStopListening<UIEvents.ChangeInputDevice>();
        }
        public void OnMMEvent(UIEvents.ChangeInputDevice eventType)
        {
            SetTutorialButton();
        }
        #endregion
    }
}
