/*
 * Declares what a light bullet holder implements: adding a bullet, removing any or a given one,
 * querying bullets, an insertion point, an identifier and aim lock.
 */
using UnityEngine;

namespace SelveRa.EvbeLia 
{ 
    public interface LightBulletContainer
    {
        bool TryAddLightBullet(LightBullet bullet);

        LightBullet TryRemoveLightBullet();

        bool TryRemoveLightBullet(LightBullet bullet);

        LightBullet GetBullet();

        bool ContainsBullet(LightBullet bullet);

        Transform GetInsertionPoint(bool empty = true);

        string GetUUID();

        void SetAimLock();

        void StopAimLock();

        void SetChild(LightBullet bullet);
    }
}
