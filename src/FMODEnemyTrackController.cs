/*
 * Drives adaptive enemy music through FMOD: the event listeners store the counts of enemies on
 * screen, hunting, not reaching and searching, and of nearby dark lights, and Update reads those
 * counts every frame. From them it sets the enemy-presence and to-outro parameters of either the
 * normal or the special track instance, depending on the current mode. When a track winds down
 * (the end branch in normal mode, or the delayed end in special mode), SelectNewTrack maps the
 * current mood to an event path. ChangeTrack then sends the outro parameters to the old instance
 * and replaces it with a fresh one built by TrackInitialization. Ambient music is switched off
 * when a track begins and back on when it ends.
 */
using System.Collections;
using DG.DeExtensions;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelveRa.EvbeLia
{
#pragma warning disable 0067
    public class FMODEnemyTrackController : MonoBehaviour,
        MMEventListener<GameEvents.UpdateEnemiesOnScreen>,
        MMEventListener<GameEvents.UpdateEnemiesHunting>,
        MMEventListener<GameEvents.UpdateEnemiesNotReaching>,
        MMEventListener<GameEvents.UpdateAISearching>,
        MMEventListener<GameEvents.UpdateDarkLightNear>,
        MMEventListener<GameEvents.ChangeEnemyTrackMood>
    {
        /// <summary>
        /// FMOD event path of the alert sound; its instance is created once in Start and started
        /// again whenever _alertStarted goes from false to true.
        /// </summary>
        [EventRef] public string _alertEnemies = "";
        
        /// <summary>
        /// One event path per mood; SelectNewTrack picks among these by _currentMood when a new
        /// instance is built.
        /// </summary>
        [Space(20)] 
        [EventRef] public string _enemyTrackDreadful = "";
        [EventRef] public string _enemyTrackAbandoned = "";
        [EventRef] public string _enemyTrackAlive = "";
        [EventRef] public string _enemyTrackNature = "";
        [EventRef] public string _enemyTrackTribal = "";
        [EventRef] public string _enemyTrackEpic = "";

        [Space(20)] 
        [EventRef] public string _darkLightMusic = "";
        
        /// <summary>
        /// Seconds DelayEndTrack waits before sending the outro to the special track.
        /// </summary>
        private const int _DELAY_END = 3;
        
        // Normal track instances
        private EventInstance _normalTrackInstance;
        /// <summary>
        /// Parameter IDs are read from the description of the instance they go with, so
        /// TrackInitialization reads them again each time that instance is replaced.
        /// </summary>
        private PARAMETER_ID _normalTrackEnemyPresence;
        private PARAMETER_ID _normalTrackToOutro;
        
        // Special track instances
        private EventInstance _specialTrackInstance;
        private PARAMETER_ID _specialTrackEnemyPresence;
        private PARAMETER_ID _specialTrackToOutro;
        
        // Alert sound instance for enemies
        private EventInstance _alertEnemiesInstance;
        private EventInstance _supportTrackInstance;
        
        // State control variables
        private FMODEnemyTrackChangeTrigger.TrackMood _currentMood;
        private FMODEnemyTrackChangeTrigger.SoundMode _currentMode;
        /// <summary>
        /// Used as the enemy-presence value only in SpecialDarkLight mode.
        /// </summary>
        private FMODEnemyTrackChangeTrigger.TrackStatus _forcedTrackStatus;
        
        // Common variables
        private int _enemiesOnScreen;
        /// <summary>
        /// Counts pushed by the OnMMEvent handlers; they are read on the next Update, not when they
        /// arrive.
        /// </summary>
        private int _enemiesHunting;
        private int _enemiesNotReaching;
        private int _enemiesSearching;
        
        // Special track variables
        private int _darkLightNear;
        
        /// <summary>
        /// Set when a track is made active and ambient music is turned off; cleared when its outro
        /// is requested, so each transition runs once rather than every frame.
        /// </summary>
        private bool _normalTrackIsPlaying;
        private bool _specialTrackIsPlaying;
        /// <summary>
        /// Keeps the alert sound to one start per hunting episode; normal mode clears it only in
        /// its end branch, special mode clears it once no enemy is hunting.
        /// </summary>
        private bool _alertStarted;

        /// <summary>
        /// Scratch value filled by getPlaybackState each frame and checked by the start guards.
        /// </summary>
        private PLAYBACK_STATE _supportPlaybackState;

        /// <summary>
        /// Handle of the pending DelayEndTrack, kept so a returning dark light or a switch to
        /// normal mode can cancel it.
        /// </summary>
        private Coroutine _delayEndCoroutine;
        private Character _character;
        
        #region Initialization
        
        /// <summary>
        /// Both instances start from the dreadful path; they are created but not started, and
        /// Update starts one once its conditions are met.
        /// </summary>
        private void Start()
        {
            _alertEnemiesInstance = RuntimeManager.CreateInstance(_alertEnemies);
            TrackInitialization(ref _normalTrackInstance, ref _normalTrackEnemyPresence, ref _normalTrackToOutro, _enemyTrackDreadful);
            TrackInitialization(ref _specialTrackInstance, ref _specialTrackEnemyPresence, ref _specialTrackToOutro, _enemyTrackDreadful);
        }

        /// <summary>
        /// Writes through ref parameters so the same code fills either the normal set or the
        /// special set of instance and parameter IDs. The new instance is not started here.
        /// </summary>
        private void TrackInitialization(ref EventInstance trackInstance, ref PARAMETER_ID trackEnemyPresence, ref PARAMETER_ID trackToOutro, string track)
        {
            // Runs on every track change, so the character is fetched again each time.
            if(!LevelManager.Instance.PlayerInstance.TryGetComponent(out _character)) Debug.Log("No character available");
            
            trackInstance = RuntimeManager.CreateInstance(track);
            trackInstance.getDescription(out EventDescription description);
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_ENEMY_PRESENCE, out PARAMETER_DESCRIPTION parameter);
            trackEnemyPresence = parameter.id;
            description.getParameterDescriptionByName(FMODEventsAndParameters.P_TO_OUTRO, out parameter);
            trackToOutro = parameter.id;
        }
        
        #endregion

        #region Update

        private void Update()
        {
            // Each level start replaces the player instance (LevelManager.DestroyPoolersAndResetPlayer).
            if (_character == null) LevelManager.Instance.PlayerInstance.TryGetComponent(out _character);
            // Any mode other than NormalMode is handled by the special update.
            switch (_currentMode)
            {
                case FMODEnemyTrackChangeTrigger.SoundMode.NormalMode:
                    UpdateNormalMode();
                    break;
                default:
                    UpdateSpecialMode();
                    break;
            }
        }

        /// <summary>
        /// The first if is separate from the else-if chain below, so both can run in one frame.
        /// Example: 2 on screen, 0 hunting, 0 searching gives OnScreen only, because every branch
        /// of the chain then fails. The chain's end branch needs no enemies anywhere and a playing
        /// track, and it picks the next track.
        /// </summary>
        private void UpdateNormalMode()
        {
            // Cancelling the pending DelayEndTrack stops it from later sending an outro and
            // running SelectNewTrack while in normal mode.
            if (_specialTrackIsPlaying)
            {
                _specialTrackIsPlaying = false;
                if(_delayEndCoroutine != null) StopCoroutine(_delayEndCoroutine);
            }
            
            // Read once per frame. The start guards below start the instance only when it is not
            // PLAYING, STARTING or STOPPING, so it isn't restarted every frame and a fading
            // instance isn't revived.
            _normalTrackInstance.getPlaybackState(out _supportPlaybackState);
            
            // Level state (inactive)
            if (_enemiesOnScreen > 0 && _enemiesHunting < 1 && _enemiesSearching < 1)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 0);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OnScreen);
                
                if (!_normalTrackIsPlaying)
                {
                    _normalTrackIsPlaying = true;
                    SoundManager.Instance.SetAmbientMusic(false);
                }
                
                if(_supportPlaybackState != PLAYBACK_STATE.PLAYING && _supportPlaybackState != PLAYBACK_STATE.STARTING && _supportPlaybackState != PLAYBACK_STATE.STOPPING)
                    _normalTrackInstance.start();
            }
            
            // state 2 (combat reached by the player) - Level State (active_1)
            if ((_enemiesHunting > 0 && _enemiesHunting <= _enemiesNotReaching) && 
                _character.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Hiding)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 0);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.Chasing);
                
                if (!_normalTrackIsPlaying)
                {
                    _normalTrackIsPlaying = true;
                    SoundManager.Instance.SetAmbientMusic(false);
                }
                
                if(_supportPlaybackState != PLAYBACK_STATE.PLAYING && _supportPlaybackState != PLAYBACK_STATE.STARTING && _supportPlaybackState != PLAYBACK_STATE.STOPPING)
                    _normalTrackInstance.start();
                    
                if (!_alertStarted)
                {
                    _alertStarted = true;
                    _alertEnemiesInstance.start();
                }
            }
            
            // state 3 (combat not reached by any player) - Level State (active_2)
            else if (_enemiesHunting > 0 && 
                _character.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Hiding)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 0);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.Searching);
                
                if (!_normalTrackIsPlaying)
                {
                    _normalTrackIsPlaying = true;
                    SoundManager.Instance.SetAmbientMusic(false);
                }
                
                if(_supportPlaybackState != PLAYBACK_STATE.PLAYING && _supportPlaybackState != PLAYBACK_STATE.STARTING && _supportPlaybackState != PLAYBACK_STATE.STOPPING)
                    _normalTrackInstance.start();
                    
                if (!_alertStarted)
                {
                    _alertStarted = true;
                    _alertEnemiesInstance.start();
                }
            }
            
            // state 4 (player hiding with an enemy hunting or searching) - Level State (active_1)
            else if ((_enemiesHunting > 0 && _character.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Hiding) || _enemiesSearching > 0)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 0);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.Chasing);
                
                if (!_normalTrackIsPlaying)
                {
                    _normalTrackIsPlaying = true;
                    SoundManager.Instance.SetAmbientMusic(false);
                }
                
                if(_supportPlaybackState != PLAYBACK_STATE.PLAYING && _supportPlaybackState != PLAYBACK_STATE.STARTING && _supportPlaybackState != PLAYBACK_STATE.STOPPING)
                    _normalTrackInstance.start();
                    
                if (!_alertStarted)
                {
                    _alertStarted = true;
                    _alertEnemiesInstance.start();
                }
            }
            
            // end track (no enemies hunting nor near) - Level State (level_end)
            else if (_enemiesOnScreen < 1 && _enemiesHunting < 1 && _enemiesSearching < 1 && _normalTrackIsPlaying)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 1);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen);
                SoundManager.Instance.SetAmbientMusic(true);
                _alertStarted = false;
                
                SelectNewTrack();
            }
        }
        
        /// <summary>
        /// On entering a special mode, the normal track gets its outro once; the flag check keeps
        /// this from repeating every frame.
        /// </summary>
        private void UpdateSpecialMode()
        {
            if(_normalTrackIsPlaying)
            {
                _normalTrackInstance.setParameterByID(_normalTrackToOutro, 1);
                _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen);
                _normalTrackIsPlaying = false;
                SoundManager.Instance.SetAmbientMusic(true);
            }
            
            _specialTrackInstance.getPlaybackState(out _supportPlaybackState);

            switch (_currentMode)
            {
                case FMODEnemyTrackChangeTrigger.SoundMode.SpecialDarkLight:
                    // While any dark light is near, the forced status from the last
                    // ChangeEnemyTrackMood event is used as the presence value.
                    if (_darkLightNear > 0)
                    {
                        _specialTrackInstance.setParameterByID(_specialTrackToOutro, 0);
                        _specialTrackInstance.setParameterByID(_specialTrackEnemyPresence, (int)_forcedTrackStatus);
                        
                        if (!_specialTrackIsPlaying)
                        {
                            _specialTrackIsPlaying = true;
                            SoundManager.Instance.SetAmbientMusic(false);
                        }
                        
                        // A dark light coming back within the delay cancels the pending end, so
                        // the special track keeps playing.
                        if(_delayEndCoroutine != null) StopCoroutine(_delayEndCoroutine);
                    
                        if(_supportPlaybackState != PLAYBACK_STATE.PLAYING && _supportPlaybackState != PLAYBACK_STATE.STARTING && _supportPlaybackState != PLAYBACK_STATE.STOPPING)
                            _specialTrackInstance.start();
                    }
                    else if (_darkLightNear < 1 && _specialTrackIsPlaying)
                    {
                        _specialTrackIsPlaying = false;
                        _delayEndCoroutine = StartCoroutine(DelayEndTrack());
                    }
                    break;
                
                // Muted mode never starts the special track; it only schedules the end of one
                // already playing.
                case FMODEnemyTrackChangeTrigger.SoundMode.SpecialMuted:
                    if (_specialTrackIsPlaying)
                    {
                        _specialTrackIsPlaying = false;
                        _delayEndCoroutine = StartCoroutine(DelayEndTrack());
                    }
                    break;
            }
            
            // In special modes the alert follows only the hunting count. Example: hunting goes 1,
            // 0, 1 and the alert starts twice.
            if (_enemiesHunting > 0 && !_alertStarted)
            {
                _alertStarted = true;
                _alertEnemiesInstance.start();
            }
            else if (_enemiesHunting < 1)
            {
                _alertStarted = false;
            }
        }

        /// <summary>
        /// After _DELAY_END seconds it sends the outro and OffScreen to the special track, restores
        /// ambient music and builds the next track for the current mood.
        /// </summary>
        private IEnumerator DelayEndTrack()
        {
            yield return new WaitForSeconds(_DELAY_END);
            _specialTrackInstance.setParameterByID(_specialTrackToOutro, 1);
            _specialTrackInstance.setParameterByID(_specialTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen);
            SoundManager.Instance.SetAmbientMusic(true);
            SelectNewTrack();
        }

        #endregion

        #region Track Control

        /// <summary>
        /// Each mood maps to its serialized event path; a mood with no case here leaves the current
        /// instances unchanged.
        /// </summary>
        private void SelectNewTrack()
        {
            switch (_currentMood)
            {
                case FMODEnemyTrackChangeTrigger.TrackMood.Dreadful:
                    ChangeTrack(_enemyTrackDreadful, FMODEnemyTrackChangeTrigger.TrackMood.Dreadful);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.Abandoned:
                    ChangeTrack(_enemyTrackAbandoned, FMODEnemyTrackChangeTrigger.TrackMood.Abandoned);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.Alive:
                    ChangeTrack(_enemyTrackAlive, FMODEnemyTrackChangeTrigger.TrackMood.Alive);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.Nature:
                    ChangeTrack(_enemyTrackNature, FMODEnemyTrackChangeTrigger.TrackMood.Nature);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.Tribal:
                    ChangeTrack(_enemyTrackTribal, FMODEnemyTrackChangeTrigger.TrackMood.Tribal);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.Epic:
                    ChangeTrack(_enemyTrackEpic, FMODEnemyTrackChangeTrigger.TrackMood.Epic);
                    break;
                case FMODEnemyTrackChangeTrigger.TrackMood.DarkLight:
                    ChangeTrack(_darkLightMusic, FMODEnemyTrackChangeTrigger.TrackMood.DarkLight);
                    break;
            }
        }
        
        /// <summary>
        /// The old instance is not stopped here: it gets the outro values, and then its field is
        /// overwritten by a new instance that is not started yet, so Update starts it when its
        /// conditions next hold.
        /// </summary>
        private void ChangeTrack(string newTrack, FMODEnemyTrackChangeTrigger.TrackMood mood)
        {
            // keep old track to stop

            switch (_currentMode)
            {
                case FMODEnemyTrackChangeTrigger.SoundMode.NormalMode:
                    _normalTrackInstance.setParameterByID(_normalTrackToOutro, 1);
                    _normalTrackInstance.setParameterByID(_normalTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen);
                    _normalTrackIsPlaying = false;
                    _supportTrackInstance = _normalTrackInstance;
                    
                    TrackInitialization(ref _normalTrackInstance, ref _normalTrackEnemyPresence, ref _normalTrackToOutro, newTrack);
                    break;
                
                default:
                    _specialTrackInstance.setParameterByID(_specialTrackToOutro, 1);
                    _specialTrackInstance.setParameterByID(_specialTrackEnemyPresence, (int)FMODEnemyTrackChangeTrigger.TrackStatus.OffScreen);
                    _specialTrackIsPlaying = false;
                    _supportTrackInstance = _normalTrackInstance;
                    
                    TrackInitialization(ref _specialTrackInstance, ref _specialTrackEnemyPresence, ref _specialTrackToOutro, newTrack);
                    break;
            }
        }

        #endregion

        #region Event Listeners
        
        /// <summary>
        /// Subscriptions match those removed in OnDisable one for one, so a disabled controller
        /// receives no count or mood updates.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<GameEvents.UpdateEnemiesOnScreen>();
            this.MMEventStartListening<GameEvents.UpdateEnemiesHunting>();
            this.MMEventStartListening<GameEvents.UpdateEnemiesNotReaching>();
            this.MMEventStartListening<GameEvents.UpdateAISearching>();
            this.MMEventStartListening<GameEvents.ChangeEnemyTrackMood>();
            this.MMEventStartListening<GameEvents.UpdateDarkLightNear>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.UpdateEnemiesOnScreen>();
            this.MMEventStopListening<GameEvents.UpdateEnemiesHunting>();
            this.MMEventStopListening<GameEvents.UpdateEnemiesNotReaching>();
            this.MMEventStopListening<GameEvents.UpdateAISearching>();
            this.MMEventStopListening<GameEvents.ChangeEnemyTrackMood>();
            this.MMEventStopListening<GameEvents.UpdateDarkLightNear>();
        }
        
        /// <summary>
        /// These handlers only store values; all reaction happens in Update.
        /// </summary>
        public void OnMMEvent(GameEvents.UpdateEnemiesOnScreen eventType)
        {
            _enemiesOnScreen = eventType.EnemiesOnScreen;
        }
        
        public void OnMMEvent(GameEvents.UpdateEnemiesHunting eventType)
        {
            _enemiesHunting = eventType.EnemiesHunting;
        }

        public void OnMMEvent(GameEvents.UpdateEnemiesNotReaching eventType)
        {
            _enemiesNotReaching = eventType.NonReachingEnemies;
        }
        
        public void OnMMEvent(GameEvents.UpdateAISearching eventType)
        {
            _enemiesSearching = eventType.AISearching;
        }
        
        public void OnMMEvent(GameEvents.UpdateDarkLightNear eventType)
        {
            _darkLightNear = eventType.CurrentDarkLightCount;
        }

        /// <summary>
        /// Identical repeated events are ignored, so the track is not rebuilt. SelectNewTrack runs
        /// under the new mode: switching from normal to SpecialDarkLight rebuilds the special
        /// instance, and the next Update sends the outro to the normal one.
        /// </summary>
        public void OnMMEvent(GameEvents.ChangeEnemyTrackMood eventType)
        {
            if (_currentMood != eventType.NewMood || _currentMode != eventType.NewMode || _forcedTrackStatus != eventType.NewStatus)
            {
                _currentMood = eventType.NewMood;
                _currentMode = eventType.NewMode;
                _forcedTrackStatus = eventType.NewStatus;
                SelectNewTrack();
            }
        }
        
        #endregion
        
        /// <summary>
        /// Stops the two current track instances with fade-out.
        /// </summary>
        private void OnDestroy()
        {
            _normalTrackInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _specialTrackInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }
#pragma warning restore 0067
}
