/*
 * Picks and lays out an on-screen prompt showing which key or gamepad button is bound to an input
 * action, on either a UI Image or a world SpriteRenderer. SetImage first resolves the device,
 * which is either a fixed one or InputDeviceManager's current one. It then asks the manager for
 * the binding name and hands off to a per-device method that sets the sprite, plus the label text
 * for keyboards. Finally it sizes the image and places an optional hold indicator above it.
 * Tutorial instances redraw on enable and poll every frame for device changes, while other
 * instances draw once in Start. During rebinding the icon is hidden and an underscore blinks until
 * UpdateTextAfterBinding redraws it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class ActionButtonImage : MonoBehaviour
    {
        /// <summary>
        /// Selects the lifecycle: when true the prompt is drawn in OnEnable and kept in sync by
        /// CheckInputDevice; when false it is drawn once in Start.
        /// </summary>
        [SerializeField, HideInInspector] private bool _isTutorial;
        /// <summary>
        /// Chooses the UI path (Image plus TextMeshProUGUI, sized in rect units) or the world path
        /// (SpriteRenderer plus TextMeshPro, sized by scale); every sprite and text assignment
        /// below branches on it.
        /// </summary>
        [SerializeField, HideInInspector] private bool _uiElement = true;
        /// <summary>
        /// When true the binding is looked up from UIAction through GetUIKeyBinding; otherwise
        /// Action is looked up through GetKeyBinding.
        /// </summary>
        [SerializeField, HideInInspector] private bool _isUIAction;
        [HideInInspector] public InputStatus.InputActions Action;
        [HideInInspector] public InputStatus.UIInputAction UIAction;

        /// <summary>
        /// Acts as a 0..1 anchor for the world sprite. For a sprite whose own pivot is centred,
        /// (0,0) puts its lower-left corner at the parent origin, (0.5,0.5) centres it, and (1,1)
        /// puts its upper-right corner there.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 _buttonSpriteRendererPivot = Vector2.zero;
        /// <summary>
        /// Anchored position given to the UI label, applied only on the keyboard path, where a
        /// label is shown.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 _uITextOffset = Vector2.zero;
        [SerializeField, HideInInspector] private Vector2 _textOffset = Vector2.zero;

        /// <summary>
        /// UI height in rect units; the width is derived from this height times the chosen sprite's
        /// aspect ratio.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 _defaultUISize = new Vector2(100, 100);
        /// <summary>
        /// Written straight into the SpriteRenderer's localScale, so world bounds, and from them
        /// the label width and hold position, follow from it.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 _defaultSize = new Vector2(2, 2);

        /// <summary>
        /// Extra offset of the hold indicator above the UI image, used unless an entry in
        /// _nonDefaultUIOffsets matches the chosen sprite.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 _holdDefaultUIOffset = Vector2.zero;
        [SerializeField, HideInInspector] private Vector2 _holdDefaultOffset = Vector2.zero;

        /// <summary>
        /// Per-sprite overrides of the hold offset; when several entries match the same sprite, the
        /// last one in the list wins.
        /// </summary>
        [SerializeField, HideInInspector] private List<NonDefaultOffset> _nonDefaultUIOffsets = new List<NonDefaultOffset>();
        [SerializeField, HideInInspector] private List<NonDefaultOffset> _nonDefaultOffsets = new List<NonDefaultOffset>();

        [SerializeField, HideInInspector] private Image _buttonImage;
        [SerializeField, HideInInspector] private SpriteRenderer _buttonSpriteRenderer;
        [SerializeField, HideInInspector] private TMPro.TextMeshProUGUI _buttonUIText;
        [SerializeField, HideInInspector] private TMPro.TextMeshPro _buttonText;

        /// <summary>
        /// When true, the prompt always shows FixedInputDevice's glyphs instead of following
        /// InputDeviceManager's current device.
        /// </summary>
        [HideInInspector] public bool UseFixedInputDevice;
        [HideInInspector] public InputStatus.InputDevice FixedInputDevice;

        /// <summary>
        /// Selects the "Hold" variant of each button sprite that has one, and turns on the hold
        /// indicator that matches the active path.
        /// </summary>
        [SerializeField, HideInInspector] private bool _hold;
        [SerializeField, HideInInspector] private Image _holdImage;
        [SerializeField, HideInInspector] private SpriteRenderer _holdSpriteRenderer;

        /// <summary>
        /// Keyboard keys use one of three blank key sprites, chosen by label length, with the key
        /// name drawn over them as text.
        /// </summary>
        [Header("Keyboard")]
        [SerializeField] private Sprite _keyboardLittle;
        [SerializeField] private Sprite _keyboardLittleHold;
        [SerializeField] private Sprite _keyboardMid;
        [SerializeField] private Sprite _keyboardMidHold;
        [SerializeField] private Sprite _keyboardLarge;
        [SerializeField] private Sprite _keyboardLargeHold;

        /// <summary>
        /// Mouse bindings get a sprite only and no label text.
        /// </summary>
        [SerializeField] private Sprite _mouseLeft;
        [SerializeField] private Sprite _mouseMid;
        [SerializeField] private Sprite _mouseRight;
        [SerializeField] private Sprite _mouseGeneric;
        [SerializeField] private Sprite _mousePoint;

        [Header("Xbox")]
        [SerializeField] private Sprite _xboxA;
        [SerializeField] private Sprite _xboxAHold;
        [SerializeField] private Sprite _xboxB;
        [SerializeField] private Sprite _xboxBHold;
        [SerializeField] private Sprite _xboxX;
        [SerializeField] private Sprite _xboxXHold;
        [SerializeField] private Sprite _xboxY;
        [SerializeField] private Sprite _xboxYHold;

        [SerializeField] private Sprite _xboxRStick;
        [SerializeField] private Sprite _xboxLStick;

        [SerializeField] private Sprite _xboxLB;
        [SerializeField] private Sprite _xboxLBHold;
        [SerializeField] private Sprite _xboxRB;
        [SerializeField] private Sprite _xboxRBHold;
        [SerializeField] private Sprite _xboxLT;
        [SerializeField] private Sprite _xboxLTHold;
        [SerializeField] private Sprite _xboxRT;
        [SerializeField] private Sprite _xboxRTHold;

        [SerializeField] private Sprite _xboxL3;
        [SerializeField] private Sprite _xboxL3Hold;
        [SerializeField] private Sprite _xboxR3;
        [SerializeField] private Sprite _xboxR3Hold;

        [SerializeField] private Sprite _xboxStart;
        [SerializeField] private Sprite _xboxStartHold;

        [Header("Play station")]
        [SerializeField] private Sprite _psX;
        [SerializeField] private Sprite _psXHold;
        [SerializeField] private Sprite _psO;
        [SerializeField] private Sprite _psOHold;
        [SerializeField] private Sprite _psS;
        [SerializeField] private Sprite _psSHold;
        [SerializeField] private Sprite _psT;
        [SerializeField] private Sprite _psTHold;

        [SerializeField] private Sprite _psLStick;
        [SerializeField] private Sprite _psRStick;

        [SerializeField] private Sprite _psL1;
        [SerializeField] private Sprite _psL1Hold;
        [SerializeField] private Sprite _psR1;
        [SerializeField] private Sprite _psR1Hold;
        [SerializeField] private Sprite _psL2;
        [SerializeField] private Sprite _psL2Hold;
        [SerializeField] private Sprite _psR2;
        [SerializeField] private Sprite _psR2Hold;

        [SerializeField] private Sprite _psL3;
        [SerializeField] private Sprite _psL3Hold;
        [SerializeField] private Sprite _psR3;
        [SerializeField] private Sprite _psR3Hold;

        [SerializeField] private Sprite _psStart;
        [SerializeField] private Sprite _psStartHold;

        /// <summary>
        /// Starts as the name returned by InputDeviceManager; on the keyboard path it is replaced
        /// by the lowercased display name of the bound control.
        /// </summary>
        private string _buttonName;
        /// <summary>
        /// Height of the drawn button, used to lift the hold indicator just above it.
        /// </summary>
        private float _imageHeight;
        private bool _isMouse;
        private UnityEngine.InputSystem.InputBinding _inputBinding;
        /// <summary>
        /// Device the prompt was last drawn for; CheckInputDevice compares it with the manager's
        /// device to detect a change.
        /// </summary>
        private InputStatus.InputDevice _currentInputDevice;
        private UnityEngine.InputSystem.InputControl _inputControl;
        /// <summary>
        /// Loop condition of CheckInputDevice; clearing it ends the polling loop.
        /// </summary>
        private bool _continueUpdate;
        /// <summary>
        /// Hold offset for the current draw: reset to the path's default in SetImage, then possibly
        /// replaced by a per-sprite override.
        /// </summary>
        private Vector2 _actualHoldOffsetPosition;

        private void Start()
        {
            if (!_isTutorial)
                SetImage();
        }

        /// <summary>
        /// Tutorial prompts redraw each time they are enabled, so a device change while hidden
        /// shows up as soon as they reappear.
        /// </summary>
        private void OnEnable()
        {
            if (_isTutorial)
            {
                SetImage();
                _continueUpdate = true;
                StartCoroutine(CheckInputDevice());
            }
        }

        /// <summary>
        /// Disabling only the component does not stop its coroutines in Unity, so this flag is what
        /// makes the polling loop exit in that case.
        /// </summary>
        private void OnDisable()
        {
            _continueUpdate = false;
        }

        /// <summary>
        /// Runs once per frame. Because SetImage stores the device it drew for, a device switch
        /// causes a single redraw rather than one every frame.
        /// </summary>
        private IEnumerator CheckInputDevice()
        {
            while (_continueUpdate)
            {
                if (_currentInputDevice != InputDeviceManager.Instance.CurrentInputDevice)
                    SetImage();
                yield return null;
            }
        }

        /// <summary>
        /// Rebuilds the whole prompt. It resolves the device, looks up the binding, dispatches to a
        /// per-device sprite picker, then sizes the image and positions the hold indicator. It is
        /// also called again after a rebind through UpdateTextAfterBinding.
        /// </summary>
        public void SetImage()
        {
            if (UseFixedInputDevice)
            {
                _currentInputDevice = FixedInputDevice;
            }
            else
            {
                _currentInputDevice = InputDeviceManager.Instance.CurrentInputDevice;
            }
            
            // Only the renderer of the active path is enabled, and the hold offset is reset to
            // that path's default before any per-sprite override is applied.
            if (_uiElement)
            {
                _buttonImage.enabled = true;
                _buttonSpriteRenderer.enabled = false;
                _actualHoldOffsetPosition = _holdDefaultUIOffset;
            }
            else
            {
                _buttonImage.enabled = false;
                _buttonSpriteRenderer.enabled = true;
                _actualHoldOffsetPosition = _holdDefaultOffset;
            }
            
            if (!_isUIAction)
            {
                _buttonName = InputDeviceManager.Instance.GetKeyBinding(Action, _currentInputDevice, out _inputBinding, out _isMouse);
            }
            else
            {
                _buttonName = InputDeviceManager.Instance.GetUIKeyBinding(UIAction, _currentInputDevice, out _inputBinding, out _isMouse);
            }
            
            // Both labels are cleared first, so a keyboard label from an earlier draw does not
            // stay over a gamepad glyph; only the keyboard path writes new text.
            _buttonText.text = "";
            _buttonUIText.text = "";
            // With no binding name, the prompt shows "ERR" on the active label and returns before
            // sizing, so whatever sprite was set before stays in place.
            if (string.IsNullOrEmpty(_buttonName))
            {
                if (_uiElement)
                    _buttonUIText.text = "ERR";
                else
                    _buttonText.text = "ERR";
                return;
            }

            // Each condition pairs an unfixed check against the manager's device with a fixed
            // check against FixedInputDevice, since && binds tighter than ||. Generic gamepads
            // reuse the Xbox picker. When no branch matches, the sprite is left as it was.
            if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Keyboard ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.Keyboard)
            {
                SetKeyboardImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Xbox ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.Xbox)
            {
                SetXboxImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.PS ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.PS)
            {
                SetPlayStationImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Switch ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.Switch)
            {
                SetSwitchImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.SwitchPro ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.SwitchPro)
            {
                SetSwitchProImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Stadia ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.Stadia)
            {
                SetStadiaImage();
            }

            else if (!UseFixedInputDevice && InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Gamepad ||
                UseFixedInputDevice && FixedInputDevice == InputStatus.InputDevice.Gamepad)
            {
                SetXboxImage();
            }

            // UI sizing keeps the sprite's aspect ratio at the configured height. For example,
            // _defaultUISize (100,100) with a 200×100 sprite gives a sizeDelta of (200,100), and
            // the label width becomes 90% of 200, which is 180.
            if (_uiElement)
            {
                _buttonImage.rectTransform.sizeDelta = new Vector2(_defaultUISize.x * (_buttonImage.sprite.rect.width / _buttonImage.sprite.rect.height), _defaultUISize.y);
                _imageHeight = _buttonImage.rectTransform.rect.height;
                _buttonUIText.rectTransform.sizeDelta = new Vector2(_buttonImage.rectTransform.sizeDelta.x * 0.9f, _buttonUIText.rectTransform.sizeDelta.y);
                // Only the UI hold image can show on this path; the world hold renderer is forced
                // off.
                _holdImage.enabled = _hold;
                _holdSpriteRenderer.enabled = false;
                // The sprite was chosen earlier in this call, so offsets are matched against the
                // glyph actually being shown.
                foreach (var v in _nonDefaultUIOffsets)
                {
                    if (_buttonImage.sprite.Equals(v.Sprite))
                        _actualHoldOffsetPosition = v.Offset;
                }
                // The hold image sits one button-height above the button's local position, plus
                // the chosen offset.
                _holdImage.transform.localPosition = _buttonImage.transform.localPosition + Vector3.up * _imageHeight + (Vector3)_actualHoldOffsetPosition;
            }
            else
            {
                // Scale is set before bounds are read, because the renderer's bounds, and so the
                // position, height and label width below, depend on it.
                _buttonSpriteRenderer.transform.localScale = new Vector2(_defaultSize.x, _defaultSize.y);
                
                // Each axis is shifted by size×(1−2×pivot)/2. For example, bounds (2,1) with pivot
                // (0,0) give a position of (1,0.5), while pivot (0.5,0.5) gives (0,0).
                _buttonSpriteRenderer.transform.localPosition = 
                    new Vector2
                    (
                        _buttonSpriteRenderer.bounds.size.x * (1 - _buttonSpriteRendererPivot.x * 2) / 2,
                        _buttonSpriteRenderer.bounds.size.y * (1 - _buttonSpriteRendererPivot.y * 2) / 2
                    );
                
                _imageHeight = _buttonSpriteRenderer.bounds.size.y;
                // Dividing by the renderer's scale turns the world width back into the sprite's
                // unscaled width before taking 90%. For example, bounds width 4 at scale 2 gives
                // 2×0.9, which is 1.8.
                _buttonText.rectTransform.sizeDelta = new Vector2(_buttonSpriteRenderer.bounds.size.x / _buttonSpriteRenderer.transform.localScale.x * 0.9f, _buttonText.rectTransform.sizeDelta.y);
                _holdImage.enabled = false;
                _holdSpriteRenderer.enabled = _hold;
                foreach (var v in _nonDefaultOffsets)
                {
                    if (_buttonSpriteRenderer.sprite.Equals(v.Sprite))
                        _actualHoldOffsetPosition = v.Offset;
                }
                _holdSpriteRenderer.transform.localPosition = _buttonSpriteRenderer.transform.localPosition + Vector3.up * _imageHeight + (Vector3)_actualHoldOffsetPosition;
            }
        }

        /// <summary>
        /// Finds the bound control on the current Mouse or Keyboard device through the binding's
        /// effectivePath, so rebinding overrides are honoured. Its display name is preferred; when
        /// the control or its name is missing, the binding's own display string is used instead.
        /// </summary>
        private void SetKeyboardImage()
        {
            if (_isMouse)
                _inputControl = UnityEngine.InputSystem.InputControlPath.TryFindControl(UnityEngine.InputSystem.Mouse.current, _inputBinding.effectivePath);
            else
                _inputControl = UnityEngine.InputSystem.InputControlPath.TryFindControl(UnityEngine.InputSystem.Keyboard.current, _inputBinding.effectivePath);

            if (_inputControl is not null && !string.IsNullOrEmpty(_inputControl.displayName))
                _buttonName = _inputControl.displayName.ToLower();
            else
                _buttonName = _inputBinding.ToDisplayString().ToLower();

            // Every pair of spaces in the name becomes one space before the name is matched or
            // measured.
            _buttonName = _buttonName.Replace("  ", " ");

            // Mouse names are matched as exact lowercased strings; anything unrecognised gets the
            // generic mouse sprite. The early return means mouse prompts never get label text or a
            // hold variant.
            if (_isMouse)
            {
                if (_buttonName.Equals("left button"))
                {
                    if (_uiElement) _buttonImage.sprite = _mouseLeft;
                    else _buttonSpriteRenderer.sprite = _mouseLeft;
                }
                else if (_buttonName.Equals("right button"))
                {
                    if (_uiElement) _buttonImage.sprite = _mouseRight;
                    else _buttonSpriteRenderer.sprite = _mouseRight;
                }
                else if (_buttonName.Equals("middle button"))
                {
                    if (_uiElement) _buttonImage.sprite = _mouseMid;
                    else _buttonSpriteRenderer.sprite = _mouseMid;
                }
                else if (_buttonName.Equals("position"))
                {
                    if (_uiElement) _buttonImage.sprite = _mousePoint;
                    else _buttonSpriteRenderer.sprite = _mousePoint;
                }
                else
                {
                    if (_uiElement) _buttonImage.sprite = _mouseGeneric;
                    else _buttonSpriteRenderer.sprite = _mouseGeneric;
                }
                
                return;
            }
            
            // The key width is chosen by the length of the final label. For example, "e" (1
            // character) gets the little key, "space" (5) the mid key, and "left shift" (10) the
            // large key.
            if (_buttonName.Length <= 4)
            {
                if (_uiElement)
                {
                    _buttonImage.sprite = !_hold ? _keyboardLittle : _keyboardLittleHold;
                    _buttonUIText.text = _buttonName;
                    // Resetting the anchored position on every draw keeps the label at the
                    // configured offset whichever key sprite was chosen.
                    _buttonUIText.rectTransform.anchoredPosition = _uITextOffset;
                }
                else
                {
                    _buttonSpriteRenderer.sprite = !_hold ? _keyboardLittle : _keyboardLittleHold;
                    _buttonText.text = _buttonName;
                    _buttonText.transform.localPosition = _textOffset;
                }
            }
            else if (_buttonName.Length <= 7)
            {
                if (_uiElement)
                {
                    _buttonImage.sprite = !_hold ? _keyboardMid : _keyboardMidHold;
                    _buttonUIText.text = _buttonName;
                    _buttonUIText.rectTransform.anchoredPosition = _uITextOffset;
                }
                else
                {
                    _buttonSpriteRenderer.sprite = !_hold ? _keyboardMid : _keyboardMidHold;
                    _buttonText.text = _buttonName;
                    _buttonText.transform.localPosition = _textOffset;
                }
            }
            else
            {
                if (_uiElement)
                {
                    _buttonImage.sprite = !_hold ? _keyboardLarge : _keyboardLargeHold;
                    _buttonUIText.text = _buttonName;
                    _buttonUIText.rectTransform.anchoredPosition = _uITextOffset;
                }
                else
                {
                    _buttonSpriteRenderer.sprite = !_hold ? _keyboardLarge : _keyboardLargeHold;
                    _buttonText.text = _buttonName;
                    _buttonText.transform.localPosition = _textOffset;
                }
            }
        }

        /// <summary>
        /// Maps the lowercased binding name to an Xbox glyph; no label text is set. The stick
        /// sprites have no hold variant, so they ignore _hold. A name not listed here leaves the
        /// previously assigned sprite.
        /// </summary>
        private void SetXboxImage()
        {
            // The press names are tested before the bare stick names; the comparisons are exact,
            // so this order does not change the outcome.
            if (_buttonName.ToLower().Equals("leftstickpress"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxL3 : _xboxL3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxL3 : _xboxL3Hold;
            }
            else if (_buttonName.ToLower().Equals("rightstickpress"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxR3 : _xboxR3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxR3 : _xboxR3Hold;
            }
            else if (_buttonName.ToLower().Equals("leftstick"))
            {
                if (_uiElement) _buttonImage.sprite = _xboxLStick;
                else _buttonSpriteRenderer.sprite = _xboxLStick;
            }
            else if (_buttonName.ToLower().Equals("rightstick"))
            {
                if (_uiElement) _buttonImage.sprite = _xboxRStick;
                else _buttonSpriteRenderer.sprite = _xboxRStick;
            }
            else if (_buttonName.ToLower().Equals("buttonsouth"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxA : _xboxAHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxA : _xboxAHold;
            }
            else if (_buttonName.ToLower().Equals("buttonnorth"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxY : _xboxYHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxY : _xboxYHold;
            }
            else if (_buttonName.ToLower().Equals("buttonwest"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxX : _xboxXHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxX : _xboxXHold;
            }
            else if (_buttonName.ToLower().Equals("buttoneast"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxB : _xboxBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxB : _xboxBHold;
            }
            else if (_buttonName.ToLower().Equals("leftshoulder"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxLB : _xboxLBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxLB : _xboxLBHold;
            }
            else if (_buttonName.ToLower().Equals("rightshoulder"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxRB : _xboxRBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxRB : _xboxRBHold;
            }
            else if (_buttonName.ToLower().Equals("lefttrigger") || _buttonName.ToLower().Equals("lefttriggerbutton"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxLT : _xboxLTHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxLT : _xboxLTHold;
            }
            else if (_buttonName.ToLower().Equals("righttrigger") || _buttonName.ToLower().Equals("righttriggerbutton"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxRT : _xboxRTHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxRT : _xboxRTHold;
            }
            else if (_buttonName.ToLower().Equals("start"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxStart : _xboxStartHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxStart : _xboxStartHold;
            }
        }

        /// <summary>
        /// Uses the same control names as the Xbox picker but assigns the _ps sprites. As there,
        /// sticks have no hold variant, and unmatched names keep the previous sprite.
        /// </summary>
        private void SetPlayStationImage()
        {
            if (_buttonName.ToLower().Equals("leftstickpress"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psL3 : _psL3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psL3 : _psL3Hold;
            }
            else if (_buttonName.ToLower().Equals("rightstickpress"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psR3 : _psR3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psR3 : _psR3Hold;
            }
            else if(_buttonName.ToLower().Equals("leftstick"))
            {
                if (_uiElement) _buttonImage.sprite = _psLStick;
                else _buttonSpriteRenderer.sprite = _psLStick;
            }
            else if (_buttonName.ToLower().Equals("rightstick"))
            {
                if (_uiElement) _buttonImage.sprite = _psRStick;
                else _buttonSpriteRenderer.sprite = _psRStick;
            }
            else if (_buttonName.ToLower().Equals("buttonsouth"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psX : _psXHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psX : _psXHold;
            }
            else if (_buttonName.ToLower().Equals("buttonnorth"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psT : _psTHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psT : _psTHold;
            }
            else if (_buttonName.ToLower().Equals("buttonwest"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psS : _psSHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psS : _psSHold;
            }
            else if (_buttonName.ToLower().Equals("buttoneast"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psO : _psOHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psO : _psOHold;
            }
            else if (_buttonName.ToLower().Equals("leftshoulder"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psL1 : _psL1Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psL1 : _psL1Hold;
            }
            else if (_buttonName.ToLower().Equals("rightshoulder"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psR1 : _psR1Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psR1 : _psR1Hold;
            }
            else if (_buttonName.ToLower().Equals("lefttrigger") || _buttonName.ToLower().Equals("lefttriggerbutton"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psL2 : _psL2Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psL2 : _psL2Hold;
            }
            else if (_buttonName.ToLower().Equals("righttrigger") || _buttonName.ToLower().Equals("righttriggerbutton"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psR2 : _psR2Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psR2 : _psR2Hold;
            }
            else if (_buttonName.ToLower().Equals("start"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _psStart : _psStartHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _psStart : _psStartHold;
            }
        }

        private void SetSwitchImage()
        {
        }

        private void SetSwitchProImage()
        {
        }

        /// <summary>
        /// Matches the raw names reported for this controller and draws them with the Xbox sprites,
        /// so no separate art is needed for it.
        /// </summary>
        private void SetStadiaImage()
        {
            if (_buttonName.ToLower().Equals("button14"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxL3 : _xboxL3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxL3 : _xboxL3Hold;
            }
            else if (_buttonName.ToLower().Equals("button15"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxR3 : _xboxR3Hold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxR3 : _xboxR3Hold;
            }
            else if (_buttonName.ToLower().Equals("stick"))
            {
                if (_uiElement) _buttonImage.sprite = _xboxLStick;
                else _buttonSpriteRenderer.sprite = _xboxLStick;
            }
            else if (_buttonName.ToLower().Equals("rstick"))
            {
                if (_uiElement) _buttonImage.sprite = _xboxRStick;
                else _buttonSpriteRenderer.sprite = _xboxRStick;
            }
            else if (_buttonName.ToLower().Equals("trigger")) // BUTTON SOUTH
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxA : _xboxAHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxA : _xboxAHold;
            }
            else if (_buttonName.ToLower().Equals("button5")) // BUTTON NORTH
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxY : _xboxYHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxY : _xboxYHold;
            }
            else if (_buttonName.ToLower().Equals("button4")) // BUTTON WEST
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxX : _xboxXHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxX : _xboxXHold;
            }
            else if (_buttonName.ToLower().Equals("button2")) // BUTTON EAST
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxB : _xboxBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxB : _xboxBHold;
            }
            else if (_buttonName.ToLower().Equals("button7"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxLB : _xboxLBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxLB : _xboxLBHold;
            }
            else if (_buttonName.ToLower().Equals("button8"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxRB : _xboxRBHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxRB : _xboxRBHold;
            }
            else if (_buttonName.ToLower().Equals("button20"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxLT : _xboxLTHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxLT : _xboxLTHold;
            }
            else if (_buttonName.ToLower().Equals("button19"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxRT : _xboxRTHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxRT : _xboxRTHold;
            }
            else if (_buttonName.ToLower().Equals("button12"))
            {
                if (_uiElement) _buttonImage.sprite = !_hold ? _xboxStart : _xboxStartHold;
                else _buttonSpriteRenderer.sprite = !_hold ? _xboxStart : _xboxStartHold;
            }
        }

        /// <summary>
        /// Enters rebinding display: all coroutines stop, including a tutorial's CheckInputDevice
        /// loop, which does not resume until OnEnable runs again. Both UI images are hidden while
        /// the blink runs. Only the UI Image and hold image are switched off here.
        /// </summary>
        public void StartBindingCoroutine()
        {
            StopAllCoroutines();
            _buttonImage.enabled = false;
            _holdImage.enabled = false;
            StartCoroutine(BindingCoroutine());
        }

        /// <summary>
        /// Ends the blink and redraws; SetImage turns the button image back on for UI elements and
        /// applies the new binding's sprite and text.
        /// </summary>
        public void UpdateTextAfterBinding()
        {
            StopAllCoroutines();
            SetImage();
        }

        /// <summary>
        /// Blinks an underscore on the UI label with a one-second cycle (half shown, half blank)
        /// until StopAllCoroutines ends it. Each write checks the label for null.
        /// </summary>
        private IEnumerator BindingCoroutine()
        {
            while (true)
            {
                if (_buttonUIText != null)
                    _buttonUIText.SetText("_");
                yield return new WaitForSeconds(0.5f);
                if (_buttonUIText != null)
                    _buttonUIText.SetText("");
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Serializable so the offset lists can be stored on the component and filled in the
        /// editor.
        /// </summary>
        [System.Serializable]
        private struct NonDefaultOffset
        {
            public Sprite Sprite;
            public Vector2 Offset;

            private NonDefaultOffset(Sprite sprite, Vector2 offset)
            {
                Sprite = sprite;
                Offset = offset;
            }
        }
    }
}
