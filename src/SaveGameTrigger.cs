/*
 * Saves the game at a checkpoint when an object on one of the activation layers enters or leaves
 * this 2D trigger, depending on _triggerAction, and then marks this checkpoint as the active one.
 * The save runs at once unless SceneLevelManager reports loading; in that case a coroutine waits
 * for loading to end and then saves. The _active flag blocks a second save at the current
 * checkpoint. That flag is driven by the SetActiveCheckpoint event, which this component both
 * raises and listens to, and by LoadGame events, which compare against the loaded save's
 * checkpoint UUID. Spawn-point events fade the icon in and out, while LoadGame hides the icon and
 * cancels both the fade and any pending save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.DeExtensions;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(UUID))]
    public class SaveGameTrigger : MonoBehaviour, MoreMountains.Tools.MMEventListener<GameEvents.SetActiveCheckpoint>, MoreMountains.Tools.MMEventListener<GameEvents.LoadGame>, MoreMountains.Tools.MMEventListener<GameEvents.GoToNextSpawnPoint>, MoreMountains.Tools.MMEventListener<GameEvents.GoToSpawnPoint>
    {
        /// <summary>
        /// Chooses which physics callback performs the save; the other callback does nothing.
        /// </summary>
        public enum TriggerAction { OnExit, OnEnter}
        #region Variables
        /// <summary>
        /// Set in Awake from the required UUID component. It is the key passed to SaveGame and the
        /// value matched against checkpoint events.
        /// </summary>
        public string CheckpointUUID { get;private set; }

        [SerializeField, Tooltip("The layers of the object that can save.")] LayerMask _activationMask;
        [SerializeField] TriggerAction _triggerAction = TriggerAction.OnExit;
        [Space]
        [SerializeField] SpriteRenderer _icon;
        /// <summary>
        /// When true, the save goes ahead even if the AISoundManager comparison in the trigger
        /// callbacks fails.
        /// </summary>
        [SerializeField] bool _alwaysSave;
        /// <summary>
        /// True only for the checkpoint whose UUID matched the last SetActiveCheckpoint event or
        /// the loaded save. While true, touching this trigger does not save again.
        /// </summary>
        bool _active;
        /// <summary>
        /// The icon fade started by spawn-point events. It is kept so a running fade is not
        /// restarted and can be killed on load.
        /// </summary>
        Tween _showIconTween;
        /// <summary>
        /// Non-null while a deferred save is waiting for loading to finish. It prevents a second
        /// wait from being started.
        /// </summary>
        Coroutine _saveAfterLoadingCoroutine;
        #endregion

        private void Awake()
        {
            // Assigned in Awake so the ID exists before any trigger callback or event handler
            // compares against it.
            CheckpointUUID = GetComponent<UUID>().ID;

        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // OnExit mode. The chain of checks below is the same as in OnTriggerEnter2D, which
            // handles OnEnter mode.
            if (_triggerAction == TriggerAction.OnExit)
            {
                // OR-ing the other object's layer bit into the mask leaves the mask unchanged only
                // if that bit is already set. Example: with mask 0b0100, layer 2 gives 0b0100,
                // which is equal, so it passes; layer 3 gives 0b1100, which is not equal, so it
                // fails.
                if (_activationMask == (_activationMask | (1 << other.gameObject.layer))) //check mask
                {
                    if (!other.CompareTag(GameLayersAndTags.T_SAVE_GAME_TRIGGER)) //this avoid that a trigger kills the character
                    {
                        // Saves only when AIsHunting does not exceed AIsCannotReach in
                        // SoundManager's AISoundManager, or when _alwaysSave is set.
                        if (SoundManager.Instance.AISoundManager.AIsHunting <= SoundManager.Instance.AISoundManager.AIsCannotReach || _alwaysSave)
                        {
                            // Skips when this is already the active checkpoint, when no
                            // GameManager exists, or when the game state is not Play.
                            if (!_active && GameManager.Instance != null && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                            {
                                // While a scene is loading, the save is deferred to
                                // SaveAfterLoading. The null check on the handle keeps it to a
                                // single pending wait.
                                if (!SceneLevelManager.Instance.WaitLoading)
                                {
                                    GameManager.Instance.SaveGame(CheckpointUUID, "");
                                }
                                else
                                {
                                    if (_saveAfterLoadingCoroutine == null)
                                    {
                                        _saveAfterLoadingCoroutine = StartCoroutine(SaveAfterLoading());
                                    }
                                }
                                // Raised whether the save ran now or was deferred. Every enabled
                                // SaveGameTrigger, this one included, clears _active unless the
                                // UUID matches, so only this checkpoint ends up active.
                                GameEvents.SetActiveCheckpoint.Trigger(CheckpointUUID);
                            }
                        }
                    }
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // OnEnter mode. It uses the same layer, tag, AI, state and loading checks and the same
            // save path as OnTriggerExit2D.
            if (_triggerAction == TriggerAction.OnEnter)
            {
                if (_activationMask == (_activationMask | (1 << other.gameObject.layer))) //check mask
                {
                    if (!other.CompareTag(GameLayersAndTags.T_SAVE_GAME_TRIGGER)) //this avoid that a trigger kills the character
                    {
                        if (SoundManager.Instance.AISoundManager.AIsHunting <= SoundManager.Instance.AISoundManager.AIsCannotReach || _alwaysSave)
                        {
                            if (!_active && GameManager.Instance != null && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
                            {
                                if (!SceneLevelManager.Instance.WaitLoading)
                                {
                                    GameManager.Instance.SaveGame(CheckpointUUID, "");
                                }
                                else
                                {
                                    if (_saveAfterLoadingCoroutine == null)
                                    {
                                        _saveAfterLoadingCoroutine = StartCoroutine(SaveAfterLoading());
                                    }
                                }
                                GameEvents.SetActiveCheckpoint.Trigger(CheckpointUUID);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnDrawGizmos()
        {
            // Draws the named icon file at the trigger's position in the editor; the false
            // argument turns off icon scaling.
            Gizmos.DrawIcon(transform.position, "saveIcon.tiff", false);
        }
        /// <summary>
        /// Polls once per frame until WaitLoading clears, then saves under this checkpoint's UUID.
        /// It then clears the handle so a later trigger can start a new wait. The LoadGame handler
        /// can stop it early.
        /// </summary>
        IEnumerator SaveAfterLoading()
        {
            while (SceneLevelManager.Instance.WaitLoading)
            {
                yield return null;
            }
            GameManager.Instance.SaveGame(CheckpointUUID, "");
            _saveAfterLoadingCoroutine = null;
        }

        #region Listener
        void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.SetActiveCheckpoint>();
            this.MMEventStartListening<GameEvents.GoToSpawnPoint>();
            this.MMEventStartListening<GameEvents.GoToNextSpawnPoint>();
        }
        void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.SetActiveCheckpoint>();
            this.MMEventStopListening<GameEvents.GoToSpawnPoint>();
            this.MMEventStopListening<GameEvents.GoToNextSpawnPoint>();
        }

        /// <summary>
        /// Sets or disable a checkpoint with an equal matched UUID to enable or disable the save game available function.
        /// </summary>
        /// <param name="eventType"></param>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty PathScene applies the load to every scene. Otherwise, triggers in other
            // scenes ignore the event.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            // Resets the flag first, then cancels any pending deferred save, then marks this
            // checkpoint active again only if the loaded save's CheckpointUUID matches.
            _active = false;
            if (_saveAfterLoadingCoroutine != null)
            {
                StopCoroutine(_saveAfterLoadingCoroutine);
                _saveAfterLoadingCoroutine = null;
            }
            if (eventType.GameSave.CheckpointUUID.Equals(CheckpointUUID)) {
                _active = true;
            }
            
            // Hides the icon and kills any running fade, so a fade started before the load does
            // not carry on.
            _icon.SetAlpha(0f);
            if (_showIconTween != null) _showIconTween.Kill();
        }
        /// <summary>
        /// Sets or disable a checkpoint with an equal matched UUID to enable or disable the save game available function.
        /// </summary>
        /// <param name="eventType"></param>
        public void OnMMEvent(GameEvents.SetActiveCheckpoint eventType)
        {
            // Every listening checkpoint clears its flag and only the one with a matching UUID
            // sets it again.
            _active = false;
            if (eventType.CheckpointUUID.Equals(CheckpointUUID))
            {
                _active = true;
            }
        }
        public void OnMMEvent(GameEvents.GoToSpawnPoint eventType)
        {
            // A fade that is still running is left alone rather than restarted. Otherwise the icon
            // starts transparent, fades to full over 2.5 seconds, then back over another 2.5
            // seconds (two yoyo loops), 5 seconds in all.
            if (_showIconTween != null && _showIconTween.active) return;
            _icon.SetAlpha(0f);
            _showIconTween = _icon.DOFade(1f, 2.5f).SetLoops(2,LoopType.Yoyo);
        }

        public void OnMMEvent(GameEvents.GoToNextSpawnPoint eventType)
        {
            // Same as the GoToSpawnPoint handler but with 2-second halves, 4 seconds in all.
            if (_showIconTween != null && _showIconTween.active) return;
            _icon.SetAlpha(0f);
            _showIconTween = _icon.DOFade(1f, 2f).SetLoops(2, LoopType.Yoyo);
        }
        #endregion
    }
}
