/*
 * Treats the DonutVisualEffects components on this GameObject as an ordered magazine of slots,
 * each holding at most one LightBullet reference, with add, take, remove and swap operations. Slot
 * order is the order GetComponents returns in Awake. FIFO adds to the first empty slot, while LIFO
 * shifts bullets up and inserts at slot 0. Taking a bullet reads slot 0, and removal through the
 * following-logic methods shifts later bullets forward. A container ID, and optionally its
 * element, is stored in serialized fields and pushed to each donut and to the donuts' modules.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(DonutVisualEffects))]
    public class DonutManager : MonoBehaviour
    {
        /// <summary>
        /// None adds to the first free slot without reordering; FIFO and LIFO are traced in
        /// AddBulletFollowLogic and GetBulletFollowingLogic.
        /// </summary>
        public enum MagazineLogic
        {
            None,
            FIFO,
            LIFO
        }

        [SerializeField]
        [Tooltip("The logic of the magazine.")]
        private MagazineLogic _logic = MagazineLogic.None;

        /// <summary>
        /// Slots in component order; the list stays empty until Awake runs, so methods called
        /// earlier see no donuts.
        /// </summary>
        private List<DonutVisualEffects> _VFXList = new List<DonutVisualEffects>();
        /// <summary>
        /// Serialized but hidden, so an assigned ID persists with the object and Awake can push it
        /// to the donuts.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string _containerID = "";

        [SerializeField]
        [HideInInspector]
        private LightContainerElement _containerElement;

        /// <summary>
        /// Rebuilds the slot list. If an ID was stored (for example by SetContainerElement before
        /// Awake, when the list was still empty), it goes to each donut, and a stored element also
        /// goes to each module.
        /// </summary>
        private void Awake()
        {
            _VFXList = new List<DonutVisualEffects>(GetComponents<DonutVisualEffects>());

            if (!_containerID.Equals(""))
            {
                foreach (var item in _VFXList)
                {
                    item.SetContainerID(_containerID);
                    if (item._modules != null && _containerElement != null)
                    {
                        foreach (var module in item._modules)
                        {
                            module.SetContainer(_containerElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unity also calls a method named Reset when a component is reset in the editor; here it
        /// resets each donut in slot order.
        /// </summary>
        internal void Reset()
        {
            foreach (var item in _VFXList)
            {
                item.Reset();
            }
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing.
        /// </summary>
        public Collider2D GetDonutParticleCollider(int donutIndex)
        {
            if(donutIndex < 0 || donutIndex >= _VFXList.Count)
            {
                return null;
            }

            return _VFXList[donutIndex].GetDonutCollider();
        }

        /// <summary>
        /// Sets the container element of the game object 
        /// </summary>
        /// <param name="containerElement">The `LightContainerElement` related to this game object</param>
        public void SetContainerElement(LightContainerElement containerElement)
        {
            // The element's ElementID is read, so a non-null element is expected; modules receive
            // the element whenever a donut has a module list.
            _containerElement = containerElement;
            _containerID = containerElement.ElementID;
            foreach (var item in _VFXList)
            {
                item.SetContainerID(_containerID);
                if (item._modules != null)
                {
                    foreach (var module in item._modules)
                    {
                        module.SetContainer(_containerElement);
                    }
                }
            }
        }

        /// <summary>
        /// Clears any stored element, so only the ID reaches the donuts and Awake will skip the
        /// module step.
        /// </summary>
        public void SetContainerElement(string id)
        {
            _containerElement = null;
            _containerID = id;
            foreach (var item in _VFXList)
            {
                item.SetContainerID(_containerID);
            }
        }

        /// <summary>
        /// Calls the `SetChild` method on the `LightBullet` being passed to all the donuts' modules that are of type `WeaklightEffectsModule`. 
        /// </summary>
        /// <param name="bullet">The `LightBullet` to set as child</param>
        public void SetChild(LightBullet bullet)
        {
            // The same bullet goes to every module of every donut.
            foreach (var item in _VFXList)
            {
                if (item._modules != null)
                {
                    foreach (var module in item._modules)
                    {
                        module.SetChild(bullet);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when no slot is free. LIFO example: slots [A, B, empty] find i = 2; swaps
        /// (1,2) then (0,1) give [empty, A, B], and the new bullet X lands at 0 to give [X, A, B].
        /// FIFO puts X in the first empty slot: [A, B, X]. None calls the two-argument overload
        /// without forcing, so a full magazine stays unchanged.
        /// </summary>
        public bool AddBulletFollowLogic(LightBullet bullet)
        {
            if(_logic == MagazineLogic.None)
            {
                return AddBulletToWeaklightIndicator(bullet, false);
            }
            else if (_logic == MagazineLogic.LIFO)
            {
                for (int i = 0; i < _VFXList.Count; i++)
                {
                    if(_VFXList[i].Bullet == null || _VFXList[i].Equals(null))
                    {
                        for (int j = i-1; j >= 0; j--)
                        {
                            SwapWeaklightIndicatorForBullet(j + 1, j);
                        }
                        return AddBulletToWeaklightIndicator(bullet, 0, false);
                    }
                }
            }
            else if (_logic == MagazineLogic.FIFO)
            {
                for (int i = 0; i < _VFXList.Count; i++)
                {
                    if (_VFXList[i].Bullet == null || _VFXList[i].Equals(null))
                    {
                        return AddBulletToWeaklightIndicator(bullet, i, false);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Out-of-range indexes return null.
        /// </summary>
        public DonutVisualEffects GetDonutAtIndex(int donutIndex)
        {
            if (donutIndex < 0 || donutIndex >= _VFXList.Count)
            {
                return null;
            }

            return _VFXList[donutIndex];
        }

        /// <summary>
        /// A slot counts as empty when its Bullet is null or reports itself equal to null.
        /// </summary>
        public DonutVisualEffects GetFirstEmptyDonut()
        {
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].Bullet == null || _VFXList[i].Bullet.Equals(null))
                {
                    return _VFXList[i];
                }
            }

            return null;
        }

        public DonutVisualEffects GetFirstDonutWithBullet()
        {
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].Bullet != null && !_VFXList[i].Bullet.Equals(null))
                {
                    return _VFXList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same test as GetFirstDonutWithBullet, but scans from the highest index down.
        /// </summary>
        public DonutVisualEffects GetLastDonutWithBullet()
        {
            for (int i = _VFXList.Count-1; i >= 0; i--)
            {
                if (_VFXList[i].Bullet != null && !_VFXList[i].Bullet.Equals(null))
                {
                    return _VFXList[i];
                }
            }

            return null;
        }


        public int GetNumberDonuts()
        {
            return _VFXList.Count;
        }

        /// <summary>
        /// Always reads slot 0, which may be empty. With removal under LIFO or FIFO, later bullets
        /// move forward one slot, so [X, A, B] becomes [A, B, empty] and X is returned. The loop
        /// stops as soon as the slot just filled is empty, treating that as the end of the bullets.
        /// Under None, slot 0 is only cleared.
        /// </summary>
        public LightBullet GetBulletFollowingLogic(bool removeBullet = false)
        {
            if(_VFXList.Count == 0)
            {
                return null;
            }
            LightBullet bullet = _VFXList[0].Bullet;

            if (removeBullet)
            {
                RemoveFromWeaklightIndicator(0);
                if (_logic == MagazineLogic.LIFO || _logic == MagazineLogic.FIFO)
                {
                    for (int i = 0; i < (_VFXList.Count - 1); i++)
                    {
                        SwapWeaklightIndicatorForBullet(i, i + 1);
                        if (_VFXList[i].Bullet == null || _VFXList[i].Bullet.Equals(null))
                        {
                            return bullet;
                        }
                    }
                }
            }
            return bullet;
        }

        /// <summary>
        /// Unlike the parameterless overload, removal here always shifts later bullets through
        /// RemoveBulletFollowingLogic, whatever the logic, and it clears the first slot holding an
        /// equal bullet.
        /// </summary>
        public LightBullet GetBulletFollowingLogic(int position, bool removeBullet = false)
        {
            if(position < 0 || position >= _VFXList.Count)
            {
                return null;
            }
            if(_VFXList[position].Bullet == null)
            {
                return null;
            }

            LightBullet bullet = _VFXList[position].Bullet;

            if (removeBullet)
            {
                RemoveBulletFollowingLogic(bullet);
            }

            return bullet;
        }

        /// <summary>
        /// Clears the first slot holding the bullet, then swaps later bullets forward one at a time
        /// until an empty slot moves into place; if the bullet is not found, nothing changes.
        /// </summary>
        public void RemoveBulletFollowingLogic(LightBullet bullet)
        {
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].Bullet != null && _VFXList[i].Bullet.Equals(bullet))
                {
                    RemoveFromWeaklightIndicator(i);
                    for (int j = i; j < (_VFXList.Count - 1); j++)
                    {
                        SwapWeaklightIndicatorForBullet(j, j + 1);
                        if (_VFXList[j].Bullet == null || _VFXList[j].Bullet.Equals(null))
                        {
                            return;
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the `bullet` to the first `Weaklight ` indicator that has no bullet.
        /// </summary>
        /// <param name="bullet">The `LightBullet` to add to a `WeaklightIndicator`.</param>
        /// <param name="forceInsertion">If true, it forces the insertion at index 0 in case the container is full.</param>
        public bool AddBulletToWeaklightIndicator(LightBullet bullet, bool forceInsertion = true)
        {
            // forceInsertion defaults to true here, so a call with only a bullet overwrites slot 0
            // when the magazine is full.
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].Bullet == null || _VFXList[i].Equals(null))
                {
                    _VFXList[i].Bullet = bullet;
                    return true;
                }
            }
            // With an empty list this returns false even when forced.
            if(_VFXList.Count > 0 & forceInsertion)
            {
                _VFXList[0].Bullet = bullet;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Adds the `bullet` to the `Weaklight ` indicator that has the same position as the `donut`.
        /// </summary>
        /// <param name="bullet">The `LightBullet` to add to a `WeaklightIndicator`.</param>
        /// <param name="donut">The `SpriteRenderer` of the donut.</param>
        /// <param name="forceInsertion">If true, replaces the bullet in the indicator in case there's already a bullet reference in the corresponding indicator.</param>
        public bool AddBulletToWeaklightIndicator(LightBullet bullet, SpriteRenderer donut, bool forceInsertion = false)
        {
            // Checks each donut whose indicator equals donut. An occupied match without forcing is
            // skipped and the scan continues, so false means no matching slot could take the
            // bullet.
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].GetIndicator().Equals(donut))
                {
                    if ((_VFXList[i].Bullet == null || _VFXList[i].Bullet.Equals(null)) || forceInsertion)
                    {
                        _VFXList[i].Bullet = bullet;
                        return true;
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Assigns only to an empty slot within range; an occupied slot returns false.
        /// </summary>
        public bool AddBulletToWeaklightIndicator(LightBullet bullet, int donutIndex, bool forceInsertion = false)
        {
            if(donutIndex < 0 || donutIndex >= _VFXList.Count)
            {
                return false;
            }

            if (_VFXList[donutIndex].Bullet == null || _VFXList[donutIndex].Bullet.Equals(null))
            {
                _VFXList[donutIndex].Bullet = bullet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears every slot holding the bullet, not just the first, and moves nothing, so gaps can
        /// remain.
        /// </summary>
        public void RemoveFromWeaklightIndicator(LightBullet bullet)
        {
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].Bullet != null && !_VFXList[i].Bullet.Equals(null) && _VFXList[i].Bullet.Equals(bullet))
                {
                    RemoveFromWeaklightIndicator(i);
                }
            }
        }


        /// <summary>
        /// Sets the bullet of the `Weaklight ` indicator with the same position as the `donut` to `null`.
        /// </summary>
        /// <param name="donut">The `SpriteRenderer` of the donut.</param>
        public void RemoveFromWeaklightIndicator(SpriteRenderer donut)
        {
            // Clears every slot whose indicator equals donut, leaving the other bullets in place.
            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].GetIndicator().Equals(donut))
                {
                    RemoveFromWeaklightIndicator(i);
                }
            }
        }


        /// <summary>
        /// Out-of-range indexes are ignored.
        /// </summary>
        public void RemoveFromWeaklightIndicator(int donutIndex)
        {
            if(donutIndex < 0 || donutIndex >= _VFXList.Count)
            {
                return;
            }
            _VFXList[donutIndex].Bullet = null;
        }

        /// <summary>
        /// If an indicator matches several donuts, the last match wins; an unmatched donut leaves
        /// -1, which makes the index overload return false.
        /// </summary>
        public bool SwapWeaklightIndicatorForBullet(SpriteRenderer donutA, SpriteRenderer donutB)
        {
            int indexA = -1, indexB = -1;

            for (int i = 0; i < _VFXList.Count; i++)
            {
                if (_VFXList[i].GetIndicator().Equals(donutA))
                {
                    indexA = i;
                }
                if (_VFXList[i].GetIndicator().Equals(donutB))
                {
                    indexB = i;
                }
            }
            return SwapWeaklightIndicatorForBullet(indexA, indexB);
        }
        /// <summary>
        /// Finds each bullet's slot (the last match if it is repeated) and swaps the two; a bullet
        /// that is not found gives false.
        /// </summary>
        public bool SwapWeaklightIndicatorForBullet(LightBullet bulletA, LightBullet bulletB)
        {
            int indexA = -1, indexB = -1;

            for (int i = 0; i < _VFXList.Count; i++)
            {
                if ((_VFXList[i].Bullet != null && !_VFXList.Equals(null)))
                {
                    if (_VFXList[i].Bullet.Equals(bulletA))
                    {
                        indexA = i;
                    }
                    if (_VFXList[i].Bullet.Equals(bulletB))
                    {
                        indexB = i;
                    }
                }
            }
            return SwapWeaklightIndicatorForBullet(indexA, indexB);
        }
        /// <summary>
        /// Exchanges the two Bullet references; equal indexes are allowed and leave the slot
        /// unchanged. The shifting loops above use this to move bullets one slot at a time.
        /// </summary>
        public bool SwapWeaklightIndicatorForBullet(int donutIndexA, int donutIndexB)
        {
            if(donutIndexA < 0 || donutIndexB < 0 || donutIndexA >= _VFXList.Count || donutIndexB >= _VFXList.Count)
            {
                return false;
            }

            LightBullet b = _VFXList[donutIndexA].Bullet;

            _VFXList[donutIndexA].Bullet = _VFXList[donutIndexB].Bullet;
            _VFXList[donutIndexB].Bullet = b;
            return true;
        }
    }
}
