using System.Collections.Generic;
using System.Reflection;
using Experimental = UnityEngine.Experimental.Rendering.Universal;
using UnityEngine;
using Xunit;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J24 level elements: switched by attached elements or triggers, saved and loaded by UUID.</summary>
    public class LevelElementTests : GameTest
    {
        [Fact]
        public void PressurePlateOpensBarrierAndTheStateSurvivesSaveAndLoad()
        {
            Boot();
            var (plate, barrier) = BuildPlateAndBarrier();
            RunFrames(2);
            Assert.False(barrier.Active);
            Vector3 closed = barrier._barrier.position;

            GameObject walker = Walker(new Vector3(10, 0, 0));
            walker.transform.position = plate.transform.position;
            RunFrames(2);
            Assert.True(plate.Active);
            Assert.True(barrier.Active);
            RunUntil(() => barrier.GetState() == Barrier.State.Open, 400);
            Vector3 open = barrier._barrier.position;
            Assert.NotEqual(closed, open);

            GameManager.Instance.SaveGame("checkpoint", "");
            WaitForSaves();

            EngineLoop.Reset();
            Boot();
            (plate, barrier) = BuildPlateAndBarrier();
            RunFrames(2);
            Assert.False(barrier.Active);
            GameManager.Instance.LoadLevelSave();
            GameEvents.LoadGame.Trigger(GameManager.Instance.DynamicLevelSave, "");
            Assert.True(plate.Active);
            Assert.True(barrier.Active);
            Assert.Equal(open, barrier._barrier.position);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>A stand-in for a character: a body with a collider on the given layer.</summary>
        internal static GameObject Walker(Vector3 position, int layer = 8, string tag = "Player")
        {
            var go = new GameObject("Walker") { layer = layer, tag = tag };
            go.transform.position = position;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return go;
        }

        static (PressurePlate, Barrier) BuildPlateAndBarrier()
        {
            // The barrier: the door moves between its two end points.
            GameObject b = Inactive("Barrier", "barrier-1");
            b.transform.position = new Vector3(5, 0, 0);
            b.GetComponent<BoxCollider2D>();
            BoxCollider2D proximity = b.AddComponent<BoxCollider2D>();
            proximity.isTrigger = true;
            proximity.size = new Vector2(4, 4);
            BarrierSoundEffects sound = b.AddComponent<BarrierSoundEffects>();
            Barrier barrier = b.AddComponent<Barrier>();
            GameObject door = Child(b, "Door", new Vector3(0, -3, 0));
            Set(barrier, "_barrier", door.transform);
            Set(barrier, "_activePosition", Child(b, "Active", Vector3.zero).transform);
            Set(barrier, "_notActivePosition", Child(b, "NotActive", new Vector3(0, -3, 0)).transform);
            Set(barrier, "_barrierCollider", door.AddComponent<BoxCollider2D>());
            Set(barrier, "_barrierProximityCollider", proximity);
            Set(barrier, "_speedCompleteMovementCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(barrier, "_soundEffects", sound);
            BarrierVisualEffects visuals = b.GetComponent<BarrierVisualEffects>();
            Set(visuals, "_light", door.AddComponent<SpriteRenderer>());
            Set(visuals, "_flashPointLight", Child(b, "Flash", Vector3.zero).AddComponent<SpriteRenderer>());
            Set(visuals, "_bottomParticleSystem", Child(b, "Bottom", Vector3.zero).AddComponent<ParticleSystem>());
            Set(visuals, "_dustParticleSystem", Child(b, "Dust", Vector3.zero).AddComponent<ParticleSystem>());

            // The plate: a trigger pressed by the playable characters' layer.
            GameObject p = Inactive("PressurePlate", "plate-1");
            p.transform.position = new Vector3(10, 0, 0);
            p.AddComponent<BoxCollider2D>().isTrigger = true;
            PressurePlate plate = p.AddComponent<PressurePlate>();
            Set(plate, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(plate, "AttachedElements", new List<ActiveElement> { barrier });
            PressurePlateVisualEffects pv = p.GetComponent<PressurePlateVisualEffects>();
            GameObject button = Child(p, "Button", Vector3.zero);
            Set(pv, "_button", button.transform);
            Set(pv, "_pressedTransform", Child(p, "Pressed", new Vector3(0, -0.2f, 0)).transform);
            Set(pv, "_baseLight", button.AddComponent<Experimental.Light2D>());
            Set(pv, "_pressedLight", Child(p, "PressedLight", Vector3.zero).AddComponent<Experimental.Light2D>());

            Wake(b);
            Wake(p);
            return (plate, barrier);
        }

        /// <summary>An inactive object with a UUID of the given (serialized) id.</summary>
        internal static GameObject Inactive(string name, string id)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (id != null) Set(go.AddComponent<UUID>(), "_id", id);
            return go;
        }

        internal static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>Fills the serialized defaults the scene file gives, then wakes the object.</summary>
        internal static void Wake(GameObject go)
        {
            typeof(Host.MasterScene).GetMethod("FillSerializedDefaults", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { go });
            go.SetActive(true);
        }
    }
}
