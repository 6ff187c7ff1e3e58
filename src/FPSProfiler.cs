/*
 * Records frame rate and allocated memory during a level in debug builds, then writes a summary
 * CSV. A StartGame event with an empty PathScene starts UpdateCoroutine. It waits for any earlier
 * save, runs SetupProfiler, then samples each frame into a ring buffer until the state becomes
 * LevelEnd, Gameover or MainMenu, or the level changes. About every _pointDuration seconds,
 * AddNewFPSPoint folds the frames since the last point into one FPSInPoint with average, min and
 * max FPS, memory, scene, checkpoint and load flag. SetActualSpawnPoint and LoadGame events only
 * set flags that the loop reads. SaveOnFile then runs as a task that the next run waits on.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Profiling;
using System;
using System.IO;
using System.Threading.Tasks;
using MoreMountains.Tools;
namespace SelveRa.EvbeLia
{
    public class FPSProfiler : MonoBehaviour, MMEventListener<UIEvents.SetActualSpawnPoint>, MMEventListener<GameEvents.StartGame>, MMEventListener<GameEvents.LoadGame>
    {
        [SerializeField] string DirectoryName = "ProfilingData";
        [SerializeField] float _pointDuration = 1f;
        /// <summary>
        /// Together with _pointDuration, this sizes the ring buffer. The buffer must hold every
        /// frame of one point, or the write index would lap _lastIndexPoint.
        /// </summary>
        [SerializeField] int _maxFPS = 300;
        //VARIABLES PRIVADAS
        float _fps;
        FPSInFrame _actualFrame;
        FPSInPoint _actualPoint;
        int
            _index,
            _lastIndexPoint,
            _actualSpawnPointIndex;
        /// <summary>
        /// These are scratch accumulators that AddNewFPSPoint resets at the start of each call.
        /// </summary>
        float _numberPoints, _sumFps, _sumTime, _minFps, _maxFps;
        long _sumRAM;
        /// <summary>
        /// _frameChangeCheckPoint holds the frame number of the last SetActualSpawnPoint event, or
        /// -1 when no checkpoint refresh is pending.
        /// </summary>
        int _actualCheckPoint,_frameChangeCheckPoint;
        string _actualScene;
        int _level;
        float _startGameTime;
        /// <summary>
        /// Set by LoadGame, stamped onto the next point, then cleared.
        /// </summary>
        bool _loadEvent;
        //OBJETOS
        FPSInFrame[] _frames;
        List<FPSInPoint> _points;
        List<SpawnPointManager.PlayerSpawnerReference> _playerSpawners;
        Coroutine _updateCoroutine;
        Task _saveOnFile;

        /// <summary>
        /// Events are heard only while the component is enabled. Clearing the handles on enable
        /// lets a new StartGame start a fresh run.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<UIEvents.SetActualSpawnPoint>();
            this.MMEventStartListening<GameEvents.StartGame>();
            this.MMEventStartListening<GameEvents.LoadGame>();
            _updateCoroutine = null;
            _saveOnFile = null;
        }

        private void OnDisable()
        {
            this.MMEventStopListening<UIEvents.SetActualSpawnPoint>();
            this.MMEventStopListening<GameEvents.StartGame>();
            this.MMEventStopListening<GameEvents.LoadGame>();
        }

        /// <summary>
        /// A save from the previous run must finish before setup replaces _points and _level, which
        /// SaveOnFile reads.
        /// </summary>
        IEnumerator UpdateCoroutine()
        {
            if (_saveOnFile != null)
            {
                Debug.Log("FPS Profiler: wait saving on file last data");
                while (_saveOnFile.Status == TaskStatus.Running) yield return null;
            }
                
            yield return SetupProfiler();
            Debug.Log("FPS Profiler: start");
            // _level was captured at setup, so reaching the next level also ends this run.
            while (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.LevelEnd && GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Gameover && GameManager.Instance.GameState.CurrentState!= GameStatus.GameStates.MainMenu && _level == LevelManager.Instance.ActualLevel - 1)
            {
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Pause)
                {
                    yield return null;
                }
                   
                // Instantaneous FPS from unscaled delta: 0.016 s gives 62.5.
                _fps = 1.0F / Time.unscaledDeltaTime;
                _actualFrame.ActualTime = Time.time;
                _actualFrame.FPS = _fps;
                _actualFrame.RAM = Profiler.GetTotalAllocatedMemoryLong();
                // FPSInFrame is a struct, so this stores a copy, and reusing _actualFrame for the
                // next frame doesn't change the stored sample.
                _frames[_index] = _actualFrame;
                _index++;
                // Wraps the write index so the buffer is reused in a cycle.
                if (_index >= _frames.Length) _index = 0;

                // The refresh runs on a frame after the event's frame, not in the same one.
                if (_frameChangeCheckPoint != -1 && _frameChangeCheckPoint != Time.frameCount) SetupNewCheckPoint();
                // A point closes once the frame at its start is more than _pointDuration seconds
                // old.
                if (Time.time - _frames[_lastIndexPoint].ActualTime>_pointDuration)
                {
                    AddNewFPSPoint();
                }
                yield return null;
            }
            Debug.Log("FPS Profiler: finish");
            // The save task isn't awaited here. Its handle lets the next run wait for it.
            _saveOnFile = SaveOnFile();
            _updateCoroutine = null;
        }

        IEnumerator SetupProfiler()
        {
            Debug.Log("FPS Profiler: start setup");
            // _level is one below LevelManager.ActualLevel, and the loop condition compares it the
            // same way.
            _level = LevelManager.Instance.ActualLevel - 1;
            _lastIndexPoint = 0;
            _index = 0;
            _points = new List<FPSInPoint>();
            // With the defaults, 300 * 1 + 1 = 301 frame slots.
            _frames = new FPSInFrame[(int)(_maxFPS * _pointDuration)+1];
            _loadEvent = false;
            _actualFrame = new FPSInFrame();
            _actualPoint = new FPSInPoint();
            // Sampling starts only after 10 seconds. The first checkpoint and _startGameTime are
            // taken then, so point times count from this moment.
            yield return new WaitForSeconds(10);
            SetupNewCheckPoint();
            _startGameTime = Time.time;
        }
            
        /// <summary>
        /// Aggregates frames from _lastIndexPoint up to _index, excluding _index. When the index
        /// has wrapped, it reads two spans: with 301 slots, start 290 and index 50, it reads
        /// 290..300 (11 frames) and 0..49 (50 frames), 61 in all.
        /// </summary>
        void AddNewFPSPoint()
        {
            _sumFps = 0;
            _sumRAM = 0;
            _minFps = float.MaxValue;
            _maxFps = -1;
            _numberPoints = 0;
            _sumTime = 0;
            if (_lastIndexPoint<= _index)
            {
                for (int i = _lastIndexPoint; i < _index; i++)
                {
                    _sumFps += _frames[i].FPS;
                    _sumRAM += _frames[i].RAM;
                    _sumTime += _frames[i].ActualTime;
                    if (_frames[i].FPS < _minFps) _minFps = _frames[i].FPS;
                    if (_frames[i].FPS > _maxFps) _maxFps = _frames[i].FPS;
                    _numberPoints += 1;
                }
            }
            else
            {
                for (int i = _lastIndexPoint; i < _frames.Length; i++)
                {
                    _sumFps += _frames[i].FPS;
                    _sumRAM += _frames[i].RAM;
                    _sumTime += _frames[i].ActualTime;
                    if (_frames[i].FPS < _minFps) _minFps = _frames[i].FPS;
                    if (_frames[i].FPS > _maxFps) _maxFps = _frames[i].FPS;
                    _numberPoints += 1;
                }
                for (int i = 0; i < _index; i++)
                {
                    _sumFps += _frames[i].FPS;
                    _sumRAM += _frames[i].RAM;
                    _sumTime += _frames[i].ActualTime;
                    if (_frames[i].FPS < _minFps) _minFps = _frames[i].FPS;
                    if (_frames[i].FPS > _maxFps) _maxFps = _frames[i].FPS;
                    _numberPoints += 1;
                }
            }
            _actualPoint.AverageFPS = _sumFps / _numberPoints;
            _actualPoint.MaxFPS = _maxFps;
            _actualPoint.MinFPS = _minFps;
            _actualPoint.RAM = (long)(_sumRAM / _numberPoints);
            // The mean frame timestamp minus the start time gives the window's middle, relative to
            // when sampling began.
            _actualPoint.ActualTime = _sumTime / _numberPoints - _startGameTime;
            _actualPoint.CheckPoint = _actualCheckPoint;
            _actualPoint.Scene = _actualScene;
            _actualPoint.VSync = GameManager.Instance.GetVSyncSettings();
            _actualPoint.LoadEvent = _loadEvent;
            _points.Add(_actualPoint);
            // The next window begins where this one ended.
            _lastIndexPoint = _index;
            _loadEvent = false;
        }

        /// <summary>
        /// Reads _playerSpawners right after Trigger, so the listeners' callbacks must have run
        /// before Trigger returns.
        /// </summary>
        void SetupNewCheckPoint()
        {
            _frameChangeCheckPoint = -1;
            UIEvents.AskSpawnPointList.Trigger((result) => { _playerSpawners = result; }, (result) => { _actualSpawnPointIndex = result; });
            // An index of -1 falls back to the first spawner. The scene recorded is that spawner's
            // first active scene.
            _actualCheckPoint = _playerSpawners[_actualSpawnPointIndex != -1 ? _actualSpawnPointIndex : 0].Position;
            _actualScene = _playerSpawners[_actualSpawnPointIndex != -1 ? _actualSpawnPointIndex : 0].ActiveScenes[0];
        }

        async Task SaveOnFile()
        {
            StreamWriter file = null;
            // The name holds the level and the date and time down to the minute, with no zero
            // padding.
            string line,name = "FPSdata_LV"+_level+"_"+DateTime.Now.Year+"-"+ DateTime.Now.Month+ "-"+ DateTime.Now.Day + "_"+ DateTime.Now.Hour + "-" + DateTime.Now.Minute;
            string baseName = name;
            int i = 1;
            if (!Directory.Exists(DirectoryName)) Directory.CreateDirectory(DirectoryName);
            // A run saved in the same minute gets a suffix _1, _2 and so on instead of overwriting
            // an existing file.
            while(File.Exists(DirectoryName + "/" + name + ".csv"))
            {
                name = baseName + "_" + i;
                i++;
            }
            Debug.Log("FPS Profiler: start saving on file " + DirectoryName + "/" + name + ".csv");
            try
            {
                file = new StreamWriter(DirectoryName + "/" + name + ".csv");
                await file.WriteLineAsync(DateTime.Now.ToString("dd/MM/yyyy H:mm:ss"));
                await file.WriteLineAsync(Application.version + "," + (Application.isEditor ? "Editor" : "Build") + "\n");
                await file.WriteLineAsync("Device model," + SystemInfo.deviceModel);
                await file.WriteLineAsync("CPU," + SystemInfo.processorType);
                await file.WriteLineAsync("," + SystemInfo.processorFrequency + "MHz");
                await file.WriteLineAsync("," + SystemInfo.processorCount + " core");
                await file.WriteLineAsync("RAM," + SystemInfo.systemMemorySize + " MB");
                await file.WriteLineAsync("GPU," + SystemInfo.graphicsDeviceName);
                await file.WriteLineAsync("," + SystemInfo.graphicsMemorySize + " MB");
                await file.WriteLineAsync("OS," + SystemInfo.operatingSystem + "\n");
                await file.WriteLineAsync("Level," + _level);
                await file.WriteLineAsync("Point duration(s), " + _pointDuration + "\n");
                await file.WriteLineAsync("Time, Scene, Check point, V-Sync, FPS, Min FPS, Max FPS, RAM (MB), Load event");
                for (i=0; i < _points.Count; i++)
                {
                    line = "";
                    // The columns follow the header order above. Time and the FPS values are
                    // truncated to integers.
                    line += (int)_points[i].ActualTime + ",";
                    line += _points[i].Scene + ",";
                    line += _points[i].CheckPoint + ",";
                    line += (_points[i].VSync ? "YES" : "NO") + ",";
                    line += (int)_points[i].AverageFPS + ",";
                    line += (int)_points[i].MinFPS + ",";
                    line += (int)_points[i].MaxFPS + ",";
                    // Bytes divided by 1048576 give whole MB: 2147483648 becomes 2048.
                    line += (_points[i].RAM/1048576) + ",";
                    line += (_points[i].LoadEvent ? "YES" : "NO");
                    await file.WriteLineAsync(line);
                }
                file.Close();
            }
            catch (Exception ex)
            {
                // A write error is only logged. The writer is closed, and the finish message below
                // is printed anyway.
                Debug.LogWarning("Error in saving " + DirectoryName + "/" + name + ".csv: " + ex.Message);
                if (file != null) file.Close();
            }
            Debug.Log("FPS Profiler: finish saving on file");
        }

        public void OnMMEvent(UIEvents.SetActualSpawnPoint eventType)
        {
            _frameChangeCheckPoint = Time.frameCount;
        }

        public void OnMMEvent(GameEvents.StartGame eventType)
        {
            // Runs only in debug builds, for a StartGame with an empty PathScene, and only when no
            // run is active.
            if (Debug.isDebugBuild && eventType.PathScene == "" && _updateCoroutine == null) _updateCoroutine = StartCoroutine(UpdateCoroutine());
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (Debug.isDebugBuild) _loadEvent = true;
        }

        /// <summary>
        /// One sample per frame: unscaled FPS, Time.time and total allocated memory in bytes.
        /// </summary>
        public struct FPSInFrame
        {
            public float FPS;
            public float ActualTime;
            public long RAM;
        }
        /// <summary>
        /// One summary row per window, written as one CSV line by SaveOnFile.
        /// </summary>
        public struct FPSInPoint
        {
            public float ActualTime;
            public float AverageFPS;
            public float MaxFPS;
            public float MinFPS;
            public long RAM;
            public int CheckPoint;
            public string Scene;
            public bool VSync;
            public bool LoadEvent;
        }
    }
}
