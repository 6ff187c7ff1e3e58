using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;
using static SelveRa.EvbeLia.Tests.CutsceneLevel3to5Tests;

namespace SelveRa.EvbeLia.Tests
{
    public partial class Scratch3to5 : GameTest
    {
        [Fact]
        public void S_Micro2_Scripted_Director()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP();
            var m2go = new GameObject("m2"); m2go.SetActive(false);
            var m2 = BuildOn<LV3AMicrointeraction2>(2f);
            var pd = m2.gameObject.AddComponent<PlayableDirector>();
            pd.playableAsset = new UnityEngine.Timeline.TimelineAsset { duration = 2 };
            m2.gameObject.SetActive(true);
            var sat = Build<ScriptedAnimationTrigger>(2.5f); Set(sat, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            sat.gameObject.SetActive(true);
            var pdt = Build<PlayableDirectorTrigger>(3f);
            PlayableDirector[] ds = new PlayableDirector[3];
            int i = 0;
            foreach (string f in new[] { "_startPlayable", "_eventPlayable", "_endPlayable" })
            {
                ds[i] = new GameObject(f).AddComponent<PlayableDirector>();
                ds[i].playableAsset = new UnityEngine.Timeline.TimelineAsset { duration = 1 };
                Set(pdt, f, ds[i]); i++;
            }
            pdt.gameObject.SetActive(true);
            RunFrames(2);
            Assert.Equal(PlayState.Playing, ds[0].state);
            WalkP(() => p.transform.position.x > 3.5f);
            Console.WriteLine($"m2 {m2.Active} sat {G<Animator>(sat, "_animator").GetBool("Trigger")} pdt {pdt.Active} px {p.transform.position}");
            Assert.True(m2.Active); Assert.Equal(PlayState.Playing, pd.state);
            Assert.True(G<Animator>(sat, "_animator").GetBool("Trigger"));
            Assert.True(pdt.Active);
            RunUntil(() => ds[2].state == PlayState.Playing, 130);
            Assert.False(G<Spine.Unity.SkeletonAnimation>(m2, "_villagerSkeleton").gameObject.activeSelf);
            GameManager.Instance.SaveGame("cp", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.ActiveElementsDictionary[m2.ElementID]);
            Assert.True(GameManager.Instance.DynamicLevelSave.ActiveElementsDictionary[pdt.ElementID]);
        }

        static T BuildOn<T>(float x) where T : Component => Build<T>(x);

        [Fact]
        public void S_Visions()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP();
            var gv = Build<LV5EGoliathVision>(2f);
            var scenes = G<List<LV5EGoliathVision.Scene>>(gv, "_scenes");
            var s1 = new GameObject("s1"); var a1 = s1.AddComponent<Animator>();
            scenes.Add(new LV5EGoliathVision.Scene { SceneObject = s1, Animator = a1, Duration = 0.5f });
            var s2 = new GameObject("s2");
            scenes.Add(new LV5EGoliathVision.Scene { SceneObject = s2, Duration = 0.5f });
            gv.gameObject.SetActive(true);
            var tv = Build<LV5ETwoVision>(3f);
            Set(tv, "_twoCapsuleFallCurve", AnimationCurve.Linear(0, 0, 1, 1));
            tv.gameObject.SetActive(true);
            G<Transform>(tv, "_twoCapsuleDestination").position = new Vector3(3, -3, 0);
            RunFrames(2);
            InputSystem.Press("<Keyboard>/d");
            for (int k = 0; k < 120; k++) { RunFrames(1); if (k % 10 == 0) Console.WriteLine($"GV {k} {p.transform.position} {s1.activeSelf} {s2.activeSelf}"); }
            InputSystem.Release("<Keyboard>/d");
            WalkP(() => p.transform.position.x > 3.5f);
            RunFrames(300);
            Assert.False(s2.activeSelf);
            Assert.Equal(-3f, G<SpriteRenderer>(tv, "_twoCapsule").transform.position.y, 1);
            Assert.Equal(1f, G<Transform>(tv, "_twoHologram").localScale.x, 2);
        }

        [Fact]
        public void S_DarkLightArrival()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP();
            int s = 0, e = 0;
            var c = Build<LV5CDarkLightArrival>(10f);
            c.gameObject.SetActive(true);
            RunFrames(2);
            UIEventsCount.Reset();
            Console.WriteLine($"DLA0 {p.transform.position}");
            c.SevenKeepsRunning();
            for (int k = 0; k < 60; k++) { RunFrames(1); if (k % 10 == 0) Console.WriteLine($"DLA {k} {p.transform.position} {p.CharacterActionState.CurrentState}"); }
            Console.WriteLine($"DLA {p.transform.position} {p.CharacterMode.CurrentState} {p.CharacterActionState.CurrentState} {p.GetComponent<UniversalCharacterInputController>().CharacterInputType} {p.GetComponent<UniversalCharacterInputController>().MovementInput}");
            Assert.True(p.transform.position.x > 0.9f);
            c.SevenReactsToDarkLight();
            RunFrames(5);
            Assert.Equal(CharacterStatus.CharacterModes.Ready, p.CharacterMode.CurrentState);
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 200);
            var inp = p.GetComponent<UniversalCharacterInputController>();
            for (int k = 0; k < 20; k++) { RunFrames(1); Console.WriteLine($"DLB {k} {p.transform.position} {p.CharacterActionState.CurrentState} {inp.CharacterInputType} {inp.MovementInput} {p.CharacterMode.CurrentState}"); }

        }
    }
    static class UIEventsCount { public static void Reset() { } }
}
