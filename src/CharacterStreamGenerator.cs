/*
 * Spawns groups of pooled characters at random points inside one box collider and sends each one
 * along a straight or sine-wave path to a point in a second box, returning it to the pool on
 * arrival. Update counts time toward the next group and calls GenerateGroup. GenerateGroup rolls
 * per-group and per-member scale, position, path, velocity, animation speed and skins, and stores
 * each result as a CharacterObject in a list. MoveCharacters then advances every list entry each
 * frame. Game events clear or rebuild that list, and StartStream, StopStream and ResetStream gate
 * or restart spawning from outside.
 */
using MoreMountains.Tools;
using Spine.Unity;
using Spine.Unity.Examples;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Listens to LoadGame only while enabled, but to UnloadScene from Start until OnDestroy, so an
	/// unload still clears characters on a disabled generator.
	/// </summary>
	public class CharacterStreamGenerator : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>
	{

		/// <summary>
		/// Per-character path state. A value of -1 in the wave fields marks them as unset: only one
		/// of AmplitudeWave and NumberWaves is rolled, and GenerateGroup derives the other from the
		/// path distance.
		/// </summary>
		public struct CharacterObject
		{
			public PooledTypes.Types CharacterType;
			public GameObject Character;
			public Vector3 StartPosition;
			public Vector3 EndPosition;
			public float Velocity;
			public float HeightWave;
			public float AmplitudeWave;
			public float NumberWaves;
			/// <summary>
			/// Total travel time in seconds (path length divided by Velocity); Timer counts elapsed
			/// seconds up to it.
			/// </summary>
			public float Time;
			public float LenghtPath;
			public float AnglePath;
			/// <summary>
			/// Current sine phase in degrees, swept from 0 to 180 times NumberWaves, so each wave
			/// is half a sine cycle.
			/// </summary>
			public float ActualAngleWave;
			public float Timer;

			/// <summary>
			/// Restores the sentinels so a reused struct carries no wave or path values from the
			/// previous member; CharacterType is left as is because the caller overwrites it next.
			/// </summary>
			public void Reset()
			{
				this.Character = null;
				this.StartPosition = Vector3.zero;
				this.EndPosition = Vector3.zero;
				this.Velocity = -1;
				this.HeightWave = -1;
				this.AmplitudeWave = -1;
				this.NumberWaves = -1;
				this.Time = -1;
				this.LenghtPath = -1;
				this.AnglePath = -1;
				this.ActualAngleWave = 0;
				this.Timer = 0;
			}
		}

		[SerializeField, Tooltip("If True, the stream is active from the start.")]
		private bool _activeOnStart = true;
		[SerializeField, Tooltip("If True, on reload event the stream is reset with the beginning settings.")]
		private bool _resetOnReload = true;

		[Space]
		[Header("Model")]
		[SerializeField]
		private PooledTypes.Types _modelCharacter;
		[SerializeField, Min(0), Tooltip("The minimum velocity of the object.")]
		private float _minVelocity = 0;
		[SerializeField, Min(0), Tooltip("The maximum velocity of the object.")]
		private float _maxVelocity = 0;
		[SerializeField, Min(0), Tooltip("Only for animated objects. The velocity of the object with the animation time scale is 1.")]
		private float _normalVelocity = 0;
		[SerializeField, Min(0), Tooltip("The minimum scale of the object.")]
		private Vector2 _minScale = Vector2.one;
		[SerializeField, Min(0), Tooltip("The maximum scale of the object.")]
		private Vector2 _maxScale = Vector2.one;
		[SerializeField, Tooltip("The random scales keeps the proportions.")]
		private bool _keepProportions = true;
		[SerializeField, Tooltip("Set the X scale value negative.")]
		private bool _flipX = false;
		[SerializeField, Tooltip("Set the Y scale value negative.")]
		private bool _flipY = false;
		[SerializeField, Tooltip("If checked, each member of the group has the same velocity of each other.")]
		private bool _sameVelocityInFlock = false;

		[Header("Groups")]
		[SerializeField, Min(1), Tooltip("The minimum size of each group.")]
		private int _minGroupSize = 1;
		[SerializeField, Min(1), Tooltip("The maximum size of each group.")]
		private int _maxGroupSize = 1;
		[SerializeField, Min(0), Tooltip("The minimum distance from the start group point of each object of the group.")]
		private float _minDistanceStartGroup = .5f;
		[SerializeField, Min(0), Tooltip("The maximum distance from the start group point of each object of the group.")]
		private float _maxDistanceStartGroup = 1;
		[SerializeField, Min(0), Tooltip("The minimum time between the generation of two groups.")]
		private float _minTimeBetweenGroups = 10;
		[SerializeField, Min(0), Tooltip("The maximum time between the generation of two groups.")]
		private float _maxTimeBetweenGroups = 30;
		[SerializeField, Min(-1), Tooltip("The minimum number of spawns (set -1 to never stop the respawn.)")]
		private int _minNumberSpawns = -1;
		[SerializeField, Min(-1), Tooltip("The maximum number of spawns (set -1 to never stop the respawn.)")]
		private int _maxNumberSpawns = -1;

		[Space]
		[SerializeField, Tooltip("If checked, the members of the group are generated close and they end close. If not checked, the members of the group are generated in a random position in the generator box.")]
		private bool _moveInFlock = true;
		[SerializeField, Tooltip("If checked, the members of the group use the same parameters for the path (amplitude/number waves and height waves). Furthermore, if 'Move In Flock' is checked the members of the group end in the same position relative to each other as the started position.")]
		private bool _followSimilarPathInFlock = true;

		[Header("Path")]
		[Space]
		[SerializeField, Tooltip("The collider that defines the started area.")]
		private BoxCollider2D _generatorBox;
		[SerializeField, Tooltip("The collider that defines the end area.")]
		private BoxCollider2D _endBox;

		[SerializeField, Min(0), Tooltip("The minimum height of the waves along the path.")]
		private float _minHeightWave = 1;
		[SerializeField, Tooltip("The maximum height of the waves along the path. Set 0 to have a linear movement.")]
		private float _maxHeightWave = 1;

		[SerializeField, Min(-1), Tooltip("The minimum amplitude of the waves along the path. Set -1 to use the number of waves as parameter instead of the amplitude.")]
		private float _minAmplitudeWave = 5;
		[SerializeField, Min(-1), Tooltip("The maximum amplitude of the waves along the path. Set -1 to use the number of waves as parameter instead of the amplitude.")]
		private float _maxAmplitudeWave = 5;

		[SerializeField, Min(-1), Tooltip("The minimum number of waves along the path. Set -1 to use the amplitude of waves as parameter instead of the number of waves.")]
		private int _minNumberWave = 1;
		[SerializeField, Min(-1), Tooltip("The maximum number of waves along the path. Set -1 to use the amplitude of waves as parameter instead of the number of waves.")]
		private int _maxNumberWave = 3;

		[SerializeField, Min(-1), Tooltip("The maximum difference in height between the start point and the end point of each object. Set -1 to ignore it.")]
		private float _maxDifferenceHeight = -1;
		[SerializeField]
		private bool _drawGizmos = false;

		[Space]
		[SerializeField]
		private bool _sightAnglePath = true;
		[SerializeField]
		private bool _sightFollowWavesPath = true;
		[SerializeField]
		private bool _sightFixOnDestinationPoint = true;

		[Space]
		[Header("Animations")]
		public GameObject _animationObject;
		/// <summary>
		/// Index into the skeleton data's animation list; the chosen animation loops on track 0 for
		/// each spawned member that has a SkeletonAnimation.
		/// </summary>
		[SerializeField, HideInInspector]
		private int _animationIndex = 0;

		/// <summary>
		/// Each group contributes one randomly chosen skin to a spawned member's CombinedSkin;
		/// SkinIndexes index the skeleton data's skin list.
		/// </summary>
		[SerializeField, HideInInspector]
		private List<SkinGroup> _skinGroups = new List<SkinGroup>();
		[System.Serializable]
		public struct SkinGroup
		{
			[HideInInspector]
			public List<int> SkinIndexes;
		}


		public Collider2D GeneratorBox => _generatorBox;
		public Collider2D EndBox => _endBox;

		/// <summary>
		/// Seconds since the last group spawned, compared against the random wait held in
		/// _timeNextSpawn.
		/// </summary>
		private float _timerSpawner = 0;
		private float _timeNextSpawn = 0;

		/// <summary>
		/// Scratch fields for GenerateGroup; the group values are reset at the start of each call
		/// and the per-member ones are overwritten for every member.
		/// </summary>
		private GameObject _characterGameObject;
		private CharacterObject _characterObject;
		private bool _active = false;
		/// <summary>
		/// -1 means unlimited spawns; otherwise this is the rolled cap that _counterSpawns is
		/// compared against.
		/// </summary>
		private int _numberSpawns = -1;
		private int _counterSpawns = 0;
		private List<CharacterObject> _listOfCharacters;
		private SkeletonAnimation _skeletonAnimation;
		private CombinedSkin _combinedSkin;
		private float _generatePositionAngle = 0;
		private float _factor = 0;
		private Vector2 _scale = Vector2.zero;
		private float _groupSize = 0;
		private Vector3 _groupPosition = Vector3.zero;
		private Vector3 _groupDestination = Vector3.zero;
		private float _groupAmplitudeWave = -1;
		private float _groupHeightWave = -1;
		private float _groupVelocity = 0;
		private float _groupNumberWave = -1;
		private float _distance = 0;
		private float _angle = 0;
		private Spine.Animation _animation;

		/// <summary>
		/// Rolls the first wait and the spawn cap. The integer Random.Range excludes its maximum,
		/// hence the + 1 so _maxNumberSpawns itself can be picked. The cap is rolled only when both
		/// bounds are non-negative.
		/// </summary>
		void Start()
		{
			this._timerSpawner = 0;
			this._timeNextSpawn = Random.Range(this._minTimeBetweenGroups, this._maxTimeBetweenGroups);
			this._listOfCharacters = new List<CharacterObject>();
			if(this._minNumberSpawns >= 0 && this._maxNumberSpawns >= 0)
			{
				this._numberSpawns = Random.Range(this._minNumberSpawns, this._maxNumberSpawns + 1);
			}
			else
			{
				this._numberSpawns = -1;
			}
			this._counterSpawns = 0;
			this._active = this._activeOnStart;

			this.MMEventStartListening<GameEvents.UnloadScene>();
		}

		/// <summary>
		/// The timer runs even while inactive, so after StartStream a group spawns on the next
		/// frame if the wait has already elapsed. Once the cap is reached no new group spawns, but
		/// existing characters keep moving.
		/// </summary>
		void Update()
		{
			this._timerSpawner += Time.deltaTime;
			if(this._active && this._timerSpawner > this._timeNextSpawn)
			{
				if(this._numberSpawns == -1 || this._counterSpawns < this._numberSpawns)
				{
					this.GenerateGroup();
					this._timerSpawner = 0;
					this._timeNextSpawn = Random.Range(this._minTimeBetweenGroups, this._maxTimeBetweenGroups);
					this._counterSpawns += 1;
				}
			}

			if(this._listOfCharacters.Count > 0)
			{
				this.MoveCharacters();
			}
		}

		/// <summary>
		/// Builds one group. Values shared by the group (start centre, destination, wave
		/// parameters, velocity) are rolled once up front. Each member then gets its own scale,
		/// position, path and timing before being appended to _listOfCharacters.
		/// </summary>
		private void GenerateGroup()
		{
			this._groupDestination = Vector3.zero;
			this._groupAmplitudeWave = -1;
			this._groupHeightWave = -1;
			this._groupVelocity = 0;
			this._groupNumberWave = -1;

			// The integer Random.Range excludes the maximum, so + 1 makes _maxGroupSize reachable;
			// for example, bounds 1 and 3 give 1, 2 or 3.
			this._groupSize = Random.Range(this._minGroupSize, this._maxGroupSize + 1);

			// The centre is inset by _maxDistanceStartGroup from each box edge, so member offsets
			// up to that distance per axis stay inside the generator box.
			this._groupPosition = new Vector3(Random.Range(this._generatorBox.bounds.min.x + this._maxDistanceStartGroup, this._generatorBox.bounds.max.x - this._maxDistanceStartGroup), Random.Range(this._generatorBox.bounds.min.y + this._maxDistanceStartGroup, this._generatorBox.bounds.max.y - this._maxDistanceStartGroup), 0);

			if (this._moveInFlock)
			{
				this._groupDestination = new Vector3(Random.Range(this._endBox.bounds.min.x, this._endBox.bounds.max.x), Random.Range(this._endBox.bounds.min.y, this._endBox.bounds.max.y), 0);

				// Clamps the vertical rise or drop to _maxDifferenceHeight; for example, start y
				// 2, rolled end y 7 and limit 3 give end y 5.
				if (this._maxDifferenceHeight >= 0)
				{
					if (this._groupDestination.y - this._groupPosition.y > this._maxDifferenceHeight)
					{
						this._groupDestination.y = this._groupPosition.y + this._maxDifferenceHeight;
					}
					else if (this._groupPosition.y - this._groupDestination.y > this._maxDifferenceHeight)
					{
						this._groupDestination.y = this._groupPosition.y - this._maxDifferenceHeight;
					}
				}
			}

			if (this._followSimilarPathInFlock)
			{
				// Amplitude is rolled when both of its bounds are set; otherwise the number of
				// waves is rolled, and the amplitude is derived later from each member's distance.
				if (this._minAmplitudeWave != -1 && this._maxAmplitudeWave != -1)
				{
					this._groupAmplitudeWave = Random.Range(this._minAmplitudeWave, this._maxAmplitudeWave);
				}
				else
				{
					this._groupNumberWave = Random.Range(this._minNumberWave, this._maxNumberWave);
				}
				this._groupHeightWave = Random.Range(this._minHeightWave, this._maxHeightWave);
			}

			// Splits the circle into equal sectors, one per member; with 3 members the sectors are
			// 0–120, 120–240 and 240–360 degrees, which spreads the members around the centre.
			this._generatePositionAngle = 360 / this._groupSize;

			for (int i = 0; i < this._groupSize; i++)
			{

				// Takes a pooled instance parented to this generator; GiveBackObject returns it
				// when its path ends or the list is cleared.
				this._characterGameObject = LevelManager.Instance.RequestObject(this._modelCharacter, transform, true);

				// Keeps the x/y ratio of _minScale: min (1, 2) gives a factor of 0.5, so a rolled
				// x of 1.5 yields a y of 3.
				if (this._keepProportions)
				{
					this._factor = this._minScale.x / this._minScale.y;
					this._scale.x = Random.Range(this._minScale.x, this._maxScale.x);
					this._scale.y = this._scale.x / this._factor;
				}
				else
				{
					this._scale.x = Random.Range(this._minScale.x, this._maxScale.x);
					this._scale.y = Random.Range(this._minScale.y, this._maxScale.y);
				}
				if (this._flipX)
				{
					this._scale.x *= -1;
				}
				if (this._flipY)
				{
					this._scale.y *= -1;
				}
				this._characterGameObject.transform.localScale = this._scale;

				if (this._moveInFlock)
				{
					// Each axis uses its own random angle drawn from the member's sector and its
					// own random radius between the min and max start distances.
					this._characterGameObject.transform.position = this._groupPosition + new Vector3(Mathf.Cos(Random.Range(this._generatePositionAngle * i, this._generatePositionAngle * (i + 1)) * Mathf.Deg2Rad) * Random.Range(this._minDistanceStartGroup, this._maxDistanceStartGroup), Mathf.Sin(Random.Range(this._generatePositionAngle * i, this._generatePositionAngle * (i + 1)) * Mathf.Deg2Rad) * Random.Range(this._minDistanceStartGroup, this._maxDistanceStartGroup), 0);
				}
				else
				{
					this._characterGameObject.transform.position = new Vector3(Random.Range(this._generatorBox.bounds.min.x + this._maxDistanceStartGroup, this._generatorBox.bounds.max.x - this._maxDistanceStartGroup), Random.Range(this._generatorBox.bounds.min.y + this._maxDistanceStartGroup, this._generatorBox.bounds.max.y - this._maxDistanceStartGroup), 0);
				}
				// Reset clears wave values left by the previous member, so the -1 checks below see
				// only this member's rolls.
				this._characterObject.Reset();
				this._characterObject.CharacterType = this._modelCharacter;
				this._characterObject.Character = this._characterGameObject;
				this._characterObject.StartPosition = this._characterGameObject.transform.position;
				if (this._moveInFlock)
				{
					if (this._followSimilarPathInFlock)
					{
						// Keeps each member's offset from the group centre, so the formation
						// arrives with the same layout it started with.
						this._characterObject.EndPosition = this._groupDestination + (this._characterObject.StartPosition - this._groupPosition);
					}
					else
					{
						// Each axis gets a random offset between the min and max distances with a
						// random sign, which places the end point in one of four quadrants around
						// the shared destination.
						this._characterObject.EndPosition = this._groupDestination + new Vector3(Random.Range(this._minDistanceStartGroup, this._maxDistanceStartGroup) * Mathf.Sign(Random.Range(-1f, 1f)), Random.Range(this._minDistanceStartGroup, this._maxDistanceStartGroup) * Mathf.Sign(Random.Range(-1f, 1f)), 0);
					}
				}
				else
				{
					// Without flocking, each member picks its own end point and is height-clamped
					// against its own start.
					this._characterObject.EndPosition = new Vector3(Random.Range(this._endBox.bounds.min.x, this._endBox.bounds.max.x), Random.Range(this._endBox.bounds.min.y, this._endBox.bounds.max.y), 0);

					if (this._maxDifferenceHeight >= 0)
					{
						if (this._characterObject.EndPosition.y - this._characterObject.StartPosition.y > this._maxDifferenceHeight)
						{
							this._characterObject.EndPosition.y = this._characterObject.StartPosition.y + this._maxDifferenceHeight;
						}
						else if (this._characterObject.StartPosition.y - this._characterObject.EndPosition.y > this._maxDifferenceHeight)
						{
							this._characterObject.EndPosition.y = this._characterObject.StartPosition.y - this._maxDifferenceHeight;
						}
					}

				}
				if (this._followSimilarPathInFlock)
				{
					if (this._groupAmplitudeWave != -1)
					{
						this._characterObject.AmplitudeWave = this._groupAmplitudeWave;
					}
					else
					{
						this._characterObject.NumberWaves = this._groupNumberWave;
					}
					this._characterObject.HeightWave = this._groupHeightWave;
				}
				else if (!this._followSimilarPathInFlock)
				{
					if (this._minAmplitudeWave != -1 && this._maxAmplitudeWave != -1)
					{
						this._characterObject.AmplitudeWave = Random.Range(this._minAmplitudeWave, this._maxAmplitudeWave);
					}
					else
					{
						this._characterObject.NumberWaves = Random.Range(this._minNumberWave, this._maxNumberWave);
					}
					this._characterObject.HeightWave = Random.Range(this._minHeightWave, this._maxHeightWave);
				}
				// The group velocity is rolled on the first member and reused for the rest.
				if (this._sameVelocityInFlock)
				{
					if (i == 0)
					{
						this._groupVelocity = Random.Range(this._minVelocity, this._maxVelocity);
					}
					this._characterObject.Velocity = this._groupVelocity;
				}
				else
				{
					this._characterObject.Velocity = Random.Range(this._minVelocity, this._maxVelocity);
				}
				// Animated members play at a speed proportional to their velocity: velocity 3 with
				// _normalVelocity 1.5 gives a time scale of 2.
				if (this._characterObject.Character.TryGetComponent(out this._skeletonAnimation))
				{
					this._skeletonAnimation.timeScale = this._characterObject.Velocity / this._normalVelocity;

					this._animation = this._skeletonAnimation.skeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[this._animationIndex];
					// Starting at a random point of the looping animation keeps the members of one
					// group out of step.
					this._skeletonAnimation.AnimationState.SetAnimation(0, this._animation, true).TrackTime = Random.Range(0, this._animation.Duration);

					if (this._characterObject.Character.TryGetComponent(out this._combinedSkin))
					{
						foreach (SkinGroup skinGroup in this._skinGroups)
						{
							// Picks one random skin index from each group and appends that skin's
							// name to the CombinedSkin list.
							this._combinedSkin.skinsToCombine.Add(this._skeletonAnimation.skeletonDataAsset.GetSkeletonData(false).Skins.Items[skinGroup.SkinIndexes[Random.Range(0, skinGroup.SkinIndexes.Count)]].Name);
						}
					}
				}

				this._distance = Vector3.Distance(this._characterObject.StartPosition, this._characterObject.EndPosition);

				// A non-positive height means a straight path: all wave fields go to -1, so the
				// wave branch below and in MoveCharacters is skipped.
				if (this._characterObject.HeightWave <= 0)
				{
					this._characterObject.AmplitudeWave = -1;
					this._characterObject.NumberWaves = -1;
					this._characterObject.HeightWave = -1;
				}

				if ((this._characterObject.AmplitudeWave > 0 || this._characterObject.NumberWaves > 0))
				{
					// Derives the missing wave parameter from the straight distance: 20 units with
					// 4 waves gives amplitude 5, and 20 units with amplitude 5 gives 4 waves.
					if (this._characterObject.AmplitudeWave == -1)
					{
						this._characterObject.AmplitudeWave = this._distance / this._characterObject.NumberWaves;
					}
					else if (this._characterObject.NumberWaves == -1)
					{
						this._characterObject.NumberWaves = this._distance / this._characterObject.AmplitudeWave;
					}

					// Treats each wave as half an ellipse with semi-axes amplitude/2 and height,
					// using the perimeter approximation pi * sqrt((a² + b²) / 2) for each half.
					// For example, 4 waves with amplitude 5 and height 1 give sqrt((6.25 + 1) / 2)
					// ≈ 1.904, times pi ≈ 5.98, times 4 ≈ 23.9 units.
					this._characterObject.LenghtPath = this._characterObject.NumberWaves * Mathf.PI * Mathf.Sqrt((((this._characterObject.AmplitudeWave * this._characterObject.AmplitudeWave) / 4) + (this._characterObject.HeightWave * this._characterObject.HeightWave)) / 2.0f);
				}
				else
				{
					this._characterObject.LenghtPath = Vector3.Distance(this._characterObject.StartPosition, this._characterObject.EndPosition);
				}
				// Travel time in seconds from length and velocity; the 23.9-unit path above at
				// velocity 2 takes about 12 seconds.
				this._characterObject.Time = this._characterObject.LenghtPath / this._characterObject.Velocity;

				if (this._sightAnglePath || this._sightFixOnDestinationPoint || this._sightFollowWavesPath)
				{
					// Acos of the x component over the distance gives 0 to 180 degrees, and
					// flipping the sign when the end is lower yields a signed heading from -180 to
					// 180. For example, start (0,0) and end (3,-4) give acos(0.6) ≈ 53.1, so the
					// heading is -53.1. MoveCharacters offsets the wave perpendicular to this
					// angle.
					this._angle = Mathf.Acos((this._characterObject.EndPosition.x - this._characterObject.StartPosition.x) / this._distance) * Mathf.Rad2Deg;
					if (this._characterObject.EndPosition.y - this._characterObject.StartPosition.y < 0)
					{
						this._angle *= -1;
					}
					this._characterObject.AnglePath = this._angle;

					this._characterObject.Character.transform.rotation = Quaternion.Euler(0, 0, this._characterObject.AnglePath);
				}
				else
				{
					this._characterObject.Character.transform.rotation = Quaternion.Euler(0, 0, 0);
				}

				// CharacterObject is a struct, so the list stores a copy and _characterObject can
				// be reused on the next iteration.
				this._listOfCharacters.Add(this._characterObject);
			}
		}

		/// <summary>
		/// Working copies used by MoveCharacters, kept as fields.
		/// </summary>
		private CharacterObject _character;
		private Vector3 _newPosition;
		private float _heightOnWave;

		/// <summary>
		/// Advances every character by one frame along its path. Each list entry is a struct copy,
		/// so it is read into _character, updated and written back. Entries whose Timer has reached
		/// Time go back to the pool and are removed.
		/// </summary>
		private void MoveCharacters()
		{
			for (int i = 0; i < this._listOfCharacters.Count; i++)
			{
				this._character = this._listOfCharacters[i];


				if (this._character.Timer < this._character.Time)
				{
					// The base position is the straight-line lerp at the fraction taken before
					// Timer advances, so the first frame places the character at its start.
					this._newPosition = Vector3.Lerp(this._character.StartPosition, this._character.EndPosition, this._character.Timer / this._character.Time);
					this._character.Timer += Time.deltaTime;

					// The wave offset is applied perpendicular to the path heading: +90 degrees
					// when moving right and -90 when moving left, so positive heights bend to the
					// same visual side either way.
					if (this._character.AmplitudeWave != -1 && this._character.NumberWaves != -1)
					{
						this._heightOnWave = Mathf.Sin(this._character.ActualAngleWave * Mathf.Deg2Rad) * this._character.HeightWave;

						if (this._character.StartPosition.x < this._character.EndPosition.x)
						{
							this._newPosition.x += this._heightOnWave * Mathf.Cos((this._character.AnglePath + 90) * Mathf.Deg2Rad);
						}
						else
						{
							this._newPosition.x += this._heightOnWave * Mathf.Cos((this._character.AnglePath - 90) * Mathf.Deg2Rad);
						}
						if (this._character.StartPosition.x < this._character.EndPosition.x)
						{
							this._newPosition.y += this._heightOnWave * Mathf.Sin((this._character.AnglePath + 90) * Mathf.Deg2Rad);
						}
						else
						{
							this._newPosition.y += this._heightOnWave * Mathf.Sin((this._character.AnglePath - 90) * Mathf.Deg2Rad);
						}
						// The phase is updated after it is used, so each frame applies the phase
						// from the previous frame's timer. It ends at 180 times NumberWaves, for
						// example 720 degrees for 4 waves.
						this._character.ActualAngleWave = Mathf.Lerp(0, 180 * this._character.NumberWaves, this._character.Timer / this._character.Time);
					}

					// Facing the destination takes priority over following the wave. Both measure
					// from the transform's current position, before the new position is applied.
					// With neither flag set, the rotation set in GenerateGroup stays fixed.
					if (this._sightFixOnDestinationPoint)
					{
						this._angle = Mathf.Acos((this._character.EndPosition.x - this._character.Character.transform.position.x) / Vector3.Distance(this._character.EndPosition, this._character.Character.transform.position)) * Mathf.Rad2Deg;
						if (this._character.EndPosition.y - this._character.Character.transform.position.y < 0)
						{
							this._angle *= -1;
						}
						this._character.Character.transform.rotation = Quaternion.Euler(0, 0, this._angle);
					}
					else if (this._sightFollowWavesPath)
					{
						// Uses the direction of this frame's step, so the character tilts with the
						// wave.
						this._angle = Mathf.Acos((this._newPosition.x - this._character.Character.transform.position.x) / Vector3.Distance(this._newPosition, this._character.Character.transform.position)) * Mathf.Rad2Deg;
						if (this._newPosition.y - this._character.Character.transform.position.y < 0)
						{
							this._angle *= -1;
						}
						this._character.Character.transform.rotation = Quaternion.Euler(0, 0, this._angle);
					}


					this._listOfCharacters[i].Character.transform.position = this._newPosition;
					// Writes the updated struct back; without this, the Timer and phase changes
					// would be lost.
					this._listOfCharacters[i] = this._character;
				}
				else
				{
					// Decrementing i after RemoveAt keeps the next entry from being skipped.
					LevelManager.Instance.GiveBackObject(this._listOfCharacters[i].CharacterType, this._listOfCharacters[i].Character);
					this._listOfCharacters.RemoveAt(i);
					i--;
				}

			}
		}

		/// <summary>
		/// Returns every character to the pool and empties the list. Entries are dropped even when
		/// no LevelManager instance exists, so the list always ends empty.
		/// </summary>
		private void RemoveAllObjects()
		{
			while (this._listOfCharacters.Count > 0)
			{
				if(LevelManager.Instance != null)
                {
					LevelManager.Instance.GiveBackObject(this._listOfCharacters[0].CharacterType, this._listOfCharacters[0].Character);
				}
				this._listOfCharacters.RemoveAt(0);
			}
		}

		public void StartStream()
		{
			this._active = true;
		}

		public void StopStream()
		{
			this._active = false;
		}

		/// <summary>
		/// Restarts the spawn count and the timer but keeps the rolled cap, the current wait and
		/// the active flag.
		/// </summary>
		public void ResetStream()
		{
			this._counterSpawns = 0;
			this._timerSpawner = 0;
		}

		private void OnEnable()
        {
			this.MMEventStartListening<GameEvents.LoadGame>();
		}

		private void OnDisable()
		{
			this.MMEventStopListening<GameEvents.LoadGame>();
		}

		/// <summary>
		/// When _resetOnReload is set and the event's scene path is empty, clears the live
		/// characters and repeats the setup done in Start.
		/// </summary>
		public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene == "" && this._resetOnReload)
            {
				this.RemoveAllObjects();
				this._timerSpawner = 0;
				this._timeNextSpawn = Random.Range(this._minTimeBetweenGroups, this._maxTimeBetweenGroups);
				this._listOfCharacters = new List<CharacterObject>();
				if (this._minNumberSpawns >= 0 && this._maxNumberSpawns >= 0)
				{
					this._numberSpawns = Random.Range(this._minNumberSpawns, this._maxNumberSpawns + 1);
				}
				else
				{
					this._numberSpawns = -1;
				}
				this._counterSpawns = 0;
				this._active = this._activeOnStart;
			}
		}

		/// <summary>
		/// Clears characters when the event's path is empty or matches this generator's scene path.
		/// </summary>
		public void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(this.gameObject.scene.path))
			{
				this.RemoveAllObjects();
			}
		}

        /// <summary>
        /// Returns pooled characters before destruction and stops the UnloadScene listener started
        /// in Start.
        /// </summary>
        private void OnDestroy()
        {
			this.RemoveAllObjects();

			this.MMEventStopListening<GameEvents.UnloadScene>();
		}

		private void OnDrawGizmos()
		{
			if (!this._drawGizmos)
			{
				return;
			}

			// The list is created in Start, so in edit mode it can still be null here.
			if (this._listOfCharacters != null)
			{
				foreach (CharacterObject characterObject in this._listOfCharacters)
				{
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(characterObject.StartPosition, 0.25f);
					Gizmos.color = Color.blue;
					Gizmos.DrawSphere(characterObject.EndPosition, 0.25f);
					Gizmos.color = Color.gray;
					Gizmos.DrawLine(characterObject.StartPosition, characterObject.EndPosition);
				}
			}
		}

		/// <summary>
		/// Runs in the editor when values change. It keeps each maximum at least its minimum and
		/// turns non-positive amplitudes or wave counts into the -1 sentinel that GenerateGroup
		/// reads as unused.
		/// </summary>
		private void OnValidate()
		{
			if (this._maxGroupSize < this._minGroupSize)
				this._maxGroupSize = this._minGroupSize;

			if (this._maxDistanceStartGroup < this._minDistanceStartGroup)
				this._maxDistanceStartGroup = this._minDistanceStartGroup;

			if (this._maxTimeBetweenGroups < this._minTimeBetweenGroups)
				this._maxTimeBetweenGroups = this._minTimeBetweenGroups;

			if (this._maxDifferenceHeight < 0)
				this._maxDifferenceHeight = -1;

			if (this._maxHeightWave < this._minHeightWave)
				this._maxHeightWave = this._minHeightWave;

			if (this._minAmplitudeWave <= 0)
				this._minAmplitudeWave = -1;
			if (this._maxAmplitudeWave <= 0)
				this._maxAmplitudeWave = -1;
			if (this._maxAmplitudeWave < this._minAmplitudeWave)
				this._maxAmplitudeWave = this._minAmplitudeWave;

			if (this._minNumberWave <= 0)
				this._minNumberWave = -1;
			if (this._maxNumberWave <= 0)
				this._maxNumberWave = -1;
			if (this._maxNumberWave < this._minNumberWave)
				this._maxNumberWave = this._minNumberWave;

			if (this._maxVelocity < this._minVelocity)
				this._maxVelocity = this._minVelocity;

			if (this._maxScale.x < this._minScale.x)
				this._maxScale.x = this._minScale.x;
			if (this._maxScale.y < this._minScale.y)
				this._maxScale.y = this._minScale.y;

			if (this._minNumberSpawns > this._maxNumberSpawns)
				this._maxNumberSpawns = this._minNumberSpawns;
		}




	}
}
