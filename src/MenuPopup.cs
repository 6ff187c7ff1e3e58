/*
 * Gives a menu a popup-style open and close animation on top of the base menu behaviour. On show,
 * the dark background and the listed texts fade in, then the container grows from zero to a thin
 * full-width strip and then to its full size; input is enabled again only when that last step
 * ends. Hiding plays the same steps in reverse after waiting _delayHiding, then calls the base
 * HideMenu and the HideDel callback. Both paths kill any running sequence first, so a show that
 * interrupts a hide, or the reverse, starts again from a known state.
 */
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using TMPro;
using DG.Tweening;
using DG.DeExtensions;
using System.Collections.Generic;

namespace SelveRa.EvbeLia
{
    public class MenuPopup : Menu
    {
        public delegate void HideDelegate();
        /// <summary>
        /// Invoked after HideMenu when the close animation finishes, so listeners see this menu
        /// already inactive and the next menu already shown.
        /// </summary>
        public HideDelegate HideDel;

        [SerializeField]
        private List<TextMeshProUGUI> _plussesText = new List<TextMeshProUGUI>();
        [SerializeField]
        private RectTransform _container;
        [SerializeField]
        private Image _blackBackground;

        [SerializeField]
        private float _openFadeTime = 0.2f;
        [SerializeField]
        private float _open1Time = 0.4f;
        [SerializeField]
        private float _open2Time = 0.4f;

        /// <summary>
        /// Captured in Awake, before any ShowEffects call sets sizeDelta to zero; it is the size
        /// the open animation grows back to.
        /// </summary>
        private Vector2 _initialSize;
        private float _initialBlackBackgroundAlpha;
        private Sequence _openSequence;

        /// <summary>
        /// Height of the thin strip stage between zero size and full size.
        /// </summary>
        private const float _MIN_DIMENSION = 5.0f;

        protected override void Awake()
        {
            base.Awake();

            _initialSize = _container.sizeDelta;

            _initialBlackBackgroundAlpha = _blackBackground.color.a;
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            // The base call sets _interactable to true, so ShowEffects must run after it to turn
            // input off until the animation ends.
            base.ShowMenu(previousMenu);

            ShowEffects();
        }

        public override void HideMenuWithDelay(Menu nextMenu = null, bool instantly = false)
        {
            // Replaces the base hide without calling it, so the base fade of the listed images and
            // texts, the HidingMenu event and _justClosed are not used here.
            HideEffects(nextMenu, instantly);
        }

        protected void ShowEffects()
        {
            _interactable = false;

            _container.sizeDelta = Vector2.zero;

            if (_openSequence != null)
            {
                // Killing without completing skips the OnComplete callbacks, so an interrupted
                // hide never calls HideMenu or HideDel, and an interrupted show never re-enables
                // input.
                _openSequence.Kill(false);
            }

            _openSequence = DOTween.Sequence().SetUpdate(true);

            _blackBackground.SetAlpha(0.0f);

            _openSequence.Insert(0f, _blackBackground.DOFade(_initialBlackBackgroundAlpha, _openFadeTime).SetUpdate(true));

            foreach (TextMeshProUGUI text in _plussesText)
            {
                text.SetAlpha(0.0f);

                _openSequence.Insert(0f, text.DOFade(1.0f, _openFadeTime));
            }

            // With the defaults 0.2, 0.4 and 0.4: fades run from 0 to 0.2 s, the strip grows from
            // 0.2 to 0.6 s, the full size is reached at 1.0 s, and PopupEffectsFinished runs then.
            _openSequence.Insert(_openFadeTime, _container.DOSizeDelta(new Vector2(_initialSize.x, _MIN_DIMENSION), _open1Time, false).SetUpdate(true));
            _openSequence.Insert(_openFadeTime + _open1Time, _container.DOSizeDelta(_initialSize, _open2Time, false).SetUpdate(true))
                .OnComplete(PopupEffectsFinished);

            _openSequence.Play().SetUpdate(true);

            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.OpenPopupMenu);
        }

        protected void HideEffects(Menu nextMenu = null, bool instantly = false)
        {
            _interactable = false;

            if (_openSequence != null)
            {
                _openSequence.Kill(false);
            }

            _openSequence = DOTween.Sequence();

            // Each stage uses the duration of its open counterpart. With _delayHiding 0.5 and the
            // defaults: strip from 0.5 to 0.9 s, zero size at 1.3 s, fades end at 1.5 s, then the
            // OnComplete runs.
            _openSequence.Insert(_delayHiding, _container.DOSizeDelta(new Vector2(_initialSize.x, _MIN_DIMENSION), _open2Time, false).SetUpdate(true));
            _openSequence.Insert(_delayHiding + _open2Time, _container.DOSizeDelta(Vector2.zero, _open1Time, false).SetUpdate(true));

            _openSequence.Insert(_delayHiding + _open2Time + _open1Time, _blackBackground.DOFade(0.0f, _openFadeTime).SetUpdate(true));

            foreach (TextMeshProUGUI text in _plussesText)
            {
                _openSequence.Insert(_delayHiding + _open2Time + _open1Time, text.DOFade(0.0f, _openFadeTime).SetUpdate(true));
            }

            _openSequence.OnComplete(() => { HideMenu(nextMenu); HideDel?.Invoke(); });

            _openSequence.Play().SetUpdate(true);

            UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.ClosePopupMenu);
        }

        /// <summary>
        /// In this class, the only place where input is turned back on after ShowEffects.
        /// </summary>
        protected virtual void PopupEffectsFinished()
        {
            _interactable = true;
        }
    }
}
