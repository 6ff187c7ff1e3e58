/*
 * Becomes active only when every element in _myCombination is active; each switch rechecks this,
 * and on success it switches its attached elements and triggers the CrackCoreCode achievement
 * check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class FinalLogActiveElementContainer : ActiveElement
    {
        [SerializeField] private List<ActiveElement> _myCombination = new List<ActiveElement>();

        public override void Switch(ActiveElement activator)
        {
            // Starting at true means an empty combination counts as solved.
            Active = true;
            foreach (ActiveElement element in _myCombination)
            {
                if (!element.Active)
                {
                    Active = false;
                }
            }
            if(Active == true)
            {
                foreach (ActiveElement element in AttachedElements)
                {
                    element.Switch(this);
                }

                AchievementEvent.CheckObtain.Trigger(AchievementEvent.AchievementTypes.CrackCoreCode);
            }
        }
    }
}
