using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia {
    /// <summary>
    /// The class <c>LightMachinery</c> represents the light machinery.
    /// <para><b>Note:</b> It requires the component <c>LightMachineryVisualEffects</c>.</para>
    /// </summary>
    [RequireComponent(typeof(LightMachineryVisualEffects))]
    public class LightMachinery : LightContainerElement {
        #region Attributes
        private LightMachineryVisualEffects _machineryVFX;
        private Coroutine _currentLightdriveCoroutine;
        private bool _previousActiveStatus;
        
        private const int _INJECTION_CALL = 0;
        private const int _ABSORPTION_CALL = 1;

        private List<ActiveElementCall> _postponedElementCalls;

        [Tooltip("After deactivated visual effect (when there is no light and door is open), how long the machine will leave alive without contact with any container.")]
        [SerializeField] private float _timeDeactivationOnWeakLight = 0.5f;

        private int _lastFrameSwitch; //solution for the previous frame absortion/injection
        #endregion //<- end of the "Attributes" region.

        #region Methods
        #region Override Monobehaviour
        protected override void Initialization() {
            base.Initialization();
            _machineryVFX = GetComponent<LightMachineryVisualEffects>();
            _machineryVFX.SetMaxBulletCount(_maxBulletsCount);

            _postponedElementCalls = new List<ActiveElementCall>();
        }

        protected override void LateInitialization() {
            base.LateInitialization();
            _machineryVFX.InstantActivation(Bullets.Count);
            _previousActiveStatus = Active;

            _lastFrameSwitch = -1;
        }

        private void Update() {
            if (_postponedElementCalls.Count > 0) {
                for (int i = 0; i < _postponedElementCalls.Count; i++) {
                    if (_postponedElementCalls[i].AttachedElement.IsCooldownFinished) {
                        _postponedElementCalls[i].AttachedElement.Switch(this);

                        if (_postponedElementCalls[i].Type == _ABSORPTION_CALL) {
                            _postponedElementCalls[i].AttachedElement.IsAbsorptionCompleted();
                        } else if (_postponedElementCalls[i].Type == _INJECTION_CALL) {
                            _postponedElementCalls[i].AttachedElement.IsInjectionCompleted();
                        }

                        _postponedElementCalls.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        protected override void Switch() {
            _previousActiveStatus = Active;
            // The machine is active only when it is full, e.g. 3 of 3 bullets. Any lower count
            // leaves it inactive.
            Active = Bullets.Count == _maxBulletsCount;
            AvailableLightdriveActions.Set(_maxBulletsCount, Bullets.Count);
            
            // The collider at the last filled slot is used, with the index clamped to [0, max-1],
            // so 0 bullets uses slot 0. The collider is enabled only while the machine is active.
            if (_donutManager.GetDonutParticleCollider(Mathf.Clamp(Bullets.Count - 1, 0, _maxBulletsCount - 1)) != null) {
                _donutManager.GetDonutParticleCollider(Mathf.Clamp(Bullets.Count - 1, 0, _maxBulletsCount - 1)).enabled = Active;
            }

            // Count-driven activation and deactivation effects play only when no drive gun
            // transition is running; the gun path starts its own effects in StartLightdrive.
            if (_currentLightdriveCoroutine == null && _previousActiveStatus && !Active) {//deactivation when there's no more bullets
                _machineryVFX.StartDeactivation(_timeDeactivationOnWeakLight, Bullets.Count, false);
            } else if (_currentLightdriveCoroutine == null && !_previousActiveStatus && Active) { //activation when there's a bullet inside
                _machineryVFX.StartActivation(_timeDeactivationOnWeakLight, Bullets.Count, false);
            }

            // The layer reflects which drive actions are still possible: absorb only means full,
            // release only means empty, and anything else is the mixed layer.
            if (AvailableLightdriveActions.Absorb && !AvailableLightdriveActions.Release) {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER_FULL;
            } else if (!AvailableLightdriveActions.Absorb && AvailableLightdriveActions.Release) {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER_EMPTY;
            } else {
                gameObject.layer = GameLayersAndTags.L_LIGHT_CONTAINER;
            }
        }
        #endregion //<- end of the "Override Monobehaviour" region.

        #region Public Methods
        /// <summary>
        /// Starts the absorption or the release of light with a drive gun.
        /// </summary>
        /// <param name="driveGun">The drive gun that is being interacted with.</param>
        public override void StartLightdrive(DriveGunEquipment driveGun) {
            // The coroutine handle marks the transition as in progress until _lightdriveTime has
            // passed, and IsInActivation relies on it.
            _currentLightdriveCoroutine = StartCoroutine(LightdriveCoroutine(driveGun));
            
            if (driveGun.GunMode.CurrentState == DriveGunStatus.GunModes.Release) {
                // The effects are previewed with the count the machine will have after the action:
                // one more on release, one fewer on absorb.
                _machineryVFX.StartActivation(_lightdriveTime, Bullets.Count + 1, true);
                foreach (ActiveElement element in AttachedElements) {
                    element.StartInjection(_lightdriveTime);
                }
            } else if (driveGun.GunMode.CurrentState == DriveGunStatus.GunModes.Absorb) {
                _machineryVFX.StartDeactivation(_lightdriveTime, Bullets.Count - 1, true);
                foreach (ActiveElement element in AttachedElements) {
                    element.StartAbsorption(_lightdriveTime);
                }
            }
        }

        /// <summary>
        /// Stops the release or absorption of light with a drive gun (if interrupted).
        /// </summary>
        /// <param name="driveGun">The drive gun that is being interacted with.</param>
        public override void StopLightdrive(DriveGunEquipment driveGun) {
            // StopLightdrive assumes a transition is running. A null handle here would make
            // StopCoroutine fail.
            StopCoroutine(_currentLightdriveCoroutine);
            _currentLightdriveCoroutine = null;

            if (driveGun.GunMode.CurrentState == DriveGunStatus.GunModes.Release) {
                _machineryVFX.StopActivation(_lightdriveTime, Bullets.Count);
                
                foreach (ActiveElement element in AttachedElements) {
                    element.IsInjectionInterrupted();
                }
            } else if (driveGun.GunMode.CurrentState == DriveGunStatus.GunModes.Absorb) {
                _machineryVFX.StopDeactivation(_lightdriveTime, Bullets.Count);
                
                foreach (ActiveElement element in AttachedElements) {
                    element.IsAbsorptionInterrupted();
                }
            }
        }

        /// <summary>
        /// Tries to remove a light bullet from this light container. If the lightdrive action is available and there is a light bullet inside it.
        /// </summary>
        /// <returns>The light bullet removed (if a light bullet could not be removed, returns <c>null</c>).</returns>
        public override LightBullet TryRemoveLightBullet() {
            bool previousActive = Active;

            try {
                LightBullet bullet = base.TryRemoveLightBullet();

                // Attached elements are signalled when the active state flips, and again for any
                // later change within that same frame, so that a remove and an add in one frame
                // both reach the elements.
                if (previousActive != Active || _lastFrameSwitch == Time.frameCount) {
                    _lastFrameSwitch = Time.frameCount;
                    foreach (ActiveElement element in AttachedElements) {
                        if (element.IsCooldownFinished) {
                            element.Switch(this);
                            element.IsAbsorptionCompleted();
                        } else {
                            // Elements still cooling down are queued; Update replays the call
                            // later.
                            AddPostponedCall(element, _ABSORPTION_CALL);
                        }
                    }
                }

                return bullet;
            } catch (UnityException e) {
                throw e;
            }
        }

        /// <summary>
        /// Tries to remove a certain light bullet from this light container. If the lightdrive action is available and this light container is holding the light bullet passed as parameter.
        /// </summary>
        /// <param name="bullet">The light bullet to be removed.</param>
        /// <returns><c>true</c> if the light bullet is removed from this light container, <c>false</c> otherwise.</returns>
        public override bool TryRemoveLightBullet(LightBullet bullet) {
            bool previousActive = Active;
            
            if (base.TryRemoveLightBullet(bullet)) {
                if (previousActive != Active || _lastFrameSwitch == Time.frameCount) {
                    _lastFrameSwitch = Time.frameCount;
                    foreach (ActiveElement element in AttachedElements) {
                        if (element.IsCooldownFinished) {
                            element.Switch(this);
                            element.IsAbsorptionCompleted();
                        } else {
                            AddPostponedCall(element, _ABSORPTION_CALL);
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries to add a given light bullet to this light container. Returns <c>true</c> if the light bullet is stored by this container.
        /// </summary>
        /// <param name="bullet">The bullet to be added to this light container.</param>
        /// <returns><c>true</c> if the light bullet is added to this container, <c>false</c> otherwise.</returns>
        public override bool TryAddLightBullet(LightBullet bullet) {
            bool previousActive = Active;

            if (base.TryAddLightBullet(bullet)) {
                // Mirrors the removal path but sends injection completion.
                if (previousActive != Active || _lastFrameSwitch == Time.frameCount) {
                    _lastFrameSwitch = Time.frameCount;
                    foreach (ActiveElement element in AttachedElements) {
                        if (element.IsCooldownFinished) {
                            element.Switch(this);
                            element.IsInjectionCompleted();
                        } else {
                            AddPostponedCall(element, _INJECTION_CALL);
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the light machinery is in activation.
        /// </summary>
        /// <returns><c>true</c> if the light machinery is in activation, <c>false</c> otherwise.</returns>
        public bool IsInActivation() {
            return _currentLightdriveCoroutine != null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adds (to the postponed calls queue) the call in the case where an attached element is cooling down (to wait the cooldown be done).
        /// </summary>
        /// <param name="activeElement">The attached element.</param>
        /// <param name="type">The type of call (designed for an attached element).</param>
        private void AddPostponedCall(ActiveElement activeElement, int type) {
            // A second call for an element that is already queued cancels the pending one instead
            // of adding another, so two opposite switches during one cooldown cancel out.
            int i; bool existingElement = false;
            for (i = 0; i < _postponedElementCalls.Count && !existingElement; i++) {
                if (_postponedElementCalls[i].AttachedElement.Equals(activeElement)) {
                    existingElement = true;
                }
            }
            // The loop advances once more after a match, so stepping back lands on the matched
            // entry.
            i--;

            if (existingElement) {
                _postponedElementCalls.RemoveAt(i);
                return;
            }

            ActiveElementCall activeElementCall;
            activeElementCall.AttachedElement = activeElement;
            activeElementCall.Type = type;

            _postponedElementCalls.Add(activeElementCall);
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// Coroutine that controls the light release/absorption.
        /// </summary>
        /// <param name="driveGun">Drive gun interacting.</param>
        private IEnumerator LightdriveCoroutine(DriveGunEquipment driveGun) {
            float transitionTime = _lightdriveTime;
            // Waits _lightdriveTime in real frame time, then clears the handle so that
            // count-driven effects in Switch run again.
            while (transitionTime > 0) {
                transitionTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            
            _currentLightdriveCoroutine = null;

            yield return null;
        }
        #endregion //<- end of the "Coroutines" region.

        #region Gizmos
        private void OnDrawGizmos() {
            Gizmos.color = Color.gray;
            foreach (ActiveElement element in AttachedElements) {
                // A missing attached element is drawn as a cross at the machine.
                if (element == null) {
                    Gizmos.DrawLine(transform.position + new Vector3(-2, 2, 0), transform.position + new Vector3(2, -2, 0));
                    Gizmos.DrawLine(transform.position + new Vector3(-2, -2, 0), transform.position + new Vector3(2, 2, 0));
                    continue;
                }
                Gizmos.DrawLine(transform.position, element.transform.position);
            }
        }
        #endregion //<- end of the "Gizmos" region.
        #endregion //<- end of the "Methods" region.

        #region Structs
        private struct ActiveElementCall {
            public ActiveElement AttachedElement;
            public int Type;
        }
        #endregion //<- end of the "Structs" region.
    }
}
