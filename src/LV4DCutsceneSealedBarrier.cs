/*
 * Drives the sealed barrier's animator through two stages, partial open and then full open, and
 * switches the floor neon animators once it is fully open. TryOpenBarrier advances one stage per
 * call and returns the length of that stage's clip so the caller can wait on it. On a load event
 * for its scene, it clears the animator bools and neons, then rebuilds the stage from the saved
 * activators. Each saved activator whose value is true advances one stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class LV4DCutsceneSealedBarrier : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        [Header("Sealed Barrier")]
        [SerializeField] private Animator _sealedBarrierAnimator;
        [SerializeField] private AnimationClip _partialOpen;
        [SerializeField] private AnimationClip _fullOpen;
        [Header("Connected Activator")]
        [SerializeField] private List<UUID> _activatorsUUID = new List<UUID>();
        [Header("Additional Lights")]
        [SerializeField] private List<Animator> _floorNeons = new List<Animator>();


        public bool IsPartiallyOpened()
        {
            return _sealedBarrierAnimator.GetBool("Partial Open");
        }
        public float TryOpenBarrier()
        {
            // The first call sets Partial Open and reports the partial clip's length.
            if (!_sealedBarrierAnimator.GetBool("Partial Open"))
            {
                _sealedBarrierAnimator.SetBool("Partial Open", true);
                return _partialOpen.averageDuration;
            }
            // Every later call lands here: it sets Full Open and schedules the neons.
            if (_sealedBarrierAnimator.GetBool("Partial Open"))
            {
                _sealedBarrierAnimator.SetBool("Full Open", true);
                // The neons switch one second after the full-open clip ends. For example, a 4 s
                // clip triggers them at 5 s.
                StartCoroutine(ChangeLightsToOpened(_fullOpen.averageDuration + 1f));
                return _fullOpen.averageDuration;
            }

            return 0;
        }

        public IEnumerator ChangeLightsToOpened(float time)
        {
            yield return  new WaitForSeconds(time);
            foreach (var neon in _floorNeons)
            {
                neon.SetBool("Trigger", true);
            }
        }

        private void OnEnable()
        {
            // Listening only while enabled means a disabled barrier ignores load events.
            EventRegister.MMEventStartListening<GameEvents.LoadGame>(this);
        }
        
        private void OnDisable()
        {
            EventRegister.MMEventStopListening<GameEvents.LoadGame>(this);
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            _sealedBarrierAnimator.SetBool("Partial Open", false);
            _sealedBarrierAnimator.SetBool("Full Open", false);
            
            foreach (var neon in _floorNeons)
            {
                neon.SetBool("Trigger", false);
            }
            
            foreach (var uuid in _activatorsUUID)
            {
                if (eventType.GameSave.InteractiveElementsDictionary.TryGetValue(uuid.ID, out var parameter))
                {
                    // The first saved true value sets Partial Open, and any later true value sets
                    // Full Open and lights the neons with no delay. So one true activator restores
                    // a partly open barrier and two restore a fully open one.
                    if (!_sealedBarrierAnimator.GetBool("Partial Open") & parameter == true)
                    {
                        _sealedBarrierAnimator.SetBool("Partial Open", true);
                    }
                    else if (_sealedBarrierAnimator.GetBool("Partial Open") & parameter == true)
                    {
                        _sealedBarrierAnimator.SetBool("Full Open", true);
                        StartCoroutine(ChangeLightsToOpened(0));
                    }
                }
            }
            
            // Fired after the bools are rebuilt from the save.
            _sealedBarrierAnimator.SetTrigger("Reset");
        }
    }
}
