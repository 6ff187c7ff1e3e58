/*
 * Container element that holds up to _maxBulletsCount light bullets and is active whenever it
 * holds at least one. It keeps its bullets in step with a DonutManager that positions and
 * indicates them. Start fills it with pooled bullets up to BulletsCountOnStart. Every add or
 * remove updates the donut indicator and calls Switch, which recomputes Active, the allowed
 * lightdrive actions and the layer. A full container can still take a bullet by pushing out one
 * that came from elsewhere. Saves record each bullet's source, type and weaklight time, and loads
 * rebuild the bullets from that array.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(DonutManager))]
    [RequireComponent(typeof(LightContainerElementVisualEffects))]
    public class LightContainerElement : ActiveElement, LightBulletContainer, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.UnloadScene>
    {
        /// <summary>
        /// OnValidate keeps this between 1 and _maxBulletsCount when ActiveOnStart is set, and at 0
        /// otherwise; a load overwrites it with the saved bullet count.
        /// </summary>
        [Range(0,4)] public int BulletsCountOnStart;
        [SerializeField][Range(1,3)] protected int _maxBulletsCount = 1;
        [SerializeField][Min(0)] protected float _sourceWeakLightTimer = 10;

        public int BulletsCount => Bullets.Count;
        public int MaxBulletCount => _maxBulletsCount;
        public List<LightBullet> Bullets { get; protected set; }
        public float LightdriveTime => _lightdriveTime;

        [SerializeField] protected LightBulletStatus.LightBulletType _bulletsType;
        [SerializeField] protected DonutManager _donutManager;
        [SerializeField][Range(1,20)] protected float _lightdriveTime = 1;
        private LightContainerElementVisualEffects _vfx;

        public LightdriveActions AvailableLightdriveActions;
        /// <summary>
        /// Lists which lightdrive operations the current fill level allows; Switch recomputes it
        /// after every change.
        /// </summary>
        public struct LightdriveActions
        {
            public bool Absorb;
            public bool Release;

            public void Set(int maxCharge, int currentCharge)
            {
                // Absorb needs at least one bullet and Release needs a free slot; with a maximum
                // of 3 and 1 bullet, both are true.
                Absorb = currentCharge > 0;
                Release = currentCharge < maxCharge;
            }
        }

        protected override void Initialization()
        {
            base.Initialization();
            Bullets = new List<LightBullet>();
            _vfx = GetComponent<LightContainerElementVisualEffects>();
            // Registers this container with its DonutManager before any bullet is added, since
            // AddLightBullet and the insertion-point lookups go through it.
            _donutManager.SetContainerElement(this);
        }

        /// <summary>
        /// Unlike the base version, this neither checks _initialized nor reads ActiveOnStart;
        /// activity comes from the bullet count through Switch.
        /// </summary>
        protected override void LateInitialization()
        {
            while(Bullets.Count < BulletsCountOnStart)
            {
                AddNewBullet();
            }

            // Called even when no bullet was added, so Active, the actions and the layer are set
            // for an empty container too.
            Switch();

            _initialized = true;
            this.MMEventStartListening<GameEvents.UnloadScene>();
        }

        protected override void ResetElement()
        {
            // Empties the list and the indicator; the following Switch then marks the container
            // inactive and empty before the DonutManager is reset.
            RemoveAndDestroyAllBullets();

            Switch();

            _donutManager.Reset();
            // Cleared so that the load path can run LateInitialization again.
            _initialized = false;
        }

        protected override void Switch()
        {
            // The container is active when it has bullets inside
            Active = BulletsCount > 0;

            // Some charge with no room gives the full-container layer, no charge gives the empty
            // layer, and a partly filled container gets the general layer; a maximum of 1 with one
            // bullet is full, and a maximum of 3 with one bullet is partial.
            AvailableLightdriveActions.Set(_maxBulletsCount, Bullets.Count);
            if (AvailableLightdriveActions.Absorb == true && AvailableLightdriveActions.Release == false)
            {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER_FULL;
            }
            else if (AvailableLightdriveActions.Absorb == false && AvailableLightdriveActions.Release == true)
            {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY;
            }
            else
            {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER;
            }
        }

        public virtual void StartLightdrive(DriveGunEquipment driveGun){}

        public virtual void StopLightdrive(DriveGunEquipment driveGun) {}

        /// <summary>
        /// Removes the bullet with the highest index in the Bullets list
        /// </summary>
        /// <exception cref="UnityException">The container does not contain bullets</exception>
        /// <returns>Removed LightBullet</returns>
        public virtual LightBullet TryRemoveLightBullet()
        {
            if (Bullets.Count > 0)
            {
                return RemoveLightBullet();
            }
            else throw new UnityException("No bullet available in LightContainerElement with UUID: " + ElementID);
        }

        /// <summary>
        /// Removes the given bullet from the Bullets list if that bullet is within this container
        /// </summary>
        /// <param name="bullet">The LightBullet to remove from the container</param>
        /// <returns>True if bullet was removed</returns>
        public virtual bool TryRemoveLightBullet(LightBullet bullet)
        {
            return RemoveLightBullet(bullet);
        }

        /// <summary>
        /// Returns the bullet with the highest index in the Bullets list
        /// </summary>
        /// <returns>Null if no bullets are present</returns>
        public virtual LightBullet GetBullet()
        {
            if (Bullets.Count > 0)
            {
                return Bullets[Bullets.Count - 1];
            }
            else return null;
        }

        /// <summary>
        /// Returns True if the given bullet is present in the container
        /// </summary>
        public virtual bool ContainsBullet(LightBullet bullet)
        {
            // Searches the bullets the DonutManager reports for each donut rather than the Bullets
            // list.
            for(int i=0; i< _donutManager.GetNumberDonuts(); i++)
            {
                if (bullet.Equals(_donutManager.GetBulletFollowingLogic(i)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a bullet into the container if an empty storage room is present.
        /// </summary>
        /// <param name="bullet">The bullet to add</param>
        public virtual bool TryAddLightBullet(LightBullet bullet)
        {
            if (Bullets.Count < _maxBulletsCount)
            {
                // With room, the bullet is simply appended; without room, TryForceAddLightBullet
                // may displace an existing one.
                return AddLightBullet(bullet);
            }
            return TryForceAddLightBullet(bullet);
        }

        protected virtual void AddNewBullet()
        {
            // Throws when full, so both the start-up fill and a load require BulletsCountOnStart
            // not to exceed _maxBulletsCount.
            if (Bullets.Count >= _maxBulletsCount)
                throw new UnityException("A bullet cannot be added to LightContainerElement with UUID: " + ElementID + "because is full.");

            // Spawned at the first empty donut and set up with this container as both source and
            // owner, using the default type and weaklight timer.
            GameObject newBullet = LevelManager.Instance.RequestObject(PooledTypes.Types.LightBullet, GetInsertionPoint(false));
            LightBullet bulletScript = newBullet.GetComponent<LightBullet>();
            bulletScript.SetLightBullet(_bulletsType, this, this, _sourceWeakLightTimer);
            AddLightBullet(bulletScript);
        }

        protected virtual bool AddLightBullet(LightBullet bullet)
        {
            // Add to bullets list
            Bullets.Add(bullet);
            // Signal donut weaklight indicator
            _donutManager.AddBulletToWeaklightIndicator(bullet);

            // Always reports success; TryAddLightBullet checks capacity before calling it.
            Switch();
            return true;
        }

        /// <summary>
        /// Takes the last bullet, the same one GetBullet returns; callers must make sure the list
        /// is not empty.
        /// </summary>
        protected LightBullet RemoveLightBullet()
        {
            // Get bullet
            LightBullet removedBullet = Bullets[Bullets.Count-1];
            // Remove bullet from bullets list
            Bullets.RemoveAt(Bullets.Count-1);
            // Remove bullet from donut weaklight indicator
            _donutManager.RemoveFromWeaklightIndicator(removedBullet);

            Switch();
            return removedBullet;
        }

        protected bool RemoveLightBullet(LightBullet bullet)
        {
            for(int i=0; i<Bullets.Count; i++)
            {
                // Only the first match is removed; false means the bullet was not in this
                // container and nothing changed.
                if (Bullets[i].Equals(bullet))
                {
                    // Remove bullet from bullets list
                    Bullets.RemoveAt(i);
                    // Remove bullet from donut weaklight indicator
                    _donutManager.RemoveFromWeaklightIndicator(bullet);

                    Switch();
                    return true;
                }
            }
            return false;
        }

        protected virtual bool TryForceAddLightBullet(LightBullet bullet)
        {
            foreach (LightBullet existingBullet in Bullets)
            {
                // Picks the first bullet whose original source is missing, or whose source's
                // insertion point differs from this container's current one; if no bullet meets
                // this, nothing is added and false is returned.
                if (existingBullet.OriginalSource == null || !existingBullet.OriginalSource.GetInsertionPoint().Equals(GetInsertionPoint()))
                {
                    return ForceAddLightBullet(bullet, existingBullet);
                }
            }
            return false;
        }

        protected virtual bool ForceAddLightBullet(LightBullet bullet, LightBullet previousBullet)
        {
            // The displaced bullet is passed to ChangeOwnerAndMove with no new owner before the
            // new bullet is appended.
            previousBullet.ChangeOwnerAndMove(null);
            AddLightBullet(bullet);
            return true;
        }

        protected virtual void RemoveAndDestroyAllBullets()
        {
            while (Bullets.Count > 0)
            {
                // Each bullet leaves the list and the indicator before ResetAndDestroy, and the
                // loop ends once the list is empty.
                RemoveLightBullet().ResetAndDestroy();
            }
        }

        public void SetChild(LightBullet bullet)
        {
            _donutManager.SetChild(bullet);
        }

        public virtual Transform GetInsertionPoint(bool withLight = true)
        {
            // With no donuts, the container's own transform is the insertion point.
            if (_donutManager.GetNumberDonuts() < 1)
            {
                return transform;
            }

            // withLight prefers the last donut holding a bullet and falls back to the first empty
            // one; without it, the first empty donut is preferred and the first filled one is the
            // fallback.
            if (withLight)
            {
                if (_donutManager.GetLastDonutWithBullet() != null)
                {
                    return _donutManager.GetLastDonutWithBullet().GetInsertionPoint();
                }
                else return _donutManager.GetFirstEmptyDonut().GetInsertionPoint();
            }
            else
            {
                if (_donutManager.GetFirstEmptyDonut() != null)
                {
                    return _donutManager.GetFirstEmptyDonut().GetInsertionPoint();
                }
                else return _donutManager.GetFirstDonutWithBullet().GetInsertionPoint();
            }
        }

        public virtual void SetAimLock()
        {
            _vfx.StartAimLockEffect();
        }

        public virtual void StopAimLock()
        {
            _vfx.StopAimLockEffect();
        }

        public virtual string GetUUID()
        {
            return ElementID;
        }

        public override  void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // Only a container with a saved entry is rebuilt; without one it keeps its current
            // bullets.
            if (eventType.GameSave.LightContainersDictionary.TryGetValue(ElementID, out LevelSave.LightBulletInfo[] state))
            {
                ResetElement();

                // Setting the start count to the saved length makes LateInitialization spawn one
                // bullet per saved entry. Initialization runs again to create a fresh Bullets list
                // and re-register with the DonutManager.
                BulletsCountOnStart = state.Length;
                Initialization();
                LateInitialization();

                int i = 0;
                // Saved entries and bullets are paired by index. When a source ID is not in
                // LightBulletSourcesDictionary, that bullet keeps the default type, source and
                // timer set by AddNewBullet.
                foreach(LightBullet bullet in Bullets)
                {
                    if(LevelManager.Instance.LightBulletSourcesDictionary.TryGetValue(state[i].SourceID, out LightBulletContainer source))
                    {
                        bullet.SetLightBullet(state[i].Type, source, this, state[i].MaxTimer);
                    }
                    i++;
                }
            }
        }

        public override void OnMMEvent(GameEvents.SaveGame eventType)
        {
            // If the event is applied to all scenes or if the client request it to this scene
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // If client calls this event before the element was awake
            if (!_initialized)
            {
                return;
            }

            LevelSave.LightBulletInfo stateBullet;
            List<LevelSave.LightBulletInfo> state = new List<LevelSave.LightBulletInfo>();
            foreach (LightBullet bullet in Bullets)
            {
                stateBullet = new LevelSave.LightBulletInfo();
                // A bullet without an original source is saved with an empty SourceID.
                stateBullet.SourceID = bullet.OriginalSource != null ? bullet.OriginalSource.GetUUID() : "";
                stateBullet.Type = bullet.Type;
                // The bullet's WeaklightTime is saved as the MaxTimer that SetLightBullet receives
                // on load.
                stateBullet.MaxTimer = bullet.WeaklightTime;
                state.Add(stateBullet);
            }

            // Remove then Add replaces the entry from an earlier save, since Add throws on a
            // duplicate key.
            if (eventType.GameSave.LightContainersDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.LightContainersDictionary.Remove(ElementID);
            }
            eventType.GameSave.LightContainersDictionary.Add(ElementID, state.ToArray());
        }

        public void OnMMEvent(GameEvents.UnloadScene eventType)
        {
            // An empty PathScene means every scene; the bullets are destroyed, but the list itself
            // is left as it is.
            if (eventType.PathScene.Equals("") || eventType.PathScene.Equals(gameObject.scene.path))
            {
                foreach (LightBullet bullet in Bullets)
                {
                    bullet.ResetAndDestroy();
                }
            }
        }

        protected virtual  void OnDestroy()
        {
            foreach(LightBullet bullet in Bullets)
            {
                // The second check catches bullets that Unity has already destroyed, which compare
                // equal to null without being null references.
                if (bullet != null && !bullet.Equals(null))
                {
                    bullet.ResetAndDestroy();
                }
            }

            this.MMEventStopListening<GameEvents.UnloadScene>();
        }

        protected virtual void OnValidate()
        {
            // Ties the start count to ActiveOnStart and caps it at capacity; with _maxBulletsCount
            // 2 and ActiveOnStart set, 0 becomes 1 and 4 becomes 2.
            if (!ActiveOnStart)
            {
                BulletsCountOnStart = 0;
            }
            else if (ActiveOnStart && BulletsCountOnStart < 1)
            {
                BulletsCountOnStart = 1;
            }

            if (BulletsCountOnStart > _maxBulletsCount)
            {
                BulletsCountOnStart = _maxBulletsCount;
            }
        }
    }
}
