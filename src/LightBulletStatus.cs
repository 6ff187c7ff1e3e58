namespace SelveRa.EvbeLia
{
    using UnityEngine;

    /// <summary>
    /// Status of the light bullet.
    /// Stores the type list of the light bullet.
    /// </summary>
    public class LightBulletStatus
    {
        /// <summary>
        /// The <c>LightBulletType</c> enum.
        /// Concern the data of the bullet type.
        /// </summary>
        public enum LightBulletType { Normal, Weak, Flash, Script }
    }
}
