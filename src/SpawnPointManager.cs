/*
 * Moves the player between registered spawn points and answers queries about them over
 * MoreMountains events. The serialized _playerSpawners list holds one PlayerSpawnerReference per
 * spawner, compared by Position, and _actualPosition records the Position of the current point. A
 * teleport puts the character in script mode and asks SceneLevelManager to add the target's first
 * scene when it is not active. It then triggers the spawn point events, requests the always-active
 * scenes plus the target's, triggers PreloadGame and UpdateAllAstarGraphs, and restores normal
 * mode. _wait and _cutscene reject new teleports while one runs or a cutscene plays.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
	public class SpawnPointManager : MonoBehaviour, MMEventListener<UIEvents.AskSpawnPointList>, MMEventListener<UIEvents.SetActualSpawnPoint>, MMEventListener<GameEvents.GoToSpawnPoint>, MMEventListener<GameEvents.GetFirstSpawnPoint>, MMEventListener<GameEvents.GoToNextSpawnPoint>, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
	{
		/// <summary>
		/// Snapshot of one spawner as ScanSpawnPoint builds it; Position orders spawners, and
		/// ActiveScenes[0] is the scene a teleport checks first.
		/// </summary>
		[Serializable]
		public struct PlayerSpawnerReference
		{
			[HideInInspector]
			public string ID;
			[HideInInspector]
			public string Name;
			[HideInInspector]
			public int Position;
			[HideInInspector]
			public List<string> ActiveScenes;
			[HideInInspector]
			public string CameraID;
		}

		[SerializeField]
		[HideInInspector]
		private List<string> _scenesAlwaysActive = new List<string>();
		[SerializeField]
		[HideInInspector]
		private List<bool> _customScenes = new List<bool>();
		[SerializeField]
		[HideInInspector]
		private List<PlayerSpawnerReference> _playerSpawners = new List<PlayerSpawnerReference>();

		private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

		/// <summary>
		/// Holds a spawner Position value, not an index into _playerSpawners.
		/// </summary>
		private int _actualPosition;
		private bool _wait;
		private bool _cutscene;

		/// <summary>
		/// In seconds; a teleport waits this three times, so it takes at least 4.5 s.
		/// </summary>
		private const float _TIME_TO_LOAD = 1.5f;

		private void Start()
		{
			_wait = false;
			_cutscene = false;
			_actualPosition = 0;
		}

		/// <summary>
		/// Starts and stops listening for the same seven event types, so a disabled manager
		/// receives none of them.
		/// </summary>
		private void OnEnable()
		{
			this.MMEventStartListening<UIEvents.AskSpawnPointList>();
			this.MMEventStartListening<UIEvents.SetActualSpawnPoint>();
			this.MMEventStartListening<GameEvents.GoToSpawnPoint>();
			this.MMEventStartListening<GameEvents.GetFirstSpawnPoint>();
			this.MMEventStartListening<GameEvents.GoToNextSpawnPoint>();
			this.MMEventStartListening<UIEvents.CutsceneStart>();
			this.MMEventStartListening<UIEvents.CutsceneEnd>();
		}

		private void OnDisable()
		{
			this.MMEventStopListening<UIEvents.AskSpawnPointList>();
			this.MMEventStopListening<UIEvents.SetActualSpawnPoint>();
			this.MMEventStopListening<GameEvents.GoToSpawnPoint>();
			this.MMEventStopListening<GameEvents.GetFirstSpawnPoint>();
			this.MMEventStopListening<GameEvents.GoToNextSpawnPoint>();
			this.MMEventStopListening<UIEvents.CutsceneStart>();
			this.MMEventStopListening<UIEvents.CutsceneEnd>();
		}

		/// <summary>
		/// _actualPosition changes before the coroutine starts, so queries made during a teleport
		/// already report the target.
		/// </summary>
		private void GoToSpawnPoint(PlayerSpawnerReference spawner)
		{
			if (!_wait && !_cutscene)
			{
				_wait = true;
				_actualPosition = spawner.Position;
				StartCoroutine(GoToSpawnPointCoroutine(spawner));
			}
		}

		private IEnumerator GoToSpawnPointCoroutine(PlayerSpawnerReference spawner)
		{
			bool finished = default;
			Character character = LevelManager.Instance.PlayerInstance.GetComponent<Character>();

			//Set character mode to script
			do
			{
				// Re-requests script mode at every frame end until the character reports that it
				// is in that mode.
				character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
				yield return _waitForEndOfFrame;
			} while (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script);



			//If spawner's first scene are not active, add it to cache
			bool activeScene = false;
			var sceneList = SceneLevelManager.Instance.GetActiveScenes();
			foreach (var s in sceneList)
			{
				// Needs at least one active scene; ScanSpawnPoint keeps only spawners whose
				// ActiveScenes list is non-empty.
				if (s.Equals(spawner.ActiveScenes[0]))
				{
					activeScene = true;
				}
			}

			if (!activeScene)
			{
				finished = false;
				sceneList.Add(spawner.ActiveScenes[0]);
				// The wait below ends only once the callback passes true.
				SceneLevelManager.Instance.KeepOnlyScenes(sceneList, (bool result) => { finished = result; }, true, true);
				while (!finished)
				{
					yield return _waitForEndOfFrame;
				}
			}

			//Wait for load
			yield return new WaitForSeconds(_TIME_TO_LOAD);

			
			//Deactivate all scene spawn point teleporters
			GameEvents.EnableSpawnPoint.Trigger(spawner);

			yield return _waitForEndOfFrame;
			yield return _waitForEndOfFrame;

			//Activate the desired teleporter
			UUID uuid;
			foreach (var spawnpoint in GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_PLAYER_SPAWNPOINT))
			{
				// Every tagged object whose UUID matches the spawner's ID triggers activation at
				// its world position with the spawner's camera ID.
				if (spawnpoint.TryGetComponent<UUID>(out uuid) && uuid.ID.Equals(spawner.ID))
				{
					GameEvents.ActivateSpawnpoint.Trigger(spawnpoint.transform.position, spawner.CameraID);
				}
			}

			//Wait for load
			yield return new WaitForSeconds(_TIME_TO_LOAD);

			//Reorganize ram cache to begin start game
			sceneList.Clear();
			// The list is rebuilt as _scenesAlwaysActive followed by all of the spawner's
			// ActiveScenes, replacing the set used for the first load.
			sceneList.AddRange(_scenesAlwaysActive);
			sceneList.AddRange(spawner.ActiveScenes);

			finished = false;
			SceneLevelManager.Instance.KeepOnlyScenes(sceneList, (bool result) => { finished = result; }, true, true);
			while (!finished)
			{
				yield return _waitForEndOfFrame;
			}

			GameEvents.PreloadGame.Trigger(new LevelSave(), "", true);

			yield return _waitForEndOfFrame;
			yield return _waitForEndOfFrame;

			GameEvents.UpdateAllAstarGraphs.Trigger();

			do
			{
				//Set character mode to normal
				character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
				yield return _waitForEndOfFrame;
			} while (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Normal);

			yield return new WaitForSeconds(_TIME_TO_LOAD);
			// New teleport requests stay rejected until this final wait is over.
			_wait = false;
			yield return null;
		}

		/// <summary>
		/// Keeps tagged objects that have both a UUID and a PlayerSpawner, where the spawner is not
		/// marked IgnoreInManager and has at least one active scene. The result is a new list
		/// sorted by Position, and _playerSpawners is not touched; ActiveScenes holds the spawner's
		/// own List instance.
		/// </summary>
		public List<PlayerSpawnerReference> ScanSpawnPoint()
		{
			UUID uuid;
			PlayerSpawner playerSpawner;
			PlayerSpawnerReference playerSpawnerReference;
			List<PlayerSpawnerReference> playerSpawners = new List<PlayerSpawnerReference>();

			foreach (var spawnpoint in GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_PLAYER_SPAWNPOINT))
			{
				if (spawnpoint.TryGetComponent<UUID>(out uuid) && spawnpoint.TryGetComponent<PlayerSpawner>(out playerSpawner) && playerSpawner.IgnoreInManager == false && playerSpawner.ActiveScenes.Count != 0)
				{
					playerSpawnerReference = new PlayerSpawnerReference();
					playerSpawnerReference.ID = uuid.ID;
					playerSpawnerReference.Name = spawnpoint.name;
					playerSpawnerReference.Position = playerSpawner.Position;
					playerSpawnerReference.ActiveScenes = playerSpawner.ActiveScenes;
					playerSpawnerReference.CameraID = playerSpawner.CameraUUID.ID;
					playerSpawners.Add(playerSpawnerReference);
				}
			}

			if (playerSpawners.Count > 0)
				SortByPosition(ref playerSpawners);

			return playerSpawners;
		}

		/// <summary>
		/// Ascending exchange sort in which each pass swaps any later entry with a smaller Position
		/// into slot i. Example: [3, 1, 2] becomes [1, 3, 2] after i = 0 and [1, 2, 3] after i = 1;
		/// equal positions may change order.
		/// </summary>
		private void SortByPosition(ref List<PlayerSpawnerReference> playerSpawners)
		{
			PlayerSpawnerReference playerSpawnerAux;

			for (int i = 0; i < playerSpawners.Count; i++)
			{
				for (int j = i + 1; j < playerSpawners.Count; j++)
				{
					if (playerSpawners[j].Position < playerSpawners[i].Position)
					{
						playerSpawnerAux = playerSpawners[i];
						playerSpawners[i] = playerSpawners[j];
						playerSpawners[j] = playerSpawnerAux;
					}
				}
			}
		}

		public List<PlayerSpawnerReference> PlayerSpawners { get => _playerSpawners; }
		
		/// <summary>
		/// Afterwards both lists hold at least one entry, the first always-active scene is this
		/// object's scene, and the first custom flag is false.
		/// </summary>
		private void OnValidate()
		{
			//Only set values when OnValidate set in null
			//When variables are null, Unity uses OnValidate to create a default variable value
			//In order to the default OnValidate value not delete my custom values
			//I set them here to be version control systems friendly

			if (_scenesAlwaysActive == null)
				_scenesAlwaysActive = new List<string>();
			
			if (_customScenes == null)
				_customScenes = new List<bool>();

			if (_scenesAlwaysActive.Count < 1)
				_scenesAlwaysActive.Add(gameObject.scene.name);
			
			if (_customScenes.Count < 1)
				_customScenes.Add(false);

			if (!_scenesAlwaysActive[0].Equals(gameObject.scene.name))
				_scenesAlwaysActive[0] = gameObject.scene.name;
			
			if (_customScenes[0])
				_customScenes[0] = false;
		}


		#region Events

		/// <summary>
		/// Reports the whole list, then the index of the first entry whose Position equals
		/// _actualPosition, or -1 when none does; with positions [0, 5, 9] and _actualPosition 5,
		/// the index is 1.
		/// </summary>
		public void OnMMEvent(UIEvents.AskSpawnPointList eventType)
		{
			eventType.SpawnPointList.Invoke(_playerSpawners);
			for (int i = 0; i < _playerSpawners.Count; i++)
			{
				if (_playerSpawners[i].Position == _actualPosition)
				{
					eventType.ActualSpawnPointIndex.Invoke(i);
					return;
				}
			}

			eventType.ActualSpawnPointIndex.Invoke(-1);
		}

		public void OnMMEvent(UIEvents.SetActualSpawnPoint eventType)
		{
			// Only a Position held by some listed spawner is accepted; any other value leaves
			// _actualPosition unchanged.
			for (int i = 0; i < _playerSpawners.Count; i++)
			{
				if (_playerSpawners[i].Position == eventType.ActualSpawnPointPosition)
				{
					_actualPosition = eventType.ActualSpawnPointPosition;
					return;
				}
			}
		}

		public void OnMMEvent(GameEvents.GoToSpawnPoint eventType)
		{
			if (_playerSpawners == null || _playerSpawners.Count == 0)
				return;

			// The requested reference is used as given and does not have to be one of the entries
			// in _playerSpawners.
			if (!_wait && !_cutscene)
			{
				GoToSpawnPoint(eventType.PlayerSpawnerReference);
			}
		}

		/// <summary>
		/// Searches in _playerSpawners order for a spawner whose loaded object is flagged
		/// FirstSpawnPoint, and reports it at once with that object's position. Otherwise it
		/// reports the spawner with the lowest Position, keeping the earlier one on ties, at its
		/// loaded object's position, or at Vector3.zero when no such object is found. An empty list
		/// reports a default reference with Position 0 at Vector3.zero.
		/// </summary>
		public void OnMMEvent(GameEvents.GetFirstSpawnPoint eventType)
		{
			if (_playerSpawners == null)
				return;

			PlayerSpawnerReference playerSpawnerCloser;
			Vector3 positionCloser;
			List<PlayerSpawner> playerSpawnersInScene;
			bool activeScene;

			var actualScenes = SceneLevelManager.Instance.GetActiveScenes();

			playerSpawnersInScene = new List<PlayerSpawner>();
			foreach (var spawn in GameObject.FindGameObjectsWithTag(GameLayersAndTags.T_PLAYER_SPAWNPOINT))
			{
				if (spawn.TryGetComponent<PlayerSpawner>(out var spawner) && spawn.GetComponent<UUID>() != null && !spawner.IgnoreInManager)
				{
					playerSpawnersInScene.Add(spawner);
				}
			}

			playerSpawnerCloser = new PlayerSpawnerReference();
			positionCloser = Vector3.zero;
			foreach (var spawner in _playerSpawners)
			{
				activeScene = false;
				var activePosition = Vector3.zero;
				for (int i = 0; i < spawner.ActiveScenes.Count && !activeScene; i++)
				{
					if (actualScenes.Contains(spawner.ActiveScenes[i]))
						activeScene = true;
				}

				foreach (var playerSpawner in playerSpawnersInScene)
				{
					if (spawner.ID.Equals(playerSpawner.GetComponent<UUID>().ID))
					{
						if (playerSpawner.FirstSpawnPoint)
						{
							_actualPosition = spawner.Position;
							eventType.Position.Invoke(playerSpawner.transform.position);
							eventType.PlayerSpawnerReference.Invoke(spawner);
							return;
						}

						activePosition = playerSpawner.transform.position;
					}
				}

				//Unfortunately still needed actual position for all spawnpoints on all scenes
				if (String.IsNullOrEmpty(playerSpawnerCloser.ID) || playerSpawnerCloser.Position > spawner.Position)
				{
					playerSpawnerCloser = spawner;
					positionCloser = activePosition;
				}
			}

			//If could not get first spawn, probably should be the first of all scenes
			_actualPosition = playerSpawnerCloser.Position;
			eventType.Position.Invoke(positionCloser);
			eventType.PlayerSpawnerReference.Invoke(playerSpawnerCloser);
		}

		public void OnMMEvent(GameEvents.GoToNextSpawnPoint eventType)
		{
			if (_playerSpawners == null || _playerSpawners.Count == 0)
				return;

			// When busy or in a cutscene, the request is dropped but still reported as done.
			if (_wait || _cutscene)
			{
				eventType.Done.Invoke(true);
				return;
			}

			PlayerSpawnerReference playerSpawnerCloser;
			playerSpawnerCloser = new PlayerSpawnerReference();
			// Picks the smallest Position greater than _actualPosition, and wraps to entry 0 when
			// none is greater; with sorted positions [0, 5, 9], current 5 picks 9 and current 9
			// picks 0.
			foreach (var spawner in _playerSpawners)
			{
				if (spawner.Position > _actualPosition)
				{
					//Unfortunately still needed actual position for all spawnpoints on all scenes
					if (String.IsNullOrEmpty(playerSpawnerCloser.ID) || spawner.Position < playerSpawnerCloser.Position)
						playerSpawnerCloser = spawner;
				}
			}

			if (String.IsNullOrEmpty(playerSpawnerCloser.ID))
			{
				playerSpawnerCloser = _playerSpawners[0];
			}

			GoToSpawnPoint(playerSpawnerCloser);
			eventType.Done.Invoke(true);
		}

		/// <summary>
		/// The cutscene flag only blocks new teleports; a teleport already running carries on.
		/// </summary>
		public void OnMMEvent(UIEvents.CutsceneStart eventType)
		{
			_cutscene = true;
		}

		public void OnMMEvent(UIEvents.CutsceneEnd eventType)
		{
			_cutscene = false;
		}
		#endregion
	}
}
