/*
 * Shows the puddles post-process through a volume and sets its Height from where this object sits
 * in the main camera's view. After a random delay it builds a new profile holding a PuddlesEffect
 * filled from the serialized fields, puts it on _ppVolume at full weight and enables any attached
 * collider. Unless the height is fixed, it then loops, mapping the object's vertical viewport
 * position to Height every frame, or every half second once the object is far off screen.
 * Disabling or destroying drops the volume weight to 0 and ends the loop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SelveRa.EvbeLia
{
	public class PuddlesEffectTrigger : MonoBehaviour
	{
		[SerializeField]
		private PostProcessVolume				_ppVolume;
		[SerializeField]
		private bool							_updateEachFrame;
		[SerializeField]
		[Tooltip("Each unit is the number of actual camera screens")]
		private Vector2							_updateEachFrameLimits = new(2, 2);
		[SerializeField]
		private bool							_useFixedCameraHeight = false;
		[SerializeField]
		[Tooltip("If UseFixedCameraHeight is enable")]
		private bool							_set0IfUnderTheCamera;
		[SerializeField]
		[Range(0, 1)]
		private float							_height;

		[Space]
		[SerializeField]
		private Color							_maskColor = Color.black;
		[SerializeField]
		[Range(0, 4)]
		private float							_pondBrightness = 1;
		[SerializeField]
		private Vector2							_distortionScale = Vector2.one;
		[SerializeField]
		[Range(0, 1)]
		private float							_distortionFactor = 0.001f;
		[SerializeField]
		[Range(0, 200)]
		private float							_distortionSpeed = 1.5f;
		[SerializeField]
		[Range(0, 0.999f)]
		private float							_zeroChannelSensibility = 0.1f;
		[SerializeField]
		[Range(0, 0.999f)]
		private float							_oneChannelsMaxDifference = 0.1f;

		private PuddlesEffect					_puddlesEffect;

		private Vector2							_position;
		private PostProcessProfile				_ppProfile;
		private Camera							_mainCamera;
		private bool							_goOn;

		private WaitForSeconds					_waitForSeconds = new WaitForSeconds(0.5f);

		private void OnEnable()
		{
			StartCoroutine(UpdateHeight());
		}

		private IEnumerator UpdateHeight()
		{
			// The integer overload of Random.Range excludes its upper bound, so the delay is 1 or
			// 2 seconds.
			yield return new WaitForSeconds(Random.Range(1, 3));

			SetParameters();

			if (TryGetComponent<Collider>(out var collider))
			{
				collider.enabled = true;
			}

			_mainCamera = CameraManager.Instance.CameraMain;

			if (_goOn)
			{
				while (_goOn)
				{
					_position = _mainCamera.WorldToViewportPoint(transform.position);
					// Viewport y runs from 0 at the bottom of the view to 1 at the top. An object
					// at y 0.3 gives Height 0.3, one above the view gives 1, and one below gives
					// 1, or 0 when _set0IfUnderTheCamera is set.
					if (_position.y < 0)
					{
						if (!_set0IfUnderTheCamera)
							_puddlesEffect.Height.value = 1;
						else
							_puddlesEffect.Height.value = 0;
					}
					else if (_position.y > 1)
					{
						_puddlesEffect.Height.value = 1;
					}
					else
					{
						_puddlesEffect.Height.value = Mathf.Clamp(_position.y, 0, 1);
					}

					// Example: with limits (2, 2) and viewport x 2.5, the loop waits half a second
					// before the next update; inside the limits, or with _updateEachFrame set, it
					// updates every frame.
					if (!_updateEachFrame && (_position.x >= _updateEachFrameLimits.x || _position.x <= -_updateEachFrameLimits.x || _position.y >= _updateEachFrameLimits.y || _position.y <= -_updateEachFrameLimits.y))
						yield return _waitForSeconds;
					else
						yield return null;
				}

				if (_ppProfile != null)
				{
					Destroy(_ppProfile);
				}
				_ppProfile = null;
			}
		}

		private void OnDisable()
		{
			// Clearing _goOn ends the height loop the next time the coroutine resumes, and weight
			// 0 hides the effect.
			_goOn = false;
			_ppVolume.weight = 0;
		}

		private void OnDestroy()
		{
			_goOn = false;
			_ppVolume.weight = 0;
			if (_ppProfile != null)
			{
				Destroy(_ppProfile);
			}
			_ppProfile = null;
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position + Vector3.left * 10, transform.position + Vector3.right * 10);
		}

		/// <summary>
		/// Set PuddlesEffect parameters
		/// </summary>
		public void SetParameters()
		{
			_ppProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
			_puddlesEffect = ScriptableObject.CreateInstance<PuddlesEffect>();
			_ppProfile.AddSettings(_puddlesEffect);

			_ppVolume.profile = _ppProfile;
			_puddlesEffect.enabled.value = true;
			_puddlesEffect.MaskColor.overrideState = true;
			_puddlesEffect.MaskColor.value = _maskColor;
			_puddlesEffect.Height.overrideState = true;
			_puddlesEffect.PondBrightness.overrideState = true;
			_puddlesEffect.PondBrightness.value = _pondBrightness;
			_puddlesEffect.DistortionScale.overrideState = true;
			_puddlesEffect.DistortionScale.value = _distortionScale;
			_puddlesEffect.DistortionFactor.overrideState = true;
			_puddlesEffect.DistortionFactor.value = _distortionFactor;
			_puddlesEffect.DistortionSpeed.overrideState = true;
			_puddlesEffect.DistortionSpeed.value = _distortionSpeed;
			_puddlesEffect.ZeroChannelSensibility.overrideState = true;
			_puddlesEffect.ZeroChannelSensibility.value = _zeroChannelSensibility;
			_puddlesEffect.OneChannelsMaxDifference.overrideState = true;
			_puddlesEffect.OneChannelsMaxDifference.value = _oneChannelsMaxDifference;

			// A fixed height is written once here and _goOn stays false, so UpdateHeight skips its
			// loop.
			if (_useFixedCameraHeight)
			{
				_puddlesEffect.Height.value = _height;
				_goOn = false;
			}
			else
			{
				_goOn = true;
			}

			_ppVolume.weight = 1;
		}
	}
}
