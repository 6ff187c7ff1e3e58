// Stand-in for UnityEngine.EventSystems: EventSystem (selection), event data, handler interfaces, ExecuteEvents, input modules, UIBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    // ---------------------------------------------------------------- handler interfaces
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    // ---------------------------------------------------------------- event data
    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left is defined here; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; } = InputButton.Left;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    // ---------------------------------------------------------------- dispatch
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        // The components of go that handle T and are switched on (an object that is off gets no events).
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T h)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                list.Add(h);
            }
            return list;
        }

        /// <summary>Calls functor on every handler of T on target; true when there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }

    // ---------------------------------------------------------------- behaviours
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>Keeps the selected object; changing it sends OnDeselect to the old one and OnSelect to the new one.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static bool s_Hooked;

        GameObject m_Selected;
        bool m_SelectionGuard;
        BaseEventData m_DummyData;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                if (value == null) return;
                int i = s_Systems.IndexOf(value);
                if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
                else if (i < 0) s_Systems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject { get; set; }
        public bool alreadySelecting => m_SelectionGuard;

        public GameObject currentSelectedGameObject => m_Selected == null ? null : m_Selected;

        public BaseInputModule currentInputModule
        {
            get
            {
                if (gameObject == null) return null;
                foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) return m;
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Hooked)
            {
                s_Hooked = true;
                DataLoop.Hook();
                DataLoop.Cleared += () => s_Systems.Clear();
            }
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_Selected == null && firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject);
        }

        // Each frame the first event system lets its active input module turn input into events.
        protected virtual void Update()
        {
            // In Unity, Update moves between input modules by calling ShouldActivateModule on each
            // one and activating or deactivating them. This stub picks only the first enabled
            // module and processes it when that module agrees.
            if (current != this) return;
            foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) m.UpdateModule();
            BaseInputModule module = currentInputModule;
            if (module != null && module.IsModuleSupported() && module.ShouldActivateModule()) module.Process();
        }

        BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_Selected) return;
                pointer ??= baseEventDataCache;
                GameObject old = m_Selected;
                if (old != null) ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                if (selected != null) ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        public override string ToString() => "Selected: " + (currentSelectedGameObject != null ? currentSelectedGameObject.name : "null");
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        /// <summary>Turns the module's input into events for the event system.</summary>
        public abstract void Process();

        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => isActiveAndEnabled;
        public virtual void UpdateModule() { }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    /// <summary>The legacy-input module. The game reads its input through the Input System module; this one sends nothing.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// At this point Unity's module turns legacy input into pointer, move, submit and cancel
        /// events.
        /// </summary>
        public override void Process() { }
    }
}
