using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FMODUnity;
using SelveRa.EvbeLia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// `dotnet run --project host [frames] [--save DIR]`: boots the master scene, runs frames until
    /// the save files are loaded, calls what the splash animation calls at its end
    /// (SplashScreenScript.LoadMainMenu), runs `frames` more frames (default 600) and prints the
    /// state and the console log. Saves go to ./save unless --save names another folder.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Caps the wait for the boot, so a boot that never finishes still reaches the state print,
        /// which then says it gave up.
        /// </summary>
        const int BootFrameCap = 600;

        public static int Main(string[] args)
        {
            // Defaults: 600 frames after the splash, saves under ./save relative to the working
            // directory.
            int frames = 600;
            string saveFolder = "save";
            for (int i = 0; i < args.Length; i++)
            {
                // A trailing "--save" with no folder after it fails the number parse below and
                // ends in the usage error. A second number replaces the first.
                if (args[i] == "--save" && i + 1 < args.Length) saveFolder = args[++i];
                else if (int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n >= 0) frames = n;
                else
                {
                    Console.Error.WriteLine("usage: dotnet run --project host [frames] [--save DIR]");
                    // Exit code 2 means bad arguments; a run that got this far always returns 0.
                    return 2;
                }
            }

            Console.WriteLine("== Boot: master scene, save folder " + Path.GetFullPath(saveFolder));
            // The handlers are attached before Boot so the scenes loaded during the boot are
            // logged as well.
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("-- frame " + Time.frameCount + ": scene " + scene.name + " loaded (" + mode + ")");
            SceneManager.sceneUnloaded += scene => Console.WriteLine("-- frame " + Time.frameCount + ": scene " + scene.name + " unloaded");
            MasterScene.Boot(saveFolder);

            // The splash plays while the master scene loads the save files and its menu scene.
            int bootFrames = 0;
            // The condition is tested before each frame: a boot already done runs zero frames, and
            // at most BootFrameCap frames run.
            while (bootFrames < BootFrameCap && !BootDone())
            {
                EngineLoop.RunFrame();
                bootFrames++;
            }
            // BootDone is asked again, so reaching the cap on the very frame the boot finished is
            // not reported as giving up.
            Console.WriteLine("== " + bootFrames + " frames until the files and the menu scene were loaded"
                + (BootDone() ? "" : " (not done: gave up)"));

            // The splash animation's last event.
            Console.WriteLine("== Splash screen ends: SplashScreenScript.LoadMainMenu()");
            // A new component is made here so LoadMainMenu runs as it would from the animation's
            // event. An exception goes through Debug.LogException, so it shows in the printed
            // console log and the run goes on.
            var splash = new GameObject("SplashScreen").AddComponent<SplashScreenScript>();
            try { splash.LoadMainMenu(); }
            catch (Exception e) { Debug.LogException(e); }

            // Zero frames is allowed and skips straight to the state print.
            for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
            Console.WriteLine("== Ran " + frames + " frames after the splash (frame " + Time.frameCount + ", " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s)");

            PrintState(saveFolder);
            return 0;
        }

        /// <summary>
        /// Both the save files and the menu scene must be ready; either one alone does not count.
        /// </summary>
        static bool BootDone() => GameManager.Instance != null && GameManager.Instance.FilesLoaded
            && SceneManager.GetSceneByName(MasterScene.MainMenuScene).isLoaded;

        static void PrintState(string saveFolder)
        {
            var scenes = new List<string>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene s = SceneManager.GetSceneAt(i);
                scenes.Add(s.name + (s.isLoaded ? "" : " (loading)") + (s == SceneManager.GetActiveScene() ? " [active]" : ""));
            }
            Console.WriteLine();
            Console.WriteLine("== State");
            Console.WriteLine("Loaded scenes: " + string.Join(", ", scenes));

            GameManager gm = GameManager.Instance;
            if (gm != null)
                Console.WriteLine("GameManager: state " + gm.GameState.CurrentState + ", FilesLoaded " + gm.FilesLoaded
                    + ", CurrentLanguage " + gm.CurrentLanguage + ", campaign file " + gm.HasCampaignFile() + ", level file " + gm.HasLevelFile());
            else
                Console.WriteLine("GameManager: none");

            Console.WriteLine("Managers alive: " + string.Join(", ", Alive()));

            // The general save lives on the FileManagement beside the GameManager; without a
            // manager nothing is read.
            GeneralSave general = gm != null ? gm.GetComponent<FileManagement>().GeneralSaveData : null;
            if (general != null)
                Console.WriteLine("General save data: version " + general.FileVersion + ", language " + general.Language
                    + ", volumes " + F(general.MasterVolume) + "/" + F(general.MusicVolume) + "/" + F(general.VfxVolume)
                    + ", vsync " + general.VSync + ", gamma " + F(general.GammaValue) + ", grain " + general.GrainEffect
                    + ", unlocked levels [" + string.Join(",", general.UnlockedLevels) + "], logs " + general.UnlockedLogs.Count
                    + ", key bindings " + general.InputControlBindings.Count);

            // The bus volumes are read back from FMOD so they can be compared with the saved
            // volumes printed above.
            RuntimeManager.GetBus("bus:/Master").getVolume(out float master);
            RuntimeManager.GetBus("bus:/Master/Music").getVolume(out float music);
            RuntimeManager.GetBus("bus:/Master/VFX").getVolume(out float vfx);
            Console.WriteLine("Settings applied: buses master " + F(master) + " music " + F(music) + " vfx " + F(vfx)
                + "; vSyncCount " + QualitySettings.vSyncCount + ", targetFrameRate " + Application.targetFrameRate
                + "; screen " + Screen.width + "x" + Screen.height);

            Console.WriteLine("Save files in " + Application.persistentDataPath + ":");
            // A missing folder prints as having no files.
            string[] files = Directory.Exists(Application.persistentDataPath) ? Directory.GetFiles(Application.persistentDataPath) : new string[0];
            // Ordinal sort keeps the listing the same across file systems and cultures.
            Array.Sort(files, StringComparer.Ordinal);
            if (files.Length == 0) Console.WriteLine("  (none)");
            foreach (string f in files) Console.WriteLine("  " + Path.GetFileName(f) + " (" + new FileInfo(f).Length + " bytes)");

            List<string> lines;
            // The log is copied under its lock, so lines added while printing cannot change the
            // list being enumerated.
            lock (Debug.Logs) lines = new List<string>(Debug.Logs);
            Console.WriteLine();
            Console.WriteLine("== Console log (" + lines.Count + " lines)");
            foreach (string line in lines) Console.WriteLine(line);
        }

        /// <summary>
        /// The singletons are found by their Instance; the types in the last list are looked up
        /// among the scene objects instead.
        /// </summary>
        static IEnumerable<string> Alive()
        {
            if (GameManager.Instance != null) yield return "GameManager";
            if (SceneLevelManager.Instance != null) yield return "SceneLevelManager";
            if (LevelManager.Instance != null) yield return "LevelManager";
            if (UITextsManager.Instance != null) yield return "UITextsManager";
            if (UIManager.Instance != null) yield return "UIManager";
            if (InputDeviceManager.Instance != null) yield return "InputDeviceManager";
            if (SoundManager.Instance != null) yield return "SoundManager";
            if (CameraManager.Instance != null) yield return "CameraManager";
            if (iCUEManager.Instance != null) yield return "iCUEManager";
            foreach (Type t in new[] { typeof(AchievementManager), typeof(SpawnPointManager), typeof(AstarGraphManager), typeof(PostProcessingController), typeof(FMODEnemyTrackController) })
                if (UnityEngine.Object.FindObjectsOfType(t).Length > 0) yield return t.Name;
        }

        /// <summary>
        /// Invariant culture, up to two decimals: 0.5 gives "0.5", 1 gives "1", 0.333 gives "0.33".
        /// </summary>
        static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
