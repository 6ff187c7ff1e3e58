/*
 * Shows a text label by revealing it one character at a time, with each new position flickering
 * through random symbols before settling on the real character, and hides it the same way in
 * reverse. SetCustomText stores the target text and works out per-character timings, and
 * BuildString and RemoveString run the reveal or hide as a coroutine. The Status value decides
 * which of those two may start. Only one coroutine is kept in _buildRemoveCoroutine, so starting
 * one stops the other. OnEnable resets the label and may start a reveal, and any HidingMenu event
 * starts a hide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Modified TextUIElementV2 with building and removing effect
    /// </summary>
    public class TextUIElementV2Progressive : TextUIElementV2, MMEventListener<UIEvents.HidingMenu>
    {
        /// <summary>
        /// Shown and NotShown are the resting states, and Building and Removing last while their
        /// coroutine runs.
        /// </summary>
        public enum Status
        {
            Shown,
            NotShown,
            Building,
            Removing
        }

        // Building and removing effect parameters
        private string _chars = @"$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&";

        /// <summary>
        /// When true, OnEnable clears whatever text is on screen and starts a reveal; otherwise
        /// _shownOnStart decides between showing the full text and showing nothing.
        /// </summary>
        [SerializeField] private bool _buildOnStart = true;
        /// <summary>
        /// When false, OnEnable takes the target text from what the text components already hold,
        /// and TranslateText does nothing.
        /// </summary>
        [SerializeField] private bool _useTranslation = true;
        [SerializeField] private bool _shownOnStart = false;

        /// <summary>
        /// When true, SetCustomText overwrites the two per-character building timings below from
        /// this total, so their serialized values only apply when this is false.
        /// </summary>
        [SerializeField, HideInInspector] private bool _useTotalTimeOnBuilding = true;
        [SerializeField, HideInInspector] private float _totalTimeBuilding = 1f;
        [SerializeField, HideInInspector] private float _timePerCharBuilding = 0.014f;
        [SerializeField, HideInInspector] private float _timePerRandomCharOnScreenBuilding = 0.07f;
        [SerializeField, HideInInspector] private int _numberRandomCharsPerCharBuilding = 10;

        /// <summary>
        /// Same rule as the building fields, applied to the removing timings.
        /// </summary>
        [SerializeField, HideInInspector] private bool _useTotalTimeOnRemoving = true;
        [SerializeField, HideInInspector] private float _totalTimeRemoving = 1f;
        [SerializeField, HideInInspector] private float _timePerCharRemoving = 0.014f;
        [SerializeField, HideInInspector] private float _timePerRandomCharOnScreenRemoving = 0.07f;
        [SerializeField, HideInInspector] private int _numberRandomCharsPerCharRemoving = 10;

        /// <summary>
        /// When true, BuildString skips SetFont.
        /// </summary>
        [SerializeField] private bool _fontFixed = false;
        /// <summary>
        /// Target text that a reveal builds towards.
        /// </summary>
        private string _originalText;
        /// <summary>
        /// Text currently on screen, including the one random placeholder character while a
        /// position is still flickering.
        /// </summary>
        private string _actualText;
        /// <summary>
        /// Kept so a new reveal or hide can stop the running one first.
        /// </summary>
        private Coroutine _buildRemoveCoroutine;

        public Status State { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            _actualText = "";
            _originalText = "";
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening<UIEvents.HidingMenu>();
            State = Status.NotShown;

            // The text is captured only while _originalText is still empty, so text set earlier
            // through SetCustomText or TranslateText is kept on re-enable.
            if (!_useTranslation && _originalText == "")
            {
                if(text != null && text.text != "")
                {
                    SetCustomText(text.text);
                }
                else if(textGUI != null && textGUI.text != "")
                {
                    SetCustomText(textGUI.text);
                }
            }

            if (_buildOnStart)
            {
                _actualText = "";
                if (text != null && text.text != "")
                {
                    text.text = "";
                }
                if (textGUI != null && textGUI.text != "")
                {
                    textGUI.text = "";
                }

                // State was just set to NotShown, so BuildString always starts a new reveal here.
                BuildString();
            }
            else
            {
                if(_shownOnStart)
                {
                    _actualText = _originalText;
                    if (text != null)
                    {
                        text.text = _originalText;
                    }
                    if (textGUI != null)
                    {
                        textGUI.text = _originalText;
                    }

                    State = Status.Shown;
                }
                else
                {
                    _actualText = "";
                    if (text != null)
                    {
                        text.text = "";
                    }
                    if (textGUI != null)
                    {
                        textGUI.text = "";
                    }
                }                
            }
        }

        protected override void OnDisable()
        {
            // Stops listening here and lets the base class release its own listeners.
            this.MMEventStopListening<UIEvents.HidingMenu>();
            base.OnDisable();
        }

        public void OnMMEvent(UIEvents.HidingMenu eventType)
        {
            // Any HidingMenu event hides the label; RemoveString ignores it unless the label is
            // Shown or Building.
            RemoveString();
        }

        public override void TranslateText()
        {
            // This only changes the target text and timings, and the label on screen changes only
            // at the next reveal.
            if (_useTranslation && UITextsManager.Instance != null && UITextsManager.Instance.TextsLoaded)
            {
                SetCustomText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]));
            }
        }

        /// <summary>
        /// Per-character time is the total split over the text length, and each flicker tick is
        /// that time divided by the number of random characters. Example: 20 characters with a
        /// total of 1 s gives 0.05 s per character and 0.005 s per tick at 10 random characters.
        /// Empty text gives 0 for both, so the coroutines wait one frame per character instead of
        /// flickering.
        /// </summary>
        public void SetCustomText(string text)
        {
            _originalText = text;

            if (_useTotalTimeOnBuilding)
            {
                _timePerCharBuilding = (_originalText.Length > 0) ? _totalTimeBuilding / _originalText.Length : 0;
                _timePerRandomCharOnScreenBuilding = _timePerCharBuilding / _numberRandomCharsPerCharBuilding;
            }

            if (_useTotalTimeOnRemoving)
            {
                _timePerCharRemoving = (_originalText.Length > 0) ? _totalTimeRemoving / _originalText.Length : 0;
                _timePerRandomCharOnScreenRemoving = _timePerCharRemoving / _numberRandomCharsPerCharRemoving;
            }
        }
        public bool UseTotalTimeOnBuilding
        {
            get { return _useTotalTimeOnBuilding; }
        }

        public float TotalTimeBuilding
        {
            get { return _totalTimeBuilding; }
        }

        public float TimePerCharBuilding
        {
            get { return _timePerCharBuilding; }
        }

        public float TimePerRandomCharOnScreenBuilding
        {
            get { return _timePerRandomCharOnScreenBuilding; }
        }

        public int NumberRandomCharsPerCharBuilding
        {
            get { return _numberRandomCharsPerCharBuilding; }
        }

        public bool UseTotalTimeOnRemoving
        {
            get { return _useTotalTimeOnRemoving; }
        }

        public float TotalTimeRemoving
        {
            get { return _totalTimeRemoving; }
        }

        public float TimePerCharRemoving
        {
            get { return _timePerCharRemoving; }
        }

        public float TimePerRandomCharOnScreenRemoving
        {
            get { return _timePerRandomCharOnScreenRemoving; }
        }

        public int NumberRandomCharsPerCharRemoving
        {
            get { return _numberRandomCharsPerCharRemoving; }
        }

        public void BuildString()
        {
            // A reveal can interrupt a hide and continues from the characters still on screen.
            if (State == Status.NotShown || State == Status.Removing)
            {
                if (_buildRemoveCoroutine != null)
                {
                    StopCoroutine(_buildRemoveCoroutine);
                }

                if (!_fontFixed)
                {
                    SetFont();
                }

                State = Status.Building;
                _buildRemoveCoroutine = StartCoroutine(BuildStringProgressively());
            }
        }

        public void RemoveString()
        {
            if (State == Status.Shown || State == Status.Building)
            {
                if (_buildRemoveCoroutine != null)
                {
                    StopCoroutine(_buildRemoveCoroutine);
                }

                State = Status.Removing;
                _buildRemoveCoroutine = StartCoroutine(RemoveStringProgressively());
            }
        }

        /// <summary>
        /// Each pass appends a random placeholder, swaps it for new random symbols every tick until
        /// timer reaches the per-character time, then replaces it with the real character. Example:
        /// target "Hi" with nothing on screen shows a flickering symbol, then "H", then "H" plus a
        /// flickering symbol, then "Hi". WaitForSecondsRealtime keeps the effect running at normal
        /// speed whatever Time.timeScale is.
        /// </summary>
        IEnumerator BuildStringProgressively()
        {
            float timer = 0;

            // After an interrupted hide, the characters left on screen may be random placeholders,
            // so they are replaced with the matching start of the target.
            if (_actualText.Length > 0)
            {
                _actualText = _originalText.Substring(0, _actualText.Length);
            }

            while (_actualText.Length < _originalText.Length)
            {
                _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                while (timer < _timePerCharBuilding && _timePerRandomCharOnScreenBuilding > 0)
                {
                    yield return new WaitForSecondsRealtime(_timePerRandomCharOnScreenBuilding);

                    _actualText = _actualText.Remove(_actualText.Length - 1);
                    _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                    if (textGUI != null)
                    {
                        textGUI.SetText(_actualText);
                    }
                    if (text != null)
                    {
                        text.SetText(_actualText);
                    }

                    timer += _timePerRandomCharOnScreenBuilding;
                }

                // After the last character is dropped, the length of _actualText equals the index
                // of the target character that belongs in this position.
                _actualText = _actualText.Remove(_actualText.Length - 1);
                _actualText += _originalText.ElementAt(_actualText.Length).ToString();

                if (textGUI != null)
                {
                    textGUI.SetText(_actualText);
                }
                if (text != null)
                {
                    text.SetText(_actualText);
                }

                timer = 0;

                // With no flicker time the inner loop never runs, so this wait limits the reveal
                // to one character per frame.
                if (_timePerRandomCharOnScreenBuilding <= 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            State = Status.Shown;

            yield return null;
        }

        /// <summary>
        /// Mirrors the reveal from the end. The last character flickers through random symbols for
        /// the per-character removing time and is then dropped, until nothing is left. If the text
        /// is already empty, the loop is skipped and the state goes straight to NotShown.
        /// </summary>
        IEnumerator RemoveStringProgressively()
        {
            float timer = 0;

            while (_actualText.Length > 0)
            {
                _actualText = _actualText.Remove(_actualText.Length - 1);
                _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                while (timer < _timePerCharRemoving && _timePerRandomCharOnScreenRemoving > 0)
                {
                    yield return new WaitForSecondsRealtime(_timePerRandomCharOnScreenRemoving);

                    _actualText = _actualText.Remove(_actualText.Length - 1);
                    _actualText += _chars[Random.Range(0, _chars.Length)].ToString();

                    if (textGUI != null)
                    {
                        textGUI.SetText(_actualText);
                    }
                    if (text != null)
                    {
                        text.SetText(_actualText);
                    }

                    timer += _timePerRandomCharOnScreenRemoving;
                }

                _actualText = _actualText.Remove(_actualText.Length - 1);

                if (textGUI != null)
                {
                    textGUI.SetText(_actualText);
                }
                if (text != null)
                {
                    text.SetText(_actualText);
                }

                timer = 0;

                // Without this wait, a zero removing time would clear the whole text within a
                // single frame.
                if (_timePerRandomCharOnScreenRemoving <= 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            State = Status.NotShown;

            yield return null;
        }
    }
}
