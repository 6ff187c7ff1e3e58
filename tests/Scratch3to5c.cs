using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using MoreMountains.Tools;
using Xunit;
using Object = UnityEngine.Object;
using static SelveRa.EvbeLia.Tests.CutsceneLevel3to5Tests;

namespace SelveRa.EvbeLia.Tests
{
    public partial class Scratch3to5 : GameTest, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        int _s, _e;
        public void OnMMEvent(UIEvents.CutsceneStart e) => _s++;
        public void OnMMEvent(UIEvents.CutsceneEnd e) => _e++;
        void Listen() { this.MMEventStartListening<UIEvents.CutsceneStart>(); this.MMEventStartListening<UIEvents.CutsceneEnd>(); }

        [Fact]
        public void S_LV3F12()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP(); Listen();
            var c1 = Build<LV3FCutscene1>(0f, 2f);
            AtP(c1, "_altar1TriggerPosition", -1f);
            var h = G<Spine.Unity.SkeletonAnimation>(c1, "_altar1Human"); h.transform.position = new Vector3(-3, 0, 0);
            AtP(c1, "_altar1Top", -5f);
            Set(c1, "_raiseHandsAnimation", "raise"); Set(c1, "_idleToRaiseHandsAnimation", "itr");
            Art(h, ("itr", 1f));
            c1.gameObject.SetActive(true);
            var c2 = Build<LV3FCutscene2>(-2f, 1f);
            G<Transform>(c2, "_lightDrop").position = new Vector3(-2, 5, 0);
            AtP(c2, "_lightDropEndPosition", -2f);
            Set(c2, "_dissolveParticlesMovementCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(c2, "_raiseHandsForLightAnimation", "rhl");
            Art(G<Spine.Unity.SkeletonAnimation>(c2, "_human"), ("rhl", 1f));
            c2.gameObject.SetActive(true);
            RunFrames(2);
            // a hard landing
            LevelManager.Instance.SetPlayerControl(false);
            RunFrames(30);
            Assert.Equal(1, _s);
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 600);
            InputSystem.Press("<Keyboard>/a");
            for (int k = 0; k < 200; k++) { RunFrames(1); if (k % 20 == 0) Console.WriteLine($"F {k} {p.transform.position} {p.CharacterMode.CurrentState} {p.CharacterActionState.CurrentState} {h.transform.position}"); }
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 600);
            InputSystem.Release("<Keyboard>/a");
            RunFrames(900);
            lock (Debug.Logs) foreach (var l in Debug.Logs) if (l.Contains("xception")) Console.WriteLine("LOG " + l.Replace("\n"," | ").Substring(0, Math.Min(900, l.Length)));
            Console.WriteLine("ANIM " + h.AnimationName);
            RunUntil(() => h.AnimationName == "raise", 900);
            RunUntil(() => _e == 1, 1800);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, p.CharacterMode.CurrentState);
        }

        [Fact]
        public void S_LV4A_4B()
        {
            var t = new CutsceneLevel3to5Tests();
            Character p = t.LevelP(); Listen();
            var a = Build<LV4ACutscene1>(1.5f);
            Set(a, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            a.gameObject.SetActive(true);
            var b = Build<LV4BCutscene1>(4f);
            b.transform.position = new Vector3(4, 3, 0);
            b.gameObject.SetActive(true);
            RunFrames(2);
            WalkP(() => p.transform.position.x > 1.2f);
            var fw = G<Collider2D>(a, "_forceWalkCollider");
            Assert.True(fw.enabled);
            RunFrames(70);
            Assert.False(fw.enabled);
            p.transform.position = new Vector3(4, 6, 0);
            RunUntil(() => _s == 1, 200);
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script, 300);
            RunUntil(() => _e == 1, 400);
            RunUntil(() => p.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 10);
            GameManager.Instance.SaveGame("cp", "");
            Assert.True(GameManager.Instance.DynamicLevelSave.ActiveElementsDictionary[b.ElementID]);
        }
    }
}
