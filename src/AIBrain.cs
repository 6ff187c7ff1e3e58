/*
 * Runs one character's AI loop. Each Update, while the character is active and the game is in
 * Play, it clears the output controller, handles death, copies collision data into the shared
 * AIPerceivedWorld, and runs each enabled, initialized sensor and then each drive. It then commits
 * NextAIActionState to the state machine and updates the animation and sound controllers. Sensors
 * and drives are sibling components that share the perceived world and this brain's tuning fields,
 * and they send movement through AIOutputController. Tuning values are snapshotted once in Awake
 * so that ResetToPrefabValues can undo overrides made by triggers. Game events reset, start, pause
 * or briefly put the AI to sleep.
 */
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Listens for five game events; it subscribes in OnEnable and unsubscribes in OnDisable.
	/// </summary>
	public class AIBrain : MonoBehaviour, MMEventListener<GameEvents.ResetElements>, MMEventListener<GameEvents.StartGame>, MMEventListener<GameEvents.StopGame>, MMEventListener<GameEvents.AlternativeFireExplosion>, MMEventListener<GameEvents.PlayerIsDead>
    {
		[Space, Tooltip("Active or not the debug message.")]
		public bool Debugging;

        /// <summary>
        /// When false, ConditionalPlayAI holds the AI in WaitActivation instead of Ready, at start,
        /// on reset and on a StartGame event.
        /// </summary>
        public bool ActiveFromStart;

        [HideInInspector]
		public Character AICharacter { get; private set; }
		public AIOutputController AIOutputController { get; protected set; }
		[HideInInspector]
		public CharacterPhysicsController AIPhysicsController { get; private set; }
		[HideInInspector]
		public EquipmentAbility Equipment { get; private set; }

		/// <summary>
		/// The committed state. Disconnect, PlayAI, PauseAI and ConditionalPlayAI change it
		/// directly, and ProcessState changes it once per frame.
		/// </summary>
		[HideInInspector]
		public MMStateMachine<AIStatus.AIActionStates> AIActionState;
		/// <summary>
		/// The pending state, written during the frame, for example by CheckDeath or
		/// AwakeFromSleep, and applied by ProcessState. A value written after ProcessState has run
		/// waits until the next frame.
		/// </summary>
		[HideInInspector]
		public AIStatus.AIActionStates NextAIActionState;

        [Header("Gaps and obstacles")]
		[MinAttribute(0), Tooltip("The lenght of the jump.")]
		public float JumpLenght;
		[MinAttribute(0), Tooltip("The height of the jump.")]
		public float JumpHeight;
		[MinAttribute(0), Tooltip("The maxium height of a jump to platform below.")]
		public float JumpDownHeight;
        [MinAttribute(0), Tooltip("The character will reach this distance with gaps before jumping.")]
        public float GapProximity;
		[MinAttribute(0), Tooltip("The character will reach this distance with obstacles before jumping.")]
		public float ObstacleProximity;

		[HideInInspector]
		public bool CanWalk { get; private set; }
		[HideInInspector]
		public bool CanJump { get; private set; }

		[HideInInspector]
		public bool CanFly { get; private set; }
		[HideInInspector]
		public bool CanMelee { get; private set; }
		[HideInInspector]
		public bool CanDriveGun { get; private set; }

		[HideInInspector]
		public Pathfinding.Seeker Seeker { get; private set; }
		public Collider2D Collider { get; private set; }

		[HideInInspector]
		public AIPerceivedWorld AIPerceivedWorld;

		/// <summary>
		/// Gathered once in Initialization, so drives and sensors added later are not processed.
		/// </summary>
		private AIDrive[] _aiDrives;
		private AISensor[] _aiSensor;
		private AIAnimationController _aiAnimationController;
		private AISoundController _aiSoundController;

        /// <summary>
        /// These and the later PrefabValue fields hold the inspector values captured by
        /// SavePrefabValues and copied back by ResetToPrefabValues.
        /// </summary>
        private bool _activeFromStartPrefabValue;
        private float _jumpLenghtPrefabValue;
        private float _jumpHeightPrefabValue;
        private float _jumpDownHeightPrefabValue;
		private float _gapProximityPrefabValue;
        private float _obstacleProximityPrefabValue;

        [Space, Header("Searching")]
        [MinAttribute(0), Tooltip("The time in which the character scans to find an enemy.")]
        public float TopDownScannerTime;
        [Range(0, 90), Tooltip("The angle of the cone of the top scanner.")]
        public float MaxAlphaTopScanner;
        [Range(0, 90), Tooltip("The angle of the cone of the bottom scanner.")]
        public float MaxAlphaBottomScanner;
        [Tooltip("Indicates if in the searching animation the character rotates only his head to look behind.")]
        public bool CanRotateHeadOnSearch;

        private float _topDownScannerTimerPrefabValue;
        private float _maxAlphaTopScannerPrefabValue;
        private float _maxAlphaBottomScannerPrefabValue;
        private bool _canRotateHeadOnSearchPrefabValue;

        [Space, Header("Attacking"), MinAttribute(0), Tooltip("The character will reach this distance before performing a melee attack.")]
        public float MinDistanceMelee;
		[MinAttribute(0), Tooltip("The character will reach this distance before performing a stomp attack.")]
		public float MinDistanceStomp;
		[MinAttribute(0), Tooltip("The character must be in this distance to perform an attack witht the drivegun.")]
		public float MaxDistanceDriveGun;
		[Tooltip("Indicates if the character can stomp hanging Sevens.")]
		public bool CanStomp;

		private float _minDistanceMeleePrefabValue;
		private float _minDistanceStompPrefabValue;
		private float _maxDistanceDriveGunPrefabValue;
		private bool _canStompPrefabValue;

        [Space, Header("Alerting"), Tooltip("Indicates if the character goes in alert or not.")]
        public bool CanAlert = true;

        [Space, Header("Others")]
        [MinAttribute(0), Tooltip("The character is able to follow the enemy for this time even if is not visible anymore.")]
        public float MagicVisionTime = 1f;

        [MinAttribute(0), Tooltip("The Max Search Time")]
        public float MaxSearchTime = 1f;

        [Tooltip("The name of the A* graph assigned to this character.")]
        public string DroneGraphName;
        [Tooltip("If assigned, the character will always return to this AI path.")]
		public AIPath FixedAIPath;

        private bool _canAlertPrefabValue;
        private float _magicVisionTimePrefabValue;
        private string _droneGraphNamePrefabValue;
		private AIPath _fixedAIPathPrefabValue;

		/// <summary>
		/// Saved copy of MaxSearchTime, restored by ResetToPrefabValues.
		/// </summary>
		private float _maxSearchTime;

		/// <summary>
		/// Ensures the snapshot is taken only once, so values changed later by triggers are never
		/// saved as defaults.
		/// </summary>
		private bool _prefabValuesSaved;

		[Space]
		[SerializeField, MinAttribute(0)]
		private float _awakeFromSleepDuration = 1.5f;

		[Tooltip("If active, the log state are written only when they change")]
		public bool DontSpamLog = true;

		/// <summary>
		/// Last state logged; with DontSpamLog it limits logging to state changes.
		/// </summary>
		private AIStatus.AIActionStates _lastStateDebugging;

		/// <summary>
		/// Set on the first frame the character is seen dead, so CheckDeath resets sensors and
		/// drives once per death. LateInitialization clears it.
		/// </summary>
		private bool _resetting;
		/// <summary>
		/// True while Update is skipping frames. It ensures the sound controller is reset only on
		/// the first inactive frame.
		/// </summary>
		private bool _partialInactive;

		/// <summary>
		/// Set by the PlayerIsDead event and cleared by LateInitialization.
		/// </summary>
		private bool _reactToPlayerDeath;

		public bool ReactToPlayerDeath => _reactToPlayerDeath;

        /// <summary>
        /// The snapshot is taken before Initialization, while the fields still hold their inspector
        /// values.
        /// </summary>
        protected virtual void Awake()
        {
			if(!_prefabValuesSaved)
            {
				SavePrefabValues();
            }

			Initialization();
        }

        /// <summary>
        /// Start runs after every Awake, so the sensors and drives found in Initialization have
        /// already initialized before they are reset here.
        /// </summary>
        private void Start()
        {
			LateInitialization();
        }

		private void SavePrefabValues()
        {
			_activeFromStartPrefabValue = ActiveFromStart;
			_jumpLenghtPrefabValue = JumpLenght;
			_jumpHeightPrefabValue = JumpHeight;
			_jumpDownHeightPrefabValue = JumpDownHeight;
			_gapProximityPrefabValue = GapProximity;
			_obstacleProximityPrefabValue = ObstacleProximity;
			_topDownScannerTimerPrefabValue = TopDownScannerTime;
			_maxAlphaTopScannerPrefabValue = MaxAlphaTopScanner;
			_maxAlphaBottomScannerPrefabValue = MaxAlphaBottomScanner;
			_canRotateHeadOnSearchPrefabValue = CanRotateHeadOnSearch;
			_minDistanceMeleePrefabValue = MinDistanceMelee;
			_minDistanceStompPrefabValue = MinDistanceStomp;
			_maxDistanceDriveGunPrefabValue = MaxDistanceDriveGun;
			_canStompPrefabValue = CanStomp;
			_canAlertPrefabValue = CanAlert;
			_magicVisionTimePrefabValue = MagicVisionTime;
			_droneGraphNamePrefabValue = DroneGraphName;
			_fixedAIPathPrefabValue = FixedAIPath;

			_prefabValuesSaved = true;

			_maxSearchTime = MaxSearchTime;
		}

		/// <summary>
		/// Restores every overridable tuning value. If Initialization has already created the
		/// output controller, it is reinitialized. This is separate from ResetAI, which leaves
		/// tuning untouched.
		/// </summary>
		public void ResetToPrefabValues()
        {
			ActiveFromStart = _activeFromStartPrefabValue;
			JumpLenght = _jumpLenghtPrefabValue;
			JumpHeight = _jumpHeightPrefabValue;
			JumpDownHeight = _jumpDownHeightPrefabValue;
			GapProximity = _gapProximityPrefabValue;
			ObstacleProximity = _obstacleProximityPrefabValue;
			TopDownScannerTime = _topDownScannerTimerPrefabValue;
			MaxAlphaTopScanner = _maxAlphaTopScannerPrefabValue;
			MaxAlphaBottomScanner = _maxAlphaBottomScannerPrefabValue;
			CanRotateHeadOnSearch = _canRotateHeadOnSearchPrefabValue; 
			MinDistanceMelee = _minDistanceMeleePrefabValue;
			MinDistanceStomp = _minDistanceStompPrefabValue;
			MaxDistanceDriveGun = _maxDistanceDriveGunPrefabValue;
			CanStomp = _canStompPrefabValue;
			CanAlert = _canAlertPrefabValue;
			MagicVisionTime = _magicVisionTimePrefabValue;
			DroneGraphName = _droneGraphNamePrefabValue;
			FixedAIPath = _fixedAIPathPrefabValue;
			MaxSearchTime = _maxSearchTime;

			if(AIOutputController != null)
            {
				AIOutputController.Initialize();
			}
		}

		/// <summary>
		/// Caches sibling components and derives the ability flags from which components exist. For
		/// example, CanDriveGun is true exactly when an EquipmentAbility is found.
		/// </summary>
		private void Initialization()
        {
			AIActionState = new MMStateMachine<AIStatus.AIActionStates>(gameObject, true);
			AICharacter = GetComponent<Character>();

			AIPerceivedWorld = new AIPerceivedWorld();
			AIPhysicsController = GetComponent<CharacterPhysicsController>();
			CanWalk = GetComponent<WalkAbility>() != null;
			CanMelee = GetComponent<MeleeAbility>() != null;
			CanFly = GetComponent<FlyAbility>() != null;
			Seeker = GetComponent<Pathfinding.Seeker>();
			Equipment = GetComponent<EquipmentAbility>();
			Collider = GetComponent<Collider2D>();
			CanDriveGun = Equipment != null;

			AIOutputController = new AIOutputController(this);

			_aiDrives = GetComponents<AIDrive>();
			_aiSensor = GetComponents<AISensor>();

			_aiAnimationController = GetComponent<AIAnimationController>();

			_aiSoundController = GetComponent<AISoundController>();
		}

		/// <summary>
		/// Shared by Start and ResetAI. It clears perception, resets sensors and drives, chooses
		/// Ready or WaitActivation, restores jumping and clears the sound bookkeeping.
		/// </summary>
		private void LateInitialization()
        {
			AIOutputController.Initialize();
			AIPerceivedWorld.Reset();

			ResetSensors();
			ResetDrives();

			ConditionalPlayAI();

			AllowJumps();

			_aiSoundController.Reset();

			// Cleared on every call, including the first from Start, so any inspector value is
			// dropped. A trigger override can set it again later.
			FixedAIPath = null;

			_reactToPlayerDeath = false;

			// Lets CheckDeath react to the next death.
			_resetting = false;
		}

		/// <summary>
		/// Acts as a two-stage gate. The first inactive frame sets _partialInactive and resets
		/// sound. Later inactive frames return at once. The first active frame clears the flag and
		/// runs EveryFrame.
		/// </summary>
		private void Update()
        {
			if ((!AICharacter.IsActive() || GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) && _partialInactive)
            {
				return;
            }

			if((!AICharacter.IsActive() || GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) && !_partialInactive)
            {
				_partialInactive = true;
				_aiSoundController.Reset();
                return;
            }

			if(_partialInactive)
            {
				_partialInactive = false;
            }

			EveryFrame();
		}

		/// <summary>
		/// The order matters. Outputs are cleared before drives write new ones, and collision data
		/// is copied before sensors and drives run. The state is committed after the drives, so
		/// animation and sound see this frame's state.
		/// </summary>
		private void EveryFrame()
        {
			AIOutputController.ResetOutput();

			CheckDeath();

			ProcessPerceivedWorld();

			ProcessSensor();

			ProcessDrives();

			ProcessState();

			ProcessAIAnimation();

			ProcessAISound();

            // With DontSpamLog off, the state is logged every frame. With it on, a line is logged
            // only when the state differs from the last one logged.
            if (Debugging)
            {
                if (!DontSpamLog)
                {
                    Debug.Log("AIBrain: " + AIActionState.CurrentState);
                }
                else if (AIActionState.CurrentState != _lastStateDebugging)
                {
                    Debug.Log("AIBrain: " + AIActionState.CurrentState);
                    _lastStateDebugging = AIActionState.CurrentState;
                }
            }
        }

		/// <summary>
		/// Acts only on a sleeping AI. Waking is delayed by AwakeFromSleep rather than happening
		/// immediately.
		/// </summary>
		public void Connect()
        {
			if(AIActionState.CurrentState == AIStatus.AIActionStates.Sleeping)
            {
				StartCoroutine(AwakeFromSleep());
			}
        }

		/// <summary>
		/// Sets both the current and the pending state to Sleeping, so the next ProcessState does
		/// not switch back, and stops output.
		/// </summary>
		public void Disconnect()
        {
			AIActionState.ChangeState(AIStatus.AIActionStates.Sleeping);
			NextAIActionState = AIStatus.AIActionStates.Sleeping;
			AIOutputController.Stop();
		}

		/// <summary>
		/// Sets both states, so a pending value from earlier in the frame cannot override Ready.
		/// </summary>
		public void PlayAI()
        {
			AIActionState.ChangeState(AIStatus.AIActionStates.Ready);
			NextAIActionState = AIStatus.AIActionStates.Ready;
		}

		/// <summary>
		/// Reruns the startup reset but does not restore tuning; ResetToPrefabValues does that
		/// separately.
		/// </summary>
		public void ResetAI()
        {
			LateInitialization();
        }

		public void AvoidJumps()
        {
			CanJump = false;
		}

		/// <summary>
		/// Jumping returns only if a LongJumpAbility or JumpAbility exists, so AvoidJumps followed
		/// by AllowJumps never enables jumping on a character that has neither.
		/// </summary>
		public void AllowJumps()
        {
			CanJump = GetComponent<LongJumpAbility>() != null || GetComponent<JumpAbility>() != null;
		}

		/// <summary>
		/// Also limits the A* Seeker's graph mask to the graph with this name.
		/// </summary>
		public void ChangeGraphName(string graphName)
        {
			DroneGraphName = graphName;
			Seeker.graphMask = Pathfinding.GraphMask.FromGraphName(DroneGraphName);
		}

		/// <summary>
		/// Used after trigger overrides change the jump length or height. Only enabled, initialized
		/// sensors are recalibrated.
		/// </summary>
		public void RecalibrateSensors()
        {
			foreach(var sensor in _aiSensor)
            {
				if(sensor.enabled && sensor.SensorInitialized)
                {
					sensor.Recalibrate();
				}
            }
        }

		/// <summary>
		/// Picks out drives that are AIHunting by type test and ignores the rest and any that are
		/// disabled.
		/// </summary>
		public void StopHunt()
        {
			foreach(var aiDrive in _aiDrives)
            {
				AIHunting aiHunting = aiDrive as AIHunting;

				if(aiHunting != null && aiHunting.enabled)
                {
					aiHunting.StopHunt();
                }
            }
        }

		/// <summary>
		/// On the first frame the character mode is Dead, it clears perception, sensors and drives
		/// and requests Paused. Later frames skip this until LateInitialization clears _resetting.
		/// </summary>
		private void CheckDeath()
        {
			if(AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead && !_resetting)
            {
				_resetting = true;
				AIPerceivedWorld.Reset();
				ResetSensors();
				ResetDrives();
				NextAIActionState = AIStatus.AIActionStates.Paused;
			}
        }

		#region Update Component Process

		private void ProcessPerceivedWorld()
        {
			AIPerceivedWorld.CollisionInfo = AIPhysicsController.CollisionInformation;
        }

		private void ProcessSensor()
        {
			foreach(var sensor in _aiSensor)
            {
				if(!sensor.enabled || !sensor.SensorInitialized)
                {
					continue;
                }

				sensor.ProcessSensor();
            }
        }

		private void ProcessDrives()
        {
			foreach(var drive in _aiDrives)
            {
				if(!drive.enabled || !drive.DriveInitialized)
                {
					continue;
                }

				drive.ProcessDrive();
            }
        }

		/// <summary>
		/// Applies NextAIActionState every frame, even when it has not changed.
		/// </summary>
		private void ProcessState()
        {
			AIActionState.ChangeState(NextAIActionState);
        }

        #endregion

        /// <summary>
        /// Clears perception on entry and again after the delay. It moves to Ready only if both the
        /// current and the pending state are still Sleeping. A Disconnect during the wait leaves
        /// both Sleeping, so the wake still happens.
        /// </summary>
        private IEnumerator AwakeFromSleep()
        {
            AIPerceivedWorld.Reset();

            yield return new WaitForSeconds(_awakeFromSleepDuration);

			AIPerceivedWorld.Reset();

			if(AIActionState.CurrentState == AIStatus.AIActionStates.Sleeping && NextAIActionState == AIStatus.AIActionStates.Sleeping)
            {
				NextAIActionState = AIStatus.AIActionStates.Ready;
			}
		}

		#region Handle Other Component

		private void ProcessAIAnimation()
        {
			_aiAnimationController.ProcessAnimation();
        }

		private void ProcessAISound()
        {
			_aiSoundController.ProcessSound();
        }

		private void ResetSensors()
        {
			foreach(var sensor in _aiSensor)
            {
				if(!sensor.enabled || !sensor.SensorInitialized)
                {
					continue;
                }

				sensor.ResetSensor();
            }
        }

		private void ResetDrives()
        {
			foreach(var drive in _aiDrives)
            {
				if(!drive.enabled || !drive.DriveInitialized)
                {
					continue;
                }

				drive.ResetDrive();
            }
        }

        #endregion

		/// <summary>
		/// Chooses between waiting for activation and running, and sets both the current and the
		/// pending state.
		/// </summary>
		private void ConditionalPlayAI()
        {
			if(ActiveFromStart == false)
            {
				AIActionState.ChangeState(AIStatus.AIActionStates.WaitActivation);
				NextAIActionState = AIStatus.AIActionStates.WaitActivation;
            }
			else
            {
				PlayAI();
            }	
		}

		private void PauseAI()
        {
			AIActionState.ChangeState(AIStatus.AIActionStates.Paused);
			NextAIActionState = AIStatus.AIActionStates.Paused;
		}

		/// <summary>
		/// Indicates if the character is on the screen
		/// </summary>
		/// <returns>True if in camera view, false if not</returns>
		private bool IsOnCamera()
		{
			// Viewport coordinates from 0 to 1 on both axes are inside the view. For example,
			// (1.2, 0.5) lies past the right edge and returns false.
			Vector2 screenPos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
			return screenPos.x >= 0 && screenPos.x <= 1 && screenPos.y >= 0 && screenPos.y <= 1;
		}

		#region Events

		private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.ResetElements>();
            this.MMEventStartListening<GameEvents.StartGame>();
            this.MMEventStartListening<GameEvents.StopGame>();
            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
            this.MMEventStartListening<GameEvents.PlayerIsDead>();
		}

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.ResetElements>();
            this.MMEventStopListening<GameEvents.StartGame>();
            this.MMEventStopListening<GameEvents.StopGame>();
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();
            this.MMEventStopListening<GameEvents.PlayerIsDead>();
        }

		public void OnMMEvent(GameEvents.ResetElements eventType)
        {
			ResetAI();
        }

        /// <summary>
        /// An empty PathScene applies to every AI. Otherwise, only AIs in the scene with that path
        /// react.
        /// </summary>
        public void OnMMEvent(GameEvents.StartGame eventType)
        {
			if(eventType.PathScene != "")
            {
				if(!eventType.PathScene.Equals(gameObject.scene.path))
                {
					return;
                }
            }

			ConditionalPlayAI();
        }

        public void OnMMEvent(GameEvents.StopGame eventType)
        {
			PauseAI();
        }

        /// <summary>
        /// Disconnect followed by Connect puts an active, on-screen AI to sleep. It returns to
        /// Ready after _awakeFromSleepDuration seconds.
        /// </summary>
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
			if(gameObject.activeSelf && IsOnCamera())
            {
				Disconnect();
				Connect();
            }
        }

		public void OnMMEvent(GameEvents.PlayerIsDead eventType)
        {
			_reactToPlayerDeath = true;
        }

		#endregion
	}
}
