/*
 * Names each kind of pooled object, such as enemies, bullets, drive guns and birds; None is value
 * zero, so an unset kind reads as None.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class PooledTypes
    {
        public enum Types
        {
            None,
            Sentinel,
            Hunter,
            Drone,
            LightBullet,
            DriveGun,
            EnemyDrivegun,
            DroneDrivegun,
            DarkLightAgent,
            DarkLightNode,
            BridgePlate,
            LaserSensorRail,
            HumanMale,
            HumanFemale,
            Bird,
            Villager,
            SecondaryDrone,
            TarantulaWalking,
            CameraThreat,
            FlyingBird
        }
    }
}
