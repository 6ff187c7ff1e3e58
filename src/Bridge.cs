/*
 * Animates a bridge of pooled plates between a stack held on a slider inside a container and a row
 * laid out from a start point. Animated switches run a coroutine that waits for the current
 * DOTween sequence or an interruption flag. The opening path slides the stack out, then PlacePlate
 * lays one plate per call and re-arms itself through its sequence's OnComplete; closing mirrors
 * this through WithdrawPlate and a final retraction. _status, _indexPlate, _interrupted and the
 * single live sequence are the state every step reads. Instant switches and initialization snap
 * the plates to an end layout and ask the pathfinding graph to refresh over the span.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
	[RequireComponent(typeof(BridgeVisualEffects))]
	public class Bridge : ActiveElement, MMEventListener<GameEvents.UnloadScene>
	{
		private BridgeVisualEffects _visualEffects;

		private BridgeSoundEffects _sfx;

		[SerializeField]
		[Tooltip("Indicates if the bridge will open from left to right.")]
		private bool _leftToRight = true;

		/// <summary>
		/// Sizes the plate array on initialization and reset, and the layout formulas also use it
		/// directly, so it has to equal _plates.Length whenever plates are positioned.
		/// </summary>
		[SerializeField]
		[Range(1f, 50f)]
		[Tooltip("The number of bridge plates.")]
		private int _numberPlates = 5;

		/// <summary>
		/// Its size drives all spacing: size.x is the step between plate centres along the span,
		/// and size.y / 2 is how far the laid plates sit below the start point.
		/// </summary>
		[Header("General")]
		[SerializeField]
		[Tooltip("The ground box collider of a plate")]
		private BoxCollider2D _bridgePlateCollider;

		[SerializeField]
		[Tooltip("The slider game object in the bridge prefab.")]
		private GameObject _slider;

		[SerializeField]
		[Tooltip("The start point gameobject in the bridge prefab.")]
		private GameObject _startPoint;

		/// <summary>
		/// Enabled only while the stack slides out on an animated opening; the first PlacePlate
		/// call and both instant switches turn it off. Its offset is half its width toward the
		/// opening side, so with size.x 2 the offset x is 1 (or -1) and its inner edge sits on its
		/// origin.
		/// </summary>
		[SerializeField]
		[Tooltip("The safe collider.")]
		private BoxCollider2D _safeCollider;

		/// <summary>
		/// Also fixes where the closed slider rests: at local x -(_offsetStackY * (_numberPlates -
		/// 0.5)) for left to right, mirrored otherwise. Each plate step shifts the remaining stack
		/// by this amount.
		/// </summary>
		[Header("Stack")]
		[SerializeField]
		[Range(0f, 3f)]
		[Tooltip("The distance between plates when they are on stack.")]
		private float _offsetStackY;

		[Header("Animations")]
		[SerializeField]
		[Range(0f, 5f)]
		[Tooltip("The time the stack leaves/enters the container.")]
		private float _slideOutTime = 0.5f;

		[SerializeField]
		[Range(0f, 5f)]
		[Tooltip("The time of each rotation of the stack.")]
		private float _rotationTime = 1f;

		[SerializeField]
		[Range(0f, 5f)]
		[Tooltip("The time to lower/raise the stack after a rotation.")]
		private float _placingPlateTime = 0.1f;

		/// <summary>
		/// Each loop of the dot's half-turn lasts _slideOutTime / _numberTurns, so with the
		/// defaults 0.5 and 2 each loop takes 0.25 and the loops together match the slide.
		/// </summary>
		[SerializeField]
		[Range(0f, 10f)]
		[Tooltip("The number of turns of the moving dot when the stack leaves/enters the container.")]
		private int _numberTurns = 2;

		[Space]
		[SerializeField]
		[Tooltip("The moving dot game object on the front container.")]
		private GameObject _movingDot;

		/// <summary>
		/// Index 0 is the plate nearest the start point; plates come from the level pool and are
		/// parented to the slider while stacked and to the start point once laid.
		/// </summary>
		private BridgePlate[] _plates;

		/// <summary>
		/// While placing, the index of the next plate to lay, equal to the count already laid;
		/// while withdrawing, the count still laid, so the next plate lifted is _indexPlate - 1.
		/// Its parity picks the slider's resting rotation: even gives 0 degrees, odd gives 180.
		/// </summary>
		private int _indexPlate;

		private BridgeStatus _status;

		/// <summary>
		/// Every builder kills this sequence before assigning a new one, and the coroutines poll it
		/// to learn when a step has ended.
		/// </summary>
		private Sequence _actualTweenSequence;

		/// <summary>
		/// Raised by PlacePlate or WithdrawPlate when Active no longer matches their direction; it
		/// releases a coroutine's wait loop, and that coroutine clears it before resuming the other
		/// way.
		/// </summary>
		private bool _interrupted;

		/// <summary>
		/// Kept so instant switches and resets can stop a pending animated switch.
		/// </summary>
		private Coroutine _activationCoroutine;

		private Coroutine _deactivationCoroutine;

		#region Life Cycle

		/// <summary>
		/// Plates are requested and parented to the slider at its origin, and the sound setup is
		/// handed the last plate, the one at the far end of the span.
		/// </summary>
		protected override void Initialization()
		{
			base.Initialization();

			_visualEffects = GetComponent<BridgeVisualEffects>();
			_visualEffects.SetupElements(_leftToRight, _numberPlates, _bridgePlateCollider, _offsetStackY);

			_sfx = GetComponent<BridgeSoundEffects>();

			_plates = new BridgePlate[_numberPlates];

			for (int i = 0; i < _plates.Length; i++)
			{
				_plates[i] = LevelManager.Instance.RequestObject(PooledTypes.Types.BridgePlate, _slider.transform).GetComponent<BridgePlate>();
				_plates[i].transform.localPosition = Vector3.zero;
			}

			_sfx.SetupSfx(_plates[_numberPlates - 1]);

			if (_leftToRight)
				_safeCollider.offset = new Vector2(_safeCollider.size.x / 2, _safeCollider.offset.y);
			else
				_safeCollider.offset = new Vector2(_safeCollider.size.x / -2, _safeCollider.offset.y);
		}

		/// <summary>
		/// InstantDeactivation sets _status to Disable, so the check below sets _indexPlate to 0
		/// here. Listening for scene unloads starts after the base call and stops in OnDestroy.
		/// </summary>
		protected override void LateInitialization()
		{
			InstantDeactivation();

			if (_status == BridgeStatus.Disable)
				_indexPlate = 0;
			else if (_status == BridgeStatus.Enable)
				_indexPlate = _plates.Length - 1;

			// Nulling the reference makes the coroutines' wait loops see no running step.
			if (_actualTweenSequence != null)
				_actualTweenSequence.Kill();

			_actualTweenSequence = null;
			_interrupted = false;

			base.LateInitialization();

			this.MMEventStartListening<GameEvents.UnloadScene>();
		}

		/// <summary>
		/// Coroutines and the sequence are stopped before any plate is touched, so no tween acts on
		/// plates that have gone back to the pool. A fresh set is then requested and parented to
		/// the slider at its origin. Both sound events are ended before the sound setup is bound to
		/// the new last plate.
		/// </summary>
		protected override void ResetElement()
		{
			if (_activationCoroutine != null)
				StopCoroutine(_activationCoroutine);

			if (_deactivationCoroutine != null)
				StopCoroutine(_deactivationCoroutine);

			if (_actualTweenSequence != null)
				_actualTweenSequence.Kill();

			for (int i = 0; i < _plates.Length; i++)
			{
				_plates[i].DeactivatePlate();
				_plates[i].DeactivateLeftLight();
				_plates[i].DeactivateRightLight();

				LevelManager.Instance.GiveBackObject(PooledTypes.Types.BridgePlate, _plates[i].gameObject);
			}

			_plates = new BridgePlate[_numberPlates];

			for (int i = 0; i < _plates.Length; i++)
			{
				_plates[i] = LevelManager.Instance.RequestObject(PooledTypes.Types.BridgePlate, _slider.transform).GetComponent<BridgePlate>();
				_plates[i].transform.localPosition = Vector3.zero;
			}

			_sfx.EndClosingEvent();
			_sfx.EndOpeningEvent();

			_sfx.SetupSfx(_plates[_numberPlates - 1]);

			base.ResetElement();
		}

		#endregion

		#region Public checkers

		/// <summary>
		/// Switches fired by other elements animate, while the parameterless override below snaps
		/// straight to the end layout.
		/// </summary>
		public override void Switch(ActiveElement activator)
		{
			SwitchWithCoroutine();
		}

		public override void Switch(InteractiveElement activator)
		{
			SwitchWithCoroutine();
		}

		protected override void Switch()
		{
			Active = !Active;

			if (Active)
				InstantActivation();
			else
				InstantDeactivation();
		}

		/// <summary>
		/// Active is flipped before the coroutine starts. PlacePlate and WithdrawPlate read Active
		/// on every step, so they see the new target at once and raise _interrupted if a step in
		/// the other direction is under way.
		/// </summary>
		protected void SwitchWithCoroutine()
		{
			Active = !Active;

			if (Active)
				_activationCoroutine = StartCoroutine(Activate());
			else
				_deactivationCoroutine = StartCoroutine(Deactivate());
		}

		/// <summary>
		/// Laid layout: plate i is centred at size.x * (i + 0.5) toward the opening side and size.y
		/// / 2 below the start point. With size.x 1 and five plates the centres run from 0.5 to 4.5
		/// and the slider ends at 5. World rotations are zeroed because the plates are reparented
		/// to the start point.
		/// </summary>
		private void InstantActivation()
		{
			if (_activationCoroutine != null)
				StopCoroutine(_activationCoroutine);

			if (_deactivationCoroutine != null)
				StopCoroutine(_deactivationCoroutine);

			if (_actualTweenSequence != null)
				_actualTweenSequence.Kill();
			
			_status = BridgeStatus.Enable;

			_visualEffects.ActivateBeam(_leftToRight, _numberPlates, _bridgePlateCollider, true);
			_visualEffects.SwitchOffContainer(true);

			_movingDot.transform.rotation = Quaternion.Euler(0, 0, 0);

			if (_leftToRight)
            {
				for (int i = 0; i < _plates.Length; i++)
				{
					_plates[i].transform.SetParent(_startPoint.transform);
					_plates[i].transform.rotation = Quaternion.Euler(0, 0, 0);
					_plates[i].transform.localPosition = Vector3.right * _bridgePlateCollider.size.x * (i + 0.5f) +
					                                     Vector3.down * (_bridgePlateCollider.size.y / 2);

					_plates[i].ActivatePlate();
				}

				_slider.transform.localPosition =
					Vector3.right * _bridgePlateCollider.size.x * _numberPlates + Vector3.down * (_bridgePlateCollider.size.y / 2);
			}
			else
            {
				for (int i = 0; i < _plates.Length; i++)
				{
					_plates[i].transform.SetParent(_startPoint.transform);
					_plates[i].transform.rotation = Quaternion.Euler(0, 0, 0);
					_plates[i].transform.localPosition = Vector3.left * _bridgePlateCollider.size.x * (i + 0.5f) +
					                                     Vector3.down * (_bridgePlateCollider.size.y / 2);

					_plates[i].ActivatePlate();
				}

				_slider.transform.localPosition =
					Vector3.left * _bridgePlateCollider.size.x * _numberPlates + Vector3.down * (_bridgePlateCollider.size.y / 2);
			}

			_safeCollider.enabled = false;

			// The refresh bounds are centred half a span from the start point and sized span by
			// plate height. A start point at the origin, size.x 1 and five plates gives centre x
			// 2.5 (or -2.5) and size 5 by size.y. The same bounds are sent on opening and on
			// closing.
			if (_leftToRight)
				GameEvents.UpdateAstarGraph.Trigger(new Bounds(
					_startPoint.transform.position + Vector3.right * _bridgePlateCollider.size.x * _numberPlates / 2,
					new Vector3(_bridgePlateCollider.size.x * _numberPlates, _bridgePlateCollider.size.y, 1)));
			else
				GameEvents.UpdateAstarGraph.Trigger(new Bounds(
					_startPoint.transform.position + Vector3.left * _bridgePlateCollider.size.x * _numberPlates / 2,
					new Vector3(_bridgePlateCollider.size.x * _numberPlates, _bridgePlateCollider.size.y, 1)));
		}

		/// <summary>
		/// Stacked layout: the slider turns a quarter turn (-90 for left to right), so its local up
		/// points toward the opening side, and plate i sits _offsetStackY * i up that axis. With
		/// _offsetStackY 0.2 and five plates the slider's local x is -0.9, so the top plate's
		/// centre ends 0.1 short of local x 0, where the slide-out stops.
		/// </summary>
		private void InstantDeactivation()
		{
			if (_activationCoroutine != null)
				StopCoroutine(_activationCoroutine);

			if (_deactivationCoroutine != null)
				StopCoroutine(_deactivationCoroutine);

			if (_actualTweenSequence != null)
				_actualTweenSequence.Kill();
			
			_status = BridgeStatus.Disable;

			_visualEffects.DeactivateBeam(_leftToRight, _numberPlates, _bridgePlateCollider, true);
			_visualEffects.SwitchOnContainer(true);

			_movingDot.transform.rotation = Quaternion.Euler(0, 0, 0);

			if (_leftToRight)
            {
				_slider.transform.localPosition =
					Vector3.down * (_bridgePlateCollider.size.y / 2) + Vector3.left * (_offsetStackY * (_numberPlates - 0.5f));
				_slider.transform.rotation = Quaternion.Euler(0, 0, -90);

				for (int i = 0; i < _plates.Length; i++)
				{
					_plates[i].transform.SetParent(_slider.transform);
					_plates[i].transform.localRotation = Quaternion.Euler(0, 0, 0);
					_plates[i].transform.localPosition =
						Vector3.right * (_bridgePlateCollider.size.x / 2) + Vector3.up * _offsetStackY * i;

					_plates[i].DeactivatePlate();
				}
			}
			else
            {
				_slider.transform.localPosition =
					Vector3.down * (_bridgePlateCollider.size.y / 2) + Vector3.right * (_offsetStackY * (_numberPlates - 0.5f));
				_slider.transform.rotation = Quaternion.Euler(0, 0, 90);

				for (int i = 0; i < _plates.Length; i++)
				{
					_plates[i].transform.SetParent(_slider.transform);
					_plates[i].transform.localRotation = Quaternion.Euler(0, 0, 0);
					_plates[i].transform.localPosition =
						Vector3.left * (_bridgePlateCollider.size.x / 2) + Vector3.up * _offsetStackY * i;

					_plates[i].DeactivatePlate();
				}
			}

			_safeCollider.enabled = false;

			if (_leftToRight)
				GameEvents.UpdateAstarGraph.Trigger(new Bounds(
					_startPoint.transform.position + Vector3.right * _bridgePlateCollider.size.x * _numberPlates / 2,
					new Vector3(_bridgePlateCollider.size.x * _numberPlates, _bridgePlateCollider.size.y, 1)));
			else
				GameEvents.UpdateAstarGraph.Trigger(new Bounds(
					_startPoint.transform.position + Vector3.left * _bridgePlateCollider.size.x * _numberPlates / 2,
					new Vector3(_bridgePlateCollider.size.x * _numberPlates, _bridgePlateCollider.size.y, 1)));
		}

		#endregion

		#region Coroutines

		/// <summary>
		/// The wait loop lets a running step finish, or ends early once a step raises _interrupted;
		/// it polls once per frame.
		/// </summary>
		private IEnumerator Activate()
		{
			_sfx.PlayOpeningEvent();
			_visualEffects.ActivateBeam(_leftToRight, _numberPlates, _bridgePlateCollider, false);

			while (_actualTweenSequence != null && _actualTweenSequence.IsActive() && !_interrupted)
				yield return new WaitForEndOfFrame();

			// From a closed state or during the retraction, the stack opens from the first plate.
			// The slider moves to local x 0 while the dot makes _numberTurns half-turns from an
			// angle read when the sequence is built. After a _placingPlateTime pause the slider
			// turns upright and the container switches off. With the defaults 0.5, 0.1 and 1, the
			// turn runs from 0.6 s to 1.6 s and the appended interval calls PlacePlate at 1.7 s.
			if (_status == BridgeStatus.Disable || _status == BridgeStatus.FirstRotation)
			{
				_status = BridgeStatus.FirstRotation;

				_indexPlate = 0;

				_safeCollider.enabled = true;

				if (_actualTweenSequence != null)
					_actualTweenSequence.Kill();

				_actualTweenSequence = DOTween.Sequence();

				_actualTweenSequence.Insert(0f, _slider.transform.DOLocalMoveX(0f, _slideOutTime));

				if (_leftToRight)
					_actualTweenSequence.Insert(0f,
						_movingDot.transform
							.DORotate(new Vector3(0, 0, _movingDot.transform.rotation.eulerAngles.z + 180), _slideOutTime / _numberTurns)
							.SetLoops(_numberTurns));
				else
					_actualTweenSequence.Insert(0f,
						_movingDot.transform
							.DORotate(new Vector3(0, 0, _movingDot.transform.rotation.eulerAngles.z - 180), _slideOutTime / _numberTurns)
							.SetLoops(_numberTurns));

				_actualTweenSequence.Insert(_slideOutTime + _placingPlateTime,
					_slider.transform.DORotate(Vector3.zero, _rotationTime).OnComplete(() =>
					{
						_visualEffects.SwitchOffContainer(false);
					}));

				_actualTweenSequence.AppendInterval(_placingPlateTime);

				_actualTweenSequence.OnComplete(PlacePlate);

				_actualTweenSequence.Play();
			}
			else if (_status == BridgeStatus.Sliding)
			{
				_interrupted = false;

				_indexPlate--;

				if (_indexPlate % 2 == 0)
					_slider.transform.rotation = Quaternion.Euler(0, 0, 0);
				else
					_slider.transform.rotation = Quaternion.Euler(0, 0, 180);

				for (int i = _indexPlate; i < _plates.Length; i++)
				{
					if (_plates[i].transform.localPosition.x < 0)
						_plates[i].transform.localPosition = new Vector3(_bridgePlateCollider.size.x / 2,
							-_plates[i].transform.localPosition.y, 0);
					else
						_plates[i].transform.localPosition = new Vector3(-_bridgePlateCollider.size.x / 2,
							-_plates[i].transform.localPosition.y, 0);
				}

				PlacePlate();
			}
		}

		/// <summary>
		/// Uses the same wait as Activate. From a fully laid bridge, _indexPlate starts at the
		/// plate count, so the first WithdrawPlate call lifts the last plate.
		/// </summary>
		private IEnumerator Deactivate()
		{
			_sfx.PlayClosingEvent();
			_visualEffects.DeactivateBeam(_leftToRight, _numberPlates, _bridgePlateCollider, false);

			while (_actualTweenSequence != null && _actualTweenSequence.IsActive() && !_interrupted)
				yield return new WaitForEndOfFrame();

			if (_status == BridgeStatus.Enable)
			{
				_status = BridgeStatus.Sliding;

				_indexPlate = _plates.Length;

				if (_actualTweenSequence != null)
					_actualTweenSequence.Kill();

				WithdrawPlate();
			}
			else if (_status == BridgeStatus.Sliding || _status == BridgeStatus.FirstRotation)
            {
				_status = BridgeStatus.Sliding;

				_interrupted = false;

				_indexPlate++;

				if (_indexPlate % 2 == 0)
					_slider.transform.rotation = Quaternion.Euler(0, 0, 0);
				else
					_slider.transform.rotation = Quaternion.Euler(0, 0, 180);

				for (int i = _indexPlate; i < _plates.Length; i++)
				{
					if (_plates[i].transform.localPosition.x < 0)
						_plates[i].transform.localPosition = new Vector3(_bridgePlateCollider.size.x / 2,
							-_plates[i].transform.localPosition.y, 0);
					else
						_plates[i].transform.localPosition = new Vector3(-_bridgePlateCollider.size.x / 2,
							-_plates[i].transform.localPosition.y, 0);
				}

				WithdrawPlate();
			}
		}

		#endregion

		#region More function

		/// <summary>
		/// Lays one plate per call. Each call moves the slider to the far edge of the last laid
		/// plate, size.x * (_indexPlate + 1), which is 1 for index 0 and size.x 1. It then snaps
		/// the slider's rotation to the parity of _indexPlate, swaps the side of the stack plates,
		/// and lays plate _indexPlate at its centre below the start point. If Active has turned
		/// false, it stops after the slider update and raises _interrupted for the waiting
		/// coroutine.
		/// </summary>
		private void PlacePlate()
		{
			// The first call after the slide-out leaves FirstRotation, and from then on the safe
			// collider stays off.
			if (_status != BridgeStatus.Sliding)
            {
				_status = BridgeStatus.Sliding;

				_safeCollider.enabled = false;
			}

			if (_leftToRight)
				_slider.transform.localPosition =
					new Vector3(_bridgePlateCollider.size.x * (_indexPlate + 1), _slider.transform.localPosition.y, 0);
			else
				_slider.transform.localPosition =
					new Vector3(-_bridgePlateCollider.size.x * (_indexPlate + 1), _slider.transform.localPosition.y, 0);

			if (_indexPlate % 2 == 0)
				_slider.transform.rotation = Quaternion.Euler(0, 0, 0);
			else
				_slider.transform.rotation = Quaternion.Euler(0, 0, 180);

			for (int i = _indexPlate; i < _plates.Length; i++)
			{
				if (_plates[i].transform.localPosition.x < 0)
					_plates[i].transform.localPosition =
						new Vector3(_bridgePlateCollider.size.x / 2, _plates[i].transform.localPosition.y, 0);
				else
					_plates[i].transform.localPosition =
						new Vector3(-_bridgePlateCollider.size.x / 2, _plates[i].transform.localPosition.y, 0);
			}

			// The plate laid in the previous step loses its lights before the newly laid one is
			// lit below.
			if (_indexPlate > 0)
			{
				_plates[_indexPlate - 1].DeactivateLeftLight();
				_plates[_indexPlate - 1].DeactivateRightLight();
			}

			if (!Active)
			{
				_interrupted = true;
				return;
			}

			_plates[_indexPlate].ActivatePlate();

			_plates[_indexPlate].transform.SetParent(_startPoint.transform);
			_plates[_indexPlate].transform.rotation = Quaternion.Euler(0, 0, 0);

			if (_leftToRight)
				_plates[_indexPlate].transform.localPosition = Vector3.right * _bridgePlateCollider.size.x * (_indexPlate + 0.5f) + Vector3.down * (_bridgePlateCollider.size.y / 2);
			else
				_plates[_indexPlate].transform.localPosition = Vector3.left * _bridgePlateCollider.size.x * (_indexPlate + 0.5f) + Vector3.down * (_bridgePlateCollider.size.y / 2);

			_indexPlate++;

			// While plates remain, the new last plate lights its leading side and the remaining
			// stack drops by _offsetStackY; only then does the slider turn. Every drop starts at
			// 0, so Duration(true) at that point equals _placingPlateTime.
			if (_indexPlate < _plates.Length)
			{
				if (_leftToRight)
					_plates[_indexPlate - 1].ActivateRightLight();
				else
					_plates[_indexPlate - 1].ActivateLeftLight();

				float time;
				float angle = CalculateAngle();

				if (_actualTweenSequence != null)
					_actualTweenSequence.Kill();

				_actualTweenSequence = DOTween.Sequence();

				for (int i = _indexPlate; i < _plates.Length; i++)
					_actualTweenSequence.Insert(0f, _plates[i].transform
						.DOLocalMoveY(_plates[i].transform.localPosition.y - _offsetStackY, _placingPlateTime));

				time = _actualTweenSequence.Duration(true);

				_actualTweenSequence.Insert(time, _slider.transform.DORotate(new Vector3(0, 0, angle), _rotationTime));

				_actualTweenSequence.OnComplete(PlacePlate);

				_actualTweenSequence.Play();
			}
			else
            {
				_sfx.EndOpeningEvent();

				_status = BridgeStatus.Enable;

				InstantActivation();
			}
		}

		/// <summary>
		/// Reverses PlacePlate one plate per call. The slider moves to the near edge of the last
		/// laid plate, size.x * (_indexPlate - 1), which is x 4 for five plates and size.x 1. The
		/// stack is then snapped and mirrored and its lights go off. If Active has turned true, it
		/// raises _interrupted and stops before lifting anything; otherwise plate _indexPlate - 1
		/// goes back onto the slider at local y 0.
		/// </summary>
		private void WithdrawPlate()
		{
			if (_leftToRight)
				_slider.transform.localPosition =
					new Vector3(_bridgePlateCollider.size.x * (_indexPlate - 1), _slider.transform.localPosition.y, 0);
			else
				_slider.transform.localPosition =
					new Vector3(-_bridgePlateCollider.size.x * (_indexPlate - 1), _slider.transform.localPosition.y, 0);

			if (_indexPlate % 2 == 0)
				_slider.transform.rotation = Quaternion.Euler(0, 0, 0);
			else
				_slider.transform.rotation = Quaternion.Euler(0, 0, 180);

			for (int i = _indexPlate; i < _plates.Length; i++)
			{
				if (_plates[i].transform.localPosition.x < 0)
					_plates[i].transform.localPosition =
						new Vector3(_bridgePlateCollider.size.x / 2, _plates[i].transform.localPosition.y, 0);
				else
					_plates[i].transform.localPosition =
						new Vector3(-_bridgePlateCollider.size.x / 2, _plates[i].transform.localPosition.y, 0);

				_plates[i].DeactivateLeftLight();
				_plates[i].DeactivateRightLight();
			}

			// On the first step _indexPlate equals the count, so this is skipped; later calls
			// arrive with _indexPlate of at least 1.
			if (_indexPlate < _plates.Length)
			{
				_plates[_indexPlate - 1].DeactivateLeftLight();
				_plates[_indexPlate - 1].DeactivateRightLight();
			}

			if (Active)
			{
				_interrupted = true;
				return;
			}

			_indexPlate--;

			_plates[_indexPlate].DeactivatePlate();
			_plates[_indexPlate].transform.SetParent(_slider.transform);

			// The lifted plate's side comes from the slider's Euler z, which the parity snap above
			// has just set to 0 or 180.
			if (_slider.transform.rotation.eulerAngles.z == 0f)
            {
				if (_leftToRight)
					_plates[_indexPlate].transform.localPosition = new Vector3(_bridgePlateCollider.size.x / 2, 0, 0);
				else
					_plates[_indexPlate].transform.localPosition = new Vector3(-_bridgePlateCollider.size.x / 2, 0, 0);
			}
            else
            {
				if (_leftToRight)
					_plates[_indexPlate].transform.localPosition = new Vector3(-_bridgePlateCollider.size.x / 2, 0, 0);
				else
					_plates[_indexPlate].transform.localPosition = new Vector3(_bridgePlateCollider.size.x / 2, 0, 0);
			}

			// Closing turns the slider first and then shifts the stack plates by -_offsetStackY in
			// local y, the reverse order of PlacePlate. Each target is fixed from the plate's
			// local y when the sequence is built.
			if (_indexPlate > 0)
            {
				if (_leftToRight)
					_plates[_indexPlate - 1].ActivateRightLight();
				else
					_plates[_indexPlate - 1].ActivateLeftLight();

				float time;
				float angle = CalculateAngle();

				if (_actualTweenSequence != null)
					_actualTweenSequence.Kill();

				_actualTweenSequence = DOTween.Sequence();

				_actualTweenSequence.Insert(0f, _slider.transform.DORotate(new Vector3(0, 0, angle), _rotationTime));

				time = _actualTweenSequence.Duration(true);

				for (int i = _indexPlate; i < _plates.Length; i++)
					_actualTweenSequence.Insert(time, _plates[i].transform
						.DOLocalMoveY(_plates[i].transform.localPosition.y - _offsetStackY, _placingPlateTime));

				_actualTweenSequence.OnComplete(WithdrawPlate);

				_actualTweenSequence.Play();
			}
			else
            {
				_indexPlate = 0;

				_status = BridgeStatus.FirstRotation;

				_sfx.EndClosingEvent();

				_visualEffects.SwitchOnContainer(false);

				if (_actualTweenSequence != null)
					_actualTweenSequence.Kill();

				_actualTweenSequence = DOTween.Sequence();

				if (_leftToRight)
                {
					_actualTweenSequence.Insert(0f, _slider.transform.DORotate(new Vector3(0, 0, 90), _rotationTime));
					_actualTweenSequence.Insert(_rotationTime + _placingPlateTime,
						_slider.transform.DOLocalMoveX(-(_offsetStackY * (_numberPlates - 0.5f)), _slideOutTime));
					_actualTweenSequence.Insert(_rotationTime + _placingPlateTime,
						_movingDot.transform
							.DORotate(new Vector3(0, 0, _movingDot.transform.rotation.eulerAngles.z - 180), _slideOutTime / _numberTurns)
							.SetLoops(_numberTurns));
				}
				else
                {
					_actualTweenSequence.Insert(0f, _slider.transform.DORotate(new Vector3(0, 0, -90), _rotationTime));
					_actualTweenSequence.Insert(_rotationTime + _placingPlateTime,
						_slider.transform.DOLocalMoveX(_offsetStackY * (_numberPlates - 0.5f), _slideOutTime));
					_actualTweenSequence.Insert(_rotationTime + _placingPlateTime,
						_movingDot.transform
							.DORotate(new Vector3(0, 0, _movingDot.transform.rotation.eulerAngles.z + 180), _slideOutTime / _numberTurns)
							.SetLoops(_numberTurns));
				}

				_actualTweenSequence.AppendInterval(_placingPlateTime);

				_actualTweenSequence.OnComplete(() =>
				{
					_status = BridgeStatus.Disable;

					InstantDeactivation();
				});

				_actualTweenSequence.Play();
			}
		}

		/// <summary>
		/// Returns the next slider target: ±179 when the slider is upright and ±1 when it has been
		/// snapped to 180. The sign is set by _leftToRight and reverses between opening and
		/// closing, so left to right while opening gives -179 and then -1. The upright test reads
		/// the quaternion's z component, which is 0 at 0 degrees and ±1 at 180 about z. Stopping
		/// one degree short leaves the exact pose to the next step's parity snap.
		/// </summary>
		private float CalculateAngle()
        {
			if (Active)
            {
				if (_leftToRight)
                {
					if (_slider.transform.rotation.z == 0)
						return -179f;
					else
						return -1f;
                }
                else
                {
					if (_slider.transform.rotation.z == 0)
						return 179f;
					else
						return 1f;
				}
			}
            else
            {
				if (_leftToRight)
                {
					if (_slider.transform.rotation.z == 0)
						return 179f;
					else
						return 1f;
				}
				else
                {
					if (_slider.transform.rotation.z == 0)
						return -179f;
					else
						return -1f;
				}
			}
        }

		#endregion

		#region MMEvent Functions

		/// <summary>
		/// An empty scene path, or this object's own scene path, returns every plate to the pool
		/// and ends both sound events; _plates still holds the returned references afterwards.
		/// </summary>
		public void OnMMEvent(GameEvents.UnloadScene eventType)
		{
			if (eventType.PathScene.Equals(string.Empty) || eventType.PathScene.Equals(gameObject.scene.path))
			{
				for (int i = 0; i < _plates.Length; i++)
                {
					_plates[i].DeactivatePlate();
					_plates[i].DeactivateLeftLight();
					_plates[i].DeactivateRightLight();

					LevelManager.Instance.GiveBackObject(PooledTypes.Types.BridgePlate, _plates[i].gameObject);
				}

				_sfx.EndClosingEvent();
				_sfx.EndOpeningEvent();
			}
		}

		#endregion

		/// <summary>
		/// Pairs with the listening started in LateInitialization.
		/// </summary>
		private void OnDestroy()
		{
			this.MMEventStopListening<GameEvents.UnloadScene>();
		}

		#region Gizmos

		/// <summary>
		/// Draws the slider pivot in blue, and in green the start point, the span end, the top and
		/// bottom edges of the span and an arrow toward the opening side. It also writes the safe
		/// collider offset by the same rule as Initialization, so the collider shown in the editor
		/// follows _leftToRight.
		/// </summary>
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(_slider.transform.position, 0.05f);
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(_startPoint.transform.position, 0.05f);

			if (_leftToRight)
            {
				Gizmos.DrawSphere(_startPoint.transform.position + Vector3.right * _bridgePlateCollider.size.x * _numberPlates,
					0.05f);
				Gizmos.DrawLine(_startPoint.transform.position,
					_startPoint.transform.position + Vector3.right * _bridgePlateCollider.size.x * _numberPlates);
				Gizmos.DrawLine(_startPoint.transform.position + Vector3.down * _bridgePlateCollider.size.y,
					_startPoint.transform.position + Vector3.right * _bridgePlateCollider.size.x * _numberPlates +
					Vector3.down * _bridgePlateCollider.size.y);
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(0f, 0.5f, 0f),
					_startPoint.transform.position + new Vector3(0.5f, 0.5f, 0f));
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(0.25f, 0.75f, 0f),
					_startPoint.transform.position + new Vector3(0.5f, 0.5f, 0f));
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(0.25f, 0.25f, 0f),
					_startPoint.transform.position + new Vector3(0.5f, 0.5f, 0f));

				_safeCollider.offset = new Vector2(_safeCollider.size.x / 2, _safeCollider.offset.y);
			}
			else
            {
				Gizmos.DrawSphere(_startPoint.transform.position + Vector3.left * _bridgePlateCollider.size.x * _numberPlates,
					0.05f);
				Gizmos.DrawLine(_startPoint.transform.position,
					_startPoint.transform.position + Vector3.left * _bridgePlateCollider.size.x * _numberPlates);
				Gizmos.DrawLine(_startPoint.transform.position + Vector3.down * _bridgePlateCollider.size.y,
					_startPoint.transform.position + Vector3.left * _bridgePlateCollider.size.x * _numberPlates +
					Vector3.down * _bridgePlateCollider.size.y);
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(0f, 0.5f, 0f),
					_startPoint.transform.position + new Vector3(-0.5f, 0.5f, 0f));
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(-0.25f, 0.75f, 0f),
					_startPoint.transform.position + new Vector3(-0.5f, 0.5f, 0f));
				Gizmos.DrawLine(_startPoint.transform.position + new Vector3(-0.25f, 0.25f, 0f),
					_startPoint.transform.position + new Vector3(-0.5f, 0.5f, 0f));

				_safeCollider.offset = new Vector2(_safeCollider.size.x / -2, _safeCollider.offset.y);
			}
		}

		#endregion

		#region Getters & Setters

		public int GetNumberPlates()
		{
			return _numberPlates;
		}

		public float GetOffsetStackY()
		{
			return _offsetStackY;
		}

		public BoxCollider2D GetPlateCollider()
		{
			return _bridgePlateCollider;
		}

		public bool GetLeftToRight()
		{
			return _leftToRight;
		}

		/// <summary>
		/// Read each time a rotation tween is built, so a new value applies from the next step and
		/// does not change a sequence already playing.
		/// </summary>
		public float RotationTime
		{
			get => _rotationTime;
			set => _rotationTime = value;
		}

		#endregion

		/// <summary>
		/// Disable means stacked in the container and Enable means fully laid. FirstRotation covers
		/// the slide-out and first turn, and again the final retraction; Sliding covers the
		/// plate-by-plate steps in either direction.
		/// </summary>
		private enum BridgeStatus
		{
			Disable,
			Enable,
			FirstRotation,
			Sliding
		}
	}
}
