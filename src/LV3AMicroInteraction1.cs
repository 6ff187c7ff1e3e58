/*
 * Runs a short scripted villager scene and saves whether it has finished. When the playable
 * character enters the trigger, a coroutine waits for the linked barrier to close. It then runs
 * the villager left to one marker, walks it to a final marker and plays a waving animation. _end
 * is saved to and loaded from the save's Cutscenes map under this object's UUID, and a load either
 * resets the villager to its starting pose or snaps it to the end pose.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class LV3AMicroInteraction1 : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.SaveGame>
    {
        [SerializeField, HideInInspector]   private Barrier         _barrier;
        [SerializeField, HideInInspector]   private SkeletonAnimation   _villager;
        [SerializeField, HideInInspector]   private string          _villagerWalkAnimationName      = "";
        [SerializeField, HideInInspector]   private string          _villagerRunAnimationName       = "";
        [SerializeField, HideInInspector]   private string          _villagerAfraidAnimationName    = "";
        [SerializeField, HideInInspector]   private string          _villagerWavingArmsAnimationName    = "";
        [SerializeField, HideInInspector]   private float           _villagerRunVelocity            = 1f;
        [SerializeField, HideInInspector]   private float           _villagerWalkVelocity           = 1f;
        [SerializeField, HideInInspector]   private Transform       _villagerStartWalkPosition;
        [SerializeField, HideInInspector]   private Transform       _villagerFinalPosition;           

        /// <summary>
        /// 0 means not done and 1 means done; the load handler acts only on these two values.
        /// </summary>
        private int     _end        = 0;
        private string  _uuid;

        /// <summary>
        /// Captured in Start; Reset uses it to move the villager back.
        /// </summary>
        private Vector3 _villagerInitialPosition;

        private Collider2D  _collider;

        private Coroutine   _microInteractionCoroutine;
        private WaitForEndOfFrame _waitForTheEndOfFrame    = new WaitForEndOfFrame();

        private void Start()
        {
            _collider   = GetComponent<Collider2D>();
            _uuid       = GetComponent<UUID>().ID;

            _end = 0;
            _villagerInitialPosition    = _villager.transform.position;
            _microInteractionCoroutine  = null;
        }

        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.SaveGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.SaveGame>();
        }

        /// <summary>
        /// Restores the state before the scene: afraid animation, negative x scale, trigger
        /// re-enabled, and any sequence stopped so it can start again.
        /// </summary>
        private void Reset()
        {
            _end    = 0;

            _villager.transform.position    = _villagerInitialPosition;

            _villager.transform.localScale  = new Vector3(-Mathf.Abs(_villager.transform.localScale.x), _villager.transform.localScale.y, 0);
            _villager.AnimationName = _villagerAfraidAnimationName;
            
            _collider.enabled       = true;

            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            _microInteractionCoroutine  = null;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Starts only if the scene hasn't finished and no sequence is already waiting or
            // running.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && _end == 0 && _microInteractionCoroutine == null)
            {
                _microInteractionCoroutine  = StartCoroutine(PlayMicroInteraction());
            }
        }


        private void OnTriggerExit2D(Collider2D collision)
        {
            // Leaving before the barrier closes cancels the wait; once _end is 1, the sequence
            // keeps running even if the player leaves.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && _end == 0)
            {
                if (_microInteractionCoroutine != null)
                {
                    StopCoroutine(_microInteractionCoroutine);
                }
                _microInteractionCoroutine  = null;
            }
        }

        private IEnumerator PlayMicroInteraction()
        {
            // Polls once per frame until the barrier reports Close.
            while(_barrier.GetState() != Barrier.State.Close)
            {
                yield return _waitForTheEndOfFrame;
            }

            // Set before the villager moves, so a save taken mid-walk already records the scene as
            // done and a later load places the villager at the end.
            _end    = 1;

            // The positive x scale mirrors the one set in Reset; both loops below move the
            // villager toward negative x.
            _villager.transform.localScale  = new Vector3(Mathf.Abs(_villager.transform.localScale.x), _villager.transform.localScale.y, 0);
            _villager.AnimationName = _villagerRunAnimationName;
            // Example: at a run velocity of 2, a 0.5 s frame moves the villager 1 unit left; the
            // loop ends on the first frame its x is at or left of the marker, so it can overshoot
            // slightly.
            while(_villager.transform.position.x > _villagerStartWalkPosition.position.x)
            {
                _villager.transform.position    += Vector3.left * _villagerRunVelocity * Time.deltaTime;
                yield return _waitForTheEndOfFrame;
            }
            _villager.AnimationName = _villagerWalkAnimationName;
            while (_villager.transform.position.x > _villagerFinalPosition.position.x)
            {
                _villager.transform.position    += Vector3.left * _villagerWalkVelocity * Time.deltaTime;
                yield return _waitForTheEndOfFrame;
            }
            _villager.AnimationName = _villagerWavingArmsAnimationName;

            yield return null;
        }


        /// <summary>
        /// Jumps straight to the finished pose when a save marks the scene done, and disables the
        /// trigger so the scene can't start again.
        /// </summary>
        private void SetEndAnimations()
        {
            _end    = 1;

            _villager.transform.position    = _villagerFinalPosition.position;

            _villager.transform.localScale  = new Vector3(Mathf.Abs(_villager.transform.localScale.x), _villager.transform.localScale.y, 0);
            _villager.AnimationName = _villagerWavingArmsAnimationName;

            _collider.enabled       = false;

            if (_microInteractionCoroutine != null)
            {
                StopCoroutine(_microInteractionCoroutine);
            }
            _microInteractionCoroutine  = null;
        }

        public void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // An empty PathScene applies the event to every scene; otherwise only objects in the
            // named scene respond.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            eventType.GameSave.Cutscenes[_uuid] = _end;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // A missing key means no save entry yet, which is handled like 0.
            if (eventType.GameSave.Cutscenes.ContainsKey(_uuid))
            {
                if (eventType.GameSave.Cutscenes[_uuid] == 0)
                {
                    Reset();
                }
                else if (eventType.GameSave.Cutscenes[_uuid] == 1)
                {
                    SetEndAnimations();
                }
            }
            else
            {
                Reset();
            }
        }
    }
}
