/*
 * Turns on this object's Collider2D, after an optional delay, at up to five opt-in moments: Start,
 * each OnEnable, a LoadGame event whose PathScene is empty (OnLoadLevel) or matches this object's
 * scene name (OnLoadScene), and a StartGame event with an empty PathScene. Listening runs from
 * Awake to OnDestroy, so events still arrive while the component is disabled. Every path shares
 * one coroutine handle. Start and OnEnable restart a pending delay, while the event handlers act
 * only when no delay is pending. Nothing here ever turns the collider off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class EnableColliderWithDelay : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.StartGame>
    {
        /// <summary>
        /// A _delay of 0 skips the wait, so the collider turns on in the same frame the coroutine
        /// starts.
        /// </summary>
        [SerializeField][Min(0)]float _delay = 2f;
        [SerializeField] bool OnStart, OnEnableObject, OnLoadScene, OnLoadLevel, OnStartGameEvent;
        Coroutine _enableCoroutine;

        private void Awake() {
            this.MMEventStartListening<GameEvents.LoadGame>();
            this.MMEventStartListening<GameEvents.StartGame>();
        }
        private void OnDestroy() {
            this.MMEventStopListening<GameEvents.LoadGame>();
            this.MMEventStopListening<GameEvents.StartGame>();
        }
        private void OnEnable()
        {
            if(OnEnableObject)
            {
                if (_enableCoroutine != null) StopCoroutine(_enableCoroutine);
                _enableCoroutine = StartCoroutine(EnableCollider());   
            }
                
        }
        private void Start()
        {
            // The delayed enable runs at Start only when OnStart is on.
            if (OnStart)
            {
                if (_enableCoroutine != null) StopCoroutine(_enableCoroutine);
                _enableCoroutine = StartCoroutine(EnableCollider());
            }
             
        }

        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if ((OnLoadLevel && eventType.PathScene.Equals("")) ||
               (OnLoadScene && eventType.PathScene.Equals(gameObject.scene.name)))
            {
                // A delay that is already pending keeps running rather than restarting, so
                // repeated events don't push the enable later.
                if (_enableCoroutine == null)
                {
                    if (gameObject.activeInHierarchy)
                    {
                        if (_enableCoroutine != null) StopCoroutine(_enableCoroutine);
                        _enableCoroutine = StartCoroutine(EnableCollider());
                    }
                    else
                    {
                        // Coroutines can't start on an inactive object, so the collider is enabled
                        // at once, with no delay.
                        GetComponent<Collider2D>().enabled = true;
                    }
                        
                }
            }
        }

        public void OnMMEvent(GameEvents.StartGame eventType)
        {
            if (OnStartGameEvent && eventType.PathScene.Equals("") && _enableCoroutine == null)
            {
                if (gameObject.activeInHierarchy)
                {
                    if (_enableCoroutine != null) StopCoroutine(_enableCoroutine);
                    _enableCoroutine = StartCoroutine(EnableCollider());
                }
                else
                {
                    GetComponent<Collider2D>().enabled = true;
                }
               
                
            }
        }
        private IEnumerator EnableCollider()
        {
            if(_delay>0) yield return new WaitForSeconds(_delay);
            GetComponent<Collider2D>().enabled = true;
            // Clearing the handle lets a later event start a new delay.
            _enableCoroutine = null;
        }
    }
}
