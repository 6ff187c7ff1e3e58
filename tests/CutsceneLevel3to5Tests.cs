using System;
using System.Collections.Generic;
using System.Reflection;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J27 cutscenes of levels 3 to 5, the generic triggers and the final boss fight.</summary>
    public class CutsceneLevel3to5Tests : GameTest, MMEventListener<UIEvents.CutsceneStart>, MMEventListener<UIEvents.CutsceneEnd>
    {
        int _starts, _ends;
        public void OnMMEvent(UIEvents.CutsceneStart e) => _starts++;
        public void OnMMEvent(UIEvents.CutsceneEnd e) => _ends++;

        // ------------------------------------------------------------------ builders

        /// <summary>Level 1 started with the player prefab on a floor; listens to the cutscene events.</summary>
        Character Level(bool gun = false)
        {
            Character player = CutsceneTests.StartLevelWithPlayer(gun);
            // The prefab's blank stand-in colliders (on the player's layer) stay out of the trigger zones.
            foreach (Collider2D c in player.GetComponentsInChildren<Collider2D>(true))
                if (c.gameObject != player.gameObject && !c.CompareTag(GameLayersAndTags.T_CHARACTER_WEAPON)) c.enabled = false;
            this.MMEventStartListening<UIEvents.CutsceneStart>();
            this.MMEventStartListening<UIEvents.CutsceneEnd>();
            return player;
        }

        /// <summary>
        /// A scene object holding the cutscene T on a trigger box (inactive until the caller
        /// activates it): its serialized references (also those its custom inspector sets) get blank
        /// placeholders; set the values that matter before activating.
        /// </summary>
        static T BuildI<T>(float x, float width = 1f) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = new Vector3(x, 1f, 0f);
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, 2f);
            box.isTrigger = true;
            go.AddComponent<UUID>();
            T c = go.AddComponent<T>();
            for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<HideInInspector>() != null && f.GetCustomAttribute<SerializeField>() != null
                        && typeof(Object).IsAssignableFrom(f.FieldType) && (Object)f.GetValue(c) == null)
                        f.SetValue(c, Placeholder.Invoke(null, new object[] { go, f.Name.TrimStart('_'), f.FieldType }));
            CutsceneTests.Finish(go);
            return c;
        }

        static readonly MethodInfo Placeholder = typeof(Prefabs).GetMethod("Placeholder", BindingFlags.Static | BindingFlags.NonPublic);

        static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static void Set(object target, string field, object value) => TutorialTests.Set(target, field, value);

        static Transform At(Component c, string field, float x)
        {
            Transform t = Get<Transform>(c, field);
            t.position = new Vector3(x, 0f, 0f);
            return t;
        }

        /// <summary>The animations (name, duration) the skeleton's art holds.</summary>
        internal static void Art(Spine.Unity.SkeletonAnimation skeleton, params (string name, float duration)[] animations)
        {
            if (skeleton.skeletonDataAsset == null) skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            foreach (var a in animations) skeleton.skeletonDataAsset.GetSkeletonData(true).Animations.Add(new Spine.Animation(a.name, a.duration));
        }

        static void Walk(Func<bool> until, int frames = 600)
        {
            InputSystem.Press("<Keyboard>/d");
            RunUntil(until, frames);
            InputSystem.Release("<Keyboard>/d");
        }

        internal Character LevelP(bool gun=false) => Level(gun);
        internal static T G<T>(object o, string f) => Get<T>(o, f);
        internal static Transform AtP(Component c, string f, float x) => At(c, f, x);
        internal static void WalkP(Func<bool> u, int n = 600) => Walk(u, n);
        internal static new T Build<T>(float x, float w = 1f) where T : Component => BuildI<T>(x, w);
        public override void Dispose()
        {
            this.MMEventStopListening<UIEvents.CutsceneStart>();
            this.MMEventStopListening<UIEvents.CutsceneEnd>();
            base.Dispose();
        }
    }
}
