using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// A barrier that kills through its trigger collider while on. The collider is disabled while
    /// the barrier is off.
    /// </summary>
    [RequireComponent(typeof(LightningBarrierVisualEffects))]
    [RequireComponent(typeof(LightningBarrierSoundEffects))]
    [RequireComponent(typeof(Collider2D))]
    public class LightningBarrier : ActiveElement
    {
        #region Private variables
        //Attributes
        private Collider2D _deathCollider;

        [SerializeField]
        private LayerMask _collisionMask;

        //Effects
        private LightningBarrierVisualEffects _vfx;
        private LightningBarrierSoundEffects _sfx;
        #endregion

        #region Protected methods
        /// <summary>
        ///     The initialization of the object that will be performed when it has been created.
        /// </summary>
        protected override void Initialization()
        {
            //Call to parent method
            base.Initialization();

            //Get components
            _deathCollider = GetComponent<Collider2D>();

            //Gets effects
            _vfx = GetComponent<LightningBarrierVisualEffects>();
            _sfx = GetComponent<LightningBarrierSoundEffects>();
        }

        /// <summary>
        ///     The late initialization of the object that will be performed when every object has already been created.
        /// </summary>
        protected override void LateInitialization()
        {
            //Call to parent method to reset active element
            base.LateInitialization();

            //Lighting barrier effects
            _vfx.LateInitialization();

            //Animations and FMOD events
            if (Active)
                SwitchOn();
            else
                SwitchOff();
        }

        /// <summary>
        ///     The swich method called when a switch triggers the element.
        /// </summary>
        protected override void Switch()
        {
            // The base call flips Active first, so the branch below acts on the new state.
            base.Switch();

            //Corresponding fucntion
            if (Active)
                SwitchOn();
            else
                SwitchOff();
        }
        #endregion

        #region Public methods
        #region Switch methods
        /// <summary>
        /// Both overloads ignore the activator, so every switch source toggles the barrier in the
        /// same way.
        /// </summary>
        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        /// <summary>
        ///     When the barrier is switch on.
        /// </summary>
        private void SwitchOn()
        {
            //Visual effects
            _vfx.ActivateEffects();

            //Enable collider
            _deathCollider.enabled = true;

            //FMOD events
            _sfx.PlayLightningStaticEvent();
        }

        /// <summary>
        ///     When the barrier is switch off.
        /// </summary>
        private void SwitchOff()
        {
            //Visual effects
            _vfx.DeactivateEffects();

            //Disable collider
            _deathCollider.enabled = false;

            //FMOD events
            _sfx.StopLightningStaticEvent();
        }
        #endregion
        #endregion

        #region Private methods
        #region Monobehaviour methods
        /// <summary>
        /// Only the visuals are reapplied here. The collider and sound keep the state they had
        /// before the object was disabled.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            //Enable visual effects
            if (Active)
                _vfx.ActivateEffects();
            else
                _vfx.DeactivateEffects();
        }
        #endregion

        #region Collision detection methods
        /// <summary>
        ///     Plays the collision effects when a living character enters the trigger.
        /// </summary>
        /// <param name="other">The collider entering the trigger.</param>
        private void OnTriggerEnter2D(Collider2D other)
        {
            // The collision effects play only for characters on the mask layers that are not
            // already dead, so a body falling through gives no repeat effects.
            if (((1 << other.gameObject.layer) & _collisionMask) != 0)
                if (other.TryGetComponent(out Character character))
                    if (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                    {
                        //Visual
                        _vfx.PlayCollisionEffects();

                        //Character audio effect
                        _sfx.PlayLightningDisintegrateEvent();
                    }
        }
        #endregion
        #endregion
    }
}
