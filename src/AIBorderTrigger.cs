/*
 * Marks a 2D trigger zone that hands its BorderInfo to AI enemies passing through it. When a
 * collider tagged as enemy faction enters, its AIBorderSensor receives this trigger as current
 * border, but only if no spawner is assigned here or the sensor reports the same spawner ID.
 * Leaving the zone asks that sensor to remove it. A Disposable trigger switches its own collider
 * off a short delay after an accepted entry, and the LoadGame, ActivateSpawnersFromSettings and
 * ResetElements events switch it back on. Triggers compare equal by the ID read from their UUID
 * component, and editor gizmos draw one symbol for each flag that is set.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The Collider2D is the trigger volume that Disposable switches off and EnableTrigger switches
    /// back on; the UUID component supplies the ID read in Awake.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(UUID))]
    public class AIBorderTrigger : MonoBehaviour,
        MMEventListener<GameEvents.LoadGame>,
        MMEventListener<GameEvents.ActivateSpawnersFromSettings>,
        MMEventListener<GameEvents.ResetElements>
    {
        /// <summary>
        /// Disposable only acts after SetCurrentBorder has been called on an accepted entry; from
        /// then on the collider stays off until one of the three events calls EnableTrigger.
        /// </summary>
        [Tooltip("If true, this trigger will be disable after the first use by a character; " +
                 "The events Load, Reset and ActivateSpawnersFromSettings ractivate the trigger.")]
        public bool Disposable;
        /// <summary>
        /// When left unassigned, every enemy-faction sensor is accepted; when set, its ID must
        /// equal the value returned by the sensor's GetEnemySpawnerID.
        /// </summary>
        public UUID _enemySpawnerID;

        //IDs
        public string ID { get; private set; }

        //Disposable
        private Coroutine _disableCoroutine;

        //Components
        private Collider2D _collider;

        [Space]
        [Header("Info (Select only one info):")]
        public BorderInfo borderInfo;

        /// <summary>
        /// This is the data a sensor reaches through the trigger handed to it; OnDrawGizmos draws a
        /// symbol for every flag that is set, so a trigger with several flags shows several
        /// overlapping symbols.
        /// </summary>
        [System.Serializable]
        public struct BorderInfo
        {
            public bool Right;
            public bool Left;
            public bool Jump;
            public bool Fall;
            public bool RemovePath;
            public bool NoJumpZone;
            public bool IgnoreAlarmSignal;
            public bool StopHunt;

            /// <summary>
            /// Within this class OverrideParameters is read only to draw its gizmo; Instructions is
            /// carried alongside it for the sensor.
            /// </summary>
            public bool OverrideParameters;
            [Tooltip("To not overwrite a parameter insert -1 for numeric or boolean values, or '' for string values.")]
            public AIBrainInstructions Instructions;
        }

        /// <summary>
        /// The float fields carry no Range attribute, so any value, including -1, can be typed in;
        /// only the int fields below are clamped in the inspector.
        /// </summary>
        [System.Serializable]
        public struct AIBrainInstructions
        {
            [Header("Gaps and obstacles")]
            public float JumpLenght;
            public float JumpHeight;
            public float JumpDownHeight;
            public float GapProximity;
            public float ObstacleProximity;

            [Space]
            [Header("Searching")]
            public float TopDownScannerTime;
            [Range(-1, 90)] public int MaxAlphaTopScanner; //-1: not overwrite value.
            [Range(-1, 90)] public int MaxAlphaBottomScanner; //-1: not overwrite value.

            /// <summary>
            /// Range(-1, 1) limits this int to -1, 0 or 1 in the inspector, the same three-value
            /// shape as CanAlert below.
            /// </summary>
            [Range(-1, 1)] public int CanRotateHeadOnSearch;

            [SerializeField] public float MaxSearchTime;

            [Header("Ray Sensors V2")]
            public float InstantViewCone;
            public float FuzzyViewCone;
            public float InstantViewConeSearch;
            public float FuzzyViewConeSearch;
            public float FuzzinessMaxTime;

            [Space]
            [Header("Attacking")]
            public float MinDistanceMelee;
            public float MaxDistanceDriveGun;

            [Space]
            [Header("Alerting")]
            [Range(-1, 1)] [Tooltip("-1: not overwrite value. 1: set true. 0: set false.")]
            public int CanAlert;

            [Space]
            [Header("Others")]
            public float MagicVisionTime;
            public float AlarmSignalTimespan;
            public float AlarmedBySignalTime;
            public float MaxControlDistance;
            public float MaxFlyingVelocity;
            public float MaxWalkVelocity;
            public string DroneGraphName;
            /// <summary>
            /// Unity cannot keep a reference from one scene to an object in another, which is why
            /// this field must point to an AIPath in the same scene.
            /// </summary>
            [Tooltip("Do NOT assign paths of other scenes.")] public AIPath FixedAIPath;
        }

        /// <summary>
        /// Holds the sensor of the most recent enemy-faction collider to enter; each entry
        /// overwrites it.
        /// </summary>
        private AIBorderSensor _aIBorderSensor;
        /// <summary>
        /// Created once and reused by every DisableWithDelay run, so the yields do not allocate a
        /// new wait object each time.
        /// </summary>
        private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Awake runs before any trigger callback, so ID and _collider are ready for Equals,
        /// OnTriggerEnter2D and DisableWithDelay.
        /// </summary>
        private void Awake()
        {
            ID = GetComponent<UUID>().ID;
            _collider = GetComponent<Collider2D>();
        }
        

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders with any other tag are ignored entirely, on both entry and exit.
            if (other.gameObject.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION))
            {
                _aIBorderSensor = other.GetComponent<AIBorderSensor>();
                //If this _enemySpawnerID is null or
                //the ID of the spawner of _aIBorderSensor is equals to this trigger_enemySpawnerID...
                if ((_enemySpawnerID == null) || (_enemySpawnerID.ID.Equals(_aIBorderSensor.GetEnemySpawnerID())))
                {
                    // The whole trigger is handed over, not just borderInfo; disposal starts only
                    // after this handoff and only on an accepted entry.
                    _aIBorderSensor.SetCurrentBorder(this);
                    if (Disposable)
                    {
                        // The handle of the latest run is kept so EnableTrigger can stop a disable
                        // that is still waiting.
                        _disableCoroutine = StartCoroutine(DisableWithDelay());
                    }
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(GameLayersAndTags.T_AI_ENEMY_FACTION))
            {
                // Unlike entry there is no spawner check here: every enemy-faction collider that
                // leaves asks its sensor to drop this trigger.
                other.GetComponent<AIBorderSensor>().RemoveCurrentBorder(this);
            }
        }
        
        /// <summary>
        /// Unwraps the argument and delegates to the typed overload; a null argument or one that is
        /// not an AIBorderTrigger gives false.
        /// </summary>
        public override bool Equals(object other)
        {
            //Equals() of implementation of Equals(AIBorderTrigger other)
            if (other == null || other.Equals(null))
            {
                return false;
            }

            AIBorderTrigger aIBorderTrigger = other as AIBorderTrigger;
            if (aIBorderTrigger == null || aIBorderTrigger.Equals(null))
            {
                return false;
            }

            return Equals(aIBorderTrigger);
        }

        /// <summary>
        /// Two triggers are equal when their UUID-derived IDs match, so separate components holding
        /// the same ID compare equal.
        /// </summary>
        public bool Equals(AIBorderTrigger other)
        {
            if (other == null || other.Equals(null))
            {
                return false;
            }

            return other.ID == ID;
        }
        
        /// <summary>
        /// Returns the Unity instance ID of this component rather than anything derived from ID.
        /// </summary>
        public override int GetHashCode()
        {
            return GetInstanceID();
        }
        
        /// <summary>
        /// Keeps the collider enabled through two end-of-frame waits after the entry, then disables
        /// it, after which no further OnTriggerEnter2D calls reach this trigger until EnableTrigger
        /// runs.
        /// </summary>
        private IEnumerator DisableWithDelay()
        {
            //Wait until the remove sensor is done.
            yield return _waitForEndOfFrame;
            yield return _waitForEndOfFrame;
            _collider.enabled = false;
        }

        //This is the reverse and necessary process of disable the collider with delay.
        private void EnableTrigger()
        {
            // Stopping the pending run first keeps a queued disable from switching the collider
            // off again right after this re-enable; the null check covers a trigger that was never
            // used.
            if (_disableCoroutine is not null) StopCoroutine(_disableCoroutine);
            _collider.enabled = true;
        }

        private void OnEnable()
        {
            // Subscriptions last only while the component is enabled; OnDisable removes the same
            // three.
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStartListening<GameEvents.ActivateSpawnersFromSettings>(this);
            EventRegister.MMEventStartListening<GameEvents.ResetElements>(this);
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
            EventRegister.MMEventStopListening<GameEvents.ActivateSpawnersFromSettings>(this);
            EventRegister.MMEventStopListening<GameEvents.ResetElements>(this);
        }

        /// <summary>
        /// All three events do the same work: cancel any pending disable and turn the collider back
        /// on, whether or not a Disposable use had turned it off.
        /// </summary>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            EnableTrigger();
        }
        public void OnMMEvent(GameEvents.ActivateSpawnersFromSettings eventType)
        {
            EnableTrigger();
        }
        public void OnMMEvent(GameEvents.ResetElements eventType)
        {
            EnableTrigger();
        }

        /// <summary>
        /// Draws in yellow a box the size of the collider bounds, centred on the transform position
        /// rather than on the bounds centre, plus one diagonal across it, then white symbols for
        /// the flags.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(transform.position, GetComponent<Collider2D>().bounds.size);
            Gizmos.DrawLine(transform.position - GetComponent<Collider2D>().bounds.size / 2,
                transform.position + GetComponent<Collider2D>().bounds.size / 2);

            Gizmos.color = Color.white;

            // Right and Left draw a 2-unit horizontal arrow whose two head lines start 1.6 units
            // out and 0.5 above and below the shaft.
            if (borderInfo.Right)
            {
                Gizmos.DrawLine(transform.position,
                new Vector2(transform.position.x + 2, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x + 1.6f, transform.position.y + 0.5f),
                new Vector2(transform.position.x + 2, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x + 1.6f, transform.position.y - 0.5f),
                new Vector2(transform.position.x + 2, transform.position.y));
            }
            if (borderInfo.Left)
            {
                Gizmos.DrawLine(transform.position,
                new Vector2(transform.position.x - 2, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x - 1.6f, transform.position.y + 0.5f),
                new Vector2(transform.position.x - 2, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x - 1.6f, transform.position.y - 0.5f),
                new Vector2(transform.position.x - 2, transform.position.y));
            }
            // Jump and Fall draw the same arrow shape vertically, upward and downward.
            if (borderInfo.Jump)
            {
                Gizmos.DrawLine(transform.position,
                new Vector2(transform.position.x, transform.position.y + 2));
                Gizmos.DrawLine(new Vector2(transform.position.x + 0.5f, transform.position.y + 1.6f),
                new Vector2(transform.position.x, transform.position.y + 2));
                Gizmos.DrawLine(new Vector2(transform.position.x - 0.5f, transform.position.y + 1.6f),
                new Vector2(transform.position.x, transform.position.y + 2));
            }
            if (borderInfo.Fall)
            {
                Gizmos.DrawLine(transform.position,
                new Vector2(transform.position.x, transform.position.y - 2));
                Gizmos.DrawLine(new Vector2(transform.position.x + 0.5f, transform.position.y - 1.6f),
                new Vector2(transform.position.x, transform.position.y - 2));
                Gizmos.DrawLine(new Vector2(transform.position.x - 0.5f, transform.position.y - 1.6f),
                new Vector2(transform.position.x, transform.position.y - 2));

            }
            // RemovePath draws a single diagonal from (-2, -2) to (+2, +2) relative to the
            // transform.
            if (borderInfo.RemovePath)
            {
                Gizmos.DrawLine(new Vector2(transform.position.x - 2, transform.position.y - 2),
                         new Vector2(transform.position.x + 2, transform.position.y + 2));
            }
            // NoJumpZone repeats the Jump arrow and crosses it with an X spanning x from -0.7 to
            // +0.7 and y from +0.4 to +2.
            if (borderInfo.NoJumpZone)
            {
                Gizmos.DrawLine(transform.position,
                new Vector2(transform.position.x, transform.position.y + 2));
                Gizmos.DrawLine(new Vector2(transform.position.x + 0.5f, transform.position.y + 1.6f),
                new Vector2(transform.position.x, transform.position.y + 2));
                Gizmos.DrawLine(new Vector2(transform.position.x - 0.5f, transform.position.y + 1.6f),
                new Vector2(transform.position.x, transform.position.y + 2));

                Gizmos.DrawLine(new Vector2(transform.position.x - 0.7f, transform.position.y + 0.4f),
                         new Vector2(transform.position.x + 0.7f, transform.position.y + 2));
                Gizmos.DrawLine(new Vector2(transform.position.x - 0.7f, transform.position.y + 2),
                         new Vector2(transform.position.x + 0.7f, transform.position.y + 0.4f));
            }
            // OverrideParameters draws a diamond with corners at (-1, +1), (0, 0), (-1, -1) and
            // (-2, 0) from the transform, then a V running from (0, +1) down to (+1, -1) and up to
            // (+2, +1).
            if (borderInfo.OverrideParameters)
            {
                Gizmos.DrawLine(new Vector2(transform.position.x - 1, transform.position.y + 1), new Vector2(transform.position.x, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x, transform.position.y), new Vector2(transform.position.x - 1, transform.position.y - 1));
                Gizmos.DrawLine(new Vector2(transform.position.x - 1, transform.position.y - 1), new Vector2(transform.position.x - 2, transform.position.y));
                Gizmos.DrawLine(new Vector2(transform.position.x - 2, transform.position.y), new Vector2(transform.position.x - 1, transform.position.y + 1));

                Gizmos.DrawLine(new Vector2(transform.position.x, transform.position.y + 1), new Vector2(transform.position.x + 1, transform.position.y - 1));
                Gizmos.DrawLine(new Vector2(transform.position.x + 1, transform.position.y - 1), new Vector2(transform.position.x + 2, transform.position.y + 1));
            }
        }

    }
}
