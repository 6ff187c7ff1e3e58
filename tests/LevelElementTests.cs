using System.Collections.Generic;
using Experimental = UnityEngine.Experimental.Rendering.Universal;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J24 level elements: switched by attached elements or triggers, saved and loaded by UUID.</summary>
    public class LevelElementTests : GameTest
    {
        /// <summary>
        /// Checks that a plate switches the barrier on and the door leaves its closed spot. A load
        /// must then restore the open spot with no extra frames, because the asserts run right
        /// after SaveAndReload.
        /// </summary>
        [Fact]
        public void PressurePlateOpensBarrierAndTheStateSurvivesSaveAndLoad()
        {
            Boot();
            var (plate, barrier) = BuildPlateAndBarrier();
            // Two frames let every element finish starting before its first state is read; the
            // same wait follows each build in these tests.
            RunFrames(2);
            Assert.False(barrier.Active);
            // Closed door position: BuildPlateAndBarrier puts the door at local (0,-3), the same
            // spot as its NotActive marker, under the barrier at (5,0).
            Vector3 closed = barrier._barrier.position;

            GameObject walker = Walker(new Vector3(10, 0, 0));
            walker.transform.position = plate.transform.position;
            RunFrames(2);
            // The plate is Active and, through its AttachedElements list, so is the barrier,
            // within the same two frames.
            Assert.True(plate.Active);
            Assert.True(barrier.Active);
            // Active flips at once, but the door only reaches Open after its movement, so up to
            // 400 frames are allowed.
            RunUntil(() => barrier.GetState() == Barrier.State.Open, 400);
            Vector3 open = barrier._barrier.position;
            Assert.NotEqual(closed, open);

            (plate, barrier) = SaveAndReload(BuildPlateAndBarrier);
            Assert.True(plate.Active);
            Assert.True(barrier.Active);
            // Exact equality: the load must place the door straight at its open spot rather than
            // replay the movement.
            Assert.Equal(open, barrier._barrier.position);
        }


        /// <summary>
        /// Checks the crush zone added under the barrier: off at rest, switched on while the door
        /// is Opening, and off again as soon as the state is Open.
        /// </summary>
        [Fact]
        public void BarrierStopsBeingLethalOnceItHasClosedThePassage()
        {
            Boot();
            var (plate, barrier) = BuildPlateAndBarrier();
            // Its crush zone, armed only while the door moves.
            GameObject zone = Child(barrier.gameObject, "DeathCrush", Vector3.zero);
            zone.tag = GameLayersAndTags.T_DEATH_CRUSH;
            BoxCollider2D crush = zone.AddComponent<BoxCollider2D>();
            crush.isTrigger = true;
            // The collider is handed to the barrier's _deathCollider after the barrier has already
            // been woken inside BuildPlateAndBarrier, but before any frame has run.
            Set(barrier, "_deathCollider", crush);
            // Disabled by hand so the test starts from the rest state with the door still.
            crush.enabled = false;
            RunFrames(2);

            GameObject walker = Walker(new Vector3(10, 0, 0));
            walker.transform.position = plate.transform.position;
            RunUntil(() => barrier.GetState() == Barrier.State.Opening, 400);
            // One more frame after the state turns Opening gives the barrier an update in which to
            // enable the zone.
            RunFrames(1);
            Assert.True(crush.enabled);
            RunUntil(() => barrier.GetState() == Barrier.State.Open, 400);
            // Read on the first frame the state is Open, so the zone has to go off as soon as the
            // movement ends.
            Assert.False(crush.enabled);
        }

        /// <summary>
        /// Checks that EnableColliderWithDelay enables its collider after the delay only when
        /// OnStart is set; an unflagged one stays off over the same time.
        /// </summary>
        [Fact]
        public void ColliderWithDelayTurnsOnAtStartOnlyWhenFlaggedOnStart()
        {
            Boot();
            // Builds one box collider with the delay component, keeping the object inactive until
            // both fields are set so the component's start-up reads them.
            BoxCollider2D Delayed(bool onStart)
            {
                GameObject go = new GameObject("DelayedCollider");
                // Components added to an inactive object don't get Awake or OnEnable until it is
                // activated, so the Set calls below come first.
                go.SetActive(false);
                BoxCollider2D box = go.AddComponent<BoxCollider2D>();
                // Starts disabled, so any enabling comes from the delay component.
                box.enabled = false;
                EnableColliderWithDelay delayed = go.AddComponent<EnableColliderWithDelay>();
                // A delay of 0.5: the test needs it to outlast two frames yet end within 120.
                Set(delayed, "_delay", 0.5f);
                Set(delayed, "OnStart", onStart);
                go.SetActive(true);
                return box;
            }
            BoxCollider2D flagged = Delayed(true), unflagged = Delayed(false);
            RunFrames(2);
            Assert.False(flagged.enabled);
            RunUntil(() => flagged.enabled, 120);
            // Sixty more frames after the flagged collider turns on give the unflagged one the
            // same time and more to show it never turns on.
            RunFrames(60);
            Assert.False(unflagged.enabled);
        }

        /// <summary>
        /// Checks that a following light whose activation is cut short, by the player entering and
        /// leaving again, never switches its attached machine.
        /// </summary>
        [Fact]
        public void FollowingLightLeftBeforeItsActivationEndsSwitchesNothing()
        {
            Boot();
            GameObject m = Inactive("Machine", "machine-1");
            // A machine with a one-length activation timeline; here it matters only as the light's
            // attached element.
            GenericActiveElementAnimator machine = m.AddComponent<GenericActiveElementAnimator>();
            Set(machine, "_activationTimeline", Timeline("Activation", 1));
            Wake(m);
            GameObject l = Inactive("FollowingLight", "light-1");
            l.AddComponent<BoxCollider2D>().isTrigger = true;
            FollowingRotatingLight light = l.AddComponent<FollowingRotatingLight>();
            Set(light, "_rotateOnlyWhenVisible", false);
            // Angle limited to -45..45; the test expects the player at (5,0) to fall inside it and
            // at (-5,0) outside it, with the light at the origin.
            Set(light, "_limitAngle", true);
            Set(light, "_minAngle", -45f);
            Set(light, "_maxAngle", 45f);
            // As an activator, the light switches its AttachedElements, here only the machine.
            Set(light, "_isActivator", true);
            Set(light, "_light", l.AddComponent<Experimental.Light2D>());
            Set(light, "AttachedElements", new List<ActiveElement> { machine });
            Wake(l);
            GameObject player = Walker(new Vector3(-5, 0, 0));
            // The walker is registered as LevelManager's PlayerInstance, the player the light is
            // checked against.
            LevelManager.Instance.PlayerInstance = player;
            RunFrames(2);

            // The player steps into the light's angle and out again before the activation delay ends.
            player.transform.position = new Vector3(5, 0, 0);
            RunUntil(() => light.Active, 60);
            player.transform.position = new Vector3(-5, 0, 0);
            RunUntil(() => !light.Active, 60);
            // Each of the 150 frames is checked, not only the last, so even a brief switch-on of
            // the machine fails the test.
            for (int i = 0; i < 150; i++)
            {
                RunFrames(1);
                Assert.False(machine.Active);
            }
        }

        /// <summary>
        /// Checks a plate-switched moving platform: a rider on its carry trigger becomes its child
        /// and moves with it, and a load restores the position the platform had reached.
        /// </summary>
        [Fact]
        public void MovingPlatformSwitchedByAPlateCarriesItsRiderAndIsSavedWhereItStands()
        {
            Boot();
            // The game is put in the Play state before the platform is built; the reload lambda
            // below repeats this because the game boots again there.
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            MovingPlatform platform = BuildPlatform();
            PressurePlate plate = BuildPlate(platform, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            Transform moving = platform.transform;
            // Before the plate is pressed, the platform stays at (0,0).
            Assert.Equal(new Vector3(0, 0, 0), moving.position);

            // The rider stands at y 0.5, inside the carry trigger; that trigger has offset (0,0.5)
            // and size (3,1), so it covers x -1.5..1.5 and y 0..1 around the platform.
            GameObject rider = Walker(new Vector3(0, 0.5f, 0));
            // A second walker, created right on the plate at (10,0), presses it.
            Walker(plate.transform.position);
            RunFrames(2);
            // Same Transform instance: riding means being reparented under the platform.
            Assert.Same(moving, rider.transform.parent);
            Assert.True(platform.Active);

            RunFrames(60);
            // After 60 frames the platform has moved more than one unit along x, toward the node
            // at (10,0).
            Assert.True(moving.position.x > 1f);
            // As a child, the rider follows the platform's x and keeps its own height of 0.5, both
            // to three decimals.
            Assert.Equal(moving.position.x, rider.transform.position.x, 3);
            Assert.Equal(0.5f, rider.transform.position.y, 3);
            Vector3 saved = moving.position;

            platform = SaveAndReload(() => { GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play); return BuildPlatform(); });
            Assert.True(platform.Active);
            // Only x is compared, to three decimals, since the path runs along the x axis.
            Assert.Equal(saved.x, platform.transform.position.x, 3);
        }

        /// <summary>
        /// Checks two code digits set by plates. Pressing plate-1 twice and plate-2 once sets them
        /// to 2 and 1, which are the secret numbers BuildCombination gives them; the container then
        /// unlocks the code, and a load restores each digit's lit sprite count.
        /// </summary>
        [Fact]
        public void CombinationDigitsSetByPlatesCrackTheCodeAndLoadWithTheirLitSprites()
        {
            Boot();
            var (first, second, container) = BuildCombination();
            PressurePlate firstPlate = BuildPlate(first, "plate-1", new Vector3(20, 0, 0));
            PressurePlate secondPlate = BuildPlate(second, "plate-2", new Vector3(30, 0, 0));
            RunFrames(2);
            GameObject walker = Walker(new Vector3(0, 10, 0));
            // Each pass presses a plate and steps off to (0,10), so every pass is a fresh press:
            // the first digit twice, the second once.
            foreach (PressurePlate plate in new[] { firstPlate, firstPlate, secondPlate })
            {
                walker.transform.position = plate.transform.position;
                RunFrames(2);
                walker.transform.position = new Vector3(0, 10, 0);
                RunFrames(2);
            }
            Assert.True(first.Active && second.Active && container.Active);
            // The container's unlock shows as this log message.
            Assert.True(Logged("You just unlocked: CRACK_CORE_CODE"));
            // Thirty frames let the digit sprites settle before they are counted.
            RunFrames(30);
            // Two full-alpha sprites on the first digit, matching its two presses.
            Assert.Equal(2, Lit(first));

            (first, second, container) = SaveAndReload(BuildCombination);
            Assert.True(first.Active && second.Active);
            Assert.Equal(2, Lit(first));
            // The second digit comes back with one lit sprite, from its single press.
            Assert.Equal(1, Lit(second));
        }

        /// <summary>
        /// Checks the timeline elements. A plate switches the machine from its Activation timeline
        /// into ActiveLoop, and the cutscene trigger plays Event, then End, then turns its collider
        /// off. A load puts both straight into that final state.
        /// </summary>
        [Fact]
        public void TimelineElementsPlayWhenSwitchedAndLoadIntoTheirFinalPose()
        {
            Boot();
            var (machine, cutscene) = BuildTimelineElements();
            PressurePlate plate = BuildPlate(machine, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            PlayableDirector machineDirector = machine.GetComponent<PlayableDirector>();
            // Before anything is switched, the machine's director is paused.
            Assert.Equal(PlayState.Paused, machineDirector.state);

            // One walker presses the plate while a second enters the cutscene trigger at (-10,0).
            Walker(plate.transform.position);
            Walker(cutscene.transform.position);
            RunFrames(2);
            Assert.Equal("Activation", machineDirector.playableAsset.name);
            Assert.Equal(PlayState.Playing, Director(cutscene, "Event").state);
            // The wait outlasts the Activation and Event timelines, each of duration 1, so both
            // have handed over to ActiveLoop and End.
            RunFrames(70);
            Assert.Equal("ActiveLoop", machineDirector.playableAsset.name);
            Assert.Equal(PlayState.Playing, machineDirector.state);
            Assert.Equal(PlayState.Playing, Director(cutscene, "End").state);
            // Once it has played, the cutscene trigger's collider is expected off.
            Assert.False(cutscene.GetComponent<Collider2D>().enabled);

            (machine, cutscene) = SaveAndReload(BuildTimelineElements);
            machineDirector = machine.GetComponent<PlayableDirector>();
            Assert.True(machine.Active && cutscene.Active);
            Assert.Equal("ActiveLoop", machineDirector.playableAsset.name);
            Assert.Equal(PlayState.Playing, machineDirector.state);
            Assert.Equal(PlayState.Playing, Director(cutscene, "End").state);
            // After the load the Start director stays paused, since the cutscene goes straight to
            // its End.
            Assert.Equal(PlayState.Paused, Director(cutscene, "Start").state);
            Assert.False(cutscene.GetComponent<Collider2D>().enabled);
        }

        /// <summary>
        /// Checks a lightning barrier that is on at start: a plate turns it and its trigger off,
        /// and after a load it stays off with its idle particles playing.
        /// </summary>
        [Fact]
        public void LightningBarrierSwitchedOffByAPlateStaysOffAfterLoad()
        {
            Boot();
            LightningBarrier lightning = BuildLightningBarrier();
            PressurePlate plate = BuildPlate(lightning, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            Assert.True(lightning.Active);
            // On at start, its own trigger collider is enabled; BuildLightningBarrier describes
            // that collider as the death collider.
            Assert.True(lightning.GetComponent<Collider2D>().enabled);

            Walker(plate.transform.position);
            RunFrames(2);
            Assert.False(lightning.Active);
            Assert.False(lightning.GetComponent<Collider2D>().enabled);

            lightning = SaveAndReload(BuildLightningBarrier);
            Assert.False(lightning.Active);
            Assert.False(lightning.GetComponent<Collider2D>().enabled);
            // While the barrier is off, the Idle particle child is expected to play.
            Assert.True(lightning.transform.Find("Idle").GetComponent<ParticleSystem>().isPlaying);
        }

        /// <summary>
        /// Checks the contextual barrier's Death collider. It stays on for a walker on the default
        /// layer with tag Player, goes off while a walker on the controlled-character layer is
        /// inside, and comes back when that walker leaves.
        /// </summary>
        [Fact]
        public void ContextualBarrierOpensOnlyForAIOrControlledCharacters()
        {
            Boot();
            ContextualBarrier barrier = BuildContextualBarrier();
            RunFrames(2);
            Collider2D death = barrier.transform.Find("Death").GetComponent<Collider2D>();
            Assert.True(death.enabled);

            GameObject player = Walker(new Vector3(-10, 0, 0));
            player.transform.position = barrier.transform.position;
            RunFrames(2);
            Assert.True(death.enabled);

            // Layer L_CONTROLLED_CHARACTER and tag Untagged are set through Walker's optional
            // parameters.
            GameObject controlled = Walker(new Vector3(-10, 0, 0), GameLayersAndTags.L_CONTROLLED_CHARACTER, "Untagged");
            controlled.transform.position = barrier.transform.position;
            RunFrames(2);
            Assert.False(death.enabled);

            // Back to (-10,0), outside the barrier's trigger at (5,0).
            controlled.transform.position = new Vector3(-10, 0, 0);
            RunFrames(2);
            Assert.True(death.enabled);
        }

        /// <summary>
        /// Checks one plate attached to both the alarm and a persistent sound. Both switch on, the
        /// alarm light tweens to 1 and the emitter plays, and all of this comes back after a load.
        /// </summary>
        [Fact]
        public void AlarmAndPersistentSoundSwitchedOnByAPlateComeBackOnAfterLoad()
        {
            Boot();
            var (alarm, sound) = BuildAlarmAndSound();
            PressurePlate plate = BuildPlate(alarm, "plate-1", new Vector3(10, 0, 0));
            // Replaces the one-element list BuildPlate set, so this plate switches both elements.
            Set(plate, "AttachedElements", new List<ActiveElement> { alarm, sound });
            RunFrames(2);
            Experimental.Light2D light = alarm.GetComponentInChildren<Experimental.Light2D>();
            // The alarm light starts at intensity 0, as BuildAlarmAndSound sets it.
            Assert.Equal(0f, light.intensity, 3);

            Walker(plate.transform.position);
            // Thirty frames cover the alarm's _tweenTime of 0.2 before the intensity is read.
            RunFrames(30);
            Assert.True(alarm.Active && sound.Active);
            Assert.Equal(1f, light.intensity, 3);
            Assert.True(sound.GetComponent<FMODUnity.StudioEventEmitter>().IsPlaying());

            (alarm, sound) = SaveAndReload(BuildAlarmAndSound);
            // After the load, the alarm and sound get thirty frames to switch back on and tween
            // before the checks.
            RunFrames(30);
            // Fetched again, because the earlier light belongs to the objects built before the
            // reload.
            light = alarm.GetComponentInChildren<Experimental.Light2D>();
            Assert.True(alarm.Active);
            Assert.Equal(1f, light.intensity, 3);
            Assert.True(sound.GetComponent<FMODUnity.StudioEventEmitter>().IsPlaying());
        }

        /// <summary>
        /// Checks the alarm switching off. Stepping off and back onto the plate switches it again,
        /// and Switch called with the plate or the sound element toggles it, with the light fading
        /// to 0 or rising to 1 each time.
        /// </summary>
        [Fact]
        public void AlarmSwitchedOffByItsPlateOrAnotherElementFadesItsLightOut()
        {
            Boot();
            var (alarm, sound) = BuildAlarmAndSound();
            PressurePlate plate = BuildPlate(alarm, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            Experimental.Light2D light = alarm.GetComponentInChildren<Experimental.Light2D>();
            GameObject walker = Walker(plate.transform.position);
            RunFrames(30);
            Assert.Equal(1f, light.intensity, 3);

            // Stepping off to (20,0) and back onto the plate makes a second press, which switches
            // the alarm off.
            walker.transform.position = new Vector3(20, 0, 0);
            RunFrames(5);
            walker.transform.position = plate.transform.position;
            RunFrames(30);
            Assert.False(alarm.Active);
            Assert.Equal(0f, light.intensity, 3);

            // Switch called directly with the plate as its source turns the alarm back on.
            alarm.Switch(plate);
            RunFrames(30);
            Assert.Equal(1f, light.intensity, 3);
            // The sound element, which this plate isn't attached to here, is accepted as a source
            // too and switches the alarm off.
            alarm.Switch(sound);
            RunFrames(30);
            Assert.False(alarm.Active);
            Assert.Equal(0f, light.intensity, 3);
        }

        /// <summary>
        /// Checks the giant barrier, whose Active means closed. A plate opens it: the machinery
        /// collider goes off and the Close laser plays; after 490 frames the Opening laser plays
        /// instead, the sound collider is off and the body piece has moved. A load settles into the
        /// same open state.
        /// </summary>
        [Fact]
        public void GiantBarrierOpenedByAPlateHidesItsMachineryAndStaysOpenAfterLoad()
        {
            Boot();
            GiantBarrier giant = BuildGiantBarrier();
            PressurePlate plate = BuildPlate(giant, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            Assert.True(giant.Active);   // closed
            // The piece named _dx1 under Top serves as the body; its closed local position is kept
            // for the later comparison.
            Transform body = giant.transform.Find("Top/_dx1");
            Vector3 closedBody = body.localPosition;

            Walker(plate.transform.position);
            RunFrames(2);
            Assert.False(giant.Active);
            Assert.False(giant.transform.Find("Machinery").GetComponent<Collider2D>().enabled);
            Assert.True(Laser(giant, "Close").isPlaying);
            // 8 * 60 + 10 = 490 frames of waiting before the lasers are compared.
            RunFrames(8 * 60 + 10);
            Assert.False(Laser(giant, "Close").isPlaying);
            Assert.True(Laser(giant, "Opening").isPlaying);
            Assert.False(giant._soundCollider.enabled);
            Assert.NotEqual(closedBody, body.localPosition);

            giant = SaveAndReload(BuildGiantBarrier);
            // The same 490-frame wait after the load, before the state is read.
            RunFrames(8 * 60 + 10);
            Assert.False(giant.Active);
            Assert.False(giant.transform.Find("Machinery").GetComponent<Collider2D>().enabled);
            Assert.True(Laser(giant, "Opening").isPlaying);
            Assert.False(Laser(giant, "Close").isPlaying);
        }

        /// <summary>
        /// Checks the laser sensor. It runs along its rails disarmed, arms as soon as a walker
        /// enters, and disarms while that walker stands still. Switched off by a plate, it stays
        /// off after a load.
        /// </summary>
        [Fact]
        public void LaserSensorRunsAlongItsRailsArmsOnAnEntrantAndStaysOffAfterLoadWhenSwitchedOff()
        {
            Boot();
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            LaserSensor sensor = BuildLaserSensor();
            PressurePlate plate = BuildPlate(sensor, "plate-1", new Vector3(20, 0, 0));
            RunFrames(2);
            Transform laser = sensor.transform.Find("Laser");
            BoxCollider2D death = laser.GetComponent<BoxCollider2D>();
            // The death collider is off while nobody is inside.
            Assert.False(death.enabled);
            RunFrames(120);
            // After 120 frames of running, the laser is expected between local x 0.1 and 2, to the
            // right of its start.
            Assert.InRange(laser.localPosition.x, 0.1f, 2f);

            // Someone steps in: the laser arms at once; standing still (no moving character) it disarms.
            GameObject walker = Walker(new Vector3(1, 0, 0));
            RunFrames(2);
            Assert.True(death.enabled);
            // Armed with the lightning-sensor death tag that BuildLaserSensor put on the laser.
            Assert.Equal(GameLayersAndTags.T_DEATH_LIGHTNING_SENSOR, death.tag);
            RunFrames(60);
            // After 60 frames with the walker not moving, the laser has disarmed.
            Assert.False(death.enabled);

            // Moving the walker to the plate at (20,0) switches the sensor off, and its activation
            // collider with it.
            walker.transform.position = plate.transform.position;
            RunFrames(2);
            Assert.False(sensor.Active);
            Assert.False(sensor.GetComponent<BoxCollider2D>().enabled);

            // The Play state is set again inside the builder lambda, as in the platform test.
            sensor = SaveAndReload(() => { GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play); return BuildLaserSensor(); });
            Assert.False(sensor.Active);
            Assert.False(sensor.GetComponent<BoxCollider2D>().enabled);
        }

        /// <summary>
        /// Checks the storm. With the player inside, snow and wind start at once, fog and vertical
        /// snow start after a further 65 frames, and the Peak trigger after another 65. When the
        /// player leaves, Peak goes off at once and every particle system stops within 65 frames.
        /// </summary>
        [Fact]
        public void StormBuildsWhileThePlayerIsInsideAndWindsDownWhenItLeaves()
        {
            Boot();
            // The level pools are set up before the storm is built.
            Prefabs.UseLevelPools();
            StormEvent storm = BuildStorm();
            RunFrames(2);
            // Looks up a particle child by the name BuildStorm gave it.
            ParticleSystem Particles(string name) => storm.transform.Find(name).GetComponent<ParticleSystem>();
            Collider2D peak = storm.transform.Find("Peak").GetComponent<Collider2D>();

            // The walker appears at (0,0), inside the storm's 10 by 10 trigger.
            GameObject player = Walker(Vector3.zero);
            RunFrames(2);
            Assert.True(Particles("Snow").isPlaying && Particles("Wind").isPlaying);
            Assert.False(Particles("Fog").isPlaying);
            RunFrames(65);
            Assert.True(Particles("Fog").isPlaying && Particles("SnowVertical").isPlaying);
            Assert.False(peak.enabled);
            RunFrames(65);
            Assert.True(peak.enabled);

            // (50,0) is far outside the trigger, which spans -5..5.
            player.transform.position = new Vector3(50, 0, 0);
            RunFrames(2);
            Assert.False(peak.enabled);
            RunFrames(65);
            Assert.False(Particles("Snow").isPlaying || Particles("Wind").isPlaying || Particles("Fog").isPlaying);
        }

        /// <summary>
        /// Checks a persistent FMOD parameter element: a plate sets Intensity to 1, and after a
        /// load it is set to 1 again.
        /// </summary>
        [Fact]
        public void PersistentSoundParameterSetByAPlateIsSetAgainAfterLoad()
        {
            Boot();
            FMODActiveElementParameterTrigger parameter = BuildSoundParameter();
            PressurePlate plate = BuildPlate(parameter, "plate-1", new Vector3(10, 0, 0));
            RunFrames(2);
            // Intensity reads 0 before the plate is pressed.
            Assert.Equal(0f, Intensity(parameter));

            Walker(plate.transform.position);
            RunFrames(2);
            Assert.True(parameter.Active);
            Assert.Equal(1f, Intensity(parameter));

            parameter = SaveAndReload(BuildSoundParameter);
            Assert.True(parameter.Active);
            Assert.Equal(1f, Intensity(parameter));
        }

        /// <summary>
        /// Checks the bridge. Its three pooled plates are present but off at first; a press lays
        /// them out under Start one unit apart, and a load brings them back laid out with colliders
        /// on.
        /// </summary>
        [Fact]
        public void BridgeUnfoldsItsPooledPlatesWhenAPlateIsPressedAndLoadsLaidOut()
        {
            Boot();
            Bridge bridge = BuildBridge();
            PressurePlate plate = BuildPlate(bridge, "plate-1", new Vector3(20, 0, 0));
            RunFrames(2);
            // Three plates already sit under the bridge before any press, each with its collider
            // off.
            BridgePlate[] plates = bridge.GetComponentsInChildren<BridgePlate>();
            Assert.Equal(3, plates.Length);
            Assert.All(plates, p => Assert.False(p.GetComponent<BoxCollider2D>().enabled));

            Walker(plate.transform.position);
            // Up to 600 frames are allowed for all three plates to end up under Start.
            RunUntil(() => bridge.transform.Find("Start").GetComponentsInChildren<BridgePlate>().Length == 3, 600);
            Assert.True(bridge.Active);
            // These are the centres of three 1-unit plates laid from Start: plate i sits at i +
            // 0.5, giving 0.5, 1.5 and 2.5.
            Assert.Equal(new[] { 0.5f, 1.5f, 2.5f }, System.Array.ConvertAll(bridge.transform.Find("Start").GetComponentsInChildren<BridgePlate>(), p => p.transform.localPosition.x));
            // The same plate objects found before the press, now with their colliders on.
            Assert.All(plates, p => Assert.True(p.GetComponent<BoxCollider2D>().enabled));

            bridge = SaveAndReload(BuildBridge);
            Assert.True(bridge.Active);
            BridgePlate[] laid = bridge.transform.Find("Start").GetComponentsInChildren<BridgePlate>();
            Assert.Equal(3, laid.Length);
            Assert.All(laid, p => Assert.True(p.GetComponent<BoxCollider2D>().enabled));
        }

        // ------------------------------------------------------------------ builders

        /// <summary>A laser sensor at (0,0), on at start, over 5 rails of 0.5 (a 2-unit run to the right).</summary>
        static LaserSensor BuildLaserSensor()
        {
            GameObject l = Inactive("LaserSensor", "laser-1");
            BoxCollider2D activation = l.AddComponent<BoxCollider2D>();
            activation.isTrigger = true;
            LaserSensor sensor = l.AddComponent<LaserSensor>();
            // ActiveOnStart is set while the object is still inactive, so the sensor starts
            // switched on.
            sensor.ActiveOnStart = true;
            // Only the playable-character layer counts as an entrant; shifting 1 by the layer
            // number gives a one-bit mask.
            Set(sensor, "_characterLayerMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(sensor, "_numberRails", 5);
            Set(sensor, "_movementCurve", AnimationCurve.Linear(0, 0, 1, 0.5f));
            GameObject laser = Child(l, "Laser", Vector3.zero);
            // The tag the test later reads back from the death collider.
            laser.tag = GameLayersAndTags.T_DEATH_LIGHTNING_SENSOR;
            BoxCollider2D death = laser.AddComponent<BoxCollider2D>();
            death.isTrigger = true;
            death.size = new Vector2(0.2f, 1);
            Set(sensor, "_laser", laser.transform);
            Set(sensor, "_deathCollider", death);
            Set(sensor, "_activationCollider", activation);
            SpriteRenderer rail = Child(l, "Rail", Vector3.zero).AddComponent<SpriteRenderer>();
            // A 50 by 50 texture at 100 pixels per unit makes a 0.5 by 0.5 unit rail sprite.
            rail.sprite = Sprite.Create(new Texture2D(50, 50), new Rect(0, 0, 50, 50), new Vector2(0.5f, 0.5f), 100);
            Set(sensor, "_railSample", rail);
            Set(sensor, "_topRailEffect", Child(l, "TopRail", Vector3.zero).transform);
            Set(sensor, "_bottomRailEffect", Child(l, "BottomRail", Vector3.zero).transform);
            Set(sensor, "_topEmitter", Child(l, "TopEmitter", Vector3.zero));
            Set(sensor, "_bottomEmitter", Child(l, "BottomEmitter", Vector3.zero));
            Set(sensor, "_laserActivatedParticles", new List<ParticleSystem> { Child(laser, "On", Vector3.zero).AddComponent<ParticleSystem>() });
            Set(sensor, "_laserDeactivatedParticles", new List<ParticleSystem> { Child(laser, "Off", Vector3.zero).AddComponent<ParticleSystem>() });
            // LaserSensorSFX and LaserSensorVisualEffects are fetched, not added, so they must
            // already be on the object once LaserSensor is added.
            Set(l.GetComponent<LaserSensorSFX>(), "_collider", activation);
            LaserSensorVisualEffects vfx = l.GetComponent<LaserSensorVisualEffects>();
            Set(vfx, "_lightTopEmitter", Child(l, "TopLight", Vector3.zero).AddComponent<SpriteRenderer>());
            Set(vfx, "_lightBottomEmitter", Child(l, "BottomLight", Vector3.zero).AddComponent<SpriteRenderer>());
            Set(vfx, "_deathFlash", Child(l, "DeathFlash", Vector3.zero).AddComponent<Experimental.Light2D>());
            Wake(l);
            return sensor;
        }

        /// <summary>A storm zone around (0,0): one second of light weather, then 1.5 s storms.</summary>
        static StormEvent BuildStorm()
        {
            GameObject s = Inactive("Storm", "storm-1");
            // A 10 by 10 trigger centred on the storm, spanning -5..5 on both axes.
            s.AddComponent<BoxCollider2D>().isTrigger = true;
            s.GetComponent<BoxCollider2D>().size = new Vector2(10, 10);
            StormEvent storm = s.AddComponent<StormEvent>();
            // A time of 1 before the first storm and 1.5 for each storm, which the test's 65-frame
            // waits are measured against.
            Set(storm, "_timeBeforeFirstStorm", 1f);
            Set(storm, "_timeStorm", 1.5f);
            storm._stormSound = "event:/Storm";
            // Each pair names the storm field and the child that test looks up by name.
            foreach (var (field, name) in new[] { ("_windParticles", "Wind"), ("_snowParticlesHorizontal", "Snow"), ("_snowParticlesVertical", "SnowVertical"), ("_fogParticles", "Fog") })
                Set(storm, field, Child(s, name, Vector3.zero).AddComponent<ParticleSystem>());
            GameObject peak = Child(s, "Peak", Vector3.zero);
            // The Peak child's collider is the storm's _characterTrigger, which the test expects
            // to be on only at the storm's peak.
            Set(storm, "_characterTrigger", peak.AddComponent<BoxCollider2D>());
            Wake(s);
            return storm;
        }

        /// <summary>A persistent parameter element setting "Intensity" = 1 on a playing sound.</summary>
        static FMODActiveElementParameterTrigger BuildSoundParameter()
        {
            // The sound object is created active and without a UUID, and its emitter is started
            // here, so the parameter is set on an instance that is already playing.
            GameObject e = new GameObject("Wind sound");
            FMODUnity.StudioEventEmitter emitter = e.AddComponent<FMODUnity.StudioEventEmitter>();
            emitter.Event = "event:/Wind";
            emitter.Play();
            GameObject p = Inactive("WindParameter", "parameter-1");
            FMODUnity.StudioParameterTrigger trigger = p.AddComponent<FMODUnity.StudioParameterTrigger>();
            // One emitter reference with a single parameter, Intensity = 1; Intensity() below
            // reads it back through Emitters[0].
            trigger.Emitters = new[] { new FMODUnity.EmitterRef { Target = emitter, Params = new[] { new FMODUnity.ParamRef { Name = "Intensity", Value = 1 } } } };
            FMODActiveElementParameterTrigger parameter = p.AddComponent<FMODActiveElementParameterTrigger>();
            // Persistent, which the test relies on to have the parameter set again after a load.
            Set(parameter, "_persistent", true);
            Wake(p);
            return parameter;
        }

        /// <summary>
        /// Reads Intensity from the event instance of the first emitter target; the FMOD result
        /// code is ignored.
        /// </summary>
        static float Intensity(FMODActiveElementParameterTrigger parameter)
        {
            parameter.GetComponent<FMODUnity.StudioParameterTrigger>().Emitters[0].Target.EventInstance.getParameterByName("Intensity", out float value);
            return value;
        }

        /// <summary>
        /// A folded bridge of three 1-unit plates opening to the right; the level's BridgePlate pool
        /// (set up as a level start does) makes its plates from the plate prefab.
        /// </summary>
        static Bridge BuildBridge()
        {
            // The pool gets the prefab and is then set up for the BridgePlate type, as a level
            // start does, before the bridge draws its plates from it.
            Prefabs.UsePrefab(PooledTypes.Types.BridgePlate, BridgePlatePrefab());
            LevelManager.Instance.SetupLevelObjectPoolers(new List<PooledTypes.Types> { PooledTypes.Types.BridgePlate });
            GameObject b = Inactive("Bridge", "bridge-1");
            b.AddComponent<BridgeSoundEffects>();
            Bridge bridge = b.AddComponent<Bridge>();
            Set(bridge, "_numberPlates", 3);
            Set(bridge, "_offsetStackY", 0.2f);
            // A disabled sample collider, 1 by 0.5, the same size as the prefab's ground collider.
            BoxCollider2D plateCollider = Child(b, "PlateSample", Vector3.zero).AddComponent<BoxCollider2D>();
            plateCollider.size = new Vector2(1, 0.5f);
            plateCollider.enabled = false;
            Set(bridge, "_bridgePlateCollider", plateCollider);
            Set(bridge, "_slider", Child(b, "Slider", Vector3.zero));
            Set(bridge, "_startPoint", Child(b, "Start", Vector3.zero));
            Set(bridge, "_safeCollider", Child(b, "Safe", Vector3.zero).AddComponent<BoxCollider2D>());
            Set(bridge, "_movingDot", Child(b, "Dot", Vector3.zero));
            BridgeVisualEffects vfx = b.GetComponent<BridgeVisualEffects>();
            // Each visual field gets a child named after the field itself.
            foreach (string f in new[] { "_frontContainer", "_backContainer", "_startEmitter", "_endEmitter" })
                Set(vfx, f, Child(b, f, Vector3.zero));
            Set(vfx, "_laserBeam", Child(b, "Beam", Vector3.zero).AddComponent<LineRenderer>());
            foreach (string f in new[] { "_startParticles", "_endParticles", "_smallSmoke", "_bigSmoke" })
                Set(vfx, f, Child(b, f, Vector3.zero).AddComponent<ParticleSystem>());
            Set(vfx, "_endLight", Child(b, "EndLight", Vector3.zero).AddComponent<Experimental.Light2D>());
            Wake(b);
            return bridge;
        }

        /// <summary>The bridge plate prefab: lights, pressure particles, a pressure and a ground collider.</summary>
        static GameObject BridgePlatePrefab()
        {
            GameObject p = new GameObject("BridgePlate");
            // Left inactive: it is handed to the pool as a template and is never woken here.
            p.SetActive(false);
            BridgePlate plate = p.AddComponent<BridgePlate>();
            BoxCollider2D ground = p.AddComponent<BoxCollider2D>();
            ground.size = new Vector2(1, 0.5f);
            Set(plate, "_groundCollider", ground);
            BoxCollider2D pressure = Child(p, "Pressure", Vector3.zero).AddComponent<BoxCollider2D>();
            pressure.isTrigger = true;
            Set(plate, "_pressureCollider", pressure);
            // Six sprite fields, each given its own child named after the field.
            foreach (string f in new[] { "_bottomLight", "_flashLight", "_leftHalo", "_rightHalo", "_pressureNeon", "_pressureNeonHalo" })
                Set(plate, f, Child(p, f, Vector3.zero).AddComponent<SpriteRenderer>());
            Set(plate, "_pressureParticleSystem", Child(p, "Particles", Vector3.zero).AddComponent<ParticleSystem>());
            // Defaults are filled without activating the object, unlike Wake.
            Prefabs.FillSerializedDefaults(p);
            return p;
        }

        /// <summary>
        /// Finds one of the giant barrier's particle children by name, Close or Opening.
        /// </summary>
        static ParticleSystem Laser(GiantBarrier giant, string name) => giant.transform.Find(name).GetComponent<ParticleSystem>();

        /// <summary>A giant barrier, closed at start, with its two emitters and the machinery it hides when opening.</summary>
        static GiantBarrier BuildGiantBarrier()
        {
            GameObject g = Inactive("GiantBarrier", "giant-1");
            g.AddComponent<BoxCollider2D>().isTrigger = true;
            GiantBarrierMachinery machinery = g.AddComponent<GiantBarrierMachinery>();
            GameObject machine = Child(g, "Machinery", Vector3.zero);
            Set(machinery, "_colliderMachinery", machine.AddComponent<BoxCollider2D>());
            Set(machinery, "_machinery", machine);
            Set(machinery, "_manholeCoverLeft", Child(g, "CoverLeft", Vector3.zero));
            Set(machinery, "_manholeCoverRight", Child(g, "CoverRight", Vector3.zero));
            GiantBarrier giant = g.AddComponent<GiantBarrier>();
            // Active at start means the barrier starts closed.
            giant.ActiveOnStart = true;
            giant._barrierOpening = "event:/GiantBarrier/Opening";
            giant._soundCollider = Child(g, "Sound", Vector3.zero).AddComponent<BoxCollider2D>();
            Set(giant, "_closeLaser", Child(g, "Close", Vector3.zero).AddComponent<ParticleSystem>());
            Set(giant, "_openingLaser", Child(g, "Opening", Vector3.zero).AddComponent<ParticleSystem>());
            // Two emitters, Top and Bottom, built the same way.
            foreach (string side in new[] { "Top", "Bottom" })
            {
                GameObject e = Child(g, side, Vector3.zero);
                GiantBarrierEmitter emitter = e.AddComponent<GiantBarrierEmitter>();
                Set(emitter, "_centralBody", Child(e, "centralBody", Vector3.zero).transform);
                // For each of the two prefixes, pieces 1 to 9 are made, so 18 pieces per emitter.
                foreach (string part in new[] { "_sx", "_dx" })
                    for (int i = 1; i <= 9; i++)
                    {
                        GameObject piece = Child(e, part + i, Vector3.zero);
                        Set(emitter, part + i, piece.transform);
                        // Pieces 2, 5 and 9 get no particles, leaving six particle systems per
                        // prefix and twelve per emitter.
                        if (i != 2 && i != 5 && i != 9) Set(emitter, part + i + "Particles", piece.AddComponent<ParticleSystem>());
                    }
                Set(emitter, "_lightEmitter", e.AddComponent<Experimental.Light2D>());
                Set(emitter, "_lensFlare", e.AddComponent<SpriteRenderer>());
                Set(emitter, "_smokeParticle", Child(e, "Smoke", Vector3.zero).AddComponent<ParticleSystem>());
                // The side picks which GiantBarrier field the emitter goes into.
                Set(giant, side == "Top" ? "_topEmitter" : "_bottomEmitter", emitter);
            }
            Wake(g);
            return giant;
        }


        /// <summary>
        /// Saves at a checkpoint (the level file), starts the game anew, builds the level again and
        /// loads the file as LevelManager does after a restart.
        /// </summary>
        internal static T SaveAndReload<T>(System.Func<T> buildLevel)
        {
            // Saves to the checkpoint slot and waits for the write to finish before the engine is
            // reset.
            GameManager.Instance.SaveGame("checkpoint", "");
            WaitForSaves();
            // Reset and Boot start the game again, so the test carries on with newly built
            // objects.
            EngineLoop.Reset();
            Boot();
            // The builder runs again; its ids must match the saved ones for the saved state to
            // reach the new objects.
            T level = buildLevel();
            // Two frames let the rebuilt elements finish starting before the load overrides their
            // state.
            RunFrames(2);
            // Loads the level file first, so DynamicLevelSave holds it when LoadGame is raised
            // with it.
            GameManager.Instance.LoadLevelSave();
            GameEvents.LoadGame.Trigger(GameManager.Instance.DynamicLevelSave, "");
            // Returns the new objects; callers have to replace their old references, as each test
            // does by reassigning.
            return level;
        }

        /// <summary>A platform at (0,0) on a two-node path to (10,0); riders are the playable characters.</summary>
        static MovingPlatform BuildPlatform()
        {
            // The root has no UUID; the id goes on the Platform child below.
            GameObject root = Inactive("MovingPlatformRoot", null);
            GameObject pathObject = Child(root, "Path", Vector3.zero);
            MovingPlatformPath path = pathObject.AddComponent<MovingPlatformPath>();
            path.Nodes = new List<MovingPlatformPathNode>();
            for (int i = 0; i < 2; i++)
            {
                // Two nodes, at x = 10 * i: 0 and 10.
                GameObject n = Child(pathObject, "Node" + i, new Vector3(10 * i, 0, 0));
                MovingPlatformPathNode node = n.AddComponent<MovingPlatformPathNode>();
                node.NextNodeTransform = Child(n, "Next", Vector3.zero).transform;
                node.PreviousNodeTransform = Child(n, "Previous", Vector3.zero).transform;
                foreach (string f in new[] { "_nextParticles", "_nextParticlesBack", "_previousParticles", "_previousParticlesBack" })
                    Set(node, f, Child(n, f, Vector3.zero).AddComponent<ParticleSystem>());
                path.Nodes.Add(node);
            }

            GameObject p = Child(root, "Platform", Vector3.zero);
            Set(p.AddComponent<UUID>(), "_id", "platform-1");
            BoxCollider2D carry = p.AddComponent<BoxCollider2D>();
            carry.isTrigger = true;
            // Carry trigger of 3 by 1 raised 0.5, so it covers the space just above the platform's
            // origin.
            carry.offset = new Vector2(0, 0.5f);
            carry.size = new Vector2(3, 1);
            GameObject sound = Child(p, "Sound", Vector3.zero);
            sound.AddComponent<BoxCollider2D>().isTrigger = true;
            MovingPlatform platform = p.AddComponent<MovingPlatform>();
            Set(platform, "_speed", 5f);
            Set(platform, "_delayOnActivation", 0.2f);
            Set(platform, "_movementCurve", AnimationCurve.Linear(0, 0.5f, 1, 1));
            Set(platform, "_path", path);
            Set(platform, "_initialNode", 1);
            Set(platform, "_pathKnotTransform", Child(p, "Knot", Vector3.zero).transform);
            Set(platform, "_groundCollider", Child(p, "Ground", Vector3.zero).AddComponent<BoxCollider2D>());
            // Only the playable-character layer is carried.
            Set(platform, "_validCharacterMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(platform, "_movingPlatform", p.transform);
            Set(platform, "_animator", p.AddComponent<Animator>());
            Set(platform, "_soundEffects", sound.AddComponent<MovingPlatformSoundEffects>());
            Wake(root);
            return platform;
        }

        /// <summary>A stand-in for a character: a body with a collider on the given layer.</summary>
        internal static GameObject Walker(Vector3 position, int layer = 8, string tag = "Player")
        {
            // Defaults to layer 8 and tag Player; the contextual barrier test passes its own layer
            // and tag.
            var go = new GameObject("Walker") { layer = layer, tag = tag };
            go.transform.position = position;
            // A 1 by 2 body centred on its position.
            go.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
            // Kinematic, so gravity never moves it and it stays wherever the test puts it; the
            // Rigidbody2D also lets its trigger contacts be reported.
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return go;
        }

        /// <summary>
        /// Builds a barrier at (5,0) and a plate at (10,0) that switches it.
        /// </summary>
        static (PressurePlate, Barrier) BuildPlateAndBarrier()
        {
            // The barrier: the door moves between its two end points.
            GameObject b = Inactive("Barrier", "barrier-1");
            b.transform.position = new Vector3(5, 0, 0);
            // A 4 by 4 proximity trigger around (5,0).
            BoxCollider2D proximity = b.AddComponent<BoxCollider2D>();
            proximity.isTrigger = true;
            proximity.size = new Vector2(4, 4);
            BarrierSoundEffects sound = b.AddComponent<BarrierSoundEffects>();
            Barrier barrier = b.AddComponent<Barrier>();
            // The door starts at local (0,-3), on the NotActive marker; the Active marker sits at
            // the barrier's origin.
            GameObject door = Child(b, "Door", new Vector3(0, -3, 0));
            Set(barrier, "_barrier", door.transform);
            Set(barrier, "_activePosition", Child(b, "Active", Vector3.zero).transform);
            Set(barrier, "_notActivePosition", Child(b, "NotActive", new Vector3(0, -3, 0)).transform);
            Set(barrier, "_barrierCollider", door.AddComponent<BoxCollider2D>());
            Set(barrier, "_barrierProximityCollider", proximity);
            Set(barrier, "_speedCompleteMovementCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(barrier, "_soundEffects", sound);
            // Fetched rather than added, so it must already be present after Barrier is added.
            BarrierVisualEffects visuals = b.GetComponent<BarrierVisualEffects>();
            Set(visuals, "_light", door.AddComponent<SpriteRenderer>());
            Set(visuals, "_flashPointLight", Child(b, "Flash", Vector3.zero).AddComponent<SpriteRenderer>());
            Set(visuals, "_bottomParticleSystem", Child(b, "Bottom", Vector3.zero).AddComponent<ParticleSystem>());
            Set(visuals, "_dustParticleSystem", Child(b, "Dust", Vector3.zero).AddComponent<ParticleSystem>());

            Wake(b);
            // The plate is built after the barrier wakes, with the barrier as its single attached
            // element.
            return (BuildPlate(barrier, "plate-1", new Vector3(10, 0, 0)), barrier);
        }

        /// <summary>A plate pressed by the playable characters' layer, switching `attached`.</summary>
        static PressurePlate BuildPlate(ActiveElement attached, string id, Vector3 position)
        {
            GameObject p = Inactive("PressurePlate", id);
            p.transform.position = position;
            p.AddComponent<BoxCollider2D>().isTrigger = true;
            PressurePlate plate = p.AddComponent<PressurePlate>();
            Set(plate, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            // A single attached element; tests that need more replace this list.
            Set(plate, "AttachedElements", new List<ActiveElement> { attached });
            // Fetched rather than added, so it must already be present after PressurePlate is
            // added.
            PressurePlateVisualEffects pv = p.GetComponent<PressurePlateVisualEffects>();
            GameObject button = Child(p, "Button", Vector3.zero);
            Set(pv, "_button", button.transform);
            // The pressed spot is 0.2 below the button.
            Set(pv, "_pressedTransform", Child(p, "Pressed", new Vector3(0, -0.2f, 0)).transform);
            Set(pv, "_baseLight", button.AddComponent<Experimental.Light2D>());
            Set(pv, "_pressedLight", Child(p, "PressedLight", Vector3.zero).AddComponent<Experimental.Light2D>());

            Wake(p);
            return plate;
        }

        /// <summary>Two digits of the core code (2 and 1) and the container that checks them.</summary>
        static (FinalLogActiveElement, FinalLogActiveElement, FinalLogActiveElementContainer) BuildCombination()
        {
            GameObject c = Inactive("CodeContainer", "code");
            FinalLogActiveElementContainer container = c.AddComponent<FinalLogActiveElementContainer>();
            var digits = new List<ActiveElement>();
            // Two digits, d = 0 and d = 1, with secret numbers 2 - d: 2 for the first and 1 for
            // the second.
            for (int d = 0; d < 2; d++)
            {
                GameObject g = Inactive("Digit" + d, "digit-" + d);
                FinalLogActiveElement digit = g.AddComponent<FinalLogActiveElement>();
                var sprites = new SpriteRenderer[9];
                // Nine light sprites per digit; Lit counts the ones at full alpha.
                for (int i = 0; i < 9; i++) sprites[i] = Child(g, "Light" + i, Vector3.zero).AddComponent<SpriteRenderer>();
                Set(digit, "_sprites", sprites);
                Set(digit, "_mysecretNumber", 2 - d);
                // Each digit switches the container.
                Set(digit, "AttachedElements", new List<ActiveElement> { container });
                digits.Add(digit);
                Wake(g);
            }
            // The container gets the digits in order as its combination.
            Set(container, "_myCombination", digits);
            Wake(c);
            return ((FinalLogActiveElement)digits[0], (FinalLogActiveElement)digits[1], container);
        }

        /// <summary>
        /// Counts the digit's child sprites with alpha above 0.99, which the tests treat as lit.
        /// </summary>
        static int Lit(FinalLogActiveElement digit)
        {
            int lit = 0;
            foreach (SpriteRenderer sprite in digit.GetComponentsInChildren<SpriteRenderer>())
                if (sprite.color.a > 0.99f) lit++;
            return lit;
        }

        /// <summary>A machine animated by timelines and a cutscene trigger with its three directors.</summary>
        static (GenericActiveElementAnimator, PlayableDirectorTrigger) BuildTimelineElements()
        {
            GameObject m = Inactive("Machine", "machine-1");
            GenericActiveElementAnimator machine = m.AddComponent<GenericActiveElementAnimator>();
            // Activation lasts 1 and ActiveLoop 2; the tests tell them apart by name.
            Set(machine, "_activationTimeline", Timeline("Activation", 1));
            Set(machine, "_activeLoopTimeline", Timeline("ActiveLoop", 2));
            Wake(m);

            GameObject c = Inactive("CutsceneTrigger", "cutscene-1");
            c.transform.position = new Vector3(-10, 0, 0);
            c.AddComponent<BoxCollider2D>().isTrigger = true;
            PlayableDirectorTrigger cutscene = c.AddComponent<PlayableDirectorTrigger>();
            foreach (string part in new[] { "Start", "Event", "End" })
            {
                PlayableDirector director = Child(c, part, Vector3.zero).AddComponent<PlayableDirector>();
                director.playableAsset = Timeline(part, 1);
                // The field name is built from the part: Event gives _eventPlayable, and likewise
                // _startPlayable and _endPlayable.
                Set(cutscene, "_" + part.ToLower() + "Playable", director);
            }
            Wake(c);
            return (machine, cutscene);
        }

        /// <summary>
        /// Makes an empty timeline asset with only a name and a duration.
        /// </summary>
        static TimelineAsset Timeline(string name, double duration)
        {
            TimelineAsset asset = ScriptableObject.CreateInstance<TimelineAsset>();
            asset.name = name;
            asset.duration = duration;
            return asset;
        }

        /// <summary>
        /// Finds a named child director: Start, Event or End.
        /// </summary>
        static PlayableDirector Director(Component owner, string part) => owner.transform.Find(part).GetComponent<PlayableDirector>();

        /// <summary>A lightning barrier, on at start, whose own trigger is the death collider.</summary>
        static LightningBarrier BuildLightningBarrier()
        {
            GameObject l = Inactive("LightningBarrier", "lightning-1");
            l.AddComponent<BoxCollider2D>().isTrigger = true;
            LightningBarrier lightning = l.AddComponent<LightningBarrier>();
            // On at start, so its collider begins enabled.
            lightning.ActiveOnStart = true;
            Set(lightning, "_collisionMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            LightningBarrierVisualEffects vfx = l.GetComponent<LightningBarrierVisualEffects>();
            // A Lightning child for the on state and an Idle child for the off state; the test
            // checks Idle after a load.
            Set(vfx, "_particleActiveEffects", new List<ParticleSystem> { Child(l, "Lightning", Vector3.zero).AddComponent<ParticleSystem>() });
            Set(vfx, "_particleNotActiveEffects", new List<ParticleSystem> { Child(l, "Idle", Vector3.zero).AddComponent<ParticleSystem>() });
            Set(vfx, "_collisionLight", Child(l, "CollisionLight", Vector3.zero).AddComponent<Experimental.Light2D>());
            Set(vfx, "_collisionParticles", Child(l, "Collision", Vector3.zero).AddComponent<ParticleSystem>());
            Set(vfx, "_smokeParticles", Child(l, "Smoke", Vector3.zero).AddComponent<ParticleSystem>());
            Wake(l);
            return lightning;
        }

        /// <summary>A contextual barrier at (5,0), on at start, tracking playable, AI and controlled characters.</summary>
        static ContextualBarrier BuildContextualBarrier()
        {
            GameObject c = Inactive("ContextualBarrier", "contextual-1");
            c.transform.position = new Vector3(5, 0, 0);
            c.AddComponent<BoxCollider2D>().isTrigger = true;
            ContextualBarrier barrier = c.AddComponent<ContextualBarrier>();
            barrier.ActiveOnStart = true;
            // The mask combines three layers: playable, AI and controlled characters.
            Set(barrier, "_collisionMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER)
                | (1 << GameLayersAndTags.L_AI_CHARACTER) | (1 << GameLayersAndTags.L_CONTROLLED_CHARACTER)));
            // A thin 0.2 by 1 death trigger with the lightning death tag; the test finds it by the
            // name Death.
            GameObject death = Child(c, "Death", Vector3.zero);
            death.tag = GameLayersAndTags.T_DEATH_LIGHTNING;
            BoxCollider2D deathCollider = death.AddComponent<BoxCollider2D>();
            deathCollider.isTrigger = true;
            deathCollider.size = new Vector2(0.2f, 1);
            Set(barrier, "_deathCollider", deathCollider);
            ContextualBarrierVisualEffects vfx = c.GetComponent<ContextualBarrierVisualEffects>();
            Set(vfx, "_topForceField", Child(c, "Top", Vector3.zero).AddComponent<ParticleSystemForceField>());
            Set(vfx, "_bottomForceField", Child(c, "Bottom", Vector3.zero).AddComponent<ParticleSystemForceField>());
            Set(vfx, "_collisionLight", Child(c, "CollisionLight", Vector3.zero).AddComponent<Experimental.Light2D>());
            Set(vfx, "_collisionParticles", Child(c, "Collision", Vector3.zero).AddComponent<ParticleSystem>());
            Set(vfx, "_smokeParticles", Child(c, "Smoke", Vector3.zero).AddComponent<ParticleSystem>());
            Wake(c);
            return barrier;
        }

        /// <summary>A dog-house alarm with one light, and a persistent sound element.</summary>
        static (DogHouseAlarm, FMODActiveElementEventTrigger) BuildAlarmAndSound()
        {
            GameObject a = Inactive("DogHouseAlarm", "alarm-1");
            DogHouseAlarm alarm = a.AddComponent<DogHouseAlarm>();
            GameObject rotating = Child(a, "RotatingLight", Vector3.zero);
            Experimental.Light2D light = rotating.AddComponent<Experimental.Light2D>();
            // Starts dark, at intensity 0.
            light.intensity = 0;
            Set(alarm, "_lights", new List<Experimental.Light2D> { light });
            Set(alarm, "_rotatingLight", rotating.transform);
            // Light tween time of 0.2, which the 30-frame waits in the alarm tests cover.
            Set(alarm, "_tweenTime", 0.2f);
            Wake(a);

            GameObject f = Inactive("AlarmSound", "alarm-sound-1");
            f.AddComponent<FMODUnity.StudioEventEmitter>().Event = "event:/Alarm";
            FMODActiveElementEventTrigger sound = f.AddComponent<FMODActiveElementEventTrigger>();
            // Persistent, which the alarm test relies on to have the sound back on after a load.
            Set(sound, "_persistent", true);
            Wake(f);
            return (alarm, sound);
        }

        /// <summary>An inactive object with a UUID of the given (serialized) id.</summary>
        internal static GameObject Inactive(string name, string id)
        {
            // Created inactive before any component is added, so each component's Awake and
            // OnEnable wait until Wake; a null id adds no UUID.
            var go = new GameObject(name);
            go.SetActive(false);
            if (id != null) Set(go.AddComponent<UUID>(), "_id", id);
            return go;
        }

        internal static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            // Parented with worldPositionStays false and then given its local position, so the
            // child sits at that offset from its parent.
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>Fills the serialized defaults the scene file gives, then wakes the object.</summary>
        internal static void Wake(GameObject go)
        {
            // Defaults are filled before activation, so start-up code sees them along with the
            // fields set earlier.
            Prefabs.FillSerializedDefaults(go);
            go.SetActive(true);
        }
    }
}
