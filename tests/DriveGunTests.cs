/*
 * Exercises the drive gun, light bullets and lightdrive in a level built for each test. StartLevel
 * boots, sets the player and gun prefabs and registers a builder for the first level scene that
 * lays a floor, a camera and the test's own objects. It then plays level 1 and waits for an armed
 * player in control. Container and Enemy make those objects inactive, set their serialized fields
 * by name and activate them last. Tests aim and hold the left button to absorb or the right button
 * to release bullets, hold X for Free, R for Suicide and D to move, and read ownership, layers,
 * active flags and the general statistics through Stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>
    /// J19 drive gun and light bullets, J20 lightdrive: the player's gun (given by the level start),
    /// light containers of the level scene and the pooled light bullets, driven through the input.
    /// </summary>
    public class DriveGunTests : GameTest
    {
        // ------------------------------------------------------------------ J19

        [Fact]
        public void PlayerAbsorbsABulletFromALampAndReleasesItIntoAnother()
        {
            // The full lamp sits at (4, 2) with one bullet, the empty one mirrored at (-4, 2).
            LightContainerElement full = null, empty = null;
            Character player = StartLevel(1, scene =>
            {
                full = Lamp("Full", new Vector2(4f, 2f), 1);
                empty = Lamp("Empty", new Vector2(-4f, 2f), 0);
            });
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            // The bullet is taken before the absorb so the same instance can be followed through
            // both transfers.
            LightBullet bullet = full.GetBullet();
            Assert.True(full.Active);
            // A container's layer tells full from empty; the absorb below moves the full lamp to
            // the empty layer.
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER_FULL, full.gameObject.layer);
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY, empty.gameObject.layer);

            // Hold the left button on the full lamp: after its lightdrive time the bullet flies to the gun.
            Hold("<Mouse>/leftButton", full.transform.position, 90);
            // After 90 frames the gun holds and owns the lamp's bullet, which still names the lamp
            // as its original source.
            Assert.Equal(1, gun.GetCurrentBulletCount());
            Assert.Same(bullet, gun.GetBullet());
            Assert.Same(gun, bullet.ActualOwner);
            Assert.Same(full, bullet.OriginalSource);
            Assert.False(full.Active);
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY, full.gameObject.layer);
            Assert.Equal(1, Stats().AbsorbedBullets);
            // The bullet indicators follow the bullet.
            Assert.Same(bullet, gun.GetComponent<DonutManager>().GetDonutAtIndex(0).Bullet);
            // Slot 0 of the lamp's indicators is cleared when the bullet leaves.
            Assert.Null(full.GetComponent<DonutManager>().GetDonutAtIndex(0).Bullet);

            // Hold the right button on the empty lamp: the bullet goes there.
            Hold("<Mouse>/rightButton", empty.transform.position, 90);
            Assert.Equal(0, gun.GetCurrentBulletCount());
            Assert.Same(empty, bullet.ActualOwner);
            Assert.True(empty.Active);
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER_FULL, empty.gameObject.layer);
            Assert.Equal(1, Stats().ReleasedBullets);
            Assert.Null(gun.GetComponent<DonutManager>().GetDonutAtIndex(0).Bullet);
            Assert.Same(bullet, empty.GetComponent<DonutManager>().GetDonutAtIndex(0).Bullet);
            // The bullet can still be flying when the hold ends, so its position is checked only
            // once it stops; comparing as Vector2 ignores z.
            RunUntil(() => !bullet.IsMoving, 120);
            Assert.Equal((Vector2)empty.transform.position, (Vector2)bullet.transform.position);
        }

        [Fact]
        public void FullGunRefusesToAbsorbAndFullLampRefusesARelease()
        {
            // Both lamps hold one bullet, and StartLevel(1) gives a gun of one bullet.
            LightContainerElement first = null, second = null;
            Character player = StartLevel(1, scene =>
            {
                first = Lamp("First", new Vector2(4f, 2f), 1);
                second = Lamp("Second", new Vector2(-4f, 2f), 1);
            });
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            Hold("<Mouse>/leftButton", first.transform.position, 70);
            LightBullet held = gun.GetBullet();
            LightBullet other = second.GetBullet();

            // The gun is full (1 of 1), so absorbing from the second lamp is refused; releasing
            // into it is refused as well, since it is full (1 of max 1).
            Hold("<Mouse>/leftButton", second.transform.position, 70);
            Hold("<Mouse>/rightButton", second.transform.position, 70);
            Assert.Equal(1, gun.GetCurrentBulletCount());
            Assert.Same(held, gun.GetBullet());
            // The second lamp still holds exactly its own bullet.
            Assert.Equal(new[] { other }, second.Bullets);
            Assert.Equal(1, Stats().AbsorbedBullets);
            Assert.Equal(0, Stats().ReleasedBullets);
        }

        [Fact]
        public void WeakLightGoesBackToItsLampWhenItsTimerRunsOut()
        {
            LightContainerElement lamp = null;
            Character player = StartLevel(1, scene =>
            {
                // A weakLightTimer above 0 makes the lamp's bullet Weak, with a 2-second timer.
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1, weakLightTimer: 2f);
            });
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            LightBullet bullet = lamp.GetBullet();
            Assert.Equal(LightBulletStatus.LightBulletType.Weak, bullet.Type);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Assert.Same(gun, bullet.ActualOwner);

            // Partway through the timer the bullet still belongs to the gun; the next wait, up to
            // 90 frames, covers the end of the timer.
            RunFrames(60);
            Assert.Same(gun, bullet.ActualOwner);
            RunUntil(() => bullet.ActualOwner == (LightBulletContainer)lamp, 90);
            Assert.Equal(0, gun.GetCurrentBulletCount());
            Assert.True(lamp.Active);
        }

        [Fact]
        public void WeakLightBackInItsFullLampPushesOutTheForeignLightAndKeepsTheLampsOwn()
        {
            LightContainerElement lamp = null, other = null;
            Character player = StartLevel(2, scene =>
            {
                // Lamp holds two weak bullets of max 2 with a 4-second timer and two indicators;
                // Other holds one ordinary bullet; the gun holds two.
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 2, 2, weakLightTimer: 4f, donuts: 2);
                other = Lamp("Other", new Vector2(-4f, 2f), 1);
            });
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            LightBullet foreign = other.GetBullet();
            // The gun takes Other's bullet, then one weak bullet from Lamp, filling it to 2 of 2.
            Hold("<Mouse>/leftButton", other.transform.position, 70);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Assert.Equal(2, gun.GetCurrentBulletCount());
            // Releasing into Lamp sends the foreign bullet, bringing Lamp back to 2.
            Hold("<Mouse>/rightButton", lamp.transform.position, 70);
            Assert.Same(lamp, foreign.ActualOwner);
            Assert.Equal(2, lamp.BulletsCount);

            // The weak light left in the gun times out and goes home to its full lamp.
            LightBullet weak = gun.GetBullet();
            Assert.Equal(LightBulletStatus.LightBulletType.Weak, weak.Type);
            // Lamp is full, yet its own weak light is taken back and the foreign bullet returns to
            // Other, so Lamp stays at 2 and Other is back to 1.
            RunUntil(() => weak.ActualOwner == (LightBulletContainer)lamp, 300);
            Assert.Equal(2, lamp.BulletsCount);
            Assert.Contains(weak, lamp.Bullets);
            Assert.Same(other, foreign.ActualOwner);
            Assert.Equal(1, other.BulletsCount);
        }

        [Fact]
        public void AlternativeFireWithThreeBulletsSendsThemBackToTheirLamp()
        {
            LightContainerElement lamp = null;
            // One lamp holds three bullets of max 3 and the gun holds three; the gun's companion
            // is already active.
            Character player = StartLevel(3, scene => lamp = Lamp("Lamp", new Vector2(4f, 2f), 3, 3));
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            Assert.True(gun.GetCompanion().gameObject.activeSelf);
            var bullets = new List<LightBullet>(lamp.Bullets);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            // With one of three bullets taken, the lamp is on the plain container layer, neither
            // full nor empty.
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER, lamp.gameObject.layer);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Assert.Equal(3, gun.GetCurrentBulletCount());
            Assert.Equal(GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY, lamp.gameObject.layer);

            // Both buttons held: the charge ends in the explosion, and the light goes home.
            Vector3? explosion = null;
            // Records the explosion origin carried by the AlternativeFireExplosion event.
            var listener = new ExplosionListener(p => explosion = p);
            Aim(lamp.transform.position);
            InputSystem.Press("<Mouse>/leftButton");
            InputSystem.Press("<Mouse>/rightButton");
            // Both buttons stay held until the explosion is heard, for up to 240 frames.
            RunUntil(() => explosion != null, 240);
            InputSystem.Release("<Mouse>/leftButton");
            InputSystem.Release("<Mouse>/rightButton");
            // Unregistering keeps this listener from receiving later events.
            listener.Stop();
            RunFrames(2);
            Assert.Equal(0, gun.GetCurrentBulletCount());
            Assert.Equal(3, lamp.BulletsCount);
            // All three original bullets are owned by the lamp again.
            Assert.All(bullets, b => Assert.Same(lamp, b.ActualOwner));
            Assert.Equal(1, Stats().AlternativeFires);
        }

        [Fact]
        public void RestartFromTheCheckpointGivesTheGunBackWithItsBullet()
        {
            // A gun of two takes the one bullet of a lamp at (4, 2).
            Character player = StartLevel(2, scene => Lamp("Lamp", new Vector2(4f, 2f), 1));
            Hold("<Mouse>/leftButton", new Vector3(4f, 2f), 70);
            GameManager.Instance.SaveGame("checkpoint", "");
            // Waiting for Loading first makes sure the restart has begun; waiting for Play alone
            // could pass at once on the old level.
            LevelManager.Instance.RestartFromGameSave();
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading, 300);
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play, 1200);

            // The restart makes new objects, so the player, the lamp and the gun are looked up
            // again.
            player = Player;
            LightContainerElement lamp = Object.FindObjectOfType<LightContainerElement>();
            DriveGunEquipment gun = (DriveGunEquipment)player.GetEquipment();
            // The reloaded gun keeps its size of 2 and its one bullet, still sourced from the
            // reloaded lamp, which stays empty.
            Assert.Equal(2, gun.GetMaxBullet());
            Assert.Equal(1, gun.GetCurrentBulletCount());
            Assert.Same(lamp, gun.GetBullet().OriginalSource);
            Assert.Equal(0, lamp.BulletsCount);
            Assert.True(gun.GetCompanion().gameObject.activeSelf);
        }

        [Fact]
        public void LightReleasedIntoAMachinerySwitchesOnItsHotspotAndAbsorbingItSwitchesItOff()
        {
            LightContainerElement lamp = null;
            LightMachinery machinery = null;
            LightHotspot hotspot = null;
            Character player = StartLevel(1, scene =>
            {
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1);
                // The empty hotspot at (-6, 6) is passed to the machinery as its attached element;
                // the asserts below show it follows the machinery's state.
                hotspot = Container<LightHotspot>("Hotspot", new Vector2(-6f, 6f), 0);
                machinery = Container<LightMachinery>("Machinery", new Vector2(-4f, 2f), 0, 1, 0f, hotspot);
            });
            // The light cone collider is read from the hotspot's private field to check that it is
            // enabled only while the hotspot is lit.
            Collider2D cone = Field<Collider2D>(hotspot, "_lightConeCollider");
            Assert.False(hotspot.Active);
            Assert.False(cone.enabled);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);

            // Releasing into the machinery switches on the machinery, its hotspot and the cone.
            Hold("<Mouse>/rightButton", machinery.transform.position, 70);
            Assert.True(machinery.Active);
            Assert.True(hotspot.Active);
            Assert.True(cone.enabled);

            // Absorbing the bullet back switches all three off again.
            Hold("<Mouse>/leftButton", machinery.transform.position, 70);
            Assert.Equal(1, ((DriveGunEquipment)player.GetEquipment()).GetCurrentBulletCount());
            Assert.False(machinery.Active);
            Assert.False(hotspot.Active);
            Assert.False(cone.enabled);
        }

        [Fact]
        public void LightReleasedIntoAMineArmsItAndAbsorbingItDisarmsIt()
        {
            LightContainerElement lamp = null;
            Mine mine = null;
            Character player = StartLevel(1, scene =>
            {
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1);
                mine = Container<Mine>("Mine", new Vector2(-4f, 2f), 0);
            });
            // The mine's death collider is the DeathCollider child made in Container; it starts
            // disabled while the mine is empty.
            Collider2D death = Field<Collider2D>(mine, "_deathCollider");
            Assert.False(death.enabled);
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);

            // Releasing the light arms the mine and enables its death collider.
            Hold("<Mouse>/rightButton", mine.transform.position, 70);
            Assert.True(mine.Active);
            Assert.True(death.enabled);

            // Absorbing the light disarms the mine again.
            Hold("<Mouse>/leftButton", mine.transform.position, 70);
            Assert.False(mine.Active);
            Assert.False(death.enabled);
        }

        [Fact]
        public void ArmingAMineUnderAnEnemyBlowsItUpAndTheMineStaysSpentAfterALoad()
        {
            LightContainerElement lamp = null;
            Mine mine = null;
            Character enemy = null;
            StartLevel(1, scene =>
            {
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1);
                // The mine's box and its default 1×1 DeathCollider box, both centred at (-4, 0.5),
                // span x -4.5 to -3.5 and y 0 to 1; the enemy's 0.8-wide box at x -4.8 spans x
                // -5.2 to -4.4 and y 0 to 2, so the two overlap on x -4.5 to -4.4.
                mine = Container<Mine>("Mine", new Vector2(-4f, 0.5f), 0);
                enemy = Enemy(new Vector2(-4.8f, 0f));
            });
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Hold("<Mouse>/rightButton", mine.transform.position, 70);
            // Arming the mine under the enemy kills it by mine explosion within 30 frames and
            // hides the mine's graphics.
            RunUntil(() => enemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 30);
            Assert.Equal(DieAbility.DeathType.MineExplosion, enemy.GetComponent<DieAbility>().LastDeathType);
            Transform graphics = Field<Transform>(mine.GetComponent<MineVisualEffects>(), "_mineGraphics");
            Assert.False(graphics.gameObject.activeSelf);

            // Saved and loaded by its id, it comes back spent, still holding its light.
            GameManager.Instance.SaveGame("checkpoint", "");
            LevelManager.Instance.RestartFromGameSave();
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading, 300);
            RunUntil(() => GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play, 1200);
            // The restart makes a new mine, so it is found again; it must be Active with its
            // graphics still hidden.
            mine = Object.FindObjectOfType<Mine>();
            Assert.True(mine.Active);
            Assert.False(Field<Transform>(mine.GetComponent<MineVisualEffects>(), "_mineGraphics").gameObject.activeSelf);
        }

        [Fact]
        public void AntiLightSendsABulletThatCrossesItBackToItsSource()
        {
            LightContainerElement source = null, target = null;
            AntiLight antiLight = null;
            Character player = StartLevel(1, scene =>
            {
                source = Lamp("Source", new Vector2(4f, 2f), 1);
                target = Lamp("Target", new Vector2(-4f, 2f), 0);
                // A 0.5×10 trigger box at x = -2 spans x -2.25 to -1.75 and y -3 to 7, lying
                // across the path from the player to the target lamp at x = -4.
                GameObject line = new GameObject("AntiLight");
                line.SetActive(false);
                line.transform.position = new Vector3(-2f, 2f, 0f);
                // The line gets the fixed id antilight, as each container gets container-name.
                Host.MasterScene.Set(line.AddComponent<UUID>(), "_id", "antilight");
                BoxCollider2D box = line.AddComponent<BoxCollider2D>();
                box.size = new Vector2(0.5f, 10f);
                box.isTrigger = true;
                antiLight = line.AddComponent<AntiLight>();
                antiLight.InitiallyActive = true;
                // The anti-light reacts to the light bullet layer only.
                Host.MasterScene.Set(antiLight, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_LIGHT_BULLET));
                Prefabs.Finish(line);
                line.SetActive(true);
            });
            LightBullet bullet = source.GetBullet();
            Hold("<Mouse>/leftButton", source.transform.position, 70);
            Hold("<Mouse>/rightButton", target.transform.position, 70);
            // Ownership passes to the target at release, before the bullet has crossed the line.
            Assert.Same(target, bullet.ActualOwner);

            // After crossing, the bullet is owned by its source again: the target goes inactive
            // and the source active.
            RunUntil(() => bullet.ActualOwner == (LightBulletContainer)source, 120);
            Assert.False(target.Active);
            Assert.True(source.Active);
            RunUntil(() => !bullet.IsMoving, 120);
            Assert.Equal((Vector2)source.transform.position, (Vector2)bullet.transform.position);
        }

        // ------------------------------------------------------------------ J20

        [Fact]
        public void PlayerControlsAnEnemyWithItsInputThenFreesIt()
        {
            LightContainerElement lamp = null;
            Character enemy = null;
            Character player = StartLevel(1, scene =>
            {
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1);
                enemy = Enemy(new Vector2(-5f, 0f));
            });
            LightBullet bullet = lamp.GetBullet();
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);

            // Release the bullet into the enemy: it is taken over and follows the player's input.
            Hold("<Mouse>/rightButton", enemy.transform.position + Vector3.up, 10);
            LightdriveAbility lightdrive = enemy.GetComponent<LightdriveAbility>();
            // The takeover counts as done once the player is the enemy's driver and the enemy is
            // back in Normal mode.
            RunUntil(() => lightdrive.CurrentDriver == player && enemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);
            Assert.Same(lightdrive, bullet.ActualOwner);
            Assert.Equal(GameLayersAndTags.L_CONTROLLED_CHARACTER, enemy.gameObject.layer);
            Assert.Equal(CharacterStatus.CharacterModes.Control, player.CharacterMode.CurrentState);
            Assert.Equal(1, Stats().ControlledEnemies);
            // Holding D for 30 frames must move the enemy more than 0.4 to the right, while the
            // player stays at x = 0 to two decimals.
            float x = enemy.transform.position.x;
            InputSystem.Press("<Keyboard>/d");
            RunFrames(30);
            InputSystem.Release("<Keyboard>/d");
            Assert.True(enemy.transform.position.x > x + 0.4f, "x = " + enemy.transform.position.x);
            Assert.Equal(0f, player.transform.position.x, 2);

            // Holding Free frees it: the bullet goes back to its lamp, the player gets control back.
            Assert.False(GameManager.Instance.IsFreeButtonUnlocked());
            InputSystem.Press("<Keyboard>/x");
            RunUntil(() => Stats().EnemiesFreed == 1, 120);
            InputSystem.Release("<Keyboard>/x");
            Assert.True(GameManager.Instance.IsFreeButtonUnlocked());
            Assert.Same(lamp, bullet.ActualOwner);
            // The enemy goes back to the AI layer and, once the player is in Normal mode again,
            // has no driver.
            Assert.Equal(GameLayersAndTags.L_AI_CHARACTER, enemy.gameObject.layer);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);
            Assert.Null(lightdrive.CurrentDriver);
        }

        [Fact]
        public void InADemoFreeIsRefusedButDestroyKillsTheControlledEnemy()
        {
            LightContainerElement lamp = null;
            Character enemy = null;
            // demo: true sets the GameManager's _isDemo flag in StartLevel.
            Character player = StartLevel(1, scene =>
            {
                lamp = Lamp("Lamp", new Vector2(4f, 2f), 1);
                enemy = Enemy(new Vector2(-5f, 0f));
            }, demo: true);
            LightBullet bullet = lamp.GetBullet();
            LightdriveAbility lightdrive = enemy.GetComponent<LightdriveAbility>();
            Hold("<Mouse>/leftButton", lamp.transform.position, 70);
            Hold("<Mouse>/rightButton", enemy.transform.position + Vector3.up, 10);
            RunUntil(() => lightdrive.CurrentDriver == player && enemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);

            // In a demo, 120 frames of Free change nothing: the player still drives, no enemy is
            // freed and the Free button stays locked.
            InputSystem.Press("<Keyboard>/x");
            RunFrames(120);
            InputSystem.Release("<Keyboard>/x");
            Assert.Same(player, lightdrive.CurrentDriver);
            Assert.Equal(0, Stats().EnemiesFreed);
            Assert.False(GameManager.Instance.IsFreeButtonUnlocked());

            // Holding Suicide destroys it: it dies, the kill is counted and the bullet goes home.
            InputSystem.Press("<Keyboard>/r");
            RunUntil(() => enemy.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 120);
            InputSystem.Release("<Keyboard>/r");
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal, 300);
            // The destroyed enemy counts as one kill, and its bullet is back in the lamp.
            Assert.Equal(1, Stats().Kills);
            Assert.Same(lamp, bullet.ActualOwner);
            Assert.Null(lightdrive.CurrentDriver);
        }

        [Fact]
        public void PlayerWithNoTargetSelfDestructsWhileSuicideIsHeld()
        {
            // No gun (0 bullets) and no targets, so holding R leads to self-destruction.
            Character player = StartLevel(0, scene => { });
            InputSystem.Press("<Keyboard>/r");
            // After 90 frames the player is still alive; death follows within 120 more while R
            // stays held.
            RunFrames(90);
            Assert.Equal(CharacterStatus.CharacterModes.Normal, player.CharacterMode.CurrentState);
            RunUntil(() => player.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead, 120);
            InputSystem.Release("<Keyboard>/r");
            // A death by Suicide is then unlocked.
            Assert.True(GameManager.Instance.IsDeathUnlocked(DieAbility.DeathType.Suicide));
        }

        // ------------------------------------------------------------------ builders

        sealed class ExplosionListener : MoreMountains.Tools.MMEventListener<GameEvents.AlternativeFireExplosion>
        {
            readonly Action<Vector3> _heard;
            /// <summary>
            /// Registers itself in the constructor, so it hears events from creation until Stop;
            /// each event passes its origin to the callback.
            /// </summary>
            public ExplosionListener(Action<Vector3> heard) { _heard = heard; MoreMountains.Tools.EventRegister.MMEventStartListening<GameEvents.AlternativeFireExplosion>(this); }
            public void Stop() => MoreMountains.Tools.EventRegister.MMEventStopListening<GameEvents.AlternativeFireExplosion>(this);
            public void OnMMEvent(GameEvents.AlternativeFireExplosion e) => _heard(e.ExplosionOrigin);
        }

        /// <summary>
        /// Boots, puts the player, drive gun and light bullet prefabs in place, builds the level's
        /// first scene with `build` and plays the level with a gun of `maxBullets` bullets; returns
        /// the player once it is armed and in control.
        /// </summary>
        Character StartLevel(int maxBullets, Action<UnityEngine.SceneManagement.Scene> build, bool demo = false)
        {
            // The demo flag is set right after booting, before the level is played.
            Boot();
            Host.MasterScene.Set(GameManager.Instance, "_isDemo", demo);
            // The gun is mounted at arm height, on the hand the prefab's EquipmentTransform is.
            Prefabs.UsePlayerPrefab().GetComponent<EquipmentAbility>().EquipmentTransform.localPosition = new Vector3(0.3f, 1.2f, 0f);
            // Both the prefab and the existing player instance are changed, so the player the
            // level uses has the gun at (0.3, 1.2).
            LevelManager.Instance.PlayerInstance.GetComponent<EquipmentAbility>().EquipmentTransform.localPosition = new Vector3(0.3f, 1.2f, 0f);
            Prefabs.UseDriveGunPrefab();
            Prefabs.UseLightBulletPrefab();
            // The first levels entry is read, given the start bullet count and written back.
            var levels = GameManager.Instance.GetComponent<ScenesList>().Levels;
            ScenesList.ScenesLevel level = levels[0];
            level.MaxBulletCountOnStart = maxBullets;
            levels[0] = level;
            // The builder runs when the first level scene loads: a 40×1 floor centred at (0,
            // -0.5), a camera object at (0, 2, -10), then the test's own objects.
            UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(Host.MasterScene.LevelFirstScenes[0], scene =>
            {
                Prefabs.Ground(new Vector2(0f, -0.5f), new Vector2(40f, 1f));
                GameObject vcam = new GameObject("Virtual Camera");
                vcam.transform.position = new Vector3(0f, 2f, -10f);
                vcam.AddComponent<CameraBaseController>();
                build(scene);
            });
            GameManager.Instance.PlayLevel(1);
            // Waits up to 900 frames for the player to be in control, with equipment exactly when
            // maxBullets > 0 (maxBullets = 0 waits for a player without equipment), then runs five
            // more frames.
            RunUntil(() => PlayerInControl() && Player.HasEquipment() == maxBullets > 0, 900);
            RunFrames(5);
            return Player;
        }

        /// <summary>
        /// A new statistics value is filled through GetGeneralStats by ref, so each call reads the
        /// current totals.
        /// </summary>
        static GeneralSave.GameStatistics Stats()
        {
            var stats = new GeneralSave.GameStatistics();
            GameManager.Instance.GetGeneralStats(ref stats);
            return stats;
        }

        /// <summary>A lamp (LightContainerElement, a light bullet source) of the level scene holding `bullets`.</summary>
        static LightContainerElement Lamp(string name, Vector2 position, int bullets, int max = 1, float weakLightTimer = 0f, int donuts = 1)
            => Container<LightContainerElement>(name, position, bullets, max, weakLightTimer, donuts);

        /// <summary>A light container of the level scene (a light bullet source) holding `bullets`.</summary>
        static T Container<T>(string name, Vector2 position, int bullets, int max = 1, float weakLightTimer = 0f, params ActiveElement[] attached) where T : LightContainerElement
            => Container<T>(name, position, bullets, max, weakLightTimer, 1, attached);

        /// <summary>The same with `donuts` bullet indicators (DonutVisualEffects), one per bullet slot.</summary>
        static T Container<T>(string name, Vector2 position, int bullets, int max, float weakLightTimer, int donuts, params ActiveElement[] attached) where T : LightContainerElement
        {
            // Built inactive so the container wakes with every field set; its UUID id
            // container-name lets a save and reload find it again.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.tag = GameLayersAndTags.T_LIGHT_BULLET_SOURCE;
            go.transform.position = position;
            Host.MasterScene.Set(go.AddComponent<UUID>(), "_id", "container-" + name);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            T container = go.AddComponent<T>();
            // Adds donuts − 1 indicators: donuts = 1 adds none and donuts = 2 adds one; the
            // DonutManager read next is taken from what is already on the object.
            for (int i = 1; i < donuts; i++) go.AddComponent<DonutVisualEffects>();
            Host.MasterScene.Set(container, "_maxBulletsCount", max);
            Host.MasterScene.Set(container, "_donutManager", go.GetComponent<DonutManager>());
            Host.MasterScene.Set(container, "AttachedElements", new List<ActiveElement>(attached));
            // A timer above 0 makes the bullets Weak with that timer; 0 keeps the default type.
            if (weakLightTimer > 0f)
            {
                Host.MasterScene.Set(container, "_bulletsType", LightBulletStatus.LightBulletType.Weak);
                Host.MasterScene.Set(container, "_sourceWeakLightTimer", weakLightTimer);
            }
            // The container starts active only when it starts with bullets.
            container.ActiveOnStart = bullets > 0;
            container.BulletsCountOnStart = bullets;
            if (container is Mine)
            {
                // The death and explosion trigger: a "Death Mine" death zone that characters set off.
                GameObject trigger = Prefabs.Child(go, "DeathCollider");
                // The trigger sits on the AI trigger layer, which the enemy's DieAbility mask
                // includes, and its activation mask covers player and AI characters.
                trigger.layer = GameLayersAndTags.L_AI_TRIGGER;
                trigger.tag = GameLayersAndTags.T_DEATH_MINE;
                BoxCollider2D box = trigger.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                MineExplosionTrigger explosion = trigger.AddComponent<MineExplosionTrigger>();
                Host.MasterScene.Set(explosion, "_activationMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_AI_CHARACTER)));
                Host.MasterScene.Set(container, "_deathCollider", box);
                Host.MasterScene.Set(container, "_mineExplosionTrigger", explosion);
            }
            // Only an object that gained LightMachineryVisualEffects gets the lights and halos,
            // max of each kind, one per bullet slot.
            if (go.TryGetComponent(out LightMachineryVisualEffects machinery))
            {
                // A light, a flash and halos for each bullet the machinery holds.
                Host.MasterScene.Set(machinery, "_insertionLightList", Parts<UnityEngine.Experimental.Rendering.Universal.Light2D>(go, "InsertionLight", max));
                Host.MasterScene.Set(machinery, "_flashPointLightList", Parts<UnityEngine.Experimental.Rendering.Universal.Light2D>(go, "FlashLight", max));
                Host.MasterScene.Set(machinery, "_secondaryLightList", Parts<SpriteRenderer>(go, "SecondaryLight", max));
                Host.MasterScene.Set(machinery, "_mainHaloList", Parts<SpriteRenderer>(go, "MainHalo", max));
                Host.MasterScene.Set(machinery, "_secondaryHaloList", Parts<SpriteRenderer>(go, "SecondaryHalo", max));
            }
            Prefabs.Finish(go);
            go.SetActive(true);
            return container;
        }

        /// <summary>
        /// Makes count children named name plus index, such as InsertionLight0 and InsertionLight1
        /// for count 2, each with one new T, in that order.
        /// </summary>
        static List<T> Parts<T>(GameObject owner, string name, int count) where T : Component
        {
            var parts = new List<T>();
            for (int i = 0; i < count; i++)
            {
                GameObject part = new GameObject(name + i);
                part.transform.SetParent(owner.transform, false);
                parts.Add(part.AddComponent<T>());
            }
            return parts;
        }

        /// <summary>
        /// A minimal enemy of the level scene: an AI character (layer AI, enemy faction) that can
        /// be taken over (LightdriveAbility), walk, fall and die.
        /// </summary>
        static Character Enemy(Vector2 position)
        {
            // Built inactive so all abilities wake with their fields set.
            GameObject go = new GameObject("Enemy");
            go.SetActive(false);
            go.layer = GameLayersAndTags.L_AI_CHARACTER;
            go.tag = GameLayersAndTags.T_AI_ENEMY_FACTION;
            go.transform.position = position;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            // The 0.8×2 box offset up by 1 stands on the position: at (-5, 0) it spans y 0 to 2,
            // so aiming at position + up hits its middle.
            box.size = new Vector2(0.8f, 2f);
            box.offset = new Vector2(0f, 1f);
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<UUID>();
            GameObject skeleton = new GameObject("Skeleton");
            skeleton.transform.SetParent(go.transform, false);
            // The right shoulder and both spine bones each get a bone, a follower and a bone
            // controller under Skeleton.
            foreach (string bone in new[] { OverridableBones.RIGHT_SHOULDER, OverridableBones.SPINEUP, OverridableBones.SPINEDOWN })
            {
                GameObject b = new GameObject(bone);
                b.transform.SetParent(skeleton.transform, false);
                b.AddComponent<Spine.Unity.SkeletonUtilityBone>().boneName = bone;
                b.AddComponent<Spine.Unity.BoneFollower>();
                b.AddComponent<CharacterBoneController>();
            }
            go.AddComponent<FrameRateLimiter>();
            UniversalCharacterInputController input = go.AddComponent<UniversalCharacterInputController>();
            // Starts on AI input; the control test shows the player's input moving it after a
            // takeover.
            input.InitialCharacterInputType = InputStatus.InputType.AI;
            go.AddComponent<AIAnimationController>();
            go.AddComponent<AISoundController>();
            Host.MasterScene.Set(go.AddComponent<GroundedCharacterPhysicsController>(), "CollisionMask", (LayerMask)(1 << GameLayersAndTags.L_GROUND));
            go.AddComponent<SentinelCharacterSFXController>();
            Host.MasterScene.Set(go.AddComponent<SentinelCharacterAnimationControllerV2>(), "_skeletonAnimation", skeleton.AddComponent<Spine.Unity.SkeletonAnimation>());
            go.AddComponent<WalkAbility>();   // brings the Character
            Character character = go.GetComponent<Character>();
            // A Sentinel character, active on start.
            Host.MasterScene.Set(character, "_characterType", CharacterStatus.CharacterTypes.Sentinel);
            Host.MasterScene.Set(character, "_activeOnStart", true);
            go.AddComponent<GravityAbility>();
            // Killed by the player and by the death zones (AI triggers).
            Host.MasterScene.Set(go.AddComponent<DieAbility>(), "_collisionMask", (LayerMask)((1 << GameLayersAndTags.L_PLAYABLE_CHARACTER) | (1 << GameLayersAndTags.L_AI_TRIGGER)));
            go.AddComponent<LightdriveAbility>();
            go.AddComponent<FactionTagAbility>();
            Prefabs.Finish(go);
            go.SetActive(true);
            return character;
        }
    }
}
