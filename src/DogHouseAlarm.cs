/*
 * Fades a set of 2D lights on or off with the element's Active state, and spins a light transform
 * every frame while active. Initialization records the object's position. LateInitialization then
 * places the rotating light there and sets the lights to match the starting state. Each switch
 * path runs the base switch first and only then reads Active, so the fade follows whatever state
 * the base call leaves.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class DogHouseAlarm : ActiveElement
    {
        
        [SerializeField]
        Vector3 _direction = new Vector3(0,0,1);

        [SerializeField]
        float _speed = 1f;

        [SerializeField]
        private List<Light2D> _lights;

        [SerializeField]
        private Transform _rotatingLight;

        [SerializeField]
        private float _tweenTime;

        /// <summary>
        /// Captured in Initialization and read by LateInitialization to place _rotatingLight, so
        /// Initialization has to run first.
        /// </summary>
        private Vector3 _originalPosition;

        protected override void Initialization()
        {
            base.Initialization();
            
            _originalPosition = transform.position;
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();
            
            _rotatingLight.position = _originalPosition;
            
            ChangeLightStatus();
        }

        public override void Switch(InteractiveElement activator)
        {
            base.Switch();
            
            // Lights fade in on switch-on and out on switch-off.
            ChangeLightStatus();
        }

        public override void Switch(ActiveElement activator)
        {
            base.Switch();
            
            ChangeLightStatus();
        }

        /// <summary>
        /// The switch a load or ActiveOnStart makes lights the alarm as the linked switches do.
        /// </summary>
        protected override void Switch()
        {
            base.Switch();

            ChangeLightStatus();
        }

        void Update()
        {
            if (Active)
            {
                // The turn in degrees scales with frame time. With _speed 1 and _direction
                // (0,0,1), the light turns 100 degrees around Z per second, about 1.7 degrees per
                // frame at 60 fps.
                _rotatingLight.Rotate(_direction * (_speed * Time.deltaTime * 100));
            }
        }


        private void ChangeLightStatus()
        {
            if(Active)
            {
                foreach(Light2D light in _lights)
                {
                    // Each loop pass has its own light variable, so each closure tweens its own
                    // light from its current intensity to 1 over _tweenTime seconds.
                    DOTween.To(() => light.intensity, x => light.intensity = x, 1, _tweenTime);
                }
            }
            else
            {
                foreach (Light2D light in _lights)
                {
                    DOTween.To(() => light.intensity, x => light.intensity = x, 0, _tweenTime);
                }
            }
        }
    }
}
