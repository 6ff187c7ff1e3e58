/*
 * Lists the six drive gun modes; Absorb comes first, so it is the default value.
 */
namespace SelveRa.EvbeLia
{
    public static class DriveGunStatus
    {
        public enum GunModes
        {
            Absorb,
            Control,
            Release,
            Aiming,
            Secure,
            AlternativeFire
        };
    }
}
