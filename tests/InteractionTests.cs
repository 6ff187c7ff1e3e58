using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Action = SelveRa.EvbeLia.CharacterStatus.CharacterActionStates;
using Mode = SelveRa.EvbeLia.CharacterStatus.CharacterModes;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J18: the player's InteractionAbility and the elements he works (levers, switches, plates, sensors).</summary>
    public class InteractionTests : PlayerTest
    {
        [Fact]
        public void PlayerPullsALeverWithTheActivateKeyAndItsAttachedElementSwitches()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            // The door at x 5 is attached to the lever at x 0.6, which is within reach of the
            // start.
            ActiveElement door = Attached(new Vector2(5f, 1f));
            Activator lever = Element<Activator>(new Vector2(0.6f, 1f), false, door);
            Host.MasterScene.Set(lever, "_type", ActivatorType.Seven);
            Character player = Play();

            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            // Activating hands the player to a Script mode walk to the lever. Up to 300 frames are
            // allowed for Normal to return.
            Assert.Equal(Mode.Script, player.CharacterMode.CurrentState);
            RunUntil(() => player.CharacterMode.CurrentState == Mode.Normal, 300);

            Assert.True(lever.Active);
            Assert.True(door.Active);
            // Within one decimal place.
            Assert.Equal(0.6f, X(player), 1);   // walked to the lever

            // The save dictionaries are keyed by ElementID and hold each element's active flag.
            GameManager.Instance.CreateDynamicLevelSave("", "");   // what a checkpoint saves
            Assert.True(GameManager.Instance.DynamicLevelSave.InteractiveElementsDictionary[lever.ElementID]);
            Assert.True(GameManager.Instance.DynamicLevelSave.ActiveElementsDictionary[door.ElementID]);
        }

        [Fact]
        public void TheActivateKeyWorksOnlyOnTheElementTouchedAndOnlyFromTheGround()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            InteractiveSwitch near = Element<InteractiveSwitch>(new Vector2(0.6f, 1f), false);
            InteractiveSwitch far = Element<InteractiveSwitch>(new Vector2(4f, 1f), false);
            Character player = Play();
            RunFrames(30);   // the time between jumps since the level start

            InputSystem.Press("<Keyboard>/space");
            RunFrames(4);
            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            InputSystem.Release("<Keyboard>/space");
            // The activate press made mid-jump is ignored: the switch stays off.
            Assert.Equal(Action.Jumping, player.CharacterActionState.CurrentState);
            Assert.False(near.Active);
            // Wait until grounded and Idle, since activating works only from the ground.
            RunUntil(() => Physics(player).CollisionInformation.Below && player.CharacterActionState.CurrentState == Action.Idle, 120);

            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            Assert.True(near.Active);
            // A switch that is on is drawn red.
            Assert.Equal(Color.red, near.GetComponent<SpriteRenderer>().color);
            // Only the element the player touches switches. The one at x 4 is out of reach.
            Assert.False(far.Active);
            Assert.Equal(Mode.Script, player.CharacterMode.CurrentState);
            RunFrames(5 * 60 + 10);   // the prototype's five-second scripted move
            Assert.Equal(Mode.Normal, player.CharacterMode.CurrentState);
        }

        [Fact]
        public void APressurePlatePressesOnceForSeveralOccupantsAndAgainAfterAllLeft()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            ActiveElement door = Attached(new Vector2(8f, 1f));
            PressurePlate plate = Element<PressurePlate>(new Vector2(3f, 0.1f), true, door);
            // The mask holds both the player and AI layers, so both count as occupants.
            Host.MasterScene.Set(plate, "_activationMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_AI_CHARACTER)));
            Character enemy = Enemy(new Vector2(3.2f, 0f));
            Character player = Play();
            // The enemy at x 3.2 already stands on the plate at start.
            Assert.True(plate.Active);   // the enemy stands on it
            Assert.True(door.Active);

            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => X(player) > 3f, 400);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(30);
            // The player arriving while the enemy still stands there is no new press.
            Assert.True(plate.Active);   // a second occupant presses nothing more
            Assert.True(door.Active);

            // Both leave, then the player alone steps back on. This fresh press switches the plate
            // and the door off again.
            enemy.transform.position = new Vector3(12f, 0f, 0f);
            player.transform.position = new Vector3(-2f, 0f, 0f);
            RunFrames(5);
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(5);
            Assert.False(plate.Active);
            Assert.False(door.Active);
        }

        [Fact]
        public void APressurePlateResetUnderThePlayerPressesAgainOnHisNextVisit()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            ActiveElement door = Attached(new Vector2(8f, 1f));
            PressurePlate plate = Element<PressurePlate>(new Vector2(3f, 0.1f), true, door);
            Host.MasterScene.Set(plate, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Character player = Play();
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(5);
            Assert.True(plate.Active);

            // The plate is reset while the player stands on it. Only leaving and coming back
            // counts as a new press.
            GameEvents.LoadGame.Trigger(new LevelSave(), "");   // a checkpoint load resets the plate under him
            Assert.False(plate.Active);
            player.transform.position = new Vector3(-2f, 0f, 0f);
            RunFrames(5);
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(5);
            Assert.True(plate.Active);
        }

        [Fact]
        public void AOneTimeMotionSensorSwitchesOnTheFirstVisitOnly()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            ActiveElement door = Attached(new Vector2(8f, 1f));
            MotionSensor sensor = Element<MotionSensor>(new Vector2(3f, 1f), true, door);
            Host.MasterScene.Set(sensor, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Host.MasterScene.Set(sensor, "_oneTime", true);
            Character player = Play();
            Assert.False(door.Active);

            InputSystem.Press("<Keyboard>/d");
            // Past x 4.5 the player has crossed the whole sensor box, which spans x 2.5 to 3.5.
            RunUntil(() => X(player) > 4.5f, 600);
            Assert.True(sensor.Active);
            Assert.True(door.Active);
            InputSystem.Release("<Keyboard>/d");
            player.transform.position = Vector3.zero;
            RunFrames(5);
            player.transform.position = new Vector3(3f, 0f, 0f);
            RunFrames(5);
            // A one-time sensor ignores the second visit, so the door stays on.
            Assert.True(door.Active);
        }

        [Fact]
        public void APoweredTeleportCarriesThePlayerToItsDestinationAndAnUnpoweredOneDoesNot()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            // The unpowered teleport at x -0.6 is within reach of the start. The powered one is at
            // x 4.
            Teleport dead = Element<Teleport>(new Vector2(-0.6f, 1f), false);
            Teleport live = Element<Teleport>(new Vector2(4f, 1f), false);
            live.GetComponent<TeleportActiveWrapper>().ActiveOnStart = true;   // powered from the start
            live.transform.Find("destination").position = new Vector3(12f, 0f, 0f);
            dead.transform.Find("destination").position = new Vector3(-12f, 0f, 0f);
            Character player = Play();
            Assert.True(live.Powered);
            Assert.False(dead.Powered);

            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            RunFrames(30);
            // Activating the unpowered teleport neither starts a run nor leaves Normal mode.
            Assert.Equal(Mode.Normal, player.CharacterMode.CurrentState);
            Assert.False(dead.Teleporting);

            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => X(player) > 3.8f, 600);
            InputSystem.Release("<Keyboard>/d");
            RunFrames(40);
            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            Assert.True(live.Teleporting);
            RunUntil(() => !live.Teleporting, 600);
            RunFrames(5);
            // The run ends at the destination, x 12.
            Assert.Equal(12f, X(player), 1);
            Assert.Equal(Mode.Normal, player.CharacterMode.CurrentState);
        }

        [Fact]
        public void ATeleportWhoseTravellerIsKilledOnThePadEndsItsRun()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            Teleport pad = Element<Teleport>(new Vector2(-0.6f, 1f), false);
            pad.GetComponent<TeleportActiveWrapper>().ActiveOnStart = true;
            pad.transform.Find("destination").position = new Vector3(12f, 0f, 0f);
            Character enemy = Enemy(new Vector2(1.2f, 0f));
            Character player = Play();

            InputSystem.Press("<Keyboard>/e");
            RunFrames(3);
            InputSystem.Release("<Keyboard>/e");
            Assert.True(pad.Teleporting);
            // Enabling the weapon's collider lets the enemy's hit land on the player.
            enemy.transform.Find("Weapon").GetComponent<BoxCollider2D>().enabled = true;   // struck while walking onto the pad
            RunUntil(() => player.CharacterMode.CurrentState == Mode.Dead, 30);
            RunUntil(() => !pad.Teleporting, 60);
            // The traveller's death ends the run and leaves the pad inactive.
            Assert.False(pad.Active);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>A level element on the Interactive layer, as the scene holds it, switching the given elements.</summary>
        static T Element<T>(Vector2 at, bool trigger, params ActiveElement[] attached) where T : InteractiveElement
        {
            // Built inactive so Awake and OnEnable run only after every component and private
            // field is set.
            var go = new GameObject(typeof(T).Name) { layer = GameLayersAndTags.L_INTERACTIVE };
            go.SetActive(false);
            go.transform.position = at;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 2f);
            box.isTrigger = trigger;
            go.AddComponent<UUID>();
            // A switch colours its SpriteRenderer, and a motion sensor needs its sound component.
            if (typeof(T) == typeof(InteractiveSwitch)) go.AddComponent<SpriteRenderer>();
            if (typeof(T) == typeof(MotionSensor)) go.AddComponent<MotionSensorSFX>();
            T element = go.AddComponent<T>();
            // Set before activation, so the element starts out knowing what it switches.
            Host.MasterScene.Set(element, "AttachedElements", new List<ActiveElement>(attached));
            if (element is Teleport)
            {
                // The scene's destination camera, which a camera controller drives.
                var camera = new GameObject("destinationCamera");
                camera.transform.SetParent(go.transform, false);
                Host.MasterScene.Set(element, "_destinationCamera", camera.AddComponent<Cinemachine.CinemachineVirtualCamera>());
                camera.AddComponent<CameraBaseController>();
            }
            if (typeof(T) != typeof(Activator)) Prefabs.Finish(go);   // a plain lever has no effects
            go.SetActive(true);
            return element;
        }

        /// <summary>An element an interactive element switches (an FMOD event trigger, the plainest).</summary>
        static ActiveElement Attached(Vector2 at)
        {
            var go = new GameObject("Attached");
            // Inactive for the same reason as in Element: the components are complete before they
            // wake.
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<UUID>();
            ActiveElement element = go.AddComponent<FMODActiveElementEventTrigger>();
            Prefabs.Finish(go);
            go.SetActive(true);
            return element;
        }
    }
}
