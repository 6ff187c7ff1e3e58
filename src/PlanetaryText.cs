/*
 * Animates a TextMeshPro label by revealing its authored text one character at a time. Each new
 * character first flickers through random glyphs, and the text is later erased from the end in the
 * same way. Awake stores the label's text and blanks it. Update then runs a loop of shown,
 * removing, empty pause and building, and swaps between font A and font B at every empty pause.
 * Enable and Disable steer that loop from outside, and building and removing share one coroutine
 * handle so only one animation edits the text at a time.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class PlanetaryText : MonoBehaviour
    {
        /// <summary>
        /// Phases of the Update loop. Awake sets Loaded and Start replaces it. NotLoaded marks an
        /// instance whose Awake has not run, and Enable and an instant Disable do nothing to such
        /// an instance.
        /// </summary>
        private enum State
        {
            TextShowed,
            Removing,
            Building,
            TextNotShowed,
            Disable,
            NotLoaded,
            Loaded
        }

        private TextMeshProUGUI _textGUI;

        /// <summary>
        /// Pool of glyphs drawn at random for the scrambled character shown before each real
        /// character is placed or removed.
        /// </summary>
        private string _chars = "$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&";
        [Space]
        [SerializeField]
        private float _timePerCharBuilding = 0.014f;
        [SerializeField]
        private float _timePerRandomCharOnScreenBuilding = 0.07f;
        [SerializeField]
        private float _timePerCharRemoving = 0.014f;
        [SerializeField]
        private float _timePerRandomCharOnScreenRemoving = 0.07f;

        [SerializeField]
        private bool _enableOnStart;
        [SerializeField]
        private float _fontASize = 40;
        [SerializeField]
        private float _fontBSize = 40;
        [SerializeField]
        private float _fontATime = 5.0f;        
        [SerializeField]
        private float _fontBTime = 10.0f;
        [SerializeField]
        private float _emptyTextTime = 0.1f;

        
        [Space]
        [SerializeField]
        private TMP_FontAsset _fontA;
        [SerializeField]
        private TMP_FontAsset _fontB;

        [SerializeField]
        [HideInInspector]
        private State _state = State.NotLoaded;

        /// <summary>
        /// _originalText is the target captured in Awake. _actualText is what the coroutines have
        /// written so far: a prefix of the target, except that its last character may be scrambled.
        /// </summary>
        private string _originalText;
        private string _actualText;        
        private float _timerFont;
        private Coroutine _buildRemoveCoroutine;
        private bool _isFontA;
        /// <summary>
        /// The coroutines clear these flags when they finish, and Update polls them to leave the
        /// Building and Removing phases.
        /// </summary>
        private bool _isBuilding;
        private bool _isRemoving;
        /// <summary>
        /// Request for a graceful stop: Update removes the text at the next showing phase and then
        /// stays in Disable instead of rebuilding.
        /// </summary>
        private bool _disable;

        #region Monobehaviour methods
        private void Awake()
        {
            // Get the Text Mesh Pro component
            _textGUI = GetComponent<TextMeshProUGUI>();
            // Get original text
            _originalText = _textGUI.text;
            // Clearing the label here means nothing shows until a build runs.
            _actualText = "";
            _textGUI.text = "";             // Clear text
            _textGUI.font = _fontA;         // Set initial font            
            _textGUI.fontSize = _fontASize; // Set initial font size
            _timerFont = 0;
            _isFontA = true;
            _state = State.Loaded;
        }

        private void Start()
        {
            if (_enableOnStart)
            {
                _state = State.TextShowed;
            }
            else
            {
                _state = State.Disable;
            }

            _disable = false;
        }

        private void Update()
        {
            if (_state == State.TextShowed)
            {
                _timerFont += Time.deltaTime;

                // The _disable check lets a pending stop skip the remaining display time.
                if ((_isFontA && _timerFont > _fontATime) || (!_isFontA && _timerFont > _fontBTime) || _disable)
                {
                    RemoveString();
                    _state = State.Removing;
                }
            }
            else if (_state == State.Removing)
            {
                if (!_isRemoving)
                {
                    // Removal is done, so the timer restarts to measure the empty pause.
                    _timerFont = 0;
                    _state = State.TextNotShowed;
                }
            }
            else if (_state == State.TextNotShowed)
            {
                _timerFont += Time.deltaTime;

                if (_timerFont > _emptyTextTime)
                {
                    // Fonts alternate at every empty pause, even when the cycle ends in Disable,
                    // so the next Enable builds with the other font.
                    _isFontA = !_isFontA;

                    if (_isFontA)
                    {
                        _textGUI.font = _fontA;
                        _textGUI.fontSize = _fontASize;
                    }
                    else
                    {
                        _textGUI.font = _fontB;
                        _textGUI.fontSize = _fontBSize;
                    }

                    if (!_disable)
                    {
                        BuildString();
                        _state = State.Building;
                    }
                    else
                    {
                        // The stop request is consumed here so that a later Enable starts a normal
                        // loop.
                        _disable = false;
                        _state = State.Disable;
                    }
                }
            }
            else if (_state == State.Building)
            {
                if (!_isBuilding)
                {
                    _timerFont = 0;
                    _state = State.TextShowed;
                }
            }

        }
  
        #endregion

        #region Public methods
        /// <summary>
        /// Starts a build at once from any loaded phase, replacing a running animation and dropping
        /// a pending stop request. If the text is already fully shown, the build finds nothing to
        /// add and finishes at once.
        /// </summary>
        public void Enable()
        {
            if (_state != State.NotLoaded)
            {
                _disable = false;
                BuildString();
                _state = State.Building;
            }
        }

        /// <summary>
        /// With instantly, stops the running animation and blanks the label at once. Otherwise it
        /// only sets the stop request and lets Update finish the current phase and remove the text.
        /// A NotLoaded instance only receives the request.
        /// </summary>
        public void Disable(bool _instantly = false)
        {
            if (_instantly && _state != State.NotLoaded)
            {
                if (_buildRemoveCoroutine != null)
                {
                    StopCoroutine(_buildRemoveCoroutine);
                }
                
                if (_buildRemoveCoroutine != null)
                {
                    StopCoroutine(_buildRemoveCoroutine);
                }

                _actualText = "";
                _textGUI.text = "";
                _timerFont = 0;
                _state = State.Disable;
                _disable = false;
            }
            else
            {
                _disable = true;
            }
        }

        public bool IsEnable()
        {
            // Every phase of the loop, including the empty pause, counts as enabled.
            return (_state != State.Disable && _state != State.NotLoaded);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Stopping first keeps a single coroutine writing _actualText. The new build continues
        /// from whatever length the stopped animation left.
        /// </summary>
        private void BuildString()
        {
            // Stop any other build or remove string
            if (_buildRemoveCoroutine != null)
            {
                StopCoroutine(_buildRemoveCoroutine);
            }

            _isBuilding = true;
            _buildRemoveCoroutine = StartCoroutine(BuildStringProgressively());
        }

        /// <summary>
        /// Follows the same single-handle rule as BuildString, and removal continues from the
        /// current length.
        /// </summary>
        private void RemoveString()
        {
            // Stop any other build or remove string
            if (_buildRemoveCoroutine != null)
            {
                StopCoroutine(_buildRemoveCoroutine);
            }

            _isRemoving = true;
            _buildRemoveCoroutine = StartCoroutine(RemoveStringProgressively());
        }

        private IEnumerator BuildStringProgressively()
        {
            float timer = 0.0f;

            // Start from the last written character
            if (_actualText.Length > 0)
            {
                // Replaces the characters already written with the real ones, undoing a scrambled
                // last glyph left by an interrupted animation. For example, target 'Hello' with
                // text 'He#' becomes 'Hel'.
                _actualText = _originalText.Substring(0, _actualText.Length);
            }

            while(_actualText.Length < _originalText.Length)
            {
                // Adds a placeholder glyph at the position about to be revealed.
                _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                // Keeps swapping that glyph until the total real-time wait reaches
                // _timePerCharBuilding.
                while(timer < _timePerCharBuilding && _timePerRandomCharOnScreenBuilding > 0)
                {
                    yield return new WaitForSecondsRealtime(_timePerRandomCharOnScreenBuilding);

                    _actualText = _actualText.Remove(_actualText.Length - 1);
                    _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                    if (_textGUI != null)
                    {
                        _textGUI.SetText(_actualText);
                    }
                    
                    timer += _timePerRandomCharOnScreenBuilding;
                }

                // Drops the placeholder so the length equals the index of the character to place.
                // For target 'Hi' and text 'Hx', 'H' has length 1 and receives 'i'.
                _actualText = _actualText.Substring(0, _actualText.Length - 1);
                _actualText += _originalText.ToCharArray()[_actualText.Length].ToString();

                if (_textGUI != null)
                {
                    _textGUI.SetText(_actualText);
                }

                timer = 0.0f;
                
                // If 0, wait one frame
                if (_timePerRandomCharOnScreenBuilding <= 0)
                {
                    // With no real-time wait, this frame yield is the only pause, so the text
                    // reveals one character per frame instead of all in one frame.
                    yield return new WaitForEndOfFrame();
                }
            }

            _isBuilding = false;
            yield return null;
        }
        
        private IEnumerator RemoveStringProgressively()
        {
            float timer = 0.0f;

            while (_actualText.Length > 0)
            {
                // Each step scrambles the last character, lets it flicker as the build does, then
                // deletes it, so the text disappears from the end.
                _actualText = _actualText.Remove(_actualText.Length - 1);
                _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                while (timer < _timePerCharRemoving && _timePerRandomCharOnScreenRemoving > 0)
                {
                    yield return new WaitForSecondsRealtime(_timePerRandomCharOnScreenRemoving);

                    _actualText = _actualText.Remove(_actualText.Length - 1);
                    _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                    if (_textGUI != null)
                    {
                        _textGUI.SetText(_actualText);
                    }
                    
                    timer += _timePerRandomCharOnScreenRemoving;
                }

                // Deletes the scrambled character; the loop ends once the string is empty.
                _actualText = _actualText.Remove(_actualText.Length - 1);
                
                if (_textGUI != null)
                {
                    _textGUI.SetText(_actualText);
                }

                timer = 0.0f;

                // If 0, wait one frame
                if (_timePerRandomCharOnScreenRemoving <= 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            _isRemoving = false;
            yield return null;
        }

        #endregion
    }
}
