/*
 * Plays a one-time cutscene that opens a sealed barrier and then switches an outer barrier. The
 * first Switch starts a sound and fades the normal lights out and the alert lights in, which then
 * pulse. It swaps the static camera video for one of two opening videos and waits for the sealed
 * barrier's opening animation. Afterwards it brings the normal lights back in the after-open
 * color, restores the static video, switches _barrier and ends the cutscene. LateInitialization
 * sets the pre-open state once per reset, and a load event resets the element and restores Active
 * from the save.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Video;

namespace SelveRa.EvbeLia
{
    public class LV4DCutsceneActivator1 : ActiveElement
    {
        [Header("Lights")]
        [SerializeField] private List<Light2D> _alertLights = new List<Light2D>();
        [SerializeField] private List<Light2D> _normalLights = new List<Light2D>();
        [Header("Out barrier")]
        [SerializeField] private Barrier _barrier;
        [Header("Sealed Barrier")]
        [SerializeField] private LV4DCutsceneSealedBarrier _sealedBarrier;
        [SerializeField] private Color _alertColor;
        [SerializeField] private Color _preOpenColor;
        [SerializeField] private Color _afterOpenColor;
        [FMODUnity.EventRef]
        public string _soundEvent = "";
        [Header("Video Camera")]
        [SerializeField] private VideoPlayer _staticVideo;
        [SerializeField] private VideoPlayer _openingVideo1;
        [SerializeField] private VideoPlayer _openingVideo2;
        
        /// <summary>
        /// Created in LateInitialization, started when the coroutine begins, and stopped with a
        /// fade-out just before the cutscene ends.
        /// </summary>
        private FMOD.Studio.EventInstance _soundEventInstance;
        
        protected override void LateInitialization()
        {
            // The flag keeps repeated calls from reapplying defaults or creating another sound
            // instance; ResetElement clears it so a load runs this setup again.
            if (!_initialized)
            {
                Active = false;
                _staticVideo.enabled = true;
                _staticVideo.gameObject.SetActive(true);
                _openingVideo1.enabled = false;
                _openingVideo1.gameObject.SetActive(false);
                _openingVideo2.enabled = false;
                _openingVideo2.gameObject.SetActive(false);
                foreach (var normalLight in _normalLights)
                {
                    normalLight.color = _preOpenColor;
                    normalLight.enabled = true;
                }
                foreach (var alertLight in _alertLights)
                {
                    alertLight.enabled = false;
                }

                // Each reset followed by this method creates a fresh instance from _soundEvent.
                _soundEventInstance = FMODUnity.RuntimeManager.CreateInstance(_soundEvent);
                _initialized = true;
            }
        }

        protected override void ResetElement() => _initialized = false;

        public override void Switch(InteractiveElement activator)
        {
            Switch();
        }

        protected override void Switch()
        {
            // The Active guard lets the cutscene start only once, until a load sets Active back to
            // false.
            if (!Active)
            {
                Active = true;
                UIEvents.CutsceneStart.Trigger();
                StartCoroutine(OpenBarrierCoroutine());
            }
        }

        private IEnumerator OpenBarrierCoroutine()
        {
            _soundEventInstance.start();
            foreach (var light in _normalLights)
            {
                // Each loop iteration captures its own light, so every tween and its OnComplete
                // act on that light only.
                DOTween.To(() => light.intensity, x => light.intensity = x, 0, .5f).OnComplete(() => light.enabled = false);
            }
            foreach (var light in _alertLights)
            {
                light.enabled = true;
                light.intensity = 0;
                light.color = _alertColor;
                DOTween.To(() => light.intensity, x => light.intensity = x, 1, .5f);
            }
            // The 2 s wait outlasts the 0.5 s fades, so the pulse starts from full intensity.
            yield return new WaitForSeconds(2f);
            foreach (var light in _alertLights)
            {
                // A loop count of -1 with Yoyo swings each alert light between 1 and 0.4 every 0.3
                // s for as long as the tween is alive.
                DOTween.To(() => light.intensity, x => light.intensity = x, .4f, .3f).SetLoops(-1, LoopType.Yoyo);
            }
            
            // This is checked before TryOpenBarrier. Video 2 plays when the barrier is already
            // partly open (the second opening), and video 1 plays for the first opening.
            if (_sealedBarrier.IsPartiallyOpened())
            {
                _openingVideo2.enabled = true;
                _openingVideo2.gameObject.SetActive(true);
                _openingVideo2.Play();
            }
            else
            {
                _openingVideo1.enabled = true;
                _openingVideo1.gameObject.SetActive(true);
                _openingVideo1.Play();
            }

            _staticVideo.enabled = false;
            _staticVideo.gameObject.SetActive(false);
            
            yield return new WaitForSeconds(1f);

            // TryOpenBarrier advances the barrier one stage and returns that clip's length. For
            // example, a 3 s clip gives a 5 s wait here, then 3 s more on the next line.
            yield return new WaitForSeconds(_sealedBarrier.TryOpenBarrier() + 2f);
            yield return new WaitForSeconds(3f);
            
            foreach (var light in _alertLights)
            {
                DOTween.To(() => light.intensity, x => light.intensity = x, 0, .5f).OnComplete(() => light.enabled = false);
            }
            foreach (var light in _normalLights)
            {
                light.enabled = true;
                light.intensity = 0;
                light.color = _afterOpenColor;
                DOTween.To(() => light.intensity, x => light.intensity = x, 1, .5f);
            }

            yield return new WaitForSeconds(1f);
            
            _openingVideo1.enabled = false;
            _openingVideo1.gameObject.SetActive(false);
            _openingVideo2.enabled = false;
            _openingVideo2.gameObject.SetActive(false);
            _staticVideo.enabled = true;
            _staticVideo.gameObject.SetActive(true);
            
            // The outer barrier is switched only after the lights and videos are back in their
            // resting state.
            _barrier.Switch(this);

            _soundEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // Pairs with the CutsceneStart triggered in Switch.
            UIEvents.CutsceneEnd.Trigger();

            yield return null;
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        { 
            // An empty PathScene applies the load to every scene. Otherwise only the object in the
            // matching scene reacts.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) return;
            }
            // Resetting and re-running initialization puts the pre-open defaults back, including
            // Active = false, before the saved value is read.
            ResetElement();
            LateInitialization();
            // With no saved entry for ElementID, Active stays false.
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out var saveParam))
            {
                Active = saveParam;
            }

            // Lights are recolored after the restore. A saved Active of true shows the after-open
            // color, and false shows the pre-open color.
            foreach (var light in _normalLights)
            {
                light.color = Active ? _afterOpenColor : _preOpenColor;
            }
        }
    }
}
