/*
 * Counts the colliders on the chosen layers that are inside the sensor's trigger. When the count
 * goes from 0 to 1, the sensor changes its Active state, switches its attached elements, and plays
 * visual and sound effects; when the count falls back to 0, only the visual deactivation runs. In
 * one-time mode, only the first activation after a reset takes effect. In mono-action mode, Active
 * is forced to _monoActionOverride and only elements in the other state are switched.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(MotionSensorVisualEffects))]
    [RequireComponent(typeof(Collider2D))]
    public class MotionSensor : InteractiveElement
    {
        #region References
        //References
        private MotionSensorVisualEffects _visualEffects;
        private MotionSensorSFX _sfx;
        #endregion
        #region Properties
        /// <summary>
        /// Tested in the trigger callbacks by shifting 1 left by the other collider's layer.
        /// </summary>
        [SerializeField][Tooltip("The gameobject layers that can active the pressure plate.")] private LayerMask _activationMask;
        [SerializeField] private bool _activeVFX = true;
        /// <summary>
        /// When set, only the first activation after ResetElement does anything.
        /// </summary>
        [SerializeField] private bool _oneTime;
        [Header("MonoAction")]
        [SerializeField] private bool _monoAction;
        /// <summary>
        /// Value Active is set to in mono-action mode.
        /// </summary>
        [SerializeField] private bool _monoActionOverride;
        #endregion
        #region Specific Variables
        /// <summary>
        /// Number of matching colliders currently inside the trigger.
        /// </summary>
        private int _bystanders;
        #endregion
        private bool _used;

        protected override void Initialization()
        {
            base.Initialization();
            _visualEffects = GetComponent<MotionSensorVisualEffects>();
            _sfx = GetComponent<MotionSensorSFX>();
        }

        /// <summary>
        /// Clears the count and the used flag, so a one-time sensor can fire again.
        /// </summary>
        protected override void ResetElement()
        {
            Active = false;
            _bystanders = 0;
            _used = false;
        }
        
        /// <summary>
        /// Inherited entry point: toggles Active without effects or switching attached elements; in
        /// one-time mode, _used follows the new state.
        /// </summary>
        protected override void Activate()
        {
            Active = !Active;
            if (_oneTime) 
            {
                _used = Active;
            }
        }
        /// <summary>
        /// Path used by the trigger callbacks, with effects and attached-element switching.
        /// </summary>
        private void Activate(bool withEffects)
        {       
            if (withEffects && _activeVFX)
            {
                _visualEffects.Activate(_oneTime);
            }

            // Toggle mode: Switch is called on every attached element, whatever its current state.
            if (!_monoAction)
            {
                Active = !Active;
                _used = true;
                foreach (ActiveElement element in AttachedElements)
                {
                    element.Switch(this);
                }
            }  
            else  
            {               
                // For example, with the override true, element A active and element B inactive,
                // only B receives Switch.
                Active = _monoActionOverride;
                foreach (ActiveElement element in AttachedElements)
                {
                    if (element.Active != Active)
                    {
                        element.Switch(this);
                    }                   
                }
            }          
        }

        /// <summary>
        /// Tells the visuals whether a one-time sensor is spent, so they stay off.
        /// </summary>
        protected void Deactivate()
        {
            if (_activeVFX)
            {
            _visualEffects.Deactivate(_oneTime && _used);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // For example, layer 8 gives 1 << 8 = 256, which matches only when bit 8 is set in the
            // mask.
            if (((1 << other.gameObject.layer) & _activationMask) != 0)
            {
                _bystanders++;
                // Only the first body to enter fires; later bodies only raise the count.
                if (_bystanders == 1)
                {
                    if (!_oneTime) 
                    {
                        Activate(true);
                        if (_activeVFX) 
                        {
                            _sfx.PlayActivatedEvent();
                        }
                    }
                    else
                    {
                        // A one-time sensor fires once, then stays silent until ResetElement
                        // clears _used.
                        if (_oneTime && !_used)
                        {
                            Activate(true);
                            if (_activeVFX) 
                            {
                                _sfx.PlayActivatedEvent();
                            }
                            _used = true;
                        }
                    }                                        
                }
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (((1 << other.gameObject.layer) & _activationMask) != 0)
            {
                // An exit with no matching enter (a body already on the sensor when it was
                // reset) is not counted.
                if (_bystanders == 0) { return; }
                _bystanders--;
                // Runs when the last counted body leaves.
                if (_bystanders == 0)
                {
                    Deactivate();
                }
            }
        }
    }
}
