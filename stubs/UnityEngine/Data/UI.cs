// Stand-in for UnityEngine.UI: Graphic, MaskableGraphic, Image, Text, Selectable, Navigation, Button, Slider, Dropdown (data holders with their events; nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // ---------------------------------------------------------------- graphics
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        CanvasRenderer m_CanvasRenderer;
        AlphaFade m_Fade;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null || m_CanvasRenderer.gameObject != gameObject)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        /// <summary>Fades the canvas renderer's alpha from its current value to `alpha` over `duration` seconds.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (m_Fade != null) m_Fade.Cancelled = true;
            m_Fade = null;
            CanvasRenderer cr = canvasRenderer;
            if (duration <= 0f || cr.GetAlpha() == alpha)
            {
                cr.SetAlpha(alpha);
                return;
            }
            m_Fade = new AlphaFade(this, cr.GetAlpha(), alpha, duration, ignoreTimeScale);
            DataLoop.Register(m_Fade);
        }

        sealed class AlphaFade : IDataTicked
        {
            readonly Graphic m_Graphic;
            readonly float m_From, m_To, m_Duration;
            readonly bool m_Unscaled;
            float m_Elapsed;
            internal bool Cancelled;

            internal AlphaFade(Graphic g, float from, float to, float duration, bool unscaled)
            {
                m_Graphic = g; m_From = from; m_To = to; m_Duration = duration; m_Unscaled = unscaled;
            }

            public bool Tick()
            {
                if (Cancelled || m_Graphic == null) return false;
                if (!m_Graphic.isActiveAndEnabled) return true;
                m_Elapsed += m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                float k = Mathf.Clamp01(m_Elapsed / m_Duration);
                m_Graphic.canvasRenderer.SetAlpha(m_From + (m_To - m_From) * k);
                return k < 1f;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Only Simple is defined in this stub; Unity's Image.Type also has Sliced, Tiled and
        /// Filled.
        /// </summary>
        public enum Type { Simple = 0 }

        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
    }

    // ---------------------------------------------------------------- navigation and selectables
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };

        public bool Equals(Navigation other)
            => mode == other.mode && wrapAround == other.wrapAround && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
               && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;

        public override bool Equals(object obj) => obj is Navigation n && Equals(n);
        public override int GetHashCode() => HashCode.Combine(mode, wrapAround);
    }

    /// <summary>
    /// A UI element that can be selected through the EventSystem. Its interactable flag, navigation links and
    /// selection and pointer state are kept; moves go to the linked (or nearest, in Automatic mode) selectable.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        static bool s_Hooked;

        bool m_Interactable = true;
        Navigation m_Navigation = Navigation.defaultNavigation;

        protected Selectable() { }

        public static Selectable[] allSelectablesArray
        {
            get { s_Selectables.RemoveAll(s => s == null); return s_Selectables.ToArray(); }
        }

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && gameObject != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// These flags only record state in this stub; Unity's Selectable also runs its colour or
        /// sprite transition each time they change.
        /// </summary>
        protected bool isPointerInside { get; private set; }
        protected bool isPointerDown { get; private set; }
        protected bool hasSelection { get; private set; }

        /// <summary>Interactable, and no parent CanvasGroup switches interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            Transform t = transform;
            while (t != null)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
                t = t.parent;
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Hooked)
            {
                s_Hooked = true;
                DataLoop.Hook();
                DataLoop.Cleared += () => s_Selectables.Clear();
            }
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            base.OnDisable();
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        // ---- navigation ----
        /// <summary>The nearest other selectable in direction `dir` (world space), scored by alignment over distance.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable result = null;
            foreach (Selectable sel in allSelectablesArray)
            {
                if (ReferenceEquals(sel, this) || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                if (!sel.isActiveAndEnabled) continue;
                // This stub measures from transform positions; Unity measures from the edge of
                // this element's RectTransform, in the move direction, to each candidate's rect
                // centre, so the choice can differ for large or offset rects.
                Vector3 v = sel.transform.position - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; result = sel; }
            }
            return result;
        }

        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down);

        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDir);
            return null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        // ---- pointer and selection state ----
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// BottomToTop (2) is absent in this stub, unlike Unity, which has all four directions; a
        /// vertical slider here can only be TopToBottom, which is reversed.
        /// </summary>
        public enum Direction { LeftToRight = 0, RightToLeft = 1, TopToBottom = 3 }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// Nothing sets these three in this stub, so the range stays 0 to 1 and values are never
        /// rounded, unlike Unity, whose minValue, maxValue and wholeNumbers can be set.
        /// </summary>
        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; } = Direction.LeftToRight;

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        bool horizontal => direction == Direction.LeftToRight || direction == Direction.RightToLeft;
        bool reversed => direction == Direction.RightToLeft || direction == Direction.TopToBottom;
        float stepSize => m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;

        /// <summary>A move along the slider's axis changes its value by one step; other moves navigate.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (horizontal && FindSelectableOnLeft() == null) Set(reversed ? value + stepSize : value - stepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (horizontal && FindSelectableOnRight() == null) Set(reversed ? value - stepSize : value + stepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (!horizontal && FindSelectableOnUp() == null) Set(reversed ? value - stepSize : value + stepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (!horizontal && FindSelectableOnDown() == null) Set(reversed ? value + stepSize : value - stepSize, true);
                    else base.OnMove(eventData);
                    break;
            }
        }

        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnDown();
    }

    /// <summary>
    /// No option list opens in this stub: unlike Unity's Dropdown, a click or submit does nothing,
    /// and the value changes only through the value setter.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public Image captionImage { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value { get => m_Value; set => Set(value, true); }

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        /// <summary>Shows the chosen option's text and image in the caption.</summary>
        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null)
            {
                captionImage.sprite = data?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }
    }
}
