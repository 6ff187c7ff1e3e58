using System;
using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27: the cutscenes of levels 0 to 2, built as their scenes hold them and run from their triggers to their end.</summary>
    public partial class CutsceneLevel0to2Tests : GameTest, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        int _starts, _ends;
        public void OnMMEvent(UIEvents.CutsceneStart e) => _starts++;
        public void OnMMEvent(UIEvents.CutsceneEnd e) => _ends++;

        // ------------------------------------------------------------------ builders

        /// <summary>Boots, uses the player prefab, starts the level whose first scene the builder fills; runs until the level has started.</summary>
        Character StartLevel(Action<Scene> build, int level = 1, ScenesList.LevelStartMode mode = ScenesList.LevelStartMode.Normal, Action pools = null, Action start = null)
        {
            SceneManager.RegisterSceneBuilder(Host.MasterScene.LevelFirstScenes[level - 1], build);
            Boot();
            Prefabs.UsePlayerPrefab();
            pools?.Invoke();
            // The level list asset's start mode of the level.
            var levels = (List<ScenesList.ScenesLevel>)typeof(ScenesList).GetField("_levels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameManager.Instance.GetComponent<ScenesList>());
            for (int i = level - 1; i < levels.Count; i++)
            {
                ScenesList.ScenesLevel entry = levels[i];
                entry.StartMode = mode;
                levels[i] = entry;
            }
            this.MMEventStartListening<UIEvents.CutsceneStart>();
            this.MMEventStartListening<UIEvents.CutsceneEnd>();
            (start ?? (() => GameManager.Instance.PlayLevel(level)))();
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play && LevelManager.Instance.PlayerInstance.activeSelf, 600);
            if (mode == ScenesList.LevelStartMode.Normal)
                RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            CameraManager.Instance.CameraMain.transform.position = new Vector3(0f, 0f, -10f);
            return Player;
        }

        static Character Player => LevelManager.Instance.PlayerInstance.GetComponent<Character>();

        /// <summary>
        /// A scene object with the cutscene component T: a trigger box (when size is given), its UUID, the given
        /// serialized values, then blank placeholders for what else it references. Active when returned.
        /// </summary>
        static T Scene<T>(Vector3 position, Vector2? trigger, params (string field, object value)[] values) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = position;
            if (trigger != null)
            {
                BoxCollider2D box = go.AddComponent<BoxCollider2D>();
                box.size = trigger.Value;
                box.isTrigger = true;
            }
            go.AddComponent<UUID>();
            T c = go.AddComponent<T>();
            if (c is ActiveElement) Set(c, "AttachedElements", new List<ActiveElement>());
            foreach (var (field, value) in values) Set(c, field, value);
            Finish(go);
            go.SetActive(true);
            return c;
        }

        static Transform Point(float x, float y = 0f)
        {
            var t = new GameObject("Point").transform;
            t.position = new Vector3(x, y, 0f);
            return t;
        }

        static void Finish(GameObject root) =>
            typeof(Prefabs).GetMethod("Finish", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { root });

        static void Set(object target, string field, object value) => Host.MasterScene.Set(target, field, value);

        public override void Dispose()
        {
            this.MMEventStopListening<UIEvents.CutsceneStart>();
            this.MMEventStopListening<UIEvents.CutsceneEnd>();
            base.Dispose();
        }
    }
}
