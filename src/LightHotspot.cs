/*
 * Keeps a light source lit while it holds light bullets and dark once the last one leaves, or when
 * a linked active or interactive element switches it. Each change of light state refreshes the
 * cached cone bounds (grown by 10 units) if the cone has moved, then raises an UpdateAstarGraph
 * event over that area. Adding a bullet also turns on a second collider for a short time, which a
 * coroutine then turns off. Visuals go to the required LightHotspotVisualEffects component, and
 * while enabled the hotspot listens for AlternativeFireExplosion events and, if on screen, raises
 * the graph update again after a delay.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using static SelveRa.EvbeLia.GameEvents;

namespace SelveRa.EvbeLia {
    [RequireComponent(typeof(LightHotspotVisualEffects))]
    public class LightHotspot : LightContainerElement, MMEventListener<AlternativeFireExplosion>
    {
        [SerializeField]
        [Tooltip("The cone collider of the light")]
        Collider2D _lightConeCollider;
        [SerializeField]
        [Tooltip("The temporary circle collider that enable when a light bullet is inserted.")]
        Collider2D _lightTemporaryCollider;
        [SerializeField]
        [Tooltip("The duration of temporary circle collider.")]
        float _temporaryColliderDuration = 0.5f;

        /// <summary>
        /// Set in Initialization, so every method that uses it depends on Initialization having run
        /// first.
        /// </summary>
        LightHotspotVisualEffects _visualEffects = null;
        Coroutine _delayCoroutine = null;
        const float _MIN_DISTANCE_LIGHT_BULLET = 1f;
        Coroutine _temporaryColliderCoroutine = null;
        Coroutine _updateAstarGraphEventCoroutine = null;
        /// <summary>
        /// Cached graph-update area, rebuilt only when the cone's center differs from the cached
        /// center, so a still cone reuses the same bounds.
        /// </summary>
        Bounds _coneColliderBounds;
        /// <summary>
        /// Bounds.Expand grows the size by this amount on each axis, so a size of (4, 2, 0) becomes
        /// (14, 12, 10), or 5 units more on every side.
        /// </summary>
        const float _EXPANSION_BOUNDS_UPDATE_GRAPH = 10f;
        const float _FACTOR_DELAY_ON_UPDATE_GRAPH_ALTERNATIVE_FIRE = 2f;

        protected override void Initialization() {
            base.Initialization();
            _visualEffects = GetComponent<LightHotspotVisualEffects>();
            _visualEffects.Initialization();
            // Bounds are taken only from an enabled cone; otherwise the cached bounds stay at
            // their default until a switch-on path rebuilds them.
            if (_lightConeCollider.enabled) { 
                _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
            }
        }

        protected override void LateInitialization() {
            base.LateInitialization();
            // After base setup the cone collider follows Active, and any leftover timers are
            // stopped so the temporary collider cannot be turned on or off late.
            _lightConeCollider.enabled = Active;
            _visualEffects.LateInitialization(Active);
            if (_temporaryColliderCoroutine != null) {
                StopCoroutine(_temporaryColliderCoroutine);
            }
            if (_updateAstarGraphEventCoroutine != null) {
                StopCoroutine(_updateAstarGraphEventCoroutine);
            }
            _lightTemporaryCollider.enabled = false;
        }
        /// <summary>
        /// Does nothing unless the base accepts the bullet; every accepted bullet raises a graph
        /// update, even when the light was already on.
        /// </summary>
        public override bool TryAddLightBullet(LightBullet bullet) {
            if (base.TryAddLightBullet(bullet)) {
                if (_delayCoroutine != null) {
                    StopCoroutine(_delayCoroutine);
                }
                // Unity cannot start coroutines on an inactive GameObject, so the effect and the
                // timer are started only when it is active in the hierarchy.
                if (gameObject.activeInHierarchy) {
                    _visualEffects.StartInstantOnCoroutine(GetInsertionPoint());
                }
                // The cone is enabled before its bounds are read so the cached area matches the
                // live cone.
                _lightConeCollider.enabled = true;
                if(!_coneColliderBounds.center.Equals(_lightConeCollider.bounds.center)){
                    _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                    _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
                }
                UpdateAstarGraph.Trigger(_coneColliderBounds);
                // When the object is inactive no timer starts, so this collider stays on until a
                // removal path or LateInitialization turns it off.
                _lightTemporaryCollider.enabled = true;
                if (gameObject.activeInHierarchy) {
                    if (_temporaryColliderCoroutine != null) {
                        StopCoroutine(_temporaryColliderCoroutine);
                    }
                    _temporaryColliderCoroutine = StartCoroutine(DisableTemporaryCollider());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The light turns off only when the bullet count reaches zero; bounds are read before the
        /// cone is disabled so they still reflect the live collider.
        /// </summary>
        public override LightBullet TryRemoveLightBullet() {
            LightBullet output = base.TryRemoveLightBullet();
            if (Bullets.Count == 0) {
                if (_delayCoroutine != null) {
                    StopCoroutine(_delayCoroutine);
                }
                _visualEffects.StartInstantOffCoroutine(GetInsertionPoint());
                if (!_coneColliderBounds.center.Equals(_lightConeCollider.bounds.center)) { 
                    _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                    _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
                }
                UpdateAstarGraph.Trigger(_coneColliderBounds);
                _lightConeCollider.enabled = false;
                if (_temporaryColliderCoroutine != null) {
                    StopCoroutine(_temporaryColliderCoroutine);
                }
                _lightTemporaryCollider.enabled = false;
            }
            return output;
        }

        /// <summary>
        /// Same shutdown as the parameterless overload, but it runs only when the base removes this
        /// particular bullet.
        /// </summary>
        public override bool TryRemoveLightBullet(LightBullet bullet) {
            if (base.TryRemoveLightBullet(bullet)) {
                if (Bullets.Count == 0) {
                    if (_delayCoroutine != null) {
                        StopCoroutine(_delayCoroutine);
                    }
                    _visualEffects.StartInstantOffCoroutine(GetInsertionPoint());
                    if (!_coneColliderBounds.center.Equals(_lightConeCollider.bounds.center)) {
                        _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                        _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
                    }
                    UpdateAstarGraph.Trigger(_coneColliderBounds);
                    _lightConeCollider.enabled = false;
                    if (_temporaryColliderCoroutine != null) {
                        StopCoroutine(_temporaryColliderCoroutine);
                    }
                    _lightTemporaryCollider.enabled = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both overloads forward the element's Active flag to Switch(bool).
        /// </summary>
        public override void Switch(ActiveElement activeElement) {
            Switch(activeElement.Active);
        }

        public override void Switch(InteractiveElement interactiveElement) {
            Switch(interactiveElement.Active);
        }

        /// <summary>
        /// Uses the first donut's transform when at least one donut exists, and the hotspot's own
        /// transform when there are none.
        /// </summary>
        public override Transform GetInsertionPoint(bool withLight = true) {
            if (_donutManager.GetNumberDonuts() < 1) {
                return transform;
            }
            return _donutManager.GetDonutAtIndex(0).transform;
        }

        /// <summary>
        /// Acts only when the requested state differs from Active; base.Switch() is called in every
        /// case, including when nothing changed.
        /// </summary>
        public void Switch(bool active) {
            if (active && !Active) {
                AddNewBullet();
                _lightConeCollider.enabled = true;
                if (!_coneColliderBounds.center.Equals(_lightConeCollider.bounds.center)) {
                    _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                    _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
                }
                UpdateAstarGraph.Trigger(_coneColliderBounds);
                _visualEffects.StartInstantOnCoroutine(GetInsertionPoint());
            }
            else if (!active && Active) {
                // The bounds refresh comes after the bullets are removed but before the cone is
                // disabled, so the update covers the area that was lit.
                RemoveAndDestroyAllBullets();
                if (!_coneColliderBounds.center.Equals(_lightConeCollider.bounds.center)) {
                    _coneColliderBounds = new Bounds(_lightConeCollider.bounds.center, _lightConeCollider.bounds.size);
                    _coneColliderBounds.Expand(_EXPANSION_BOUNDS_UPDATE_GRAPH);
                }
                UpdateAstarGraph.Trigger(_coneColliderBounds);
                _visualEffects.StartInstantOffCoroutine(GetInsertionPoint());
                _lightConeCollider.enabled = false;
                if (_temporaryColliderCoroutine != null) {
                    StopCoroutine(_temporaryColliderCoroutine);
                }
                _lightTemporaryCollider.enabled = false;
            }
            base.Switch();
        }

        IEnumerator DisableTemporaryCollider() {
            yield return new WaitForSeconds(_temporaryColliderDuration);
            _lightTemporaryCollider.enabled = false;
        }

        /// <summary>
        /// Reads _coneColliderBounds when the wait ends, not when the coroutine starts, so any
        /// refresh during the delay is included.
        /// </summary>
        IEnumerator UpdateAstarGraphEventCoroutine(float delay) {
            yield return new WaitForSeconds(delay);
            UpdateAstarGraph.Trigger(_coneColliderBounds);
        }

        /// <summary>
        /// Passes the gun's mode state, both insertion points and _lightdriveTime to the visual
        /// effect; StopLightdrive mirrors this for the stop effect.
        /// </summary>
        public override void StartLightdrive(DriveGunEquipment driveGun) {
            _visualEffects.StartVisualEffectCoroutine(driveGun.GunMode.CurrentState, driveGun.GetInsertionPoint(),GetInsertionPoint(), _lightdriveTime);
        }

        public override void StopLightdrive(DriveGunEquipment driveGun) {
            _visualEffects.StopVisualEffectCoroutine(driveGun.GunMode.CurrentState, driveGun.GetInsertionPoint(), GetInsertionPoint(), _lightdriveTime);
        }

        /// <summary>
        /// Checks once per frame until the first bullet is within _MIN_DISTANCE_LIGHT_BULLET of the
        /// insertion point; it needs Bullets to hold at least one element.
        /// </summary>
        IEnumerator DelayVisualEffects() {
            while (Vector3.Distance(GetInsertionPoint().position, Bullets[0].transform.position) > _MIN_DISTANCE_LIGHT_BULLET) { 
                yield return new WaitForEndOfFrame();
            }
            _visualEffects.StartInstantOnCoroutine(GetInsertionPoint());
        }

        /// <summary>
        /// Listens only while enabled, so disabled hotspots ignore explosions.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            this.MMEventStartListening<AlternativeFireExplosion>();
        }
        protected override void OnDisable() {
            base.OnDisable();
            this.MMEventStopListening<AlternativeFireExplosion>();
        }

        /// <summary>
        /// The delay is the effect's returned value times 2: for example, 0.75 gives 1.5 seconds,
        /// and a new explosion replaces any pending update.
        /// </summary>
        public void OnMMEvent(AlternativeFireExplosion eventType) {
            if (IsOnCamera()) {
                float delay = _visualEffects.StartAlternativeFireEffects(eventType.ExplosionOrigin) * _FACTOR_DELAY_ON_UPDATE_GRAPH_ALTERNATIVE_FIRE;
                if (_updateAstarGraphEventCoroutine != null) {
                    StopCoroutine(_updateAstarGraphEventCoroutine);
                }
                _updateAstarGraphEventCoroutine = StartCoroutine(UpdateAstarGraphEventCoroutine(delay));
            }
        }

        /// <summary>
        /// Only the hotspot's position is tested against the 0 to 1 viewport range, inclusive, so a
        /// hotspot whose center is just off screen counts as off camera.
        /// </summary>
        bool IsOnCamera() {
            Vector2 pos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);
            return pos.x >= 0f && pos.x <= 1f && pos.y >= 0f && pos.y <= 1f;
        }
    }
}
