/*
 * Shows a dropdown listing player spawn points and sends the player to the chosen one. The
 * ShowSpawnPointMenu event toggles the dropdown. It opens only in the Play state and at least
 * _TIME_DISABLE seconds after the last jump. Opening asks listeners for the spawner list and the
 * current index through callbacks, then rebuilds the options. A SetActualSpawnPoint event while
 * the menu is open schedules an end-of-frame rebuild, and a reset or a load with an empty scene
 * path hides the menu and clears its data.
 */
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class SpawnPointMenu : MonoBehaviour, MMEventListener<UIEvents.ShowSpawnPointMenu>, MMEventListener<GameEvents.ResetElements>, MMEventListener<GameEvents.LoadGame>, MMEventListener<UIEvents.SetActualSpawnPoint>
    {
        [SerializeField]
        private Dropdown _spawnPointMenu;

        [SerializeField]
        private TextMeshProUGUI _actualSpawnPointText;

        private bool _showSpawnPointMenu;
        /// <summary>
        /// Time.time of the last jump, used as the start of the cooldown. The initial -1 makes
        /// Time.time - (-1) &gt; 5 true only once Time.time passes 4 seconds.
        /// </summary>
        private float _timerInteractable;
        private List<SpawnPointManager.PlayerSpawnerReference> _playerSpawners;
        /// <summary>
        /// -1 means no current spawn point is known.
        /// </summary>
        private int _actualSpawnPointIndex;
        private const float _TIME_DISABLE = 5.0f;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Handle of the pending end-of-frame refresh, null when none is waiting; opening through
        /// the event also requires it to be null.
        /// </summary>
        private Coroutine _updateCoroutine;
        // Start is called before the first frame update
        void Start()
        {
            _timerInteractable = -1.0f;
            _showSpawnPointMenu = false;
            _actualSpawnPointIndex = -1;
        }

        public void ChangeSpawnPoint()
        {
            // Option 0 is the 'Choose a checkpoint' placeholder, so values 1 to Count map to
            // _playerSpawners[value - 1]; for example, value 2 selects the second spawner. The
            // follow-up event reaches the toggle while the menu is open, so the menu hides.
            if (_playerSpawners != null && _spawnPointMenu.value > 0 && _spawnPointMenu.value <= _playerSpawners.Count && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                _timerInteractable = Time.time;
                GameEvents.GoToSpawnPoint.Trigger(_playerSpawners[_spawnPointMenu.value - 1]);
                UIEvents.ShowSpawnPointMenu.Trigger();
            }
        }

        public void ShowSpawnPointMenu()
        {
            _showSpawnPointMenu = true;
            _spawnPointMenu.value = 0;
            _spawnPointMenu.gameObject.SetActive(true);
            // The list and index are read right after Trigger, so only callbacks that run during
            // Trigger affect this rebuild; otherwise the earlier values are used.
            UIEvents.AskSpawnPointList.Trigger(result => _playerSpawners = result, result => _actualSpawnPointIndex = result);

            if (_playerSpawners != null && _playerSpawners.Count > 0)
            {
                _spawnPointMenu.options.Clear();
                _spawnPointMenu.options.Add(new Dropdown.OptionData("Choose a checkpoint"));

                foreach (SpawnPointManager.PlayerSpawnerReference p in _playerSpawners)
                {
                    // A Position of -1 makes the label use the spawner's Name instead. Both kinds
                    // of label are prefixed with the first active scene in parentheses.
                    if (p.Position != -1)
                    {
                        _spawnPointMenu.options.Add(new Dropdown.OptionData("(" + p.ActiveScenes[0] + ") " + p.Position));
                    }
                    else
                    {
                        _spawnPointMenu.options.Add(new Dropdown.OptionData("(" + p.ActiveScenes[0] + ") " + p.Name));
                    }
                }

                if (_actualSpawnPointIndex >= 0 && _actualSpawnPointIndex < _playerSpawners.Count)
                {
                    _actualSpawnPointText.text = "(" + _playerSpawners[_actualSpawnPointIndex].ActiveScenes[0] + ") " + _playerSpawners[_actualSpawnPointIndex].Position;
                }
                else
                {
                    _actualSpawnPointText.text = "";
                }
            }
            else
            {
                _spawnPointMenu.options.Clear();
                // The single placeholder option keeps the dropdown non-empty when there is nothing
                // to choose.
                _spawnPointMenu.options.Add(new Dropdown.OptionData("No spawn points found :("));
                _actualSpawnPointText.text = "";
                _actualSpawnPointIndex = -1;
            }

            _spawnPointMenu.RefreshShownValue();
            // Clearing the handle here also marks a refresh started by UpdateTextAfterFrame as
            // done.
            _updateCoroutine = null;
        }

        private IEnumerator UpdateTextAfterFrame()
        {            
            // Each SetActualSpawnPoint event restarts this coroutine, so several such events in
            // one frame lead to a single rebuild at the end of that frame.
            yield return _waitForEndOfFrame;

            // Applies the same cooldown and Play checks as opening. If they fail, the menu stays
            // open with its old contents.
            if (Time.time - _timerInteractable > _TIME_DISABLE && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {
                ShowSpawnPointMenu();
            }
        }

        public void HideSpawnPointMenu()
        {
            if (_updateCoroutine != null)
            {
                StopCoroutine(_updateCoroutine);
                _updateCoroutine = null;
            }

            _showSpawnPointMenu = false;
            _spawnPointMenu.gameObject.SetActive(false);
        }

        #region EventSystem
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.ShowSpawnPointMenu>();
            this.MMEventStartListening<UIEvents.SetActualSpawnPoint>();
            this.MMEventStartListening<GameEvents.ResetElements>();
            this.MMEventStartListening<GameEvents.LoadGame>();
        }
        /// <summary>
        /// On disable, we stop listening to events.
        /// </summary>
        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.ShowSpawnPointMenu>();
            this.MMEventStopListening<UIEvents.SetActualSpawnPoint>();
            this.MMEventStopListening<GameEvents.ResetElements>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }
        /// <summary>
        /// Catches events of type ShowSpawnPointMenu and toggles the menu.
        /// </summary>
        /// <param name="eventType"></param>
        public void OnMMEvent(UIEvents.ShowSpawnPointMenu eventType)
        {
            // Toggles the menu: an open menu is always hidden, while opening also needs no pending
            // refresh, an expired cooldown and the Play state.
            if (_showSpawnPointMenu)
            {
                HideSpawnPointMenu();
            }
            else if (_updateCoroutine == null && Time.time - _timerInteractable > _TIME_DISABLE && GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play)
            {    
                ShowSpawnPointMenu();
            }
        }

        public void OnMMEvent(UIEvents.SetActualSpawnPoint eventType)
        {
            if (_showSpawnPointMenu)
            {
                if (_updateCoroutine != null)
                {
                    StopCoroutine(_updateCoroutine);
                }

                _updateCoroutine = StartCoroutine(UpdateTextAfterFrame());
            }
        }

        public void OnMMEvent(GameEvents.ResetElements eventType)
        {
            if (_showSpawnPointMenu)
            {
                HideSpawnPointMenu();
            }

            _spawnPointMenu.options.Clear();
            _actualSpawnPointText.text = "";
            _actualSpawnPointIndex = -1;
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // Only a load with an empty scene path clears the menu; other loads leave it as it is.
            if (eventType.PathScene == "")
            {
                if (_showSpawnPointMenu)
                {
                    HideSpawnPointMenu();
                }

                _spawnPointMenu.options.Clear();
                _actualSpawnPointText.text = "";
                _actualSpawnPointIndex = -1;
            }          
        }

        #endregion
    }
}
