/*
 * Drives one slot button in a paged logs menu. SetLog receives the page number, derives the global
 * log number as slot plus five per page, loads and caches that page's localized XML, and fades in
 * either the locked or the unlocked artwork with a short or long border. ReadLog then asks the
 * logs menu to open the cached log node when it is unlocked, or plays a refusal sound otherwise.
 * While the button is enabled, a HidingMenu event fades all four images out.
 */
using DG.DeExtensions;
using DG.Tweening;
using MoreMountains.Tools;
using System;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class UILogButton : UIButtonMenu, MMEventListener<UIEvents.HidingMenu>
    {
        [SerializeField] LogsMenu _logsMenu;

        [SerializeField] Image _logImage;
        [SerializeField] Image _blockedImage;

        [SerializeField] Image _borderImage;
        [SerializeField] Image _borderImageLong;

        [SerializeField] TextMeshProUGUI _logIndex;
        [SerializeField] float _fadeTime = 0.3f;
        [SerializeField] int _index;

        [SerializeField]
        UISoundManager.UISoundTypes _unlockedLogSound = UISoundManager.UISoundTypes.OpenLoreContainer;

        [SerializeField]
        UISoundManager.UISoundTypes _lockedLogSound = UISoundManager.UISoundTypes.Negate;

        bool _unlocked;

        XmlNode _log;

        XmlDocument _xmlDocument;

        /// <summary>
        /// Page whose XML is currently loaded; resetting it to -1 on enable forces the next SetLog
        /// to reload.
        /// </summary>
        int _actualSeconIndex;

        protected override void Awake()
        {
            base.Awake();
            // All images start fully transparent and only become visible through the fades in
            // SetLog.
            _blockedImage.SetAlpha(0f);
            _borderImage.SetAlpha(0f);
            _borderImageLong.SetAlpha(0f);
            _logImage.SetAlpha(0f);
            _xmlDocument = new XmlDocument();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.MMEventStartListening();
            _actualSeconIndex = -1;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening();
        }

        public void SetLog(int secondIndex)
        {
            // The shown number is the slot plus five per page, e.g. slot 3 on page 2 shows 13; the
            // same sum is used for the unlock check and the border choice.
            _logIndex.text = (_index + (secondIndex * 5)).ToString();
            // The file is reloaded only when the page changed or no node is cached, so repeated
            // calls for the same page reuse _log.
            if (_actualSeconIndex != secondIndex || _xmlDocument == null || _log == null)
            {
                _actualSeconIndex = secondIndex;

                try
                {
                    // The asset name uses a one-based page and the language enum's name. A missing
                    // asset or malformed XML throws, and that is caught below, leaving _log null.
                    _xmlDocument.LoadXml(Resources.Load<TextAsset>("Logs/liv-" + (secondIndex + 1) + "-" + Enum.GetName(typeof(SettingsStatus.Language), GameManager.Instance.CurrentLanguage)).text);
                    _log = _xmlDocument.SelectSingleNode("/log-list/log[@index='" + _index + "']");
                }
                catch (Exception e)
                {
                    Debug.LogError("Error loading xml document: " + e.Message);
                    _log = null;
                }
            }

            if(_log == null)
            {
                Debug.Log("Log doesn't exist");
            }

            _unlocked = GameManager.Instance.IsLogUnlocked(_index + (secondIndex * 5));
            if (!_unlocked)
            {
                _blockedImage.sprite = Resources.Load<Sprite>("Logs/LogsImages/logimage-blocked-liv-" + (secondIndex + 1) + "-" + _index);
                // SetUpdate(true) makes the tween ignore Time.timeScale, so fades still play while
                // the game is paused.
                _blockedImage.DOFade(1f, _fadeTime).SetUpdate(true);

                // Numbers below 10 use the short border and larger ones the long border, e.g. 13
                // uses the long one.
                if ((_index + (secondIndex * 5)) < 10)
                {
                    _borderImage.DOFade(1f, _fadeTime).SetUpdate(true);
                    _borderImageLong.DOFade(0f, _fadeTime).SetUpdate(true);
                } else
                {
                    _borderImage.DOFade(0f, _fadeTime).SetUpdate(true);
                    _borderImageLong.DOFade(1f, _fadeTime).SetUpdate(true);
                }
                

                _logImage.DOFade(0f, _fadeTime).SetUpdate(true);
            }
            else
            {
                _logImage.sprite = Resources.Load<Sprite>("Logs/LogsImages/logimage-liv-" + (secondIndex + 1) + "-" + _index);
                
                _blockedImage.DOFade(0f, _fadeTime).SetUpdate(true);
                if ((_index + (secondIndex * 5)) < 10)
                {
                    _borderImage.DOFade(1f, _fadeTime).SetUpdate(true);
                    _borderImageLong.DOFade(0f, _fadeTime).SetUpdate(true);
                }
                else
                {
                    _borderImage.DOFade(0f, _fadeTime).SetUpdate(true);
                    _borderImageLong.DOFade(1f, _fadeTime).SetUpdate(true);
                }
                _logImage.DOFade(1f, _fadeTime).SetUpdate(true);
            }
        }

        public void ReadLog()
        {
            // Clicks are ignored while the menu reports it has just opened or closed.
            if(_logsMenu.IsJustClosed() || _logsMenu.IsJustOpened())
            {
                return;
            }

            // A locked log, or one whose node could not be found, only plays the locked sound.
            if (_unlocked && _log != null)
            {
                _logsMenu.GoToLogPageMenu(_log, _button);
                UIEvents.UISoundEvent.Trigger(_unlockedLogSound);
            } 
            else
            {
                UIEvents.UISoundEvent.Trigger(_lockedLogSound);
            }
        }

        public void OnMMEvent(UIEvents.HidingMenu eventType)
        {
            // The images fade out whatever the lock state, so the next SetLog fades them back in
            // from transparent.
            _blockedImage.DOFade(0f, _fadeTime).SetUpdate(true);
            _borderImage.DOFade(0f, _fadeTime).SetUpdate(true);
            _borderImageLong.DOFade(0f, _fadeTime).SetUpdate(true);
            _logImage.DOFade(0f, _fadeTime).SetUpdate(true);
        }

        public Button GetButton()
        {
            return _button;
        }
    }
}
