/*
 * Checks the camera system with Cinemachine virtual cameras built in code: fixed screen cameras
 * switched by a trigger zone, a dolly camera on a straight path, the stored-camera round trip,
 * threat edge markers, letterboxing and parallax. Most tests boot, build objects inactive and wake
 * them after setup, run frames, then compare the brain's live virtual camera and the main camera's
 * position. SaveAndReload takes a builder delegate that rebuilds the scene, so the level file's
 * camera data can be checked after loading. The builders at the end supply the ids that the
 * assertions look for.
 */
using Cinemachine;
using UnityEngine;
using Xunit;
using static Host.MasterScene;
using static SelveRa.EvbeLia.Tests.LevelElementTests;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J25 cameras: the live camera and its target follow the triggers and events, saved in the level file.</summary>
    public class CameraTests : GameTest
    {
        /// <summary>
        /// The brain on the main camera picks the live virtual camera, so ActiveVirtualCamera is
        /// only read after frames have run.
        /// </summary>
        static CinemachineBrain Brain => Camera.main.GetComponent<CinemachineBrain>();

        [Fact]
        public void EnteringACameraZoneMakesItsCameraLiveAndTheLevelFileKeepsIt()
        {
            Boot();
            var (first, second, zone) = BuildTwoScreens();
            // Two frames let the brain settle on the first camera, the one with ACTIVE priority.
            RunFrames(2);
            Assert.Same(first.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);

            // The body starts at the origin, outside the zone at x 30, and is moved in only after
            // two frames, so the zone sees an entry.
            GameObject body = Walker(new Vector3(0, 0, 0), GameLayersAndTags.L_CONTROLLED_CHARACTER, "Untagged");
            RunFrames(2);
            body.transform.position = new Vector3(30, 0, 0);
            RunFrames(3);
            Assert.Same(second.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);
            // The second fixed camera sits at x 30, so the main camera must end exactly on it,
            // checked to 3 decimal places.
            Assert.Equal(30f, Camera.main.transform.position.x, 3);
            Assert.Equal(zone.CameraTriggerUUID, CameraManager.Instance.ActiveCameraTriggerUUID);

            // The player (the cameras' target) is back where it was saved, as its own load puts it.
            (first, second, zone) = SaveAndReload(() =>
            {
                // The player is placed at x 30 inside the builder, so the rebuilt scene has the
                // cameras' target where it was saved.
                LevelManager.Instance.PlayerInstance.transform.position = new Vector3(30, 0, 0);
                return BuildTwoScreens();
            });
            RunFrames(2);
            // camera-2 and zone-2 are the ids the builder gives the second camera and its zone.
            Assert.Equal("camera-2", GameManager.Instance.DynamicLevelSave.ActiveCameraUUID);
            Assert.Contains("zone-2", GameManager.Instance.DynamicLevelSave.CameraTriggersUsed);
            Assert.Same(second.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);
            Assert.Equal(30f, Camera.main.transform.position.x, 3);
        }

        [Fact]
        public void DollyCameraFollowsItsNewTargetAlongThePathAndLoadsWhereItWas()
        {
            Boot();
            // The state is set to Play before the dolly is built, and again inside the reload
            // builder below.
            GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
            CameraDollyController dolly = DollyCamera();
            RunFrames(2);
            GameObject target = Walker(new Vector3(0, 0, 0), GameLayersAndTags.L_PLAYABLE_CHARACTER, "Untagged");
            // The new target is announced through the event, then moved to x 25 along the path.
            GameEvents.ChangeTargetOnCamera.Trigger(target);
            target.transform.position = new Vector3(25, 0, 0);
            RunFrames(120);
            float followed = Camera.main.transform.position.x;
            // Only a position between 10 and 25 is required, so the camera must have moved well
            // along the path toward the target without having to reach it.
            Assert.InRange(followed, 10f, 25f);

            dolly = SaveAndReload(() =>
            {
                GameManager.Instance.GameState.ChangeState(GameStatus.GameStates.Play);
                LevelManager.Instance.PlayerInstance.transform.position = new Vector3(25, 0, 0);
                return DollyCamera();
            });
            // The dolly's entry is looked up by the id its builder gives it.
            Assert.Contains(GameManager.Instance.DynamicLevelSave.DollyCameras, d => d.CameraUUID == "dolly-1");
            RunFrames(2);
            // Back on the saved stretch of the path at once (not sliding in from its start).
            Assert.InRange(Camera.main.transform.position.x, followed - 2.5f, followed + 2.5f);
        }

        [Fact]
        public void StoredCameraComesBackLiveWhereItWasStored()
        {
            Boot();
            Prefabs.UseLevelPools();
            var (first, second, zone) = BuildTwoScreens();
            RunFrames(2);
            // Stores the info of the live camera, whose controller is the first fixed camera at
            // this point.
            CameraManager.Instance.StoreCurrentCameraInfo();
            Assert.Same(first, CameraManager.Instance.StoredCameraInfo.Controller);

            // Spawned inside the zone at x 30, so the second camera becomes live.
            GameObject body = Walker(new Vector3(30, 0, 0), GameLayersAndTags.L_CONTROLLED_CHARACTER, "Untagged");
            RunFrames(3);
            Assert.Same(second.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);

            // The controlled body is let go (it leaves the zone), then the stored camera comes back.
            Object.Destroy(body);
            RunFrames(2);
            CameraManager.Instance.ActivateStoredCamera();
            RunFrames(2);
            Assert.Same(first.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);
            // With the stored first camera live again, the main camera returns to x 0.
            Assert.Equal(0f, Camera.main.transform.position.x, 3);
        }

        [Fact]
        public void ThreatNearTheScreenEdgeGetsAMarkerOnThatEdgeUntilItLeaves()
        {
            Boot();
            Prefabs.UsePlayerPrefab();
            Play();
            CameraThreatManager threats = Object.FindObjectOfType<CameraThreatManager>();
            RunFrames(2);
            Assert.False(Logged("Exception"));   // the player is in the tracked box
            // Markers already under the manager are counted, so the enemy's marker is checked as
            // exactly one more.
            int tracked = threats.GetComponentsInChildren<CameraThreatVFX>().Length;

            // An enemy just right of the screen (half width 8.9), inside the tracked box.
            Vector3 center = Camera.main.transform.position;
            GameObject enemy = Walker(new Vector3(center.x + 10, center.y + 1, 0), GameLayersAndTags.L_AI_CHARACTER, "Untagged");
            RunFrames(3);
            CameraThreatVFX[] markers = threats.GetComponentsInChildren<CameraThreatVFX>();
            Assert.Equal(tracked + 1, markers.Length);
            // The enemy's marker is taken as the last child, since it was added after the existing
            // ones.
            CameraThreatVFX marker = markers[markers.Length - 1];
            // A z rotation of 180 degrees turns the marker to the right edge, and it sits 6 units
            // inside the right side of the manager's box.
            Assert.Equal(180f, marker.transform.eulerAngles.z, 2);
            Assert.Equal(threats.GetComponent<BoxCollider2D>().bounds.max.x - 6f, marker.transform.position.x, 2);

            // At 40 units to the right the enemy is outside the tracked box, so its marker goes
            // and the count drops back.
            enemy.transform.position = new Vector3(center.x + 40, center.y, 0);
            RunFrames(3);
            Assert.Equal(tracked, threats.GetComponentsInChildren<CameraThreatVFX>().Length);
        }

        [Fact]
        public void ScreensNotOf16By9AreLetterboxedOrPillarboxed()
        {
            Boot();
            Camera.main.gameObject.AddComponent<CameraResolution>();
            // 1440 by 1080 is 4:3, narrower than 16:9: (1440/1080) / (16/9) = 0.75, so the
            // viewport keeps full width, takes 0.75 of the height and is centered with 0.125 bands
            // above and below.
            Screen.SetSize(1440, 1080);
            RunFrames(1);
            Assert.Equal(new Rect(0, 0.125f, 1, 0.75f), Camera.main.rect);

            // 2560 by 1080 is wider than 16:9: (16/9) / (2560/1080) = 0.75 of the width, centered
            // at x 0.125.
            Screen.SetSize(2560, 1080);
            RunFrames(1);
            Assert.Equal(0.75f, Camera.main.rect.width, 3);
            Assert.Equal(0.125f, Camera.main.rect.x, 3);
        }

        [Fact]
        public void ParallaxLayerFollowsTheLiveCameraByItsSpeed()
        {
            Boot();
            Prefabs.UseLevelPools();
            var (first, second, zone) = BuildTwoScreens();
            // Both virtual cameras get a ParallaxCamera, so the layer follows whichever one is
            // live.
            first.gameObject.AddComponent<ParallaxCamera>();
            second.gameObject.AddComponent<ParallaxCamera>();
            GameObject layer = new GameObject("FarLayer");
            ParallaxElement parallax = layer.AddComponent<ParallaxElement>();
            // A horizontal speed of 0.5 moves the layer half the camera's travel: the camera goes
            // from 0 to 30, so the layer ends at 15.
            parallax.HorizontalSpeed = 0.5f;
            parallax.VerticalSpeed = 0f;
            parallax.FullParallaxSize = 5f;
            RunFrames(2);
            Assert.Equal(0f, layer.transform.position.x, 3);

            Walker(new Vector3(30, 0, 0), GameLayersAndTags.L_CONTROLLED_CHARACTER, "Untagged");
            RunFrames(3);
            Assert.Equal(30f, Camera.main.transform.position.x, 3);
            Assert.Equal(15f, layer.transform.position.x, 3);
            // Following the camera must not change the layer's scale.
            Assert.Equal(Vector3.one, layer.transform.localScale);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>
        /// Two screen-by-screen cameras, the first live at (0,0) and the second at (30,0), with the
        /// zone that makes the second live.
        /// </summary>
        static (CameraFixedController, CameraFixedController, EnableVirtualCamera) BuildTwoScreens()
        {
            // The first camera starts at ACTIVE priority and the second at DISABLED, so only
            // entering the zone makes the second live.
            CameraFixedController first = FixedCamera("camera-1", Vector3.zero, CameraPriorityConstants.ACTIVE);
            CameraFixedController second = FixedCamera("camera-2", new Vector3(30, 0, 0), CameraPriorityConstants.DISABLED);
            // The zone is built inactive and woken after its collider and EnableVirtualCamera are
            // set, so their startup sees every field in place.
            GameObject z = Inactive("CameraZone", "zone-2");
            z.transform.position = new Vector3(30, 0, 0);
            BoxCollider2D box = z.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // A 10 by 10 box centered at x 30 spans x 25 to 35: a body at 30 is inside it, one at
            // 0 is not.
            box.size = new Vector2(10, 10);
            EnableVirtualCamera zone = z.AddComponent<EnableVirtualCamera>();
            zone.NewVirtualCamera = second.GetComponent<CinemachineVirtualCamera>();
            Wake(z);
            return (first, second, zone);
        }

        /// <summary>A live dolly camera on a straight path from (0,0) to (40,0), lens 5 all along.</summary>
        static CameraDollyController DollyCamera()
        {
            GameObject track = new GameObject("Track");
            CinemachineSmoothPath path = track.AddComponent<CinemachineSmoothPath>();
            // Both waypoints are at z -10, in front of the 2D scene, and run from x 0 to x 40.
            path.m_Waypoints = new[]
            {
                new CinemachineSmoothPath.Waypoint { position = new Vector3(0, 0, -10) },
                new CinemachineSmoothPath.Waypoint { position = new Vector3(40, 0, -10) },
            };
            GameObject go = Inactive("DollyCamera", "dolly-1");
            CinemachineVirtualCamera vcam = go.AddComponent<CinemachineVirtualCamera>();
            vcam.m_Lens.OrthographicSize = 5;
            vcam.Priority = CameraPriorityConstants.ACTIVE;
            vcam.AddCinemachineComponent<CinemachineTrackedDolly>().m_Path = path;
            CameraDollyController controller = go.AddComponent<CameraDollyController>();
            controller.FocusXPercentage = 0.2f;
            controller.FocusYPercentage = 0.5f;
            // One orthographic size per waypoint, both equal to the lens size of 5.
            controller.WaypointOrtographicSize = new[] { 5f, 5f };
            Wake(go);
            return controller;
        }

        static CameraFixedController FixedCamera(string id, Vector3 position, int priority)
        {
            GameObject go = Inactive("VirtualCamera " + id, id);
            // z is set to -10 so the camera sits in front of the scene, whatever z was passed.
            go.transform.position = new Vector3(position.x, position.y, -10);
            CinemachineVirtualCamera vcam = go.AddComponent<CinemachineVirtualCamera>();
            vcam.m_Lens.OrthographicSize = 5;
            vcam.Priority = priority;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            CameraFixedController controller = go.AddComponent<CameraFixedController>();
            Wake(go);
            return controller;
        }
    }
}
