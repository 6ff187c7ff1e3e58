/*
 * Runs a hard-landing cutscene for the player. Entering the trigger stores the player's Character
 * and animation controller, then Switch flips Active. Going active disables the trigger and starts
 * a coroutine. It overrides the fall animation, waits for a given animation state, scripts the
 * landing and get-up with sound and vibration, then returns control. Loading a save resets the
 * element, restores Active from the save and keeps the collider off when active.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;


namespace SelveRa.EvbeLia
{
    public class LV4BCutscene1 : ActiveElement
    {
        [SerializeField] 
        private Spine.Unity.AnimationReferenceAsset _hardLandingFall;
        
        [SerializeField] 
        private Spine.Unity.AnimationReferenceAsset _landingGetUp;
        
        [FMODUnity.EventRef]
        public string _audioEvent = "";
        
        private AnimationStructs.AnimationRequest _HardLandingAnimationRequest = 
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LandingHard, false, 0,1,0.2f,1, false, false);
        
        private AnimationStructs.AnimationRequest _HardLandingGetUpAnimationRequest = 
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.LandingHardGetUp, false, 0,1,0.2f,1, true, false);
        
        private AnimationStructs.AnimationRequest _emptyAnimationRequest = 
            new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty, false, 0,1,0.2f,1, true, false);
        
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        
        private Character _seven;
        private MainCharacterAnimationControllerV2 _animationController;
        private Collider2D _collider;
        
        protected override void Initialization()
        {
            base.Initialization();
            _collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Sets Active false only on the first call after a reset; _initialized stops later calls
        /// from overwriting a state already restored.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                Active = false;
                _initialized = true;  
            }
        }

        protected override void ResetElement()
        {
            _initialized = false;
        }


        /// <summary>
        /// Both activator overloads go to the parameterless Switch. The coroutine it may start
        /// reads _seven and _animationController, which only OnTriggerEnter2D assigns.
        /// </summary>
        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }
        
        
        public override void Switch(ActiveElement activator)
        {
            Switch();
        }

        /// <summary>
        /// Going active also disables the trigger, so the player cannot fire the cutscene again.
        /// Going inactive only clears the flag and leaves the collider as it is.
        /// </summary>
        protected override void Switch()
        {
            if (!Active)
            {
                Active = true;
                _collider.enabled = false;
                StartCoroutine(HardLandingCoroutine());
            }
            else Active = false;
        }
        
        private IEnumerator HardLandingCoroutine()
        {
            UIEvents.CutsceneStart.Trigger();
            FMOD.Studio.EventInstance _audioInstance = RuntimeManager.CreateInstance(_audioEvent);
            _audioInstance.set3DAttributes(RuntimeUtils.To3DAttributes(_seven.transform.position));
            _animationController.OverrideAnimation(CharacterStatus.CharacterAnimationStates.FallIdle, _hardLandingFall); 
            
            // Polls at the end of each frame until the character's current animation dictionary
            // holds key 1. Only then does it switch to Script mode and queue the landing.
            while (true)
            {
                if (_seven.CurrentAnimationDictionary.ContainsKey(1))
                {
                    break;
                }
                yield return _waitForEndOfFrame;
            }
            
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // Clearing slot 2 first leaves the landing request as the only one queued there.
            _seven.NextAnimationDictionary[2].Clear();
            _seven.NextAnimationDictionary[2].Add(_HardLandingAnimationRequest);
            _audioInstance.start();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.HighGrossImpact,
                InputStatus.VibrationPriority.Cutscene, 1);
            
            yield return new WaitForSeconds(2); 
            _seven.NextAnimationDictionary[2].Clear();
            _seven.NextAnimationDictionary[2].Add(_HardLandingGetUpAnimationRequest);
            _seven.NextAnimationDictionary[2].Add(_emptyAnimationRequest);
            // Waits the get-up clip's length minus 0.1 seconds, e.g. 1.4 seconds for a 1.5-second
            // clip, so Normal mode returns just before the clip ends.
            yield return new WaitForSeconds(_landingGetUp.Animation.Duration-0.1f);
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            _animationController.ResetOverrideAnimations();
            // The sound instance is created per run and released here, after it has been started.
            _audioInstance.release();
            UIEvents.CutsceneEnd.Trigger();
            yield return null;
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(GameLayersAndTags.T_PLAYER))
            {
                _seven = other.GetComponent<Character>();
                _animationController = other.GetComponent<MainCharacterAnimationControllerV2>();
                Switch();
            }
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "" )
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            
            // ResetElement clears _initialized, so LateInitialization forces Active false and the
            // collider on; a saved entry for ElementID then overrides both.
            ResetElement();
            LateInitialization();
            _collider.enabled = !Active;
            
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out bool active))
            {
                Active = active;
                _collider.enabled = !Active;
            }
        }
    }
}
