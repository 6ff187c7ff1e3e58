/*
 * Drives the look of the Anti-Light spear's warning zone. Each frame Update finds the nearest
 * tracked LightBullet and turns the halo faster as that bullet nears the spear. Once no bullet is
 * tracked, the halo eases back to the minimum speed and snaps to the spear's rotation. The trigger
 * callbacks keep the bullet list, filtered by layer mask, and widen the collider slightly while
 * any bullet is inside. SwitchOn and SwitchOff raise or lower the antenna and enable or disable
 * the collider, while RejectBulletEffect plays the bounce particles, light burst, vibration and
 * sound when called from outside.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Add this script to the Anti-Light spear prefab.
	/// </summary>
	[RequireComponent(typeof(CircleCollider2D))]
	[RequireComponent(typeof(AntiLightSoundEffects))]
	public class AntiLightVisualEffects : MonoBehaviour
	{
		/// <summary>
		/// Its radius is set to the zone radius in SwitchOn and widened by the increment while
		/// bullets are tracked.
		/// </summary>
		private CircleCollider2D _collider = null;
		
		[SerializeField][Tooltip("The game object of the antenna sprite.")]
		private GameObject _spriteAntenna = null;
		[SerializeField][Tooltip("The game object of the halo.")]
		private GameObject _spriteHalo = null;
		[SerializeField][Tooltip("The warning zone radius (radius of circle collider and pulse wave particle systems).")]
		private float _radius = 20.0f;
		[SerializeField][Tooltip("The layers of the ocjects that can active the anti light.")]
		private LayerMask _activationMask;

		[SerializeField][Tooltip("The minimum height of the antenna.")]
		private float _minHeight = 1.0f;
		[SerializeField][Tooltip("The maximum height of the antenna.")]
		private float _maxHeight = 1.3f;
		[SerializeField][Tooltip("The time required to move the antenna up or down.")]
		private float _timeToMoveAntenna = 0.8f;
		[SerializeField][Tooltip("The movement curve of the antenna.")]
		private AnimationCurve _curveMovement = new AnimationCurve();

		[SerializeField][Tooltip("The minimum rotation of the halo.")]
		private float _minRotationalSpeed = 0.3f;
		[SerializeField][Tooltip("The maximum rotation of the halo.")]
		private float _maxRotationalSpeed = 2.5f;

		[SerializeField][Tooltip("The particle system activated when a light bullet bounces on the barrier.")]
		private ParticleSystem _collisionParticleSystem = null;
		[SerializeField][Tooltip("The burst light when a light bullet bounces on the barrier.")]
		private Light2D _collisionLight = null;
		[SerializeField][Tooltip("The burst time.")]
		private float _burstLightTime = 0.5f;
		[SerializeField][Tooltip("The curve of the burst light.")]
		private AnimationCurve _burstLightCurve = new AnimationCurve();

		/// <summary>
		/// Bullets currently inside the zone; only the nearest one sets the halo speed.
		/// </summary>
		private List<LightBullet> _lightBullets = new List<LightBullet>();
		/// <summary>
		/// Read only by RejectBulletEffect, to pick which axis of the bounce position comes from
		/// the spear.
		/// </summary>
		private bool _isHorizontal = false;
		private float _distance = 0.0f;
		/// <summary>
		/// Degrees per frame, already multiplied by the frame time, applied by RotateHalo.
		/// </summary>
		private float _rotationalSpeed = 0.0f;

		/// <summary>
		/// Added to the collider radius when the first bullet enters and removed when the last
		/// leaves, so a bullet must move slightly farther out to leave than it needed to enter; a
		/// radius of 20 becomes 20.15 and back.
		/// </summary>
		private const float _INCREMENT_IN_COLLIDER = 0.15f;

		private AntiLightSoundEffects _sfx = null;

		private void Awake() 
		{
			_collider = GetComponent<CircleCollider2D>();
			_sfx = GetComponent<AntiLightSoundEffects>();

			// The burst light stays hidden until a bounce switches it on.
			_collisionLight.gameObject.SetActive(false);
			_isHorizontal = false;
		}

		private void Update() 
		{
			CalculateFrequency();
			RotateHalo();
		}
		
		/// <summary>
		/// Sets the orientation of the spear.
		/// </summary>
		public void SetOrientation(bool isHOrizontal) 
		{
			_isHorizontal = isHOrizontal;
		}
		
		/// <summary>
		/// Function that animate the spear moving it up and down.
		/// </summary>
		private void MoveUpDownSpear() 
		{
			// Loops forever (-1) in yoyo between the height reached in SwitchOn and the maximum,
			// until SwitchOff kills the tweens on this transform.
			_spriteAntenna.transform.DOLocalMoveY(_maxHeight, _timeToMoveAntenna).SetEase(_curveMovement).SetLoops(-1, LoopType.Yoyo);
		}

		/// <summary>
		/// Function that calculates the halo frequency
		/// </summary>
		private void CalculateFrequency() 
		{
			if(_lightBullets.Count > 0) 
			{
				// Starting from the largest float lets the first bullet always set the nearest
				// distance.
				_distance = float.MaxValue;

				foreach(LightBullet currentBullet in _lightBullets) 
				{
					if(Vector2.Distance(currentBullet.transform.position, transform.position) < _distance) {
						_distance = Vector2.Distance(currentBullet.transform.position, transform.position);
					}
				}

				// Linear map from distance to speed: at distance 0 the speed is the maximum, at
				// the zone radius the minimum. With the defaults 0.3 and 2.5 and radius 20, a
				// bullet 10 units away gives 2.2 / 20 * 10 + 0.3 = 1.4.
				_rotationalSpeed = (_maxRotationalSpeed - _minRotationalSpeed) / _radius * (_radius - _distance) + _minRotationalSpeed;
				// Scaling by frame time makes the value a per-frame step, since RotateHalo applies
				// it with one Rotate call per frame.
				_rotationalSpeed = _rotationalSpeed * Time.deltaTime;
			} 
			else 
			{
				// With no bullets the speed falls back to the minimum, scaled by the frame time
				// the same way.
				if(_rotationalSpeed != _minRotationalSpeed) {
					_rotationalSpeed = _minRotationalSpeed;
					_rotationalSpeed = _rotationalSpeed * Time.deltaTime;
				}
			}
		}

		/// <summary>
		/// Function that rotates the halo.
		/// </summary>
		private void RotateHalo() 
		{
			if(_lightBullets.Count > 0 || _spriteHalo.transform.rotation.z != transform.rotation.eulerAngles.z) 
			{
				// With no bullets left, the halo keeps turning until its z angle is within one
				// step of the spear's, then snaps to the spear's rotation and stops.
				if(_lightBullets.Count == 0) 
				{
					if((_spriteHalo.transform.rotation.eulerAngles.z + _rotationalSpeed) > transform.rotation.eulerAngles.z) 
					{
						if((_spriteHalo.transform.rotation.eulerAngles.z - _rotationalSpeed) < transform.rotation.eulerAngles.z) 
						{
							_spriteHalo.transform.rotation = transform.rotation;
							return;
						}
					}
				}

				// Rotates about the local z axis by the per-frame step in degrees.
				_spriteHalo.transform.Rotate(0, 0, _rotationalSpeed);
			}
		}
		
        /// <summary>
        /// Plays the effects of a light bullet bouncing on the barrier.
        /// </summary>
        /// <param name="bulletPosition">Position of the bullet.</param>
        /// <param name="spearPosition">Position of the spear.</param>
        public void RejectBulletEffect(Vector2 bulletPosition, Vector2 spearPosition) 
        {
            // For an upright spear the barrier runs vertically, so the bounce sits at the spear's
            // x and the bullet's y; a horizontal spear swaps the axes.
            if(!_isHorizontal) {
                _collisionParticleSystem.transform.position = new Vector3(spearPosition.x, bulletPosition.y, 0);
            } else {
                _collisionParticleSystem.transform.position = new Vector3(bulletPosition.x, spearPosition.y, 0);
            }
            
            _collisionParticleSystem.Play();

            _collisionLight.gameObject.SetActive(true);

            // Raises the intensity to 1 over the burst time and, with two yoyo loops, brings it
            // back before hiding the light.
            DOTween.To(() => _collisionLight.intensity, x => _collisionLight.intensity = x, 1.0f, _burstLightTime).SetEase(_burstLightCurve).SetLoops(2, LoopType.Yoyo).
                OnComplete(() => _collisionLight.gameObject.SetActive(false));

            //VIBRATION
            if(GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds))
            {
                // Vibrates only when the spear's collider bounds lie inside the stored camera
                // frustum planes, so off-screen bounces give no feedback.
                InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(InputStatus.VibrationPulseType.TinyFineImpact, InputStatus.VibrationPriority.Mid, 1f);
            }
            
            _sfx.PlayActivationEvent();


        }
        
        /// <summary>
        /// Function that switches the spear off.
        /// </summary>
        public void SwitchOff() 
		{
			// Stops the endless up-down loop before lowering the antenna, which takes twice the
			// usual move time.
			DOTween.Kill(_spriteAntenna.transform);
			_spriteAntenna.transform.DOLocalMoveY(0f, _timeToMoveAntenna * 2.0f).SetEase(_curveMovement);
			_collider.enabled = false;
			_sfx.StopIdleEvent();
		}

		/// <summary>
		/// Function that switches the spear on.
		/// </summary>
		public void SwitchOn() 
		{
			// The antenna first rises to its minimum height and only then starts bobbing, through
			// the completion callback.
			_spriteAntenna.transform.DOLocalMoveY(_minHeight, _timeToMoveAntenna).SetEase(_curveMovement).OnComplete(MoveUpDownSpear);
			_collider.enabled = true;
			// Resetting the radius also drops any increment left from bullets that were inside.
			_collider.radius = _radius;
			_sfx.PlayIdleEvent();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// The layer's bit is in the mask exactly when OR-ing it in leaves the mask unchanged.
			if((_activationMask == (_activationMask | (1 << other.gameObject.layer))))
			{
				LightBullet currentBullet = other.GetComponent<LightBullet>();

				// Objects on the mask without a LightBullet, or already listed, are not added.
				if(currentBullet != null && !_lightBullets.Contains(currentBullet)) {
					_lightBullets.Add(currentBullet);
				}
				
				// Only the first tracked bullet widens the collider.
				if(_lightBullets.Count == 1) {
					_collider.radius = _collider.radius += _INCREMENT_IN_COLLIDER;
				}

			}
		}

		void OnTriggerExit2D(Collider2D other)
		{
			if((_activationMask == (_activationMask | (1 << other.gameObject.layer))))
			{
				LightBullet currentBullet = other.GetComponent<LightBullet>();

				if(currentBullet != null && _lightBullets.Contains(currentBullet)) {
					_lightBullets.Remove(currentBullet);
				}

				// When the last bullet leaves, the widening is taken back.
				if(_lightBullets.Count == 0) {
					_collider.radius = _collider.radius -= _INCREMENT_IN_COLLIDER;
				}
			}
		}
	}
}
