using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using System.Collections;
using DG.Tweening;
using DG.DeExtensions;
using System.Collections.Generic;


namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Base class for all menus in the game.
    /// </summary>
    public class Menu : MonoBehaviour
    {
        /// <summary>
        /// The canvas father of this menu.
        /// </summary>
        [SerializeField]
        [Tooltip("The canvas father of this menu.")]
        protected Canvas _canvas;

        /// <summary>
        /// The time the depeding menu (with delayHiding variable) will take to fade its alpha to 0 or to its previous value.
        /// </summary>
        [Space]
        [SerializeField]
        protected float _delayHiding = 0.5f;

        /// <summary>
        /// Images faded in and out with the menu; their alpha at Awake is the value restored on
        /// show.
        /// </summary>
        [SerializeField]
        protected List<Image> _fadeImages = new List<Image>();

        /// <summary>
        /// Texts faded with the menu; like the images, their Awake alpha is the target when the
        /// menu fades in.
        /// </summary>
        [SerializeField]
        protected List<TextMeshProUGUI> _fadeText = new List<TextMeshProUGUI>();

        /// <summary>
        /// The gameobject with the UI elements of this menu.
        /// </summary>
        [SerializeField]
        [Tooltip("The gameobject with the UI elements of this menu.")]
        protected GameObject _menu;

        /// <summary>
        /// The UI element selected when the menu is shown at the first time.
        /// </summary>
        [SerializeField]
        [Tooltip("The UI element selected when the menu is shown at the first time.")]
        protected Selectable _firstSelection;

        /// <summary>
        /// The UI element selected before this menu was changed for this one.
        /// </summary>
        protected Selectable _lastSelection;

        // To avoid double input execution
        [Space]
        [SerializeField]
        [Min(0)]
        protected float _justOpenedTime;
        /// <summary>
        /// True from ShowMenu until _justOpenedTime of real time passes (or the end of the frame
        /// when it is 0); button handlers ignore input meanwhile.
        /// </summary>
        protected bool _justOpened;
        /// <summary>
        /// True from HideMenuWithDelay until HideMenu runs, so a second click during the fade-out
        /// is ignored.
        /// </summary>
        protected bool _justClosed;

        /// <summary>
        /// Gates focus restoration; popups keep it false until their open animation ends.
        /// </summary>
        protected bool _interactable;

        // Input events
        protected UIInputController _inputController;

        /// <summary>
        /// Selection remembered when the application loses focus, reselected when focus returns.
        /// </summary>
        private GameObject _objectOnLosingFocus;

        private Sequence _fadeTweenSequence;

        /// <summary>
        /// Indexed in parallel with _fadeImages; entry i is the alpha image i fades back to.
        /// </summary>
        private List<float> _fadeImagesMaxAlpha;
        private List<float> _fadeTextMaxAlpha;

        /// <summary>
        /// Captures the designer-set alphas before OnEnable zeroes them; Awake runs first, so
        /// reordering would record 0 and fades would go nowhere.
        /// </summary>
        protected virtual void Awake()
        {
            _fadeImagesMaxAlpha = new List<float>();
            _fadeTextMaxAlpha = new List<float>();

            for (int i = 0; i < _fadeImages.Count; i++)
            {
                _fadeImagesMaxAlpha.Add(_fadeImages[i].color.a);
            }

            for (int i = 0; i < _fadeText.Count; i++)
            {
                _fadeTextMaxAlpha.Add(_fadeText[i].color.a);
            }
        }

        /// <summary>
        /// Taken in Start rather than Awake so the UIManager singleton is already initialized.
        /// </summary>
        protected virtual void Start()
        {
            _inputController = UIManager.Instance.InputController;
        }

        /// <summary>
        /// Every time the object is enabled, the fade targets start invisible so ShowMenu can fade
        /// them in.
        /// </summary>
        protected virtual void OnEnable()
        {
            foreach (Image image in _fadeImages)
            {
                image.SetAlpha(0.0f);
            }

            foreach (TextMeshProUGUI text in _fadeText)
            {
                text.SetAlpha(0.0f);
            }
        }

        /// <summary>
        /// On focus loss the EventSystem selection can be cleared, so it is saved here and
        /// reapplied on return if this menu is still open and interactable.
        /// </summary>
        protected virtual void OnApplicationFocus(bool focus)
        {
            if (!focus && EventSystem.current.currentSelectedGameObject != null)
            {
                _objectOnLosingFocus = EventSystem.current.currentSelectedGameObject;
            }
            else if (focus && _menu.activeSelf && _interactable && _objectOnLosingFocus != null)
            {
                StartCoroutine(OnApplicationFocusDelay());
            }
        }

        /// <summary>
        /// Waits a frame, then keeps reselecting each frame until the EventSystem holds a
        /// selection, since it may be cleared again right after focus returns.
        /// </summary>
        private IEnumerator OnApplicationFocusDelay()
        {
            yield return null;

            do
            {
                EventSystem.current.SetSelectedGameObject(_objectOnLosingFocus);
                yield return null;
            }
            while (EventSystem.current.currentSelectedGameObject == null);
        }

        /// <summary>
        /// Assigns the last UI element that selected in another menu so that we can continue from that element when we come back.
        /// </summary>
        /// <param name="lastSelection"></param>
        protected virtual void SetLastSelection(Selectable lastSelection)
        {
            _lastSelection = lastSelection;
        }

        /// <summary>
        /// Shows the menu and its UI elements.
        /// </summary>
        /// <param name="previousMenu">The previous menu is needed so that we can select its last UI element when we close this menu..</param>
        public virtual void ShowMenu(Menu previousMenu = null)
        {
            // Read before SetActive so the fade-in only plays when the menu was actually hidden;
            // reshowing an open menu does not reset alphas.
            bool wasActive = _menu.activeSelf;

            // Brings this canvas above inactive ones; HideMenu puts it back.
            _canvas.sortingOrder = _canvas.sortingOrder = GameLayersAndTags.UI_ACTIVE_CANVAS;

            _interactable = true;
            _menu.SetActive(true);

            _justOpened = true;
            StartCoroutine(JustOpenedCoroutine());

            // A remembered selection (set before going to a submenu) wins over _firstSelection and
            // is consumed, so the next fresh show starts at _firstSelection.
            if (_lastSelection != null)
            {
                _lastSelection.Select();
                _objectOnLosingFocus = _lastSelection.gameObject;
                EventSystem.current.SetSelectedGameObject(_lastSelection.gameObject);
                _lastSelection = null;
            }
            else if (_firstSelection != null)
            {
                _firstSelection.Select();
                _objectOnLosingFocus = _firstSelection.gameObject;
                EventSystem.current.SetSelectedGameObject(_firstSelection.gameObject);
            }

            if (!wasActive)
            {
                _fadeTweenSequence = DOTween.Sequence();

                for (int i = 0; i < _fadeImages.Count; i++)
                {
                    int j = i;
                    // Falls back to fully opaque if the list was added to after Awake and has no
                    // stored alpha.
                    float toAlpha = j < _fadeImagesMaxAlpha.Count ? _fadeImagesMaxAlpha[j] : 1.0f;

                    // All fades inserted at time 0 run in parallel; SetUpdate(true) uses unscaled
                    // time so they still animate while the game is paused with timeScale 0.
                    _fadeTweenSequence.Insert(0, _fadeImages[i].DOFade(toAlpha, _delayHiding).SetUpdate(true));
                }

                for (int i = 0; i < _fadeText.Count; i++)
                {
                    int j = i;
                    float toAlpha = j < _fadeTextMaxAlpha.Count ? _fadeTextMaxAlpha[j] : 1.0f;

                    _fadeTweenSequence.Insert(0, _fadeText[i].DOFade(toAlpha, _delayHiding).SetUpdate(true));
                }

                _fadeTweenSequence.Play().SetUpdate(true);
            }
        }

        /// <summary>
        /// Hides the UI elements and then the menu.
        /// </summary>
        /// <param name="nextMenu">The next menu needs to ask you if and show it when the menu is going to be hidden..</param>
        /// <param name="instantly">Hide the menu inmediately, without a delay</param>
        public virtual void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            _interactable = false;
            _justClosed = true;

            UIEvents.HidingMenu.Trigger(this);

            if (_delayHiding > 0 && !instantly)
            {
                StartCoroutine(HideMenuWithDelayCoroutine(nextMenu));
            }
            else
            {
                HideMenu(nextMenu);
            }
        }

        protected virtual IEnumerator HideMenuWithDelayCoroutine(Menu nextMenu)
        {
            // Hide UI elements
            _fadeTweenSequence = DOTween.Sequence();

            foreach (Image image in _fadeImages)
            {
                _fadeTweenSequence.Insert(0, image.DOFade(0.0f, _delayHiding).SetUpdate(true));
            }

            foreach (TextMeshProUGUI text in _fadeText)
            {
                _fadeTweenSequence.Insert(0, text.DOFade(0.0f, _delayHiding).SetUpdate(true));
            }

            _fadeTweenSequence.Play().SetUpdate(true);

            // Real-time wait matches the unscaled fades, so hiding completes while paused.
            yield return new WaitForSecondsRealtime(_delayHiding);

            HideMenu(nextMenu);
        }

        /// <summary>
        /// The next menu is shown before this one is deactivated so there is no frame with neither
        /// menu up.
        /// </summary>
        protected virtual void HideMenu(Menu nextMenu)
        {
            _canvas.sortingOrder = GameLayersAndTags.UI_NOT_ACTIVE_CANVAS;
            _interactable = false;

            // The Equals(null) check also rejects a Unity object that has been destroyed but whose
            // C# reference remains.
            if (nextMenu != null && !nextMenu.Equals(null))
            {
                nextMenu.ShowMenu(this);
            }

            _menu.SetActive(false);
            _justClosed = false;
        }

        /// <summary>
        /// A zero _justOpenedTime still blocks input until end of frame, so the press that opened
        /// the menu cannot also activate a button.
        /// </summary>
        public IEnumerator JustOpenedCoroutine()
        {
            if (_justOpenedTime == 0)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSecondsRealtime(_justOpenedTime);
            }

            _justOpened = false;
        }

        public bool IsJustOpened()
        {
            return _justOpened;
        }

        /// <summary>
        /// This menu is in the process of hiding but it is not hidden yet.
        /// </summary>
        /// <returns></returns>
        public bool IsJustClosed()
        {
            return _justClosed;
        }

        public float DelayHiding { get => _delayHiding; }
    }
}
