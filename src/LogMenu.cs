using DG.DeExtensions;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Menu that shows the actual log text, that is only accessible from the logs menu
    /// </summary>
    public class LogMenu : Menu
    {
        /// <summary>
        /// Logs menu, previous menu to this one
        /// </summary>
        [SerializeField] Menu _logsMenu;

        /// <summary>
        /// background of the logs menu
        /// </summary>
        [SerializeField] Image _background;

        [Header("Header")]
        //text that shows that shows information about the log
        [SerializeField] List<TextMeshProUGUI> _headerTags = new List<TextMeshProUGUI>();

        //text that shows the log number
        [SerializeField] TextMeshProUGUI _logNumber;

        //the font size of the subttile of the header tags (the blue text)
        [SerializeField] [Min(0)] int _headerTagSubtitleFontSize = 55;

        [Header("Pages bar")]
        /// <summary>
        /// Prefab of the line top and bottom of the log reading bar (example: |-2-|)
        /// </summary>
        [SerializeField] GameObject _pageButtonPrefab;

        /// <summary>
        /// First page line on top and bottom of the log bar 
        /// </summary>
        [SerializeField] UIPageLogButton _firstPageButton;

        /// <summary>
        /// Top and bottom line bar of the log bar to keep a height of the widht of the bar
        /// </summary>
        [SerializeField] RectTransform _pageBarButtons;

        /// <summary>
        /// Rounded rectangle selector of the control of the log pages
        /// </summary>
        [SerializeField] RectTransform _selector;

        /// <summary>
        /// Left log page selector button icon
        /// </summary>
        [SerializeField] Image _leftSelectorButton;

        /// <summary>
        /// Right log page selector button icon
        /// </summary>
        [SerializeField] Image _rightSelectorButton;

        /// <summary>
        /// Text of the left log page selector button icon
        /// </summary>
        [SerializeField] TextMeshProUGUI _leftSelectorButtonText;

        /// <summary>
        /// Text of the right log page selector button icon
        /// </summary>
        [SerializeField] TextMeshProUGUI _rightSelectorButtonText;

        /// <summary>
        /// A2I component of the left button icon
        /// </summary>
        [SerializeField] ActionButtonImage _leftSelectorButtonA2I;

        /// <summary>
        /// A2I component of the right button icon
        /// </summary>
        [SerializeField] ActionButtonImage _rightSelectorButtonA2I;

        [Header("Log text")]
        //text that is the actual text of the menu
        [SerializeField] TextMeshProUGUI _logText;

        [SerializeField] [Min(0)] float _changeFontTime = 0.1f;
        [SerializeField] [Min(0)] float _changeLenghtTime = 0.15f;
        [SerializeField] [Range(0, 1)] float _changeTextMinAlpha = 0.5f;
        [SerializeField] [Min(0)] float _changeTextFadeTime = 0.6f;

        /// <summary>
        /// is the menu updateing the text of the log (plus the alphabetical effect)
        /// </summary>
        bool _changingText;

        /// <summary>
        /// reference to the top and bottom lines of the log bar
        /// </summary>
        List<UIPageLogButton> _pageButtons;

        /// <summary>
        /// text that represents the text of the log
        /// </summary>
        XmlNodeList _logPages;

        /// <summary>
        /// 'flickers' down the alfa channel and returns it to normal
        /// </summary>
        Tween _changeTextFadeEffectTween;

        bool _fromMainMenu;
        float _backgroundInitialAlpha;

        //frames between frame of the alphabetical change effect
        WaitForSecondsRealtime _waitForFixedFrame = new WaitForSecondsRealtime(_FRAME_TIME_CHANGE_TEXT_EFFECT);
        /// <summary>
        /// Frame step of the scramble effect, in seconds. _waitForFixedFrame is built from it once
        /// and reused so each frame does not allocate a new wait. It waits in real time, so the
        /// effect also runs while timeScale is 0.
        /// </summary>
        const float _FRAME_TIME_CHANGE_TEXT_EFFECT = 0.033f;

        string _chars = "$%#@!*abcdefghijklmnopqrstuvwxyz1234567890?;:ABCDEFGHIJKLMNOPQRSTUVWXYZ^&";

        /// <summary>
        /// actual page
        /// </summary>
        int _actualPage;

        /// <summary>
        /// total number of pages for this log
        /// </summary>
        int _totalNumberOfPages;

        /// <summary>
        /// left log page selector button icon is shown on UI?
        /// </summary>
        bool _leftButtonIconShown;

        /// <summary>
        /// right log page selector button icon is shown on UI?
        /// </summary>
        bool _rightButtonIconShown;

        /// <summary>
        /// continue to chech for icons on UI?
        /// </summary>
        bool _continueUpdateIcons;

        /// <summary>
        /// The background's alpha is read once here so the fade-in in SetLog and the restore in
        /// ShowMenu both aim for the alpha set in the scene.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _backgroundInitialAlpha = _background.color.a;
        }

        /// <summary>
        /// Show the menu
        /// </summary>
        /// <param name="previousMenu">
        /// • The menu that will be hidden when this one is enabled 
        /// </param>
        public override void ShowMenu(Menu previousMenu = null)
        {
            base.ShowMenu(previousMenu);
            // Every log opens on page 1, matching ChangePage(1) in SetLog.
            _actualPage = 1;
            _continueUpdateIcons = true;

            if(_fromMainMenu)
                _background.SetAlpha(_backgroundInitialAlpha);

            // With a mouse, neither page icon is shown. With any other device, only the right icon
            // is shown, because the menu starts on page 1 and there is no previous page.
            if(InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Keyboard)
            {
                HideLeftButtonIcon(true);
                HideRightButtonIcon(true);
            }
            else
            {
                HideLeftButtonIcon(true);
                ShowRightButtonIcon(false);
            }

            UIManager.Instance.HideMenuGrid(_delayHiding);
        }

        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            // Kill the flicker tween so it cannot keep changing the text alpha after the menu
            // starts hiding.
            _changeTextFadeEffectTween?.Kill(false);
            // Stops UpdateButtonIcons from showing the icons again while the hide animation plays.
            _continueUpdateIcons = false;

            HideLeftButtonIcon(false);
            HideRightButtonIcon(false);

            // The menu grid comes back only when moving to another menu. Closing without a next
            // menu leaves it hidden.
            if (nextMenu != null)
                UIManager.Instance.ShowMenuGrid(_delayHiding);

            base.HideMenuWithDelay(nextMenu, instantly);
        }

        private void Update()
        {
            if(_menu.activeSelf)
            {
                NavigateMenu();
                UpdateButtonIcons();
            }
        }

        void UpdateButtonIcons()
        {
            if (!_continueUpdateIcons)
                return;

            // Checked every frame so the icons follow a switch between mouse and controller while
            // the menu is open.
            if (InputDeviceManager.Instance.CurrentInputDevice == InputStatus.InputDevice.Keyboard)
            {
                if (_rightButtonIconShown)
                    HideRightButtonIcon(false);

                if (_leftButtonIconShown)
                    HideLeftButtonIcon(false);
            }
            else
            {
                // Refresh the icon images so they match the current device's bindings.
                _leftSelectorButtonA2I.SetImage();
                _rightSelectorButtonA2I.SetImage();
                // The right icon shows only while a later page exists; the left icon shows only
                // past page 1.
                if (!_rightButtonIconShown && _actualPage < _totalNumberOfPages)
                    ShowRightButtonIcon(false);
                else if (_rightButtonIconShown && _actualPage >= _totalNumberOfPages)
                    HideRightButtonIcon(false);

                if (!_leftButtonIconShown && _actualPage > 1)
                    ShowLeftButtonIcon(false);
                else if (_leftButtonIconShown && _actualPage <= 1)
                    HideLeftButtonIcon(false);
            }
        }

        protected void OnDisable()
        {
            // Clearing the text means the next ChangeTextEffect scrambles from empty text instead
            // of from the previous log.
            _logText.text = "";
        }

        /// <summary>
        /// Check for player input for pressing the change page down and up button and changes he page accordantly
        /// </summary>
        void NavigateMenu()
        {
            // Page input is ignored while a page change is still animating. This keeps _actualPage
            // and the shown text in step.
            if(_inputController.NextPage == InputStatus.InputButtonStatus.Down && !_changingText)
            {
                if(_actualPage + 1<= _totalNumberOfPages)
                {
                    _actualPage++;
                    // _pageButtons is zero-based and pages are one-based, so page n uses index n -
                    // 1.
                    _pageButtons[_actualPage - 1].SelectButton();
                    ChangePage(_actualPage);
                }
                if (_actualPage == _totalNumberOfPages && _rightButtonIconShown)
                    HideRightButtonIcon(false);
                if (!_leftButtonIconShown)
                    ShowLeftButtonIcon(false);
            }
            else if(_inputController.PreviousPage == InputStatus.InputButtonStatus.Down && !_changingText)
            {
                if(_actualPage >= 2)
                {
                    _actualPage--;
                    _pageButtons[_actualPage-1].SelectButton();
                    ChangePage(_actualPage);
                }
                if (_actualPage == 1 && _leftButtonIconShown)
                    HideLeftButtonIcon(false);
                if (!_rightButtonIconShown)
                    ShowRightButtonIcon(false);
            }

            // _justOpened stops the same press that opened this menu from closing it at once.
            if(_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && !_justOpened && _interactable)
            {
                UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                BackToLogsMenu();
            }
        }

        /// <summary>
        /// Show log on menu
        /// </summary>
        /// <param name="logNode">log node of XML tree</param>
        /// <param name="fromMainMenu">is the log beeing seen not as a transition from the read event log?</param>
        public void SetLog(XmlNode logNode, bool fromMainMenu = true)
        {
            _fromMainMenu = fromMainMenu;
            // Coming from the logs list, the background fades in from zero over _delayHiding.
            // Otherwise the background alpha is left as it is.
            if(fromMainMenu)
            {
                _background.SetAlpha(0);
                _background.DOFade(_backgroundInitialAlpha, _delayHiding);
            }

            XmlNodeList tags;
            XmlElement logNodeElem = (XmlElement)logNode;

            // Expects at least one "title" element; only the first one is used.
            _logNumber.text = logNodeElem.GetElementsByTagName("title")[0].InnerText;

            _logPages = logNodeElem.GetElementsByTagName("content-text-paragraph");
            tags = logNodeElem.GetElementsByTagName("intestation-field");
            string title;
            string subtitle;

            for (int fieldNumber = 0; fieldNumber < tags.Count; fieldNumber++)
            {
                logNodeElem = (XmlElement)tags[fieldNumber];
                // Header fields beyond the number of _headerTags are ignored. Tags with no
                // matching field keep their previous text.
                if (fieldNumber < _headerTags.Count)
                {
                    title = logNodeElem.GetElementsByTagName("intestation-title")[0].InnerText.Replace("\n", "");
                    subtitle = logNodeElem.GetElementsByTagName("intestation-subtitle")[0].InnerText.Replace("\n", "");

                    // Example with the default size: title "Date" and subtitle "X" become "Date:\n
                    // <size=55>X</size>". Line breaks inside the XML values were already stripped.
                    _headerTags[fieldNumber].text = title + ":\n " + "<size=" + _headerTagSubtitleFontSize + ">" + subtitle + "</size>";
                }                 
            }

            // The page bar is built before the first page is shown, because ChangeLogText locks
            // _pageButtons.
            SetNumberPages(_logPages.Count);
            ChangePage(1);
        }

        void ChangeLogText(string text) 
        {
            // While this is true, ChangePage and NavigateMenu do nothing and the page buttons
            // cannot be clicked. It is cleared only at the end of ChangeTextEffect.
            _changingText = true;
            for(int i = 0; i < _pageButtons.Count; i++)
            {
                _pageButtons[i].SetInteractable(false);
            }
            StartCoroutine(ChangeTextEffect(_logText, text));
        }

        /// <summary>
        /// Display text of the log reading text beggining at the index of the page given 
        /// </summary>
        /// <param name="pageNumber">number of the page</param>
        public void ChangePage(int pageNumber)
        {
            // Requests made during an animation are dropped, not queued.
            if(!_changingText)
            {
                _actualPage = pageNumber;
                // pageNumber is one-based.
                ChangeLogText(_logPages[pageNumber - 1].InnerText);
            }
        }

        /// <summary>
        /// Set the log bar with the number of pages of the log to read
        /// </summary>
        /// <param name="numberPages">number of pages</param>
        void SetNumberPages(int numberPages)
        {
            _totalNumberOfPages = numberPages;
            // The button list is kept across logs. The first entry is the button already in the
            // scene. Extra buttons are instantiated only when a log has more pages than any log
            // shown before, and they are kept afterwards.
            if (_pageButtons == null)
            {
                _pageButtons = new List<UIPageLogButton>(numberPages);
                _pageButtons.Add(_firstPageButton);
            }

            while (_pageButtons.Count < numberPages)
            {
                UIPageLogButton pageButton = Instantiate(_pageButtonPrefab).GetComponent<UIPageLogButton>();
                pageButton.transform.SetParent(_pageBarButtons, false);
                _pageButtons.Add(pageButton);
            }

            // Each button gets an equal share of the bar through its anchors. Example: with 4
            // pages each share is 0.25, so page 2 spans 0.25 to 0.5.
            float relativelySize = 1f / numberPages;
            for (int i = 0; i < _pageButtons.Count; i++)
            {
                if (i < numberPages)
                {
                    if (!_pageButtons[i].gameObject.activeSelf)
                        _pageButtons[i].gameObject.SetActive(true);

                    _pageButtons[i].SetPageNumber(i + 1);
                    _pageButtons[i].SetButtonText((i + 1).ToString());
                    _pageButtons[i].SetButtonPosition(new Vector2(i * relativelySize, 0), new Vector2((i + 1) * relativelySize, 1));
                    _pageButtons[i].SetOnClickEvent(this);
                    _pageButtons[i].SetInteractable(true);

                    // Labels of active buttons are added to _fadeText once, and labels of hidden
                    // buttons are removed, so the fade only touches the current page buttons.
                    if (!_fadeText.Contains(_pageButtons[i].GetTextLabel()))
                        _fadeText.Add(_pageButtons[i].GetTextLabel());
                }
                else
                {
                    // Buttons left over from a longer log are hidden, not destroyed, so they can
                    // be reused.
                    _pageButtons[i].gameObject.SetActive(false);
                    if (_fadeText.Contains(_pageButtons[i].GetTextLabel()))
                        _fadeText.Remove(_pageButtons[i].GetTextLabel());
                }
            }

            // The selector is sized and placed on the first page button, matching the start on
            // page 1.
            _selector.sizeDelta = _selector.sizeDelta.SetX(((RectTransform)_pageButtons[0].transform).rect.width);
            _selector.position = _pageButtons[0].transform.position;
        }

        /// <summary>
        /// Return to logs menu from whitin the menu
        /// </summary>
        public void BackToLogsMenu()
        {

            // Ignored while the menu is still opening or closing.
            if (_justOpened || _justClosed) return;
            if(_fromMainMenu)
            {
                HideMenuWithDelay(_logsMenu);
            }
            else
            {
                // A log opened from the read event closes itself and raises HideLogEvent instead
                // of going back to the logs list.
                UIEvents.HideLogEvent.Trigger();
                HideMenuWithDelay();
            }

        }

        /// <summary>
        /// Efect that makes the text flicker and scarmbles for both the font name and the text lenght
        /// </summary>
        /// <param name="textMeshPro">text to alter</param>
        /// <param name="newText">new text to give the old text</param>
        IEnumerator ChangeTextEffect(TextMeshProUGUI textMeshPro, string newText)
        {
            List<List<char>> oldCharacters = new List<List<char>>();
            List<List<char>> newCharacters = new List<List<char>>();
            List<List<bool>> falseCharacters = new List<List<bool>>();
            List<int> difference = new List<int>();

            if (_menu.activeSelf)
            {
                if (_changeTextFadeEffectTween != null)
                    _changeTextFadeEffectTween.Kill(false);

                textMeshPro.SetAlpha(1f);
                // Two yoyo loops fade the alpha down to _changeTextMinAlpha and back up. Each half
                // takes _changeTextFadeTime / 2, so the default 0.6 s gives 0.3 s down and 0.3 s
                // up. The tween ignores timeScale.
                _changeTextFadeEffectTween = textMeshPro.DOFade(_changeTextMinAlpha, _changeTextFadeTime / 2).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
            }

            string auxText = textMeshPro.text;
            // Each tab is expanded to three spaces before splitting, so it counts as three
            // characters when the line lengths are compared.
            auxText = auxText.Replace("\t", "   ");
            string[] tempString = auxText.Split('\n');
            for (int i = 0; i < tempString.Length; i++)
            {
                oldCharacters.Add(new List<char>(tempString[i]));
            }

            auxText = newText;
            auxText = auxText.Replace("\t", "   ");
            tempString = auxText.Split('\n');
            for(int i = 0; i < tempString.Length; i++)
            {
                newCharacters.Add(new List<char>(tempString[i]));
            }

            falseCharacters = new List<List<bool>>();
            difference = new List<int>();

            // difference holds, per line, how many characters the line must gain (positive) or
            // lose (negative) to reach the new text's length.
            for (int i = 0; i < oldCharacters.Count; i++)
            {
                falseCharacters.Add(new List<bool>());
                for (int j = 0; j < oldCharacters[i].Count; j++)
                    falseCharacters[i].Add(false);

                if (i < newCharacters.Count)
                    difference.Add(newCharacters[i].Count - oldCharacters[i].Count);
                else
                    difference.Add(-oldCharacters[i].Count);
            }

            while (difference.Count < newCharacters.Count)
            {
                difference.Add(newCharacters.Count);
            }

            float accumulatedTime = 0;
            // Phase 1 scrambles the old text in place. With 0.1 s and 0.033 s steps it runs 4
            // frames (0, 0.033, 0.066 and 0.099 are all below 0.1).
            while (accumulatedTime < _changeFontTime)
            {
                string alterText = "";
                bool inTahoma = false;
                for (int i = 0; i < oldCharacters.Count; i++)
                {

                    if (i != 0)
                        alterText += "\n";

                    for (int j = 0; j < oldCharacters[i].Count; j++)
                    {
                        // Each character has a 10% chance per frame to become scrambled. Once
                        // scrambled, it stays scrambled for the rest of this phase.
                        if (!falseCharacters[i][j] && Random.Range(0f, 1f) < 0.1f)
                        {
                            falseCharacters[i][j] = true;
                        }

                        // A size/font tag is opened only where a scrambled run starts and closed
                        // where it ends, so a run of scrambled characters shares one tag. The
                        // character at each start or end of a run is printed as a random
                        // character.
                        if (falseCharacters[i][j] && !inTahoma)
                        {
                            alterText += "<size=35><font=Galactico-Basic SDF>";
                            alterText += _chars[Random.Range(0, _chars.Length)];
                            inTahoma = true;
                        }
                        else if (!falseCharacters[i][j] && inTahoma)
                        {
                            alterText += "</font></size>";
                            alterText += _chars[Random.Range(0, _chars.Length)];
                            inTahoma = false;
                        }
                        else
                            alterText += oldCharacters[i][j];
                    }
                }

                // Close a run still open at the end so the rich-text tags stay balanced.
                if (inTahoma)
                    alterText += "</font></size>";

                textMeshPro.text = alterText;
                accumulatedTime += _FRAME_TIME_CHANGE_TEXT_EFFECT;
                yield return _waitForFixedFrame;
            }

            accumulatedTime = 0;
            // Phase 2 shows only random characters and grows or shrinks each line toward its new
            // length.
            while (accumulatedTime < _changeLenghtTime)
            {
                string alterText = "<size=35><font=Galactico-Basic SDF>";

                for (int i = 0; i < difference.Count; i++)
                {

                    if (difference[i] > 0)
                    {
                        // Characters added per frame are the length difference spread over the
                        // phase. Example: 90 / 0.15 * 0.033 = 19.8, so 19 characters are added.
                        // Max(1) makes sure short differences still add at least one.
                        for (int j = Mathf.Max(1, (int)(difference[i] / _changeLenghtTime * _FRAME_TIME_CHANGE_TEXT_EFFECT)); j > 0; j--)
                        {
                            // Lines that exist only in the new text are created here as the loop
                            // reaches them.
                            if (i >= oldCharacters.Count)
                                oldCharacters.Add(new List<char>());
                            oldCharacters[i].Add(_chars[Random.Range(0, _chars.Length)]);
                        }
                    }
                    else if (difference[i] < 0)
                    {
                        // The same spread is used for shrinking. Example: -90 gives -19, so 19
                        // characters are removed. Min(-1) makes sure at least one is removed.
                        int number = Mathf.Min(-1, (int)(difference[i] / _changeLenghtTime * _FRAME_TIME_CHANGE_TEXT_EFFECT));
                        for (int j = number; j < 0; j++)
                        {
                            if (oldCharacters[i].Count > 0)
                                oldCharacters[i].RemoveAt(oldCharacters[i].Count-1);
                        }


                    }


                    // difference is recomputed after each step. This shrinks the per-frame amount
                    // and stops changes once a line reaches its target length.
                    if (i < newCharacters.Count)
                        difference[i] = newCharacters[i].Count - oldCharacters[i].Count;
                    else
                        difference[i] = -oldCharacters[i].Count;

                    if (i != 0)
                        alterText += "\n";

                    for (int j = 0; j < oldCharacters[i].Count; j++)
                    {
                        alterText += _chars[Random.Range(0, _chars.Length)];
                    }


                }

                alterText += "</font></size>";
                textMeshPro.text = alterText;
                accumulatedTime += _FRAME_TIME_CHANGE_TEXT_EFFECT;
                yield return _waitForFixedFrame;
            }

            // Phase 3 starts with every character scrambled. Flags are added for new lines and for
            // longer lines so each new character has one.
            for(int i = 0; i < falseCharacters.Count; i++)
            {
                for (int j = 0; j < falseCharacters[i].Count; j++)
                {
                    falseCharacters[i][j] = true;
                }
            }

            for(int i = 0; i < newCharacters.Count; i++)
            {

                if (i >= falseCharacters.Count)
                    falseCharacters.Add(new List<bool>());

                while(falseCharacters[i].Count < newCharacters[i].Count)
                {
                    falseCharacters[i].Add(true);
                }
            }

            accumulatedTime = 0;
            while (accumulatedTime < _changeFontTime)
            {
                string alterText = "";
                bool inTahoma = true;
                for (int i = 0; i < newCharacters.Count; i++)
                {

                    if (i != 0)
                        alterText += "\n";

                    for (int j = 0; j < newCharacters[i].Count; j++)
                    {
                        // The reverse of phase 1: each frame, each scrambled character has a 10%
                        // chance to settle into its real character.
                        if (falseCharacters[i][j] && Random.Range(0f, 1f) < 0.1f)
                        {
                            falseCharacters[i][j] = false;
                        }

                        if (falseCharacters[i][j] && !inTahoma)
                        {
                            alterText += "<size=35><font=Galactico-Basic SDF>";
                            alterText += _chars[Random.Range(0, _chars.Length)];
                            inTahoma = true;
                        }
                        else if (!falseCharacters[i][j] && inTahoma)
                        {
                            alterText += "</font></size>";
                            alterText += _chars[Random.Range(0, _chars.Length)];
                            inTahoma = false;
                        }
                        else
                            alterText += newCharacters[i][j];
                    }
                }

                if (inTahoma)
                    alterText += "</font></size>";

                textMeshPro.text = alterText;
                accumulatedTime += _FRAME_TIME_CHANGE_TEXT_EFFECT;
                yield return _waitForFixedFrame;
            }

            // The exact new text is set at the end, because phase 3 can finish with some
            // characters still scrambled and because tabs were expanded during the effect.
            textMeshPro.text = newText;
            _changingText = false;
            for (int i = 0; i < _pageButtons.Count; i++)
            {
                _pageButtons[i].SetInteractable(true);
            }
            yield return null;
        }

        #region Button Icons

        /// <summary>
        /// Animation to show the Right Page Button icon
        /// </summary>
        /// <param name="instantly">is to be shown instantly?</param>
        void ShowRightButtonIcon(bool instantly)
        {
            // Kill any running fade first so a show and a hide started close together do not fight
            // over the alpha. All icon fades ignore timeScale.
            _rightSelectorButton.DOKill();
            _rightSelectorButtonText.DOKill();

            if (instantly)
            {
                _rightSelectorButton.SetAlpha(1f);
                _rightSelectorButtonText.SetAlpha(1f);
            }
            else
            {
                _rightSelectorButton.DOFade(1f, 0.2f).SetUpdate(true);
                _rightSelectorButtonText.DOFade(1f, 0.2f).SetUpdate(true);
            }

            _rightButtonIconShown = true;
        }

        /// <summary>
        /// Animation to hide the Right Page Button icon
        /// </summary>
        /// <param name="instantly">is to be shown instantly?</param>
        void HideRightButtonIcon(bool instantly)
        {
            _rightSelectorButton.DOKill();
            _rightSelectorButtonText.DOKill();

            if (instantly)
            {
                _rightSelectorButton.SetAlpha(0f);
                _rightSelectorButtonText.SetAlpha(0f);
            }
            else
            {
                _rightSelectorButton.DOFade(0f, 0.2f).SetUpdate(true);
                _rightSelectorButtonText.DOFade(0f, 0.2f).SetUpdate(true);
            }

            _rightButtonIconShown = false;
        }

        /// <summary>
        /// Animation to show the Left Page Button icon
        /// </summary>
        /// <param name="instantly">is to be shown instantly?</param>
        void ShowLeftButtonIcon(bool instantly)
        {
            _leftSelectorButton.DOKill();
            _leftSelectorButtonText.DOKill();

            if (instantly)
            {
                _leftSelectorButton.SetAlpha(1f);
                _leftSelectorButtonText.SetAlpha(1f);
            }
            else
            {
                _leftSelectorButton.DOFade(1f, 0.2f).SetUpdate(true);
                _leftSelectorButtonText.DOFade(1f, 0.2f).SetUpdate(true);
            }

            _leftButtonIconShown = true;
        }

        /// <summary>
        /// Animation to hide the Left Page Button icon
        /// </summary>
        /// <param name="instantly">is to be shown instantly?</param>
        void HideLeftButtonIcon(bool instantly)
        {
            _leftSelectorButton.DOKill();
            _leftSelectorButtonText.DOKill();

            if (instantly)
            {
                _leftSelectorButton.SetAlpha(0f);
                _leftSelectorButtonText.SetAlpha(0f);
            }
            else
            {
                _leftSelectorButton.DOFade(0f, 0.2f).SetUpdate(true);
                _leftSelectorButtonText.DOFade(0f, 0.2f).SetUpdate(true);
            }

            _leftButtonIconShown = false;
        }

        #endregion
    }
}
