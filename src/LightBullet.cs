namespace SelveRa.EvbeLia
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Experimental.Rendering.Universal;
    using MoreMountains.Tools;
    using DG.Tweening;

    /// <summary>
    /// The light bullet.
    /// </summary>
    [RequireComponent(
        requiredComponent: typeof(LightBulletVisualEffects))]
    public class LightBullet : MonoBehaviour, MMEventListener<GameEvents.LoadGame>, MMEventListener<GameEvents.AlternativeFireExplosion>
    {
        /// <summary>
        ///  The graphics of the light bullet.
        /// </summary>
        [SerializeField]
        private GameObject _lightBulletVfx;

        /// <summary>
        /// The bullet movement coroutine.
        /// </summary>
        private Coroutine _bulletMovementCoroutine;

        /// <summary>
        /// The stopping coroutine.
        /// </summary>
        private Coroutine _stoppingCoroutine;

        /// <summary>
        /// The up point of the distance.
        /// </summary>
        private const float _UP_POINT = 50f;

        /// <summary>
        /// The minimum distance.
        /// </summary>
        private const float _MIN_DISTANCE = 0.1f;

        /// <summary>
        ///  The pulse light for the weaklight.
        /// </summary>
        [Header("Weak light parameters")]
        [SerializeField]
        [Tooltip("The pulse light for the weaklight.")]
        private Light2D _pulseWeaklightLight;

        /// <summary>
        /// The weaklight tween sequence.
        /// </summary>
        private Sequence _weaklightTweenSequence;

        /// <summary>
        /// The frame synchronization for the light bullet.
        /// </summary>
        private int _syncFrame;

        /// <summary>
        /// The timer of the explosion.
        /// </summary>
        private float _explosionTimer;

        /// <summary>
        /// Start is called before the first frame update.
        /// </summary>
        private void Start()
        {
            this.VisualEffects = this.GetComponent<LightBulletVisualEffects>();
            // -1 marks that no alternative fire explosion is running.
            this._explosionTimer = -1;
        }

        /// <summary>
        /// Gets the type of the light bullet.
        /// </summary>
        /// <value>The type of the light bullet.</value>
        public LightBulletStatus.LightBulletType Type { get; private set; }

        /// <summary>
        /// Gets the weaklight time.
        /// </summary>
        /// <value>The weaklight time.</value>
        public float WeaklightTime { get; private set; }

        /// <summary>
        /// Gets the timer.
        /// </summary>
        /// <value>The timer.</value>
        public float Timer { get; private set; }

        /// <summary>
        /// Gets the original source.
        /// </summary>
        /// <value>The original source.</value>
        public LightBulletContainer OriginalSource { get; private set; }

        /// <summary>
        /// Gets the original source identifier.
        /// This value is used to find the original source again after a load.
        /// </summary>
        /// <value>The original source identifier.</value>
        public string OriginalSourceID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is moving.
        /// This value concern the animation of move only.
        /// </summary>
        /// <value><c>true</c> if this instance is moving; otherwise, <c>false</c>.</value>
        public bool IsMoving { get; private set; }

        /// <summary>
        /// Gets the visual effects.
        /// </summary>
        /// <value>The visual effects.</value>
        public LightBulletVisualEffects VisualEffects { get; private set; }

        /// <summary>
        /// Gets the actual owner of the bullet.
        /// </summary>
        /// <value>The actual owner.</value>
        public LightBulletContainer ActualOwner { get; private set; }

        /// <summary>
        /// Gets the weaklight delay.
        /// </summary>
        /// <value>The weaklight delay.</value>
        public float WeaklightDelay { get; private set; }

        /// <summary>
        /// Sets the light bullet.
        /// The method also put the bullet as a child of the original source and move it to the actual owner.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="source">Source.</param>
        /// <param name="actualOwner">The actual owner.</param>
        /// <param name="timer">The weaklight time.</param>
        public void SetLightBullet(LightBulletStatus.LightBulletType type, LightBulletContainer source, LightBulletContainer actualOwner, float timer = 0.0f)
        {
            this.IsMoving = false;

            this.Type = type;

            this.OriginalSource = source;

            // Destroyed Unity objects still pass a plain null test, so both checks are needed to
            // treat a destroyed source as absent. This pattern repeats for every container and
            // component check below.
            if (this.OriginalSource != null && !this.OriginalSource.Equals(null))
            {
                this.OriginalSource.SetChild(this);
            }            

            if (source != null && !source.Equals(null))
            {
                this.OriginalSourceID = source.GetUUID();
            }

            this.ActualOwner = actualOwner;

            if (this.VisualEffects != null && !VisualEffects.Equals(null) && this.ActualOwner != null && !ActualOwner.Equals(null))
            {
                this.VisualEffects.SetSortingLayer(
                    destination: this.ActualOwner.GetInsertionPoint(true));
            }
            
            // A bullet its owner already holds keeps its current parent and position. Otherwise it
            // is reparented and snapped straight onto the insertion point, with no movement
            // animation.
            if (!actualOwner.ContainsBullet(
                    bullet: this))
            {
                this.transform.SetParent(
                    parent: actualOwner.GetInsertionPoint(false));

                this.transform.position = actualOwner.GetInsertionPoint(false).position;
            }

            this._lightBulletVfx.SetActive(value: true);

            if (this.Type == LightBulletStatus.LightBulletType.Weak)
            {
                this.WeaklightTime = timer;           
            }
            else
            {
                // Only weak bullets carry a timeout. Every other type gets 0 whatever timer is
                // passed.
                this.WeaklightTime = 0;
            }
        }

        /// <summary>
        /// Changes the owner and move.
        /// If the container is null or destroyed, the bullet goes back to its original source.
        /// </summary>
        /// <param name="container">Container.</param>
        public void ChangeOwnerAndMove(LightBulletContainer container)
        {
            // The bullet is removed from its current holder before a new owner is picked, so two
            // containers never hold it at once, even when the new owner is the same container.
            if (this.ActualOwner != null && !this.ActualOwner.Equals(null))
            {
                this.ActualOwner.TryRemoveLightBullet(
                    bullet: this);
            }
       
            if (container != null && !container.Equals(null))
            {
                this.ActualOwner = container;
            }
            else
            {
                // A null or destroyed target sends the bullet back to its original source. If that
                // source is also gone, the outer else below returns the bullet to the pool.
                this.ActualOwner = this.OriginalSource;
            }

            if (this.ActualOwner != null && !this.ActualOwner.Equals(null))
            {
                var insertionPoint = this.ActualOwner.GetInsertionPoint(false);

                // If the new owner refuses the bullet, the bullet is not left hanging between
                // holders. It goes to the pool and is reset.
                if (this.ActualOwner.TryAddLightBullet(bullet: this))
                {
                    this.transform.SetParent(parent: insertionPoint);

                    // Reparenting keeps the world transform, so scale and rotation are reset here.
                    // Otherwise values inherited from the previous holder would carry over.
                    this.transform.localScale = Vector3.one;

                    this.transform.rotation = Quaternion.identity;

                    // Any earlier flight is stopped first, so two MoveBullet coroutines never push
                    // the same transform at once.
                    if (this._bulletMovementCoroutine != null)
                    {
                        this.StopCoroutine(routine: this._bulletMovementCoroutine);
                    }

                    // IsMoving is set before the check; the inactive branch clears it again
                    // because no flight runs there.
                    this.IsMoving = true;

                    // Coroutines cannot start on an inactive object. An inactive bullet is placed
                    // on the insertion point at once instead of flying there.
                    if (this.isActiveAndEnabled)
                    {
                        this._bulletMovementCoroutine = this.StartCoroutine(
                            routine: this.MoveBullet(
                                destination: insertionPoint));
                    }
                    else
                    {
                        this.IsMoving = false;

                        this.transform.position = insertionPoint.position;

                        if (this.VisualEffects != null && !VisualEffects.Equals(null))
                        {
                            this.VisualEffects.SetSortingLayer(
                                destination: insertionPoint);
                        }
                    }
                }
                else
                {
                    this.transform.SetParent(
                        parent: LevelManager.Instance.GetPoolerContainer(
                            pooler: PooledTypes.Types.LightBullet));

                    if (this._bulletMovementCoroutine != null)
                    {
                        this.StopCoroutine(routine: this._bulletMovementCoroutine);
                    }

                    this.MoveToUnknown();
                }
            }
            else
            {
                this.transform.SetParent(
                    parent: LevelManager.Instance.GetPoolerContainer(
                            pooler: PooledTypes.Types.LightBullet));

                if (this._bulletMovementCoroutine != null)
                {
                    this.StopCoroutine(routine: this._bulletMovementCoroutine);
                }

                this.MoveToUnknown();
            }
        }

        /// <summary>
        /// Reset this instance and destroy.
        /// This method also move back the bullet to the light bullet pooler.
        /// </summary>
        public void ResetAndDestroy()
        {
            // This also cancels a pending DisableGraphicsAfterEndMovement, so a pooled bullet
            // cannot have its graphics switched off later.
            this.StopAllCoroutines();

            this.IsMoving = false;

            this.OriginalSource = null;
            this.OriginalSourceID = null;
            this.ActualOwner = null;

            this._explosionTimer = -1;

            if (LevelManager.Instance != null && !LevelManager.Instance.Equals(null))
            {
                LevelManager.Instance.GiveBackObject(
                    objectType: PooledTypes.Types.LightBullet,
                    go: this.gameObject);
            }

            this.Timer = 0;
            // Graphics are switched back on so the next user of the pooled bullet starts visible.
            this.EnableGraphics();
        }

        /// <summary>
        /// Gets the synchronization frame of the weaklight.
        /// </summary>
        public int SyncWeaklight() => this._syncFrame;

        /// <summary>
        /// Enables the graphics.
        /// </summary>
        public void EnableGraphics() => this._lightBulletVfx.SetActive(true);

        /// <summary>
        /// Disables the graphics.
        /// The boolean wait the end of the movement to disable the graphics.
        /// </summary>
        /// <param name="waitEndOfMovement">If set to <c>true</c> this method wait for the end of the movement to disable the graphics.</param>
        public void DisableGraphics(bool waitEndOfMovement)
        {
            if (!waitEndOfMovement)
            {
                this._lightBulletVfx.SetActive(value: false);
            }
            else
            {
                this.StartCoroutine(this.DisableGraphicsAfterEndMovement());
            }
        }

        /// <summary>
        /// Wait for the end of the movement to disable the bullet graphics.
        /// </summary>
        private IEnumerator DisableGraphicsAfterEndMovement()
        {
            while (this.IsMoving)
            {
                yield return this._waitForEndOfFrame;
            }

            this.DisableGraphics(
                waitEndOfMovement: false);
        }

        /// <summary>
        /// Determines whether this instance is graphics enable.
        /// </summary>
        /// <returns><c>true</c> if this instance is graphics enable; otherwise, <c>false</c>.</returns>
        public bool IsGraphicsEnable() => this._lightBulletVfx.activeSelf;

        /// <summary>
        /// Gets the time left before the destruction.
        /// It's a light bullet timer and the weaklight time.
        /// If the light bullet is not weak, the method returns an infinite value, because there is not an automatic destruction.
        /// </summary>
        /// <returns>The time left.</returns>
        public float GetTimeLeft()
        {
            if (this.Type == LightBulletStatus.LightBulletType.Weak)
            {
                // Timer can pass WeaklightTime by up to one frame, so the result can be slightly
                // negative.
                return (this.WeaklightTime - this.Timer);
            }
            else
            {
                return Mathf.Infinity;
            }
        }

        /// <summary>
        /// Moves the bullet to the desination.
        /// </summary>
        /// <param name="destination">Destination.</param>
        public void MoveBulletTo(Transform destination)
        {
            if (this._bulletMovementCoroutine != null)
            {
                this.StopCoroutine(routine: this._bulletMovementCoroutine);
            }

            this.IsMoving = true;

            this._bulletMovementCoroutine = this.StartCoroutine(routine: this.MoveBullet(destination: destination));
        }

        /// <summary>
        /// Removes the bullet source.
        /// This method clear the source and the source identifier.
        /// </summary>
        public void RemoveBulletSource()
        {
            this.OriginalSource = null;
            this.OriginalSourceID = "";
        }

        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        private void Update()
        {
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play) { return; }

            if (this.Type == LightBulletStatus.LightBulletType.Weak)
            {
                // The weak timer only runs while the bullet sits away from its original source.
                // The comparison uses the identifier, which still holds after a load when the
                // source object may have been replaced.
                if (!(ActualOwner.GetUUID().Equals(OriginalSourceID)))
                {
                    this.Timer += Time.deltaTime;

                    if (this.Timer >= this.WeaklightTime)
                    {
                        // The timer is reset after the move. Otherwise the next frame would
                        // trigger the return again.
                        this.ChangeOwnerAndMove(OriginalSource);

                        this.Timer = 0.0f;
                    }
                }
                else if(this.Timer != 0.0f)
                {
                    this.Timer = 0.0f;
                }                

                // A new pulse delay is only worked out when no pulse is playing. Then the pulse is
                // scheduled for the next frame.
                if (this._weaklightTweenSequence == null || !this._weaklightTweenSequence.IsActive())
                {
                    if (Time.frameCount > this._syncFrame)
                    {
                        // The curve shortens the delay as the timeout nears. Example: a delay of 2
                        // and a curve value of 0.75 at Timer/WeaklightTime give 2 - 0.75 * 2 = 0.5
                        // s between pulses.
                        this.WeaklightDelay = this._delayPulseWeaklight - this._frequencyPulseWeaklight.Evaluate(this.Timer / this.WeaklightTime) * this._delayPulseWeaklight;
                        this._syncFrame = Time.frameCount + 1;
                    }
                }

                // The pulse is built only on the scheduled frame. This gives at most one new
                // sequence per schedule.
                if (Time.frameCount == this._syncFrame)
                {
                    this._weaklightTweenSequence = DOTween.Sequence();
                    // Two yoyo loops dim the light down to the minimum intensity and back again.
                    // One pulse lasts WeaklightDelay + 2 * _pulseWeaklightSwitchTime, for example
                    // 0.5 + 2 * 0.5 = 1.5 s.
                    this._weaklightTweenSequence.Insert(0.0f, DOTween.To(() => this._pulseWeaklightLight.intensity, x => this._pulseWeaklightLight.intensity = x, this._minIntensityPulseWeaklight, this._pulseWeaklightSwitchTime).SetLoops(2, LoopType.Yoyo).SetDelay(this.WeaklightDelay));
                    this._weaklightTweenSequence.Play();
                }
            }

            // -1 means no explosion is running. After an event the timer counts up past
            // _explosionTime and then goes back to -1.
            if (this._explosionTimer >= 0)
            {
                this._explosionTimer += Time.deltaTime;

                if (this._explosionTimer > this._explosionTime)
                {
                    this._explosionTimer = -1;
                }
            }
        }

        /// <summary>
        /// Moves the bullet depending of the parameters in the inspector.
        /// </summary>
        /// <returns>The bullet.</returns>
        private IEnumerator MoveBullet(Transform destination)
        {
            var timer = 0.0f;

            Vector3 originalDistanceVector = destination.position - this.transform.position;
            Vector3 currentDistanceVector = destination.position - this.transform.position;
            var distance = (destination.position - this.transform.position).magnitude;

            var speed = 0.0f;

            this.IsMoving = true;

            if (this.VisualEffects != null && !VisualEffects.Equals(null))
            {
                this.VisualEffects.SetSortingLayer(
                    destination: destination);
            }            

            // The flight stops once either axis of the offset to the destination changes sign,
            // which means the bullet has passed it. This keeps a large frame step from
            // overshooting forever.
            while (timer < this._accelerationTime 
                && distance > _MIN_DISTANCE 
                && Mathf.Sign(originalDistanceVector.x) == Mathf.Sign(currentDistanceVector.x) 
                && Mathf.Sign(originalDistanceVector.y) == Mathf.Sign(currentDistanceVector.y))
            {
                // Speed rises from 0 to _maxSpeed along the curve over _accelerationTime seconds.
                // For example, a curve value of 0.5 with a _maxSpeed of 20 gives 10 units/s.
                speed = Mathf.Lerp(
                    a: 0, 
                    b: this._maxSpeed, 
                    t: this.SpeedAccelerationCurve.Evaluate(
                        time: timer / this._accelerationTime));

                // The direction is fixed at the start. A destination that moves during the flight
                // is not followed, and only the stop checks use its current position.
                this.transform.position += originalDistanceVector.normalized * Time.deltaTime * speed;

                currentDistanceVector = destination.position - this.transform.position;
                distance = (destination.position - this.transform.position).magnitude;

                timer += Time.deltaTime;

                yield return this._waitForEndOfFrame;
            }         

            // After acceleration, the bullet flies at full speed until it arrives or passes the
            // destination.
            while (distance > _MIN_DISTANCE 
                && Mathf.Sign(originalDistanceVector.x) == Mathf.Sign(currentDistanceVector.x) 
                && Mathf.Sign(originalDistanceVector.y) == Mathf.Sign(currentDistanceVector.y))
            {
                speed = this._maxSpeed;

                this.transform.position += originalDistanceVector.normalized * Time.deltaTime * speed;

                currentDistanceVector = destination.position - this.transform.position;
                distance = (destination.position - this.transform.position).magnitude;

                timer += Time.deltaTime;

                yield return this._waitForEndOfFrame;
            }           

            // The position is snapped at the end to remove any overshoot left by the last step.
            this.transform.position = destination.position;

            if (this.VisualEffects != null && !VisualEffects.Equals(null))
            {
                this.VisualEffects.SetSortingLayer(
                    destination: destination);
            }

            this.IsMoving = false;
        }

        /// <summary>
        /// Moves the bullet in an unknow location.
        /// It puts the bullet in the pooler container and resets it.
        /// </summary>
        private void MoveToUnknown()
        {
            this.transform.SetParent(parent: LevelManager.Instance.GetPoolerContainer(PooledTypes.Types.LightBullet));

            if (this.VisualEffects != null && !VisualEffects.Equals(null))
            {
                this.VisualEffects.ResetSortingLayer();
            }

            this.ResetAndDestroy();
        }

        /// <summary>
        /// Stops the coroutine.
        /// This method is used when a game is loaded. If the bullet has no container, it is reset and destroyed.
        /// </summary>
        private IEnumerator StopCoroutine()
        {
            // The check waits until the end of the frame, so it sees the parent the bullet has at
            // that point of the load frame.
            yield return this._waitForEndOfFrame;

            if (this._bulletMovementCoroutine != null)
            {
                this.StopCoroutine(routine: this._bulletMovementCoroutine);
                // IsMoving is only cleared when a flight coroutine was recorded.
                this.IsMoving = false;
            }

            if (this.VisualEffects != null && !VisualEffects.Equals(null))
            {
                this.VisualEffects.ResetSortingLayer();
            }

            // A bullet under a real holder, which is neither the level manager nor the pool
            // container, stays there and is placed on its parent. Any other bullet goes back to
            // the pool.
            if (this.transform.parent != null && !this.transform.parent.Equals(null) && !this.transform.parent.gameObject.Equals(LevelManager.Instance.gameObject) && !this.transform.parent.Equals(LevelManager.Instance.GetPoolerContainer(PooledTypes.Types.LightBullet)))
            {
                this.transform.position = this.transform.parent.position;
            }
            else
            {
                this.ResetAndDestroy();
            }
        }

        /// <summary>
        /// The maximum speed of the bullet.
        /// </summary>
        [Header("Move Animation")]
        [SerializeField]
        [Min(min: 0.0f)]
        private float _maxSpeed = 20f;

        /// <summary>
        /// Represents the time (in second) to reach the full speed.
        /// </summary>
        [SerializeField]
        private float _accelerationTime = 1f;

        /// <summary>
        /// Represents the movement of the bullet (speed) depending of the time.
        /// </summary>
        [SerializeField]
        private AnimationCurve SpeedAccelerationCurve = new AnimationCurve();

        /// <summary>
        /// The time of the pulse light.
        /// </summary>
        [SerializeField]
        [Min(min: 0.0f)]
        [Tooltip("The time of the weak light pulse effect.")]
        private float _pulseWeaklightSwitchTime = 0.5f;

        /// <summary>
        /// The delay of the weaklight.
        /// </summary>
        [SerializeField]
        [Min(min: 0.0f)]
        [Tooltip("The maximum delay between each weaklight effect.")]
        private float _delayPulseWeaklight = 2f;

        /// <summary>
        /// The minimum intensity of the pulse weaklight.
        /// </summary>
        [SerializeField]
        [Tooltip("The mininum intensity of the pulse light.")]
        private float _minIntensityPulseWeaklight = 0.5f;

        /// <summary>
        /// The pulse frequency of the weaklight.
        /// </summary>
        [SerializeField]
        [Tooltip("The curve of the weaklight delays.")]
        private AnimationCurve _frequencyPulseWeaklight = new AnimationCurve();

        /// <summary>
        /// The time of the alternative fire explosion effect.
        /// </summary>
        [Header("Alternative fire explosion")]
        [SerializeField]
        [Min(min: 0.0f)]
        private float _explosionTime = 3;

        /// <summary>
        /// The asynchronous wait for end of frame instance.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Sets an overall call of MMEvent for the movement bullet system.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        public void OnMMEvent(GameEvents.LoadGame eventType)
        {
            if (eventType.PathScene == "")
            {
                this._stoppingCoroutine = this.StartCoroutine(routine: this.StopCoroutine());
                this.EnableGraphics();                
            }

            // After a load only the identifier may survive. Inactive containers are searched as
            // well, and if several match, the last one becomes the source.
            if (this.OriginalSourceID != null && (this.OriginalSource == null || this.OriginalSource.Equals(null)))
            {
                foreach (LightContainerElement container in Resources.FindObjectsOfTypeAll(typeof(LightContainerElement)))
                {
                    UUID UUID;

                    if (container.gameObject.TryGetComponent<UUID>(out UUID) && UUID.ID.Equals(this.OriginalSourceID))
                    {
                        this.OriginalSource = container;
                        this.OriginalSource.SetChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// Sets an overall call of MMEvent for the explosion of the alternative fire.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            this._explosionTimer = 0;
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        protected void OnEnable()
        {
            this.MMEventStartListening<GameEvents.LoadGame>();

            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();

            // Each enabled bullet starts its first pulse after a random frame offset, so bullets
            // do not pulse in step. Example: a random 1 s at a deltaTime of 0.02 gives 50 frames.
            this._syncFrame = Time.frameCount + (int)(Random.Range(0, this._delayPulseWeaklight) / Time.deltaTime);

            // An explosion that was running does not carry over when the bullet is re-enabled.
            this._explosionTimer = -1;
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        protected void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();

            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();
        }
    }
}
