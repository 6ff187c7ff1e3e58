/*
 * Tracks dark-light agents and nodes inside this object's circle trigger and turns the nearest
 * one's distance into feedback. The trigger callbacks keep a dictionary keyed by ID. They start
 * the distance coroutine when the first entry appears, and stop it and send neutral values when
 * the last one leaves. While running, the coroutine finds the nearest tracked transform, capped at
 * the collider radius, and reports it through NearDarkLightEvent, sound distortion and, for
 * playable or controlled characters, controller vibration. Update enables the trigger only for
 * such characters in Normal mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightDistanceController : MonoBehaviour
    {
        /// <summary>
        /// Keyed by DarkAgentID or node ID, so a second enter with the same ID is ignored and one
        /// exit removes it.
        /// </summary>
        private Dictionary<string, Transform> _nearNodesDictionary = new Dictionary<string, Transform>();
        private Dictionary<string, Transform> _supportNodesDictionary = new Dictionary<string, Transform>();

        private Character _character;
        
        private DarkLightAgentV2 _supportAgent;
        private DarkLightNodeV2 _supportNode;
        
        /// <summary>
        /// Its radius is the reporting range: a distance equal to the radius means nothing is near.
        /// </summary>
        private CircleCollider2D _collider;
        private float _currentMinDistance;

        private Coroutine _darkLightDistanceCoroutine;

        private void Awake()
        {
            _collider = GetComponent<CircleCollider2D>();
            _character = GetComponentInParent<Character>();
        }
        
        private void Update()
        {
            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Normal)
                {
                    if (_collider.enabled) return;
                    _collider.enabled = true;
                    return;
                }
            }
            
            if(_collider.enabled) _collider.enabled = false;
        }

        /// <summary>
        /// Stops the coroutine and forgets all tracked nodes. Because the handle is nulled, the
        /// next enter starts a fresh coroutine.
        /// </summary>
        public void Reset()
        {
            if (_darkLightDistanceCoroutine is not null)
            {
                StopCoroutine(_darkLightDistanceCoroutine);
                _darkLightDistanceCoroutine = null;
            }
            _nearNodesDictionary.Clear();
        }
        
        private IEnumerator DarkLightDistanceCoroutine()
        {
            WaitForEndOfFrame w = new WaitForEndOfFrame();
            
            while (true)
            {
                // Starting from the radius means an empty pass, or one with nodes only outside the
                // radius, reports nothing near.
                _currentMinDistance = _collider.radius;
                // Iterates a copy because the yields inside the loop let trigger callbacks add or
                // remove entries, which would break enumeration of the live dictionary.
                _supportNodesDictionary = new Dictionary<string, Transform>(_nearNodesDictionary);
                foreach (var nodeTransform in _supportNodesDictionary.Values)
                {
                    // Destroyed transforms compare equal to null in Unity and are skipped.
                    if (nodeTransform == null) continue;
                    if (Vector2.Distance(nodeTransform.position, transform.position) < _currentMinDistance)
                    {
                        _currentMinDistance = Vector2.Distance(nodeTransform.position, transform.position);
                    }
                    // Yields after each node, so one pass over three nodes spans four end-of-frame
                    // waits.
                    yield return w;
                }

                GameEvents.NearDarkLightEvent.Trigger(_collider.radius, _currentMinDistance);
                // Distortion grows as the nearest node closes in: radius 4 and nearest distance 1
                // give 1 − 1/4 = 0.75.
                SoundManager.Instance.SetDarkLightDistortion(1f - _currentMinDistance / _collider.radius);
                
                if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                    _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    // A closeness of 0.5 or less vibrates at Low priority and more than that at
                    // Mid. Strength is closeness times sine and cosine terms with a 720-second
                    // period.
                    if (1f - _currentMinDistance / _collider.radius <= 0.5f)
                    {
                        InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(
                            (1f - _currentMinDistance / _collider.radius) * Mathf.Sin(Time.time * Mathf.PI / 360),
                            (1f - _currentMinDistance / _collider.radius) * Mathf.Cos(Time.time * Mathf.PI / 360),
                            InputStatus.VibrationPriority.Low);
                    } 
                    else if (1f - _currentMinDistance / _collider.radius > 0.5f)
                    {
                        InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(
                            (1f - _currentMinDistance / _collider.radius) * Mathf.Sin(Time.time * Mathf.PI / 360),
                            (1f - _currentMinDistance / _collider.radius) * Mathf.Cos(Time.time * Mathf.PI / 360),
                            InputStatus.VibrationPriority.Mid);
                    }
                }
                
                yield return w;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // An object carrying both components is tracked only as an agent.
            if (other.TryGetComponent(out _supportAgent))
            {
                if (!_nearNodesDictionary.ContainsKey(_supportAgent.DarkAgentID))
                    _nearNodesDictionary.Add(_supportAgent.DarkAgentID, _supportAgent.transform);
            }

            else if (other.TryGetComponent(out _supportNode))
            {
                if (!_nearNodesDictionary.ContainsKey(_supportNode.ID))
                    _nearNodesDictionary.Add(_supportNode.ID, _supportNode.transform);
            }

            // Starts the coroutine only when none is running and something is tracked.
            if (_darkLightDistanceCoroutine == null && _nearNodesDictionary.Count > 0)
                _darkLightDistanceCoroutine = StartCoroutine(DarkLightDistanceCoroutine());
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.TryGetComponent(out _supportAgent))
            {
                if (_nearNodesDictionary.ContainsKey(_supportAgent.DarkAgentID))
                    _nearNodesDictionary.Remove(_supportAgent.DarkAgentID);
            }

            else if (other.TryGetComponent(out _supportNode))
            {
                if (_nearNodesDictionary.ContainsKey(_supportNode.ID))
                    _nearNodesDictionary.Remove(_supportNode.ID);
            }

            if (_nearNodesDictionary.Count == 0)
            {
                if (_darkLightDistanceCoroutine is not null)
                {
                    StopCoroutine(_darkLightDistanceCoroutine);
                    _darkLightDistanceCoroutine = null;
                }

                // Sends the radius as the distance, the same nothing-near value a running pass
                // reports.
                GameEvents.NearDarkLightEvent.Trigger(_collider.radius, _collider.radius);
                SoundManager.Instance.SetDarkLightDistortion(0);
                
                if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                    _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
                {
                    InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
                }
            }
        }

        private void OnDestroy()
        {
            // Leaves the event, sound distortion and vibration in their neutral state when this
            // controller is destroyed.
            GameEvents.NearDarkLightEvent.Trigger(_collider.radius, _collider.radius);
            SoundManager.Instance.SetDarkLightDistortion(0);

            if (_character.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                _character.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                // Vibration is reset only when the manager and its FX manager exist.
                if(InputDeviceManager.Instance != null && InputDeviceManager.Instance.DeviceFXManager != null)
                    InputDeviceManager.Instance.DeviceFXManager.ResetVibration();
            }
        }
    }
}
