/*
 * Toggleable scene element keyed by the ID of its UUID component. A cooldown can limit its on/off
 * state, and the state is written to and restored from the save's ActiveElementsDictionary. Awake
 * reads the ID and may call the SetCooldown hook, and Start runs LateInitialization, which applies
 * ActiveOnStart once. Saving stores Active under the ID; loading resets the element, reruns late
 * initialization and then toggles it to the saved state. Event subscriptions follow OnEnable and
 * OnDisable unless ForceSaveListening keeps them alive while the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(UUID))]
    public class ActiveElement : MonoBehaviour, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.LoadGame>
    {
        public string ElementID { get; private set; }
        public bool ActiveOnStart;
        public bool Active { get; protected set; }

        [SerializeField] protected List<ActiveElement> AttachedElements;
        // If True, the element holds activation cooldown defined in the inheriting class
        [SerializeField][HideInInspector] protected bool _hasCooldown = false;
        // If True, the element sets automatically cooldown defined in the inheriting class
        [SerializeField][HideInInspector] protected bool _automaticCooldown = false;
        [SerializeField][HideInInspector] protected float _cooldown = 0f;
        /// <summary>
        /// Time.time of the last accepted toggle; -1 means no toggle counts yet, which lets
        /// CheckCooldown pass whatever _cooldown is.
        /// </summary>
        protected float _lastSwitchTime;

        public bool Initialized => _initialized;
        protected bool _initialized;
        // If True, object has listening from story beginning (to avoid problems in elements without scene load)
        protected bool _forceSaveListening = false;

        void Awake()
        {
            Initialization();
        }

        void Start()
        {
            LateInitialization();
        }

        protected virtual void SetCooldown() { }
        protected virtual void Initialization()
        {
            ElementID = GetComponent<UUID>().ID;
            // SetCooldown runs only when both flags are set; otherwise _cooldown keeps its
            // serialized value.
            if (_hasCooldown && _automaticCooldown)
            {
                SetCooldown();
            }
        }

        protected virtual  void LateInitialization()
        {
            // The _initialized guard makes this run once per lifecycle; ResetElement clears it so
            // a load can run it again.
            if (!_initialized)
            {
                if (ActiveOnStart)
                {
                    Switch();
                }
                _initialized = true;
                // Set after the ActiveOnStart toggle so that the start-up switch does not begin a
                // cooldown.
                _lastSwitchTime = -1;
            }
        }

        protected virtual  void ResetElement()
        {
            // Turning the element off and clearing both flags lets the next LateInitialization
            // reapply ActiveOnStart as on first start.
            if (Active)
            {
                Switch();
            }
            _initialized = false;
            _lastSwitchTime = -1;
        }

        public virtual void StartInjection(float time){}

        public virtual void StartAbsorption(float time){}

        public virtual void IsInjectionCompleted() { }

        public virtual  void IsAbsorptionCompleted() { }

        public virtual void IsInjectionInterrupted() { }

        public virtual void IsAbsorptionInterrupted() { }

        public virtual void Switch(InteractiveElement activator) { }

        public virtual void Switch(ActiveElement activator) { }

        protected virtual void Switch()
        {
            // A rejected toggle leaves Active and _lastSwitchTime unchanged, and the caller gets
            // no signal that it was ignored.
            if (CheckCooldown())
            {
                Active = !Active;
                _lastSwitchTime = Time.time;
            }
        }

        protected virtual bool CheckCooldown()
        {
            // Passes when there is no cooldown, when no toggle is recorded, or when strictly more
            // than _cooldown seconds have passed; with _cooldown 2 and a toggle at 10 s, a call at
            // 11.5 s fails and one at 12.1 s passes.
            return  _hasCooldown == false ||
                    _lastSwitchTime == -1 ||
                    Time.time - _lastSwitchTime > _cooldown;
        }

        public virtual void ForceSaveListening()
        {
            // While this flag is set, OnEnable and OnDisable skip their own subscription calls, so
            // disabling the object does not stop it from receiving save and load events.
            _forceSaveListening = true;
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        public virtual void ReleaseSaveListening()
        {
            _forceSaveListening = false;
            // A disabled object drops its subscriptions here; an enabled one keeps them until
            // OnDisable removes them.
            if (!isActiveAndEnabled)
            {
                this.MMEventStopListening<GameEvents.SaveGame>();
                this.MMEventStopListening<GameEvents.LoadGame>();
            }
        }

        protected virtual  void OnEnable()
        {
            if (!_forceSaveListening)
            {
                this.MMEventStartListening<GameEvents.SaveGame>();
                this.MMEventStartListening<GameEvents.LoadGame>();
            }
        }

        protected virtual void OnDisable()
        {
            if (!_forceSaveListening)
            {
                this.MMEventStopListening<GameEvents.SaveGame>();
                this.MMEventStopListening<GameEvents.LoadGame>();
            }
        }

        public virtual void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene
            // Request a specific PathScene because it allows different objects to listen the event in the same scene
            if (eventType.PathScene != "")
            {
                // An empty PathScene addresses every scene; otherwise only elements in the scene
                // with exactly that path respond.
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // If client calls this event before the element was awake
            if (!_initialized)
            {
                return;
            }

            // Removing an earlier entry first lets repeated saves overwrite the value, since
            // Dictionary.Add throws on a duplicate key.
            if (eventType.GameSave.ActiveElementsDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.ActiveElementsDictionary.Remove(ElementID);
            }
            eventType.GameSave.ActiveElementsDictionary.Add(ElementID, Active);
        }

        public virtual void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene           
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // Reset followed by late initialization restores the ActiveOnStart state and sets
            // _lastSwitchTime to -1, so the cooldown never blocks the Switch below; with no saved
            // entry the start state is kept.
            ResetElement();
            LateInitialization();

            bool state;
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out state))
            {
                if(state != Active)
                {
                    Switch();
                }
            }
        }

        public bool HasCooldown => _hasCooldown;
        public bool AutomaticCooldown => _automaticCooldown;
        public float Cooldown => _cooldown;
        /// <summary>
        /// Same test as CheckCooldown, exposed for callers outside the class hierarchy.
        /// </summary>
        public bool IsCooldownFinished => _hasCooldown == false || _lastSwitchTime == -1 || Time.time - _lastSwitchTime > _cooldown;

        private void OnDrawGizmos()
        {
            // Draws a red X, four units across, over the element for each null entry in
            // AttachedElements, which marks a missing link in the editor.
            foreach (ActiveElement attachedElement in AttachedElements)
            {
                if (attachedElement == null)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(transform.position + new Vector3(-2, 2, 0), transform.position + new Vector3(2, -2, 0));
                    Gizmos.DrawLine(transform.position + new Vector3(2, 2, 0), transform.position + new Vector3(-2, -2, 0));
                }
            }
        }
    }
}
