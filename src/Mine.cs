/*
 * A mine element that turns on when it holds light bullets or is switched on, keeps its mouse or
 * gamepad collider in step with the current input device while on, and explodes at most once, then
 * sets off other mines in range after a short delay. Adding, removing or switching light stops the
 * running device-check coroutine, updates the visual effects and the colliders, and restarts the
 * check when the mine is on and its object is active. The check loops while both _continueUpdate
 * and Active hold; enable, disable and destroy set that flag. The save handler stores the exploded
 * flag and the bullet list under ElementID, and the load handler rebuilds the container from them
 * before applying each saved bullet's type, source and timer.
 */
using static SelveRa.EvbeLia.GameEvents;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    
    /// <summary>
    /// Initialization fetches MineVisualEffects with GetComponent and uses it without a null check,
    /// so this attribute keeps that component on the object.
    /// </summary>
    [RequireComponent(typeof(MineVisualEffects))]
    public class Mine : LightContainerElement
    {
        #region VARIABLES

        /// <summary>
        /// The death collider takes Active in LateInitialization, turns on when a bullet is
        /// accepted, and turns off when a removal leaves no bullets.
        /// </summary>
        [Header("Mine variables")]
        [SerializeField][Tooltip("The death and explosion collider")]
        private Collider2D _deathCollider;
        /// <summary>
        /// CheckInputDevice never enables the gamepad and mouse colliders together: keyboard
        /// enables the mouse one, and any other device enables the gamepad one. Both are disabled
        /// when the mine loses its light.
        /// </summary>
        [SerializeField] 
        private BoxCollider2D _gamepadCollider;
        [SerializeField]
        private CapsuleCollider2D _mouseCollider;
        [SerializeField]
        private MineExplosionTrigger _mineExplosionTrigger;
        /// <summary>
        /// Only colliders on these layers are gathered by TriggerNearMines, and each one's object
        /// must carry a Mine, because the GetComponent result is called directly.
        /// </summary>
        [SerializeField]
        private LayerMask _nearMinesLayerMask;

        [Header("Near mines explosion variables")] 
        [SerializeField] private float _delayNearMines = 0.1f;
        /// <summary>
        /// Radius in world units of the OverlapCircleAll search, also drawn as a white wire circle
        /// in OnDrawGizmos.
        /// </summary>
        [SerializeField] private float _nearMinesRadius = 1;
        
        private MineVisualEffects _mineVFX;
        /// <summary>
        /// Set by StartExplosion and not cleared in this class. It is saved in
        /// ActiveElementsDictionary, and the load handler reads it back, so a mine restored as
        /// exploded ignores later StartExplosion calls.
        /// </summary>
        private bool _exploded;

        private Coroutine _delayCoroutine;
        /// <summary>
        /// Viewport position of the mine, recomputed on each pass of CheckInputDevice.
        /// </summary>
        private Vector2 _normalization;
        /// <summary>
        /// Gate for the CheckInputDevice loop. Each path that starts the loop sets it to true
        /// first; disable and destroy set it to false so the loop ends at its next pass.
        /// </summary>
        private bool _continueUpdate;
        private InputStatus.InputDevice _currentInputDevice;
        /// <summary>
        /// One cached wait, reused on every off-screen pass so no new wait object is made each
        /// second.
        /// </summary>
        private WaitForSeconds _waitOneSecond;
        private Coroutine _checkingDeviceCoroutine;

        #endregion

        #region CORE BEHAVIOUR

        /// <summary>
        /// The load handler calls this again, so it must stay safe to repeat: it reruns the base
        /// setup and then fetches the VFX reference again.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _mineVFX = GetComponent<MineVisualEffects>();
        }

        protected override void LateInitialization()
        {
            base.LateInitialization();

            // Keeps the death collider off for a mine that starts without light.
            _deathCollider.enabled = Active;
            
            _mineVFX.LateInitialization(Active, _exploded);
            
            // Gives the trigger this mine, so its OnTriggerEnter2D can call StartExplosion.
            _mineExplosionTrigger.RegisterMine(this);

            _waitOneSecond = new WaitForSeconds(1f);
            
            _continueUpdate = true;
            // Stops a check that is already running, for example when the load handler reruns this
            // method, so two loops never drive the colliders at once.
            if (_checkingDeviceCoroutine != null)
            {
                StopCoroutine(_checkingDeviceCoroutine);
            }

            // StartCoroutine needs an active object. When the object is inactive, OnEnable starts
            // the check later if _initialized is true by then.
            if (gameObject.activeInHierarchy)
            {
                _checkingDeviceCoroutine = StartCoroutine(CheckInputDevice());
            }
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // The _initialized test leaves the first start to LateInitialization; this path
            // restarts the check after the object was disabled and enabled again.
            if (_initialized)
            {
                if (_checkingDeviceCoroutine != null)
                {
                    StopCoroutine(_checkingDeviceCoroutine);
                }

                _continueUpdate = true;
                _checkingDeviceCoroutine = StartCoroutine(CheckInputDevice());
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _continueUpdate = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _continueUpdate = false;
        }

        #endregion

        #region LIGHT CONTAINER

        /// <summary>
        /// Acts only when the base accepts the bullet: it plays the turn-on effect at the insertion
        /// point, restarts the device check and enables the death collider. A rejected bullet
        /// changes nothing here.
        /// </summary>
        public override bool TryAddLightBullet(LightBullet bullet)
        {
            if (base.TryAddLightBullet(bullet))
            {
                if (_delayCoroutine != null)
                {
                    StopCoroutine(_delayCoroutine);
                }

                _mineVFX.StartInstantOnCoroutine(GetInsertionPoint());

                if (_checkingDeviceCoroutine != null)
                {
                    StopCoroutine(_checkingDeviceCoroutine);
                }

                _continueUpdate = true;
                if (gameObject.activeInHierarchy)
                {
                    _checkingDeviceCoroutine = StartCoroutine(CheckInputDevice());
                }
                
                _deathCollider.enabled = true;
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// The off path is chosen by Bullets.Count after the removal, not by the returned
        /// reference, so it also runs when the mine was already empty.
        /// </summary>
        public override LightBullet TryRemoveLightBullet()
        {
            LightBullet returnReference = base.TryRemoveLightBullet();

            if (Bullets.Count == 0)
            {
                if (_delayCoroutine != null)
                {
                    StopCoroutine(_delayCoroutine);
                }

                _mineVFX.StartInstantOffCoroutine(GetInsertionPoint());

                if (_checkingDeviceCoroutine != null)
                {
                    StopCoroutine(_checkingDeviceCoroutine);
                }

                _mouseCollider.enabled = false;
                _gamepadCollider.enabled = false;
                _deathCollider.enabled = false;
            }

            return returnReference;
        }

        /// <summary>
        /// Unlike the parameterless overload, this runs the off path only when the base removed
        /// this bullet and none are left.
        /// </summary>
        public override bool TryRemoveLightBullet(LightBullet bullet)
        {

            if (base.TryRemoveLightBullet(bullet))
            {
                if (Bullets.Count == 0)
                {
                    if (_delayCoroutine != null)
                    {
                        StopCoroutine(_delayCoroutine);
                    }

                    _mineVFX.StartInstantOffCoroutine(GetInsertionPoint());

                    if (_checkingDeviceCoroutine != null)
                    {
                        StopCoroutine(_checkingDeviceCoroutine);
                    }

                    _mouseCollider.enabled = false;
                    _gamepadCollider.enabled = false;
                    _deathCollider.enabled = false;
                }

                return true;
            }

            return false;
            
        }

        #endregion

        #region SWITCH

        /// <summary>
        /// Both public overloads pass on only the other element's Active flag.
        /// </summary>
        public override void Switch(ActiveElement activeElement)
        {
            Switch(activeElement.Active);
        }

        public override void Switch(InteractiveElement interactiveElement)
        {
            Switch(interactiveElement.Active);
        }

        /// <summary>
        /// Acts only on a change of state. Turning on an unlit mine adds a bullet, restarts the
        /// device check and plays the on effect. Turning off a lit mine destroys all bullets,
        /// disables both input colliders and plays the off effect. The base Switch() runs in every
        /// case, even when the state already matches.
        /// </summary>
        private void Switch(bool active)
        {
            if (active && !Active)
            {
                AddNewBullet();

                if (_checkingDeviceCoroutine != null)
                {
                    StopCoroutine(_checkingDeviceCoroutine);
                }

                _continueUpdate = true;
                if (gameObject.activeInHierarchy)
                {
                    _checkingDeviceCoroutine = StartCoroutine(CheckInputDevice());
                }
                
                _mineVFX.StartInstantOnCoroutine(GetInsertionPoint());
                
            } else if (!active && Active)
            {
                RemoveAndDestroyAllBullets();
                
                if (_checkingDeviceCoroutine != null)
                {
                    StopCoroutine(_checkingDeviceCoroutine);
                }

                _mouseCollider.enabled = false;
                _gamepadCollider.enabled = false;

                _mineVFX.StartInstantOffCoroutine(GetInsertionPoint());
            }
            
            Switch();
        }

        #endregion

        #region INSERTION POINTS

        /// <summary>
        /// Returns the first donut's transform when _donutManager holds any, otherwise the mine's
        /// own transform. The withLight argument is not used.
        /// </summary>
        public override Transform GetInsertionPoint(bool withLight = true)
        {
            if (_donutManager.GetNumberDonuts() < 1)
            {
                return transform;
            }
            else
            {
                return _donutManager.GetDonutAtIndex(0).transform;
            }
        }

        #endregion

        #region LIGHTDRIVE

        /// <summary>
        /// Both lightdrive methods pass the gun's current mode, both insertion points and
        /// _lightdriveTime to the visual effects.
        /// </summary>
        public override void StartLightdrive(DriveGunEquipment driveGun)
        {
            _mineVFX.StartVisualEffectCoroutine(driveGun.GunMode.CurrentState, driveGun.GetInsertionPoint(), GetInsertionPoint(), _lightdriveTime);
        }

        public override void StopLightdrive(DriveGunEquipment driveGun)
        {
            _mineVFX.StopVisualEffectCoroutine(driveGun.GunMode.CurrentState, driveGun.GetInsertionPoint(), GetInsertionPoint(), _lightdriveTime);
        }

        #endregion

        #region EVENTS

        public override void OnMMEvent(LoadGame eventType)
        {
            // An empty PathScene applies the event to every scene; otherwise only mines in the
            // matching scene react.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            // When the ID has no entry, TryGetValue sets _exploded to false.
            eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID,
                out _exploded);
            
            if (eventType.GameSave.LightContainersDictionary.TryGetValue(ElementID,
                out LevelSave.LightBulletInfo[] bulletInfoArray))
            {
                // BulletsCountOnStart is taken from the save between the reset and the rerun of
                // both initialization steps.
                ResetElement();
                
                BulletsCountOnStart = bulletInfoArray.Length;

                Initialization();
                LateInitialization();
                
                // counter pairs each bullet with the saved entry at the same index, so Bullets
                // must not hold more items than bulletInfoArray. A source ID missing from
                // LevelManager's dictionary leaves that bullet as it is.
                int counter = 0;
                
                foreach (LightBullet bullet in Bullets)
                {

                    if (LevelManager.Instance.LightBulletSourcesDictionary.TryGetValue(
                        bulletInfoArray[counter].SourceID, out LightBulletContainer source))
                    {
                        bullet.SetLightBullet(bulletInfoArray[counter].Type, source, this, bulletInfoArray[counter].MaxTimer);
                    }

                    counter++;
                }
            }
        }

        public override void OnMMEvent(SaveGame eventType)
        {
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }
            
            // A mine that is not initialized writes nothing, so any earlier entry for it stays in
            // the save.
            if (!_initialized)
            {
                return;
            }

            
            LevelSave.LightBulletInfo _bulletInfo;
            List<LevelSave.LightBulletInfo> _bulletsInfoList = new();
            
            foreach (LightBullet bullet in Bullets)
            {
                _bulletInfo = new LevelSave.LightBulletInfo();
                
                // A bullet with no original source is stored with an empty SourceID.
                _bulletInfo.SourceID = bullet.OriginalSource != null ? bullet.OriginalSource.GetUUID() : "";

                _bulletInfo.Type = bullet.Type;
                _bulletInfo.MaxTimer = bullet.WeaklightTime;
                
                _bulletsInfoList.Add(_bulletInfo);
            }

            // Each dictionary entry is removed and then added again, because Dictionary.Add throws
            // on a duplicate key.
            if (eventType.GameSave.LightContainersDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.LightContainersDictionary.Remove(ElementID);
            }

            eventType.GameSave.LightContainersDictionary.Add(ElementID, _bulletsInfoList.ToArray());
            
            if (eventType.GameSave.ActiveElementsDictionary.ContainsKey(ElementID))
            {
                eventType.GameSave.ActiveElementsDictionary.Remove(ElementID);
            }
            
            eventType.GameSave.ActiveElementsDictionary.Add(ElementID, _exploded);
        }

        #endregion

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position, _nearMinesRadius);
        }

        #region EXPLOSION

        /// <summary>
        /// Sets the colliders once for the current device; after that, each pass swaps them only
        /// when the device has changed.
        /// </summary>
        private IEnumerator CheckInputDevice()
        {
            _currentInputDevice = InputDeviceManager.Instance.CurrentInputDevice;
            if (_currentInputDevice == InputStatus.InputDevice.Keyboard)
            {
                _mouseCollider.enabled = true;
                _gamepadCollider.enabled = false;
            }
            else
            {
                _mouseCollider.enabled = false;
                _gamepadCollider.enabled = true;
            }

            while (_continueUpdate && Active)
            {
                if (_currentInputDevice != InputDeviceManager.Instance.CurrentInputDevice)
                {
                    _currentInputDevice = InputDeviceManager.Instance.CurrentInputDevice;
                    if (_currentInputDevice == InputStatus.InputDevice.Keyboard)
                    {
                        _mouseCollider.enabled = true;
                        _gamepadCollider.enabled = false;
                    }
                    else
                    {
                        _mouseCollider.enabled = false;
                        _gamepadCollider.enabled = true;
                    }
                }

                _normalization = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);

                // Passes run every frame while the mine is within half a viewport past any edge,
                // and once a second otherwise. For example, a viewport x of 1.7 falls back to the
                // one-second wait.
                if (_normalization is { x: >= -0.5f and <= 1.5f, y: >= -0.5f and <= 1.5f })
                {
                    yield return null;
                }
                else
                {
                    yield return _waitOneSecond;
                }
            }

            // Also reached when Active turns false, so a later start path must set the flag to
            // true again.
            _continueUpdate = false;
        }

        /// <summary>
        /// _exploded stops a chain from bouncing back: mine A sets off B, B's search finds A again,
        /// and A returns at once.
        /// </summary>
        public void StartExplosion()
        {
            if (!_exploded)
            {
                _mineVFX.StartExplosion();
                _exploded = true;

                StartCoroutine(TriggerNearMines());
            }
        }

        private IEnumerator TriggerNearMines()
        {
            yield return new WaitForSeconds(_delayNearMines);
            
            // If this mine's own collider is on the mask, the search finds it too, and that call
            // returns at once because _exploded is already set.
            Collider2D[] nearMinesArray = Physics2D.OverlapCircleAll(transform.position, _nearMinesRadius, _nearMinesLayerMask);

            if (nearMinesArray.Length != 0)
            {
                foreach (Collider2D collider in nearMinesArray)
                {
                    collider.transform.GetComponent<Mine>().StartExplosion();
                }
            }

            yield return null;
        }

        #endregion
    }
}
