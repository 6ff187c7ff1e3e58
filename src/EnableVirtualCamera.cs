/*
 * A trigger zone that makes its assigned Cinemachine virtual camera live when the player or a
 * controlled character is inside it. It does this by setting the currently live camera to DISABLED
 * priority and its own camera to ACTIVE. _used records that this zone's camera has been activated:
 * it blocks reactivation on enter, is saved and loaded with the game, and is cleared only by a
 * deferred exit. Exits are settled at the end of the frame: ExitCamera stamps an exit frame,
 * StayOnCamera stamps a stay frame, and the coroutine clears _used only when the exit frame is
 * later. Enter, stay and exit events are raised with the zone's UUID, and the StopFollowing and
 * StartFollowing events pause and resume most trigger handling.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The UUID component supplies the identifier used in events and in the saved list of used
    /// triggers.
    /// </summary>
    [RequireComponent(typeof(UUID))]
    public class EnableVirtualCamera : MonoBehaviour, MMEventListener<GameEvents.SaveGame>,
        MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.StopFollowingTargetOnCamera>, MMEventListener<GameEvents.StartFollowingTargetOnCamera>
    {
        /////// Public Attributes ///////
        public string CameraTriggerUUID { get; private set; }
        /// <summary>
        /// Must be assigned and carry a CameraBaseController for the trigger handlers to work.
        /// Awake only skips the controller lookup when it is null.
        /// </summary>
        public CinemachineVirtualCamera NewVirtualCamera;

        /////// Private Attributes ///////
        private CinemachineBrain _brain;
        /// <summary>
        /// Cleared by StopFollowingTargetOnCamera. While false, enter, exit and the first stay
        /// branch do nothing; the Control-mode exit in OnTriggerStay2D still runs.
        /// </summary>
        private bool _updateEnable;
        private Transform _activationTransform;
        private CameraBaseController _controller;
        private bool _used;
        private Coroutine _exitCameraCoroutine;
        /// <summary>
        /// Frame stamps compared at the end of the frame. Example: a stay in frame 100 and an exit
        /// in frame 101 clear _used; an exit and a later stay both in frame 101 keep it, because
        /// 101 &gt; 101 is false.
        /// </summary>
        private int _exitCameraFrame;
        private int _stayCameraFrame;

        //Reused wait for end of frame action
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// The follow events are subscribed here and removed in OnDestroy, so they reach this
        /// component even while it is disabled. Save and load events are handled only while it is
        /// enabled.
        /// </summary>
        void Awake()
        {
            this.MMEventStartListening<GameEvents.StopFollowingTargetOnCamera>();
            this.MMEventStartListening<GameEvents.StartFollowingTargetOnCamera>();

            CameraTriggerUUID = GetComponent<UUID>().ID;

            // Requires a main camera that carries a CinemachineBrain when this object wakes.
            _brain = Camera.main.GetComponent<CinemachineBrain>();

            if (NewVirtualCamera != null)
            {
                _controller = NewVirtualCamera.GetComponent<CameraBaseController>();
            }

            _updateEnable = true;
            _exitCameraCoroutine = null;
        }

        private void SetCameraActive(Collider2D other)
        {
            // The controller is moved to the character's position before the priority swap makes
            // its camera live.
            _controller.FollowTargetOnPosition(other.transform.position, false);

            // Only the camera that is live right now is lowered. Other cameras keep their
            // priority.
            if (_brain.ActiveVirtualCamera != null)
            {
                _brain.ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            NewVirtualCamera.Priority = CameraPriorityConstants.ACTIVE;
            _used = true;
            // Stamping the stay frame cancels an exit scheduled earlier in the same frame.
            StayOnCamera();
        }

        protected void OnTriggerEnter2D(Collider2D other)
        {
            // The character must also carry a Character component.
            if (other.CompareTag(GameLayersAndTags.T_PLAYER) || other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                // A zone that is already used does not reactivate on enter; reactivation happens
                // through OnTriggerStay2D.
                if (_updateEnable && !_used && other.TryGetComponent(out Character character))
                {
                    if (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead && character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Control)
                    {
                        GameEvents.EnterCameraTrigger.Trigger(CameraTriggerUUID);
                        SetCameraActive(other);
                        return;
                    }
                    else if (character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control && other.CompareTag(GameLayersAndTags.T_PLAYER))
                    {
                        // In Control mode the player's entry does not switch cameras; it only
                        // stores this camera's info with the camera manager.
                        CameraManager.Instance.StoreCurrentCameraInfo(NewVirtualCamera);
                    }

                }
            }
        }

        protected void OnTriggerStay2D(Collider2D other)
        {
            // A player counts only in Normal mode. Any collider on the controlled-character layer
            // counts, whatever its mode.
            if ((other.CompareTag(GameLayersAndTags.T_PLAYER) && other.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal) || other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                if (_updateEnable)
                {
                    GameEvents.StayCameraTrigger.Trigger(CameraTriggerUUID);

                    // Proceeds when the camera manager records no active trigger or records this
                    // one.
                    if (CameraManager.Instance.ActiveCameraTriggerUUID == null || CameraManager.Instance.ActiveCameraTriggerUUID.Equals(CameraTriggerUUID))
                    {
                        if (_used)
                        {
                            // Priority below ACTIVE means another camera took over while this zone
                            // was still used, so the camera is made live again.
                            if (NewVirtualCamera.Priority == CameraPriorityConstants.ACTIVE)
                            {
                                StayOnCamera();
                            }
                            else
                            {                                
                                SetCameraActive(other);
                            }
                            return;
                        }
                        else
                        {
                            SetCameraActive(other);
                        }
                        
                    }
                    else if (!(CameraManager.Instance.ActiveCameraTriggerUUID == null || CameraManager.Instance.ActiveCameraTriggerUUID.Equals(CameraTriggerUUID)) && _used)
                    {
                        ExitCamera();
                    }
                    return;
                }
            }

            // A player in Control mode while this zone is used and active forces an exit.
            if(other.CompareTag(GameLayersAndTags.T_PLAYER) && other.GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control)
            {
                if(_used && CameraManager.Instance.ActiveCameraTriggerUUID != null && CameraManager.Instance.ActiveCameraTriggerUUID.Equals(CameraTriggerUUID))
                {
                    GameEvents.ExitCameraTrigger.Trigger(CameraTriggerUUID);
                    ExitCamera();
                }
            }
        }

        protected void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_PLAYER) || other.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                if (_updateEnable)
                {
                    if (_used)
                    {
                        // The exit event is raised at once, but _used is cleared only if no stay
                        // in the same frame overrides the exit.
                        GameEvents.ExitCameraTrigger.Trigger(CameraTriggerUUID);
                        ExitCamera();
                    }
                }
            }
        }

        private void StayOnCamera()
        {
            _stayCameraFrame = Time.frameCount;
        }

        private void ExitCamera()
        {
            _exitCameraFrame = Time.frameCount;
            if (_exitCameraCoroutine == null)
            {
                StartCoroutine(ExitCameraAtTheEndOfFrame());
            }
        }

        /// <summary>
        /// Waiting for the end of the frame lets every trigger callback of that frame run before
        /// the stamps are compared.
        /// </summary>
        private IEnumerator ExitCameraAtTheEndOfFrame()
        {
            yield return _waitForEndOfFrame;
            if (_exitCameraFrame > _stayCameraFrame)
            {
                GameEvents.ExitCameraTrigger.Trigger(CameraTriggerUUID);
                _used = false;
            }
            _exitCameraCoroutine = null;

        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<GameEvents.SaveGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<GameEvents.SaveGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();            
        }

        public void OnMMEvent(GameEvents.StopFollowingTargetOnCamera gameEvent)
        {
            _updateEnable = false;
        }
        public void OnMMEvent(GameEvents.StartFollowingTargetOnCamera gameEvent)
        {
            _updateEnable = true;
        }


        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // Passes when PathScene is empty or equals this object's scene path. Only used zones
            // are written.
            if ((eventType.PathScene == "" || eventType.PathScene.Equals(gameObject.scene.path)) && _used)
            {
                if (eventType.GameSave.CameraTriggersUsed == null)
                {
                    // The list is created on first need, so a save with no used triggers can leave
                    // it null.
                    eventType.GameSave.CameraTriggersUsed = new System.Collections.Generic.List<string>();
                }
                eventType.GameSave.CameraTriggersUsed.Add(CameraTriggerUUID);
            }
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Only an event with an empty PathScene restores state, and CameraTriggersUsed must
            // exist for the lookup.
            if (eventType.PathScene == "")
            {
                _used = eventType.GameSave.CameraTriggersUsed.Contains(CameraTriggerUUID);
            }
        }

        void OnDrawGizmos()
        {
            // Unity looks up the icon file name in the project's Gizmos folder.
            Gizmos.DrawIcon(transform.position, "CameraSwitch.png", false);
        }

        private void OnDestroy()
        {
            // Matches the subscriptions made in Awake.
            this.MMEventStopListening<GameEvents.StopFollowingTargetOnCamera>();
            this.MMEventStopListening<GameEvents.StartFollowingTargetOnCamera>();
        }
    }
}
