/*
 * Shows its prompt while the assigned laser sensor is active and IsTutorialPlayed(18) is false; it
 * overrides no completion check.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class TutorialLaserSensor : TutorialTrigger
    {
        [SerializeField] LaserSensor _laserSensor;
        protected override bool ExternalShowEvent()
        {
            if (_laserSensor.Active && !GameManager.Instance.IsTutorialPlayed(18))
            {
                return true;
            }
            return false;
        }
    }
}
