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
        static CinemachineBrain Brain => Camera.main.GetComponent<CinemachineBrain>();

        [Fact]
        public void EnteringACameraZoneMakesItsCameraLiveAndTheLevelFileKeepsIt()
        {
            Boot();
            var (first, second, zone) = BuildTwoScreens();
            RunFrames(2);
            Assert.Same(first.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);

            GameObject body = Walker(new Vector3(0, 0, 0), GameLayersAndTags.L_CONTROLLED_CHARACTER, "Untagged");
            RunFrames(2);
            body.transform.position = new Vector3(30, 0, 0);
            RunFrames(3);
            Assert.Same(second.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);
            Assert.Equal(30f, Camera.main.transform.position.x, 3);
            Assert.Equal(zone.CameraTriggerUUID, CameraManager.Instance.ActiveCameraTriggerUUID);

            // The player (the cameras' target) is back where it was saved, as its own load puts it.
            (first, second, zone) = SaveAndReload(() =>
            {
                LevelManager.Instance.PlayerInstance.transform.position = new Vector3(30, 0, 0);
                return BuildTwoScreens();
            });
            RunFrames(2);
            Assert.Equal("camera-2", GameManager.Instance.DynamicLevelSave.ActiveCameraUUID);
            Assert.Contains("zone-2", GameManager.Instance.DynamicLevelSave.CameraTriggersUsed);
            Assert.Same(second.gameObject, Brain.ActiveVirtualCamera.VirtualCameraGameObject);
            Assert.Equal(30f, Camera.main.transform.position.x, 3);
        }

        // ------------------------------------------------------------------ builders

        /// <summary>
        /// Two screen-by-screen cameras, the first live at (0,0) and the second at (30,0), with the
        /// zone that makes the second live.
        /// </summary>
        static (CameraFixedController, CameraFixedController, EnableVirtualCamera) BuildTwoScreens()
        {
            CameraFixedController first = FixedCamera("camera-1", Vector3.zero, CameraPriorityConstants.ACTIVE);
            CameraFixedController second = FixedCamera("camera-2", new Vector3(30, 0, 0), CameraPriorityConstants.DISABLED);
            GameObject z = Inactive("CameraZone", "zone-2");
            z.transform.position = new Vector3(30, 0, 0);
            BoxCollider2D box = z.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(10, 10);
            EnableVirtualCamera zone = z.AddComponent<EnableVirtualCamera>();
            zone.NewVirtualCamera = second.GetComponent<CinemachineVirtualCamera>();
            Wake(z);
            return (first, second, zone);
        }

        static CameraFixedController FixedCamera(string id, Vector3 position, int priority)
        {
            GameObject go = Inactive("VirtualCamera " + id, id);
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
