/*
 * Schedules visibility and activation changes on sprites, game objects, colliders, particle
 * systems, stream generators and other triggers when a matching collider enters this one, and
 * saves and restores which of those changes have run. Activate builds one DOTween sequence, and
 * Activation, Deactivation and ResetOjects insert timed callbacks into it. Each target list is
 * paired with a delay list of the same length, and CheckDelayArraysIntegrity in Awake makes the
 * lengths match before any callback is scheduled. On save events the executed flags and the
 * collider state go into the save under the UUID-derived ID. On preload events the saved state is
 * reapplied at once, without delays.
 */
using System.Collections.Generic;
using SelveRa.EvbeLia;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia {
    /// <summary>
    /// Awake reads both of these components without a null check, so the attributes make Unity add
    /// them whenever this component is added.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(UUID))]
    public class ActivationTrigger : MonoBehaviour, MMEventListener<GameEvents.SaveGame>, MMEventListener<GameEvents.PreloadGame> {

        /// <summary>
        /// A collider counts only if the bit for its layer is set in this mask; see
        /// OnTriggerEnter2D.
        /// </summary>
        [SerializeField] public LayerMask _activationMask;
        /// <summary>
        /// Copied from the UUID component in Awake. It is the key in the save's VisibilityTriggers
        /// dictionary and is compared against linked triggers so that this trigger is never marked
        /// executed by its own reversal.
        /// </summary>
        public string ActivationTriggerID { get; private set; }

        [Space][Tooltip("Trigger the activation at the start.")][SerializeField] public bool _activateOnStart = false;
        [Tooltip("Used to disable the trigger after the first execution.")][SerializeField] bool _disposable = false;

        /// <summary>
        /// Each callback fires at _delay plus its own entry in the matching delay list, measured
        /// from the start of the sequence. For example, _delay 1 and an item delay of 0.5 place
        /// that item's callback at 1.5 seconds.
        /// </summary>
        [Space][Tooltip("A general delay in the execution of activation and deactivation. This delay is summed to the delay of each object.")][SerializeField] float _delay = 0f;

        /// <summary>
        /// When true and the preload event reports a level start, PreloadGame applies the
        /// activation immediately instead of reading the save.
        /// </summary>
        [Space][SerializeField] bool _isFirstScene = false;
        /// <summary>
        /// When true, enabling a game object also activates every Transform beneath it, including
        /// inactive ones, rather than only the root.
        /// </summary>
        [SerializeField, HideInInspector] bool _enableGameObjectsChildren = true;

        /// <summary>
        /// Every target list below is paired with the float list that follows it: index i of the
        /// delay list is the extra delay for index i of the target list.
        /// </summary>
        [SerializeField, HideInInspector] List<SpriteRenderer> _spritesToEnable = null;
        [SerializeField, HideInInspector] List<float> _spritesToEnableDelay = null;
        
        [SerializeField, HideInInspector] List<GameObject> _gameObjectsToEnable = null;
        [SerializeField, HideInInspector] List<float> _gameObjectsToEnableDelay = null;

        [SerializeField, HideInInspector] List<Collider2D> _collidersToEnable = null;
        [SerializeField, HideInInspector] List<float> _collidersToEnableDelay = null;

        [SerializeField, HideInInspector] List<ParticleSystem> _particleSystemToEnable = null;
        [SerializeField, HideInInspector] List<float> _particleSystemToEnableDelay = null;

        [SerializeField, HideInInspector] List<CharacterStreamGenerator> _characterStreamGeneratorToEnable = null;
        [SerializeField, HideInInspector] List<float> _characterStreamGeneratorToEnableDelay = null;

        /// <summary>
        /// Triggers in this list are re-armed on activation through SetExecuted(false), which
        /// re-enables their collider and clears both of their flags.
        /// </summary>
        [SerializeField, HideInInspector] List<ActivationTrigger> _activationTriggersToEnable = null;
        [SerializeField, HideInInspector] List<float> _activationTriggersToEnableDelay = null;

        /// <summary>
        /// These getters return the serialized target lists themselves, not copies. They expose
        /// only the targets; the delay lists stay private.
        /// </summary>
        public List<SpriteRenderer> SpriteToEnable { get { return _spritesToEnable; } }
        public List<SpriteRenderer> SpriteToDisable { get { return _spritesToDisable; } }
        public List<GameObject> GameObjectToEnable { get { return _gameObjectsToEnable; } }
        public List<GameObject> GameObjectToDisable { get { return _gameObjectsToDisable; } }
        public List<Collider2D> CollidersToEnable { get { return _collidersToEnable; } }
        public List<Collider2D> CollidersToDisable { get { return _collidersToDisable; } }
        public List<ParticleSystem> ParticleSystemToEnable { get { return _particleSystemToEnable; } }
        public List<ParticleSystem> ParticleSystemToDisable { get { return _particleSystemToDisable; } }
        public List<CharacterStreamGenerator> CharacterStreamGeneratorToEnable { get { return _characterStreamGeneratorToEnable; } }
        public List<CharacterStreamGenerator> CharacterStreamGeneratorToDisable { get { return _characterStreamGeneratorToDisable; } }
        public List<CharacterStreamGenerator> CharacterStreamGeneratorToReset { get { return _characterStreamGeneratorToReset; } }
        public List<DarkLightSpawner> DarklightToReset { get { return _darklightToReset; } }
        public List<ActivationTrigger> ActivationTriggersToEnable { get { return _activationTriggersToEnable; } }
        public List<ActivationTrigger> ActivationTriggersToDisable { get { return _activationTriggersToDisable; } }
        public List<ActivationTrigger> ActivationTriggersToReset { get { return _activationTriggersToReset; } }

        /// <summary>
        /// The disable and reset groups mirror the enable group. Deactivation applies the opposite
        /// operation to each kind, and Deactivation with isOpposite set undoes it.
        /// </summary>
        [SerializeField, HideInInspector] List<SpriteRenderer> _spritesToDisable = null;
        [SerializeField, HideInInspector] List<float> _spritesToDisableDelay = null;

        [SerializeField, HideInInspector] bool _disableGameObjectsChildren = true;
        [SerializeField, HideInInspector] List<GameObject> _gameObjectsToDisable = null;
        [SerializeField, HideInInspector] List<float> _gameObjectsToDisableDelay = null;

        [SerializeField, HideInInspector] List<Collider2D> _collidersToDisable = null;
        [SerializeField, HideInInspector] List<float> _collidersToDisableDelay = null;

        [SerializeField, HideInInspector] List<ParticleSystem> _particleSystemToDisable = null;
        [SerializeField, HideInInspector] List<float> _particleSystemToDisableDelay = null;

        [SerializeField, HideInInspector] List<CharacterStreamGenerator> _characterStreamGeneratorToDisable = null;
        [SerializeField, HideInInspector] List<float> _characterStreamGeneratorToDisableDelay = null;

        [SerializeField, HideInInspector] List<ActivationTrigger> _activationTriggersToDisable = null;
        [SerializeField, HideInInspector] List<float> _activationTriggersToDisableDelay = null;

        /// <summary>
        /// The three reset lists are used only by ResetOjects, which Activate skips when it is
        /// called with onStart true.
        /// </summary>
        [SerializeField, HideInInspector] List<DarkLightSpawner> _darklightToReset = null;
        [SerializeField, HideInInspector] List<float> _darklightToResetDelay = null;

        [SerializeField, HideInInspector] List<CharacterStreamGenerator> _characterStreamGeneratorToReset = null;
        [SerializeField, HideInInspector] List<float> _characterStreamGeneratorToResetDelay = null;

        [SerializeField, HideInInspector] List<ActivationTrigger> _activationTriggersToReset = null;
        [SerializeField, HideInInspector] List<float> _activationTriggersToResetDelay = null;

        /// <summary>
        /// Cached in Awake. Activate may turn it off for disposable triggers, and SetExecuted,
        /// Reset and PreloadGame also write it.
        /// </summary>
        Collider2D _collider = null;

        /// <summary>
        /// These flags are set when callbacks are scheduled, not when they fire, so a save taken
        /// mid-sequence already records the step as executed.
        /// </summary>
        bool _activationExecuted;
        bool _deactivationExectuted;
        /// <summary>
        /// The collider's enabled state captured in Awake; Reset restores it.
        /// </summary>
        bool _colliderEnableOnStart;

        /// <summary>
        /// Holds the sequence currently being built or played. Activate uses it to refuse
        /// overlapping activations, and PreloadGame kills and replaces it.
        /// </summary>
        Sequence _tweenSequence;

        /// <summary>
        /// Sets up the ID, the collider cache and the flags before Start, because Start may call
        /// Activate, which needs them.
        /// </summary>
        void Awake() {
            ActivationTriggerID = GetComponent<UUID>().ID;
            _collider = GetComponent<Collider2D>();
            _colliderEnableOnStart = _collider.enabled;
            _activationExecuted = false;
            _deactivationExectuted = false;

            // Has to run before any Activation, Deactivation or ResetOjects, since they index the
            // delay lists with the target list indices.
            CheckDelayArraysIntegrity();
        }

        /// <summary>
        /// An activation run from Start skips the reset lists and leaves the collider on even for a
        /// disposable trigger.
        /// </summary>
        void Start() {
            if (_activateOnStart)
                Activate(true);
        }

        /// <summary>
        /// The subscriptions are paired with OnDisable, so a disabled trigger neither writes to a
        /// save nor restores from one.
        /// </summary>
        void OnEnable() {
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.PreloadGame>();
        }

        void OnDisable() {
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.PreloadGame>();
        }

        /// <summary>
        /// Passing true marks both steps done and turns the collider off, so this trigger can no
        /// longer fire. Passing false clears both flags and turns the collider on, which re-arms
        /// it. Other triggers call this from their enable and disable lists.
        /// </summary>
        public void SetExecuted(bool isExecuted) {
            _collider.enabled = !isExecuted;
            _activationExecuted = isExecuted;
            _deactivationExectuted = isExecuted;
        }

        public bool IsActivationExecuted() {
            return _activationExecuted;
        }
        public bool IsDeactivationExecuted() {
            return _deactivationExectuted;
        }

        /// <summary>
        /// Unlike SetExecuted(false), this restores the collider to the state it had in Awake
        /// rather than forcing it on.
        /// </summary>
        public void Reset() {
            _collider.enabled = _colliderEnableOnStart;
            _activationExecuted = false;
            _deactivationExectuted = false;
        }

        void OnTriggerEnter2D(Collider2D other) {
            // Shifts 1 left by the entering object's layer number and tests that bit in the mask.
            // For example, layer 8 gives 256, which passes only if layer 8 is selected in the
            // mask.
            if ((_activationMask & (1 << other.gameObject.layer)) != 0) {
                Activate();
            }
        }

        /// <summary>
        /// Builds a fresh sequence and fills it with the activation callbacks, then the
        /// deactivation callbacks, then (outside of start) the reset callbacks, then plays it.
        /// Every group shares the same time origin, so only the delays decide what fires first.
        /// </summary>
        public void Activate(bool onStart = false) {
            // While the previous sequence is still alive, further entries into the trigger are
            // ignored, so no activation ever overlaps another.
            if (_tweenSequence != null && _tweenSequence.active)
                return;

            _tweenSequence = DOTween.Sequence();

            Activation(false);
            Deactivation(false);
            // Start-time activation leaves the reset targets alone.
            if (!onStart)
                ResetOjects();

            _tweenSequence.Play();

            // After a normal activation, a disposable trigger disables its own collider so it
            // cannot fire again. Reset or SetExecuted(false) can re-arm it.
            if(_disposable && !onStart)
                _collider.enabled = false;
        }

        /// <summary>
        /// isOpposite false applies the enable list, and true reverses it. ignoreDelay false
        /// inserts timed callbacks into _tweenSequence, so that sequence must already exist.
        /// ignoreDelay true changes every target at once and does not touch the sequence, which is
        /// how PreloadGame restores state.
        /// </summary>
        void Activation(bool isOpposite, bool ignoreDelay = false) {
            if (!ignoreDelay) {
                if (!isOpposite) {
                    // Recorded at scheduling time; the actual changes happen later when each
                    // callback fires.
                    _activationExecuted = true;

                    for (int i = 0; i < _spritesToEnable.Count; i++) {
                        // Copies the loop index so each lambda captures its own value. Capturing i
                        // directly would make every callback see the final count when it runs.
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _spritesToEnableDelay[j], () => _spritesToEnable[j].enabled = true);
                    }

                    if (_enableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => _gameObjectsToEnable[j].SetActive(true));

                            // GetComponentsInChildren with true includes inactive objects and the
                            // root's own Transform. The list is built now, so children added
                            // before the callback fires are not included.
                            List<Transform> children = new List<Transform>(_gameObjectsToEnable[j].GetComponentsInChildren<Transform>(true));

                            // Each child is scheduled at the same time as its root, so the whole
                            // hierarchy becomes active together.
                            for (int k = 0; k < children.Count; k++) {
                                int l = k;
                                _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => children[l].gameObject.SetActive(true));
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => _gameObjectsToEnable[j].SetActive(true));
                        }
                    }
                    for (int i = 0; i < _collidersToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _collidersToEnableDelay[j], () => _collidersToEnable[j].enabled = true);
                    }
                    for (int i = 0; i < _particleSystemToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _particleSystemToEnableDelay[j], () => _particleSystemToEnable[j].Play());
                    }
                    for (int i = 0; i < _characterStreamGeneratorToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _characterStreamGeneratorToEnableDelay[j], () => _characterStreamGeneratorToEnable[j].StartStream());
                    }
                    for (int i = 0; i < _activationTriggersToEnable.Count; i++) {
                        int j = i;
                        // Re-arms each linked trigger when its delay elapses; a linked trigger can
                        // then fire again on contact.
                        _tweenSequence.InsertCallback(_delay + _activationTriggersToEnableDelay[j], () => _activationTriggersToEnable[j].SetExecuted(false));
                    }

                } else {
                    // Reverses the enable list: sprites and colliders go off, objects are
                    // deactivated, particles stop and streams stop.
                    _activationExecuted = false;

                    for (int i = 0; i < _spritesToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _spritesToEnableDelay[j], () => _spritesToEnable[j].enabled = false);
                    }

                    if (_enableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            int j = i;
                            // In the reversal, children are queued before their root, the reverse
                            // of the forward order.
                            List<Transform> children = new List<Transform>(_gameObjectsToEnable[j].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                int l = k;
                                _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => children[l].gameObject.SetActive(false));
                            }

                            _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => _gameObjectsToEnable[j].SetActive(false));
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToEnableDelay[j], () => _gameObjectsToEnable[j].SetActive(false));
                        }
                    }
                    for (int i = 0; i < _collidersToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _collidersToEnableDelay[j], () => _collidersToEnable[j].enabled = false);
                    }
                    for (int i = 0; i < _particleSystemToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _particleSystemToEnableDelay[j], () => _particleSystemToEnable[j].Stop());
                    }
                    for (int i = 0; i < _characterStreamGeneratorToEnable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _characterStreamGeneratorToEnableDelay[j], () => _characterStreamGeneratorToEnable[j].StopStream());
                    }

                    for (int i = 0; i < _activationTriggersToEnable.Count; i++) {
                        int j = i;
                        // Skips any linked entry with this trigger's own ID, so reverting does not
                        // disable this trigger's collider through SetExecuted(true).
                        if (!_activationTriggersToEnable[j].ActivationTriggerID.Equals(ActivationTriggerID))
                            _tweenSequence.InsertCallback(_delay + _activationTriggersToEnableDelay[j], () => _activationTriggersToEnable[j].SetExecuted(true));
                    }
                }
            } else {
                // Same operations as the delayed branch, applied synchronously in list order.
                if (!isOpposite) {
                    _activationExecuted = true;

                    for (int i = 0; i < _spritesToEnable.Count; i++) {
                        _spritesToEnable[i].enabled = true;
                    }

                    if (_enableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            _gameObjectsToEnable[i].SetActive(true);

                            List<Transform> children = new List<Transform>(_gameObjectsToEnable[i].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                children[k].gameObject.SetActive(true);
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            _gameObjectsToEnable[i].SetActive(true);
                        }
                    }

                    for (int i = 0; i < _collidersToEnable.Count; i++) {
                        _collidersToEnable[i].enabled = true;
                    }
                    for (int i = 0; i < _particleSystemToEnable.Count; i++) {
                        _particleSystemToEnable[i].Play();
                    }
                    for (int i = 0; i < _characterStreamGeneratorToEnable.Count; i++) {
                        _characterStreamGeneratorToEnable[i].StartStream();
                    }
                    for (int i = 0; i < _activationTriggersToEnable.Count; i++) {
                        // Re-arms linked triggers immediately.
                        _activationTriggersToEnable[i].SetExecuted(false);
                    }

                } else {
                    // Immediate reversal of the enable list.
                    _activationExecuted = false;

                    for (int i = 0; i < _spritesToEnable.Count; i++) {
                        _spritesToEnable[i].enabled = false;
                    }

                    if (_enableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            List<Transform> children = new List<Transform>(_gameObjectsToEnable[i].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                children[k].gameObject.SetActive(false);
                            }

                            _gameObjectsToEnable[i].SetActive(false);
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToEnable.Count; i++) {
                            _gameObjectsToEnable[i].SetActive(false);
                        }
                    }

                    for (int i = 0; i < _collidersToEnable.Count; i++) {
                        _collidersToEnable[i].enabled = false;
                    }
                    for (int i = 0; i < _particleSystemToEnable.Count; i++) {
                        _particleSystemToEnable[i].Stop();
                    }
                    for (int i = 0; i < _characterStreamGeneratorToEnable.Count; i++) {
                        _characterStreamGeneratorToEnable[i].StopStream();
                    }

                    for (int i = 0; i < _activationTriggersToEnable.Count; i++) {
                        // The same self-ID exclusion as the delayed reversal.
                        if (!_activationTriggersToEnable[i].ActivationTriggerID.Equals(ActivationTriggerID))
                            _activationTriggersToEnable[i].SetExecuted(true);
                    }
                }
            }
        }

        /// <summary>
        /// Same structure as Activation but driven by the disable lists. The forward direction
        /// hides, stops and marks executed; isOpposite restores.
        /// </summary>
        void Deactivation(bool isOpposite, bool ignoreDelay = false) {
            if (!ignoreDelay) {
                if (!isOpposite) {
                    _deactivationExectuted = true;

                    for (int i = 0; i < _spritesToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _spritesToDisableDelay[j], () => _spritesToDisable[j].enabled = false);
                    }
                    // With children enabled, the root and every Transform under it, inactive ones
                    // included, are deactivated at the same time.
                    if (_disableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => _gameObjectsToDisable[j].SetActive(false));

                            List<Transform> children = new List<Transform>(_gameObjectsToDisable[j].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                int l = k;
                                _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => children[l].gameObject.SetActive(false));
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => _gameObjectsToDisable[j].SetActive(false));
                        }
                    }
                    for (int i = 0; i < _collidersToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _collidersToDisableDelay[j], () => _collidersToDisable[j].enabled = false);
                    }
                    for (int i = 0; i < _particleSystemToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _particleSystemToDisableDelay[j], () => _particleSystemToDisable[j].Stop());
                    }
                    for (int i = 0; i < _characterStreamGeneratorToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _characterStreamGeneratorToDisableDelay[j], () => _characterStreamGeneratorToDisable[j].StopStream());
                    }
                    for (int i = 0; i < _activationTriggersToDisable.Count; i++) {
                        int j = i;
                        // Linked triggers in the disable list are marked executed, which turns off
                        // their colliders.
                        _tweenSequence.InsertCallback(_delay + _activationTriggersToDisableDelay[j], () => _activationTriggersToDisable[j].SetExecuted(true));
                    }

                } else {
                    // Reverses the disable list: shows and starts what the forward direction hid
                    // and stopped.
                    _deactivationExectuted = false;

                    for (int i = 0; i < _spritesToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _spritesToDisableDelay[j], () => _spritesToDisable[j].enabled = true);
                    }
                    if (_disableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => _gameObjectsToDisable[j].SetActive(true));

                            List<Transform> children = new List<Transform>(_gameObjectsToDisable[j].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                int l = k;
                                _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => children[l].gameObject.SetActive(true));
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            int j = i;
                            _tweenSequence.InsertCallback(_delay + _gameObjectsToDisableDelay[j], () => _gameObjectsToDisable[j].SetActive(true));
                        }
                    }

                    for (int i = 0; i < _collidersToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _collidersToDisableDelay[j], () => _collidersToDisable[j].enabled = true);
                    }
                    for (int i = 0; i < _particleSystemToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _particleSystemToDisableDelay[j], () => _particleSystemToDisable[j].Play());
                    }
                    for (int i = 0; i < _characterStreamGeneratorToDisable.Count; i++) {
                        int j = i;
                        _tweenSequence.InsertCallback(_delay + _characterStreamGeneratorToDisableDelay[j], () => _characterStreamGeneratorToDisable[j].StartStream());
                    }

                    // Reverting re-arms linked triggers except this one, so this trigger's own
                    // collider is not forced back on by this list.
                    for (int i = 0; i < _activationTriggersToDisable.Count; i++) {
                        int j = i;
                        if (!_activationTriggersToDisable[i].ActivationTriggerID.Equals(ActivationTriggerID))
                            _tweenSequence.InsertCallback(_delay + _activationTriggersToDisableDelay[j], () => _activationTriggersToDisable[j].SetExecuted(false));
                    }
                }
            } else {
                // Immediate forward deactivation, used by PreloadGame.
                if (!isOpposite) {
                    _deactivationExectuted = true;

                    for (int i = 0; i < _spritesToDisable.Count; i++) {
                        _spritesToDisable[i].enabled = false;
                    }
                    if (_disableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            _gameObjectsToDisable[i].SetActive(false);

                            List<Transform> children = new List<Transform>(_gameObjectsToDisable[i].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                children[k].gameObject.SetActive(false);
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            _gameObjectsToDisable[i].SetActive(false);
                        }
                    }
                    
                    for (int i = 0; i < _collidersToDisable.Count; i++) {
                        _collidersToDisable[i].enabled = false;
                    }
                    for (int i = 0; i < _particleSystemToDisable.Count; i++) {
                        _particleSystemToDisable[i].Stop();
                    }
                    for (int i = 0; i < _characterStreamGeneratorToDisable.Count; i++) {
                        _characterStreamGeneratorToDisable[i].StopStream();
                    }
                    for (int i = 0; i < _activationTriggersToDisable.Count; i++) {
                        // Unlike the reversal branches, the forward branches do not exclude this
                        // trigger's own ID.
                        _activationTriggersToDisable[i].SetExecuted(true);
                    }

                } else {
                    // Immediate reversal of the disable list.
                    _deactivationExectuted = false;

                    for (int i = 0; i < _spritesToDisable.Count; i++) {
                        _spritesToDisable[i].enabled = true;
                    }
                    if (_disableGameObjectsChildren) {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            _gameObjectsToDisable[i].SetActive(true);

                            List<Transform> children = new List<Transform>(_gameObjectsToDisable[i].GetComponentsInChildren<Transform>(true));

                            for (int k = 0; k < children.Count; k++) {
                                children[k].gameObject.SetActive(true);
                            }
                        }
                    } else {
                        for (int i = 0; i < _gameObjectsToDisable.Count; i++) {
                            _gameObjectsToDisable[i].SetActive(true);
                        }
                    }

                    for (int i = 0; i < _collidersToDisable.Count; i++) {
                        _collidersToDisable[i].enabled = true;
                    }
                    for (int i = 0; i < _particleSystemToDisable.Count; i++) {
                        _particleSystemToDisable[i].Play();
                    }
                    for (int i = 0; i < _characterStreamGeneratorToDisable.Count; i++) {
                        _characterStreamGeneratorToDisable[i].StartStream();
                    }
                    for (int i = 0; i < _activationTriggersToDisable.Count; i++) {
                        if(!_activationTriggersToDisable[i].ActivationTriggerID.Equals(ActivationTriggerID))
                            _activationTriggersToDisable[i].SetExecuted(false);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts reset callbacks for dark light spawners, stream generators and other triggers
        /// into the current sequence, timed with the same _delay plus per-item delay. Activate must
        /// have created the sequence first.
        /// </summary>
        void ResetOjects() {
            for (int i = 0; i < _darklightToReset.Count; i++) {
                int j = i;
                _tweenSequence.InsertCallback(_delay + _darklightToResetDelay[j], () => _darklightToReset[j].ResetDarkLightAgent(true));
            }
            for (int i = 0; i < _characterStreamGeneratorToReset.Count; i++) {
                int j = i;
                _tweenSequence.InsertCallback(_delay + _characterStreamGeneratorToResetDelay[j], () => _characterStreamGeneratorToReset[j].ResetStream());
            }
            for (int i = 0; i < _activationTriggersToReset.Count; i++) {
                int j = i;
                // Restores each linked trigger's collider to its initial state and clears both of
                // its flags.
                _tweenSequence.InsertCallback(_delay + _activationTriggersToResetDelay[j], () => _activationTriggersToReset[j].Reset());
            }
        }

        /// <summary>
        /// Writes this trigger's current state into the save passed with the event.
        /// </summary>
        public virtual void OnMMEvent(GameEvents.SaveGame eventType) {
            // An empty PathScene applies the save to every listening trigger. Otherwise only
            // triggers whose scene path matches respond.
            if (eventType.PathScene != "")
                if (!eventType.PathScene.Equals(this.gameObject.scene.path))
                    return;

            LevelSave.VisibilityTrigger saveTile = new LevelSave.VisibilityTrigger();
            saveTile.ActivationExecuted = _activationExecuted;
            saveTile.DeactivationExecuted = _deactivationExectuted;
            // The collider state is saved separately from the flags because disposable triggers
            // turn it off independently of them.
            saveTile.ColliderEnable = _collider.enabled;

            // Indexer assignment adds the entry or replaces an earlier one with the same ID.
            eventType.GameSave.VisibilityTriggers[ActivationTriggerID] = saveTile;
        }
        /// <summary>
        /// Restores state from the save, or runs the first-scene activation, with no delays.
        /// </summary>
        public virtual void OnMMEvent(GameEvents.PreloadGame eventType) {
            if (eventType.PathScene != "")
                if (!eventType.PathScene.Equals(this.gameObject.scene.path))
                    return;
            
            // At the start of a first-scene level, the enable list is applied immediately and the
            // save is not read. The deactivation and reset lists are not touched here.
            if (_isFirstScene && eventType.LevelStart) {
                Activation(false, true);
            } else {
                LevelSave.VisibilityTrigger saveTile;

                // When the dictionary is missing or has no entry for this ID, nothing changes and
                // the trigger keeps its scene state.
                if (eventType.GameSave.VisibilityTriggers != null && eventType.GameSave.VisibilityTriggers.ContainsKey(ActivationTriggerID)) {
                    saveTile = eventType.GameSave.VisibilityTriggers[ActivationTriggerID];
                    _collider.enabled = saveTile.ColliderEnable;

                    // Stops any running sequence so that pending callbacks cannot overwrite the
                    // restored state.
                    if (_tweenSequence != null)
                        _tweenSequence.Kill();

                    // A new sequence object replaces the killed one. The immediate calls below do
                    // not use it, but later calls read _tweenSequence.
                    _tweenSequence = DOTween.Sequence();

                    // Only differences are applied. For example, a saved ActivationExecuted of
                    // true with a current value of false runs the forward activation; equal values
                    // change nothing.
                    if (saveTile.ActivationExecuted && !_activationExecuted)
                        Activation(false, true);
                    else if (!saveTile.ActivationExecuted && _activationExecuted)
                        Activation(true, true);

                    // The deactivation step is compared and applied on its own, independent of the
                    // activation result.
                    if (saveTile.DeactivationExecuted && !_deactivationExectuted)
                        Deactivation(false, true);
                    else if (!saveTile.DeactivationExecuted && _deactivationExectuted)
                        Deactivation(true, true);
                }
            }
        }

        /// <summary>
        /// Makes each delay list exactly as long as its target list: a null list becomes empty,
        /// missing entries are added as 0, and extra entries are removed from the end.
        /// </summary>
        private void CheckDelayArraysIntegrity() {
            if (_spritesToEnableDelay == null)
                _spritesToEnableDelay = new List<float>();
            // Example: three sprites with delays [0.5] become [0.5, 0, 0], so the new items fire
            // at _delay alone.
            while (_spritesToEnable.Count > _spritesToEnableDelay.Count) {
                _spritesToEnableDelay.Add(0);
            }
            // Example: one sprite with delays [0.5, 1, 2] is trimmed to [0.5], so the first delay
            // stays with the first item.
            while (_spritesToEnable.Count < _spritesToEnableDelay.Count) {
                _spritesToEnableDelay.RemoveAt(_spritesToEnableDelay.Count - 1);
            }

            if (_spritesToDisableDelay == null)
                _spritesToDisableDelay = new List<float>();
            while (_spritesToDisable.Count > _spritesToDisableDelay.Count) {
                _spritesToDisableDelay.Add(0);
            }
            while (_spritesToDisable.Count < _spritesToDisableDelay.Count) {
                _spritesToDisableDelay.RemoveAt(_spritesToDisableDelay.Count - 1);
            }


            if (_gameObjectsToEnableDelay == null)
                _gameObjectsToEnableDelay = new List<float>();
            while (_gameObjectsToEnable.Count > _gameObjectsToEnableDelay.Count) {
                _gameObjectsToEnableDelay.Add(0);
            }
            while (_gameObjectsToEnable.Count < _gameObjectsToEnableDelay.Count) {
                _gameObjectsToEnableDelay.RemoveAt(_gameObjectsToEnableDelay.Count - 1);
            }
            
            if (_gameObjectsToDisableDelay == null)
                _gameObjectsToDisableDelay = new List<float>();
            while (_gameObjectsToDisable.Count > _gameObjectsToDisableDelay.Count) {
                _gameObjectsToDisableDelay.Add(0);
            }
            while (_gameObjectsToDisable.Count < _gameObjectsToDisableDelay.Count) {
                _gameObjectsToDisableDelay.RemoveAt(_gameObjectsToDisableDelay.Count - 1);
            }

            // The same pad-or-trim rule applies to every remaining pair.
            if (_collidersToEnableDelay == null)
                _collidersToEnableDelay = new List<float>();
            while (_collidersToEnable.Count > _collidersToEnableDelay.Count) {
                _collidersToEnableDelay.Add(0);
            }
            while (_collidersToEnable.Count < _collidersToEnableDelay.Count) {
                _collidersToEnableDelay.RemoveAt(_collidersToEnableDelay.Count - 1);
            }

            if (_collidersToDisableDelay == null)
                _collidersToDisableDelay = new List<float>();
            while (_collidersToDisable.Count > _collidersToDisableDelay.Count) {
                _collidersToDisableDelay.Add(0);
            }
            while (_collidersToDisable.Count < _collidersToDisableDelay.Count) {
                _collidersToDisableDelay.RemoveAt(_collidersToDisableDelay.Count - 1);
            }

            if (_particleSystemToEnableDelay == null)
                _particleSystemToEnableDelay = new List<float>();
            while (_particleSystemToEnable.Count > _particleSystemToEnableDelay.Count) {
                _particleSystemToEnableDelay.Add(0);
            }
            while (_particleSystemToEnable.Count < _particleSystemToEnableDelay.Count) {
                _particleSystemToEnableDelay.RemoveAt(_particleSystemToEnableDelay.Count - 1);
            }
            
            if (_particleSystemToDisableDelay == null)
                _particleSystemToDisableDelay = new List<float>();
            while (_particleSystemToDisable.Count > _particleSystemToDisableDelay.Count) {
                _particleSystemToDisableDelay.Add(0);
            }
            while (_particleSystemToDisable.Count < _particleSystemToDisableDelay.Count) {
                _particleSystemToDisableDelay.RemoveAt(_particleSystemToDisableDelay.Count - 1);
            }

            if (_characterStreamGeneratorToEnableDelay == null)
                _characterStreamGeneratorToEnableDelay = new List<float>();
            while (_characterStreamGeneratorToEnable.Count > _characterStreamGeneratorToEnableDelay.Count) {
                _characterStreamGeneratorToEnableDelay.Add(0);
            }
            while (_characterStreamGeneratorToEnable.Count < _characterStreamGeneratorToEnableDelay.Count) {
                _characterStreamGeneratorToEnableDelay.RemoveAt(_characterStreamGeneratorToEnableDelay.Count - 1);
            }
            
            if (_characterStreamGeneratorToDisableDelay == null)
                _characterStreamGeneratorToDisableDelay = new List<float>();
            while (_characterStreamGeneratorToDisable.Count > _characterStreamGeneratorToDisableDelay.Count) {
                _characterStreamGeneratorToDisableDelay.Add(0);
            }
            while (_characterStreamGeneratorToDisable.Count < _characterStreamGeneratorToDisableDelay.Count) {
                _characterStreamGeneratorToDisableDelay.RemoveAt(_characterStreamGeneratorToDisableDelay.Count - 1);
            }

            // Keeps the linked trigger delays aligned with their targets, so the scheduling loops
            // can index both lists with the same index.
            if (_activationTriggersToEnableDelay == null)
                _activationTriggersToEnableDelay = new List<float>();
            while (_activationTriggersToEnable.Count > _activationTriggersToEnableDelay.Count) {
                _activationTriggersToEnableDelay.Add(0);
            }
            while (_activationTriggersToEnable.Count < _activationTriggersToEnableDelay.Count) {
                _activationTriggersToEnableDelay.RemoveAt(_activationTriggersToEnableDelay.Count - 1);
            }
            
            if (_activationTriggersToDisableDelay == null)
                _activationTriggersToDisableDelay = new List<float>();
            while (_activationTriggersToDisable.Count > _activationTriggersToDisableDelay.Count) {
                _activationTriggersToDisableDelay.Add(0);
            }
            while (_activationTriggersToDisable.Count < _activationTriggersToDisableDelay.Count) {
                _activationTriggersToDisableDelay.RemoveAt(_activationTriggersToDisableDelay.Count - 1);
            }

            // The reset delays matter only when Activate runs ResetOjects.
            if (_darklightToResetDelay == null)
                _darklightToResetDelay = new List<float>();
            while (_darklightToReset.Count > _darklightToResetDelay.Count) {
                _darklightToResetDelay.Add(0);
            }
            while (_darklightToReset.Count < _darklightToResetDelay.Count) {
                _darklightToResetDelay.RemoveAt(_darklightToResetDelay.Count - 1);
            }

            if (_characterStreamGeneratorToResetDelay == null)
                _characterStreamGeneratorToResetDelay = new List<float>();
            while (_characterStreamGeneratorToReset.Count > _characterStreamGeneratorToResetDelay.Count) {
                _characterStreamGeneratorToResetDelay.Add(0);
            }
            while (_characterStreamGeneratorToReset.Count < _characterStreamGeneratorToResetDelay.Count) {
                _characterStreamGeneratorToResetDelay.RemoveAt(_characterStreamGeneratorToResetDelay.Count - 1);
            }

            // The last pair; after this, every delay list has exactly one entry per target.
            if (_activationTriggersToResetDelay == null)
                _activationTriggersToResetDelay = new List<float>();
            while (_activationTriggersToReset.Count > _activationTriggersToResetDelay.Count) {
                _activationTriggersToResetDelay.Add(0);
            }
            while (_activationTriggersToReset.Count < _activationTriggersToResetDelay.Count) {
                _activationTriggersToResetDelay.RemoveAt(_activationTriggersToResetDelay.Count - 1);
            }
        }
    }
}
