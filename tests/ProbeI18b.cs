using System;
using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel0to2Tests
    {
        void Dump(int max = 40, [System.Runtime.CompilerServices.CallerMemberName] string n = "") { lock (Debug.Logs) System.IO.File.WriteAllLines("/tmp/i18b/" + n + ".log", Debug.Logs.GetRange(0, Math.Min(max, Debug.Logs.Count))); System.IO.File.AppendAllText("/tmp/i18b/" + n + ".log", $"starts={_starts} ends={_ends}\n"); }

        [Fact]
        public void P_LV1C()
        {
            LV1CCutscene c = null;
            StartLevel(s => { Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f)); c = Scene<LV1CCutscene>(new Vector3(5,0,0), null); });
            var video = (UnityEngine.Video.VideoPlayer)typeof(LV1CCutscene).GetField("_video", BindingFlags.Instance|BindingFlags.NonPublic).GetValue(c);
            var cam2 = new GameObject("GameCamera2"); cam2.AddComponent<CameraBaseController>(); Set(c, "_gameCamera2", cam2.GetComponent<Cinemachine.CinemachineVirtualCamera>());
            video.clip = new UnityEngine.Video.VideoClip { length = 3 };
            c.Switch((InteractiveElement)null);
            try { RunUntil(() => _ends == 1, 60 * 30); } finally { Dump(); }
            Assert.Equal(1, _starts);
        }

        [Fact]
        public void P_LV1CEnemy()
        {
            LV1CCutsceneEnemy c = null; EnemySpawner spawner = null;
            StartLevel(s => { Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject go = new GameObject("EnemySpawner"); go.SetActive(false); go.transform.position = new Vector3(8,0,0); go.AddComponent<UUID>();
                spawner = go.AddComponent<EnemySpawner>(); Set(spawner, "_pooledType", PooledTypes.Types.Sentinel); Set(spawner, "_activeFromStart", true); go.SetActive(true);
                c = Scene<LV1CCutsceneEnemy>(new Vector3(0.5f,1,0), new Vector2(0.5f,2), ("_enemySpawner", spawner), ("_hidePoint", Point(3)), ("_searchPoint", Point(5))); },
                pools: () => EnemyPrefabs.UsePrefab(PooledTypes.Types.Sentinel, EnemyPrefabs.Sentinel()));
            try { RunUntil(() => _starts == 1, 120); RunUntil(() => _ends == 1, 60 * 30); } finally { Dump(); }
        }

        [Fact]
        public void P_LV1E()
        {
            LV1ECutscene c = null;
            StartLevel(s => { Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                c = Scene<LV1ECutscene>(new Vector3(0.5f,1,0), new Vector2(0.5f,2), ("_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)), ("_position1", Point(3)), ("_position2", Point(5))); });
            try { RunUntil(() => _starts == 1, 120); RunUntil(() => _ends == 1, 60 * 30); } finally { Dump(); }
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel0to2Tests
    {
        [Fact]
        public void P_LV0Chain()
        {
            LV1ACutscene lv1a = null;
            LV0ACutscene_1 c1 = null; LV0ACutscene_2 c2 = null; LV0ACutscene_4 c4 = null;
            StartLevel(s => {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject holder = new GameObject("Prefabs"); holder.SetActive(false);
                GameObject i0b = Prefabs.Player(); i0b.name = "I0b"; Set(i0b.GetComponent<Character>(), "_characterType", CharacterStatus.CharacterTypes.I0b);
                i0b.transform.SetParent(holder.transform, false); i0b.SetActive(true);
                c1 = Scene<LV0ACutscene_1>(Vector3.zero, null, ("_i0bPrefab", i0b), ("_startTransform", Point(-3)), ("_endTransform", Point(0)));
                c2 = Scene<LV0ACutscene_2>(new Vector3(3, 1, 0), new Vector2(1, 2));
                c4 = Scene<LV0ACutscene_4>(new Vector3(8, 0, 0), null, ("_aftermathTransform", Point(8)), ("_darkLightNodes", new List<Transform> { Point(9), Point(10), Point(11) }));
            }, mode: ScenesList.LevelStartMode.Cutscene, pools: () => Prefabs.UseDriveGunPrefab(), start: () => GameManager.Instance.NewCampaign());
            SceneManager.RegisterSceneBuilder(Host.MasterScene.LevelFirstScenes[1], s => { Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f)); lv1a = Scene<LV1ACutscene>(Vector3.zero, null); });
            try {
            RunUntil(() => Player.name == "I0b(Clone)", 300);
            Character i0bc = Player;
            Assert.Equal("I0b(Clone)", i0bc.name);
            c2.SignalRestart();   // the timeline's first signal, at the ambush's start pose
            RunFrames(60 * 12); RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 60 * 5);
            Assert.Equal(0f, i0bc.transform.position.x, 1);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/d");
            RunUntil(() => _starts == 1, 300);
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/d");
            RunFrames(120);
            c2.SignalRestart(); c2.SignalFinish();
            Assert.Equal(1, _ends);
            RunUntil(() => Player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 60 * 16);
            Player.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);   // the pickup (LV0ACutscene_3)
            c4.StartEvbeLia(); Assert.Equal(2, _starts);
            RunFrames(60); c4.StartAftermath(); RunFrames(60); c4.ReviveI0b(); RunFrames(120); c4.StartMainTitlesSequence(); RunFrames(30);
            c4.LoadNextLevel();
            RunUntil(() => LevelManager.Instance.ActualLevel == 2 && lv1a != null && _starts == 4, 60 * 10);
            Assert.NotEqual("I0b(Clone)", Player.name);
            UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); UnityEngine.InputSystem.InputSystem.Press("<Mouse>/rightButton");
            RunUntil(() => _ends == 4, 60 * 70);
            } finally { Dump(80); System.IO.File.AppendAllText("/tmp/i18b/P_LV0Chain.log", $"level={LevelManager.Instance.ActualLevel} lv1a={lv1a != null} state={GameManager.Instance.GameState.CurrentState} player={Player.name} mode={Player.CharacterMode.CurrentState}\n"); }
        }
    }
}
namespace SelveRa.EvbeLia.Tests
{
    public partial class CutsceneLevel0to2Tests
    {
        [Theory]
        [InlineData("LV2ACutscene1")] [InlineData("LV2CMicroInteraction1")] [InlineData("LV2ECutscene")] [InlineData("LV2ECutsceneElevator")]
        [InlineData("LV2GCutscene0")] [InlineData("LV2GCutscene1")] [InlineData("LV2GCutscene2")] [InlineData("LV2GCutscene3")] [InlineData("LV2GCutscene4")] [InlineData("LV2GCutscene5")]
        [InlineData("LV2HCutscene1")] [InlineData("LV2HCutscene2")] [InlineData("LV2HCutscene3")] [InlineData("LV2HCutscene4")] [InlineData("LV2HCutscene4_ImpulseIncreaser")] [InlineData("LV2HCutscene5")]
        public void P_Sweep(string name)
        {
            Type t = typeof(Character).Assembly.GetType("SelveRa.EvbeLia." + name);
            Component c = null;
            StartLevel(s => {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                var m = typeof(CutsceneLevel0to2Tests).GetMethod("Scene", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(t);
                var vals = new List<(string, object)>();
                if (t.GetField("_activationMask", BindingFlags.Instance | BindingFlags.NonPublic) != null) vals.Add(("_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)));
                c = (Component)m.Invoke(null, new object[] { new Vector3(0.3f, 1, 0), (Vector2?)new Vector2(0.5f, 2), vals.ToArray() });
                if (c is InteractiveElement) c.gameObject.layer = GameLayersAndTags.L_INTERACTIVE;
            });
            try {
                RunFrames(10);
                if (c is InteractiveElement) { UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/e"); RunFrames(2); UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/e"); }
                for (int i = 0; i < 60 * 40 && !(_starts > 0 && _ends >= _starts); i++) RunFrames(1);
            } finally { Dump(80, name); System.IO.File.AppendAllText("/tmp/i18b/" + name + ".log", $"mode={Player.CharacterMode.CurrentState} active={(c as ActiveElement)?.Active} x={Player.transform.position}\n"); }
        }
    }
}
