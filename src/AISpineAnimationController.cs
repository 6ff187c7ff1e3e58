/*
 * Turns the AI brain's state into animation requests each time ProcessAnimation is called, writing
 * them into the character's NextAnimationDictionary lists. Each write clears a list and refills it
 * with a sequence, usually a one-shot request followed by an empty request. Boolean flags record
 * which sequence has been queued, so an entry sequence is queued once when a state begins and an
 * end sequence once when it ends, instead of on every call. Timed behaviour runs in coroutines: a
 * randomly spaced idle loop while hunting an unreachable enemy, a stomp that lunges beside the
 * enemy and enables a hit collider for part of the clip, and a delayed celebration.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using Random = UnityEngine.Random;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// Drives search, alert, hunt-idle, stomp and celebration animations by queueing requests on
	/// the body override track (OVERRIDE_LOW_1), based on the brain's state.
	/// </summary>
	public class AISpineAnimationController : AIAnimationController
	{
		/// <summary>
		/// The argument order follows the inline names on this first request, and the requests
		/// below use the same order.
		/// </summary>
		private AnimationStructs.AnimationRequest _searchStartAnimationRequest = new AnimationStructs.AnimationRequest(
			CharacterStatus.CharacterAnimationStates.SearchStart,//state,
			false,//defaultAnimationToWait,
			0.2f,//timeOffset,
			1f,//speedOutOfSync,
			0.2f,//timeOffsetOutOfSync,
			1f,//speedInSync,
			false,//loop,
			false);//empty

		private AnimationStructs.AnimationRequest _searchFrontIdleAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchFrontIdle,
				true,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				true,
				false);

		private AnimationStructs.AnimationRequest _searchBackIdleAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchBackIdle,
				true,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				true,
				false);

		private AnimationStructs.AnimationRequest _searchBackEndAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchBackEnd,
				false,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				false,
				false);
		
		private AnimationStructs.AnimationRequest _searchFrontEndAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchFrontEnd,
				false,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				false,
				false);

		private AnimationStructs.AnimationRequest _searchTurnBackAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchTurnBack,
				false,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				true,
				false);
		
		/// <summary>
		/// Requests the SearchTurnBack state again, with the in-sync speed set to -1 instead of 1.
		/// </summary>
		private AnimationStructs.AnimationRequest _searchTurnFrontAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.SearchTurnBack,
				false,
				0f,
				1f,//speedOutOfSync,
				0f,
				-1f,
				true,
				false);

		private AnimationStructs.AnimationRequest _searchClearAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Clear,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				true,
				false);

		/// <summary>
		/// Empty requests have both loop and the last argument set to true, and they are queued
		/// after one-shot requests to close a sequence.
		/// </summary>
		private AnimationStructs.AnimationRequest _searchEmptyAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				true,
				true);

		private AnimationStructs.AnimationRequest _huntIdleAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.HuntIdle,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				false,
				false);

		private AnimationStructs.AnimationRequest _HuntEmptyAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty,
				false,
				0f,
				1f,//speedOutOfSync,
				0f,
				1f,
				true,
				true);
		
		private AnimationStructs.AnimationRequest _alertAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.PreHunt,
				false,
				0f,
				1f, //speedOutOfSync,
				0.2f,
				1f,
				false,
				false);

		private AnimationStructs.AnimationRequest _alertEmptyAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				true,
				true);

		private AnimationStructs.AnimationRequest _stompAnimation =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Stomp,
				false,//defaultAnimationToWait,
				0f,//timeOffset,
				1f,//speedOutOfSync,
				0.2f,//timeOffsetOutOfSync,
				1f,//speedInSync,
				false,//loop,
				false);//empty

		private AnimationStructs.AnimationRequest _stompEmptyAnimation =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				true,
				true);
		
		
		private AnimationStructs.AnimationRequest _celebrationAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.EnemyCelebrating,
				false,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				false,
				false);
		
		private AnimationStructs.AnimationRequest _celebrationEmptyAnimationRequest =
			new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Empty,
				true,
				0f,
				1f,//speedOutOfSync,
				0.2f,
				1f,
				true,
				true);

		/// <summary>
		/// Average spacing in seconds between hunt idle plays; HuntIdleCoroutine waits between half
		/// and one and a half times this value between plays.
		/// </summary>
		[SerializeField]
		private float _timeBetweenAnimations = 2.0f;
		
		[SerializeField]
		private float _celebrationStartDelay = 1.0f;
		
		private bool _searchAnimationStarted;
		/// <summary>
		/// These hold the facing when the search began and the facing shown by the queued turn
		/// animations. Comparing them decides between turn back and turn front, and which end clip
		/// plays.
		/// </summary>
		private int _searchInitialFlip;
		private int _searchCurrentFlip;
		
		private bool _alertAnimationStarted;
		
		private bool _stompStarted;
		[SerializeField]
		private AnimationReferenceAsset _stompAnimationAsset;
		[SerializeField]
		private Collider2D _meleeStompCollider;
		private Coroutine _stompAnimationCoroutine;
		
		private Coroutine _huntIdleAnimationsCoroutine;
		private bool _huntIdleAnimationStarted;
			
		private bool _celebrationStarted;
		private Coroutine _celebrationAnimationCoroutine;
		
		public override void ProcessAnimation()
		{
			// In these character modes nothing is queued and no flag changes, so the flag checks
			// resume from the same state once the mode changes.
			if (_brain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead
			    || _brain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Control
			    || _brain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Paused
			    || _brain.AICharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Script)
			{
				return;
			}
			
			if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Searching
			    && _brain.CanRotateHeadOnSearch)
			{
				if (!_searchAnimationStarted)
				{
					// Stops the hunt idle loop and clears its flag so that loop cannot queue over
					// the search start. Clearing the flag also keeps the hunt exit block below
					// from replacing the search sequence with a Clear in this same call.
					if (_huntIdleAnimationsCoroutine != null)
					{
						StopCoroutine(_huntIdleAnimationsCoroutine);
					}
					
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchStartAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchFrontIdleAnimationRequest);
					_searchAnimationStarted = true;
					_huntIdleAnimationStarted = false;

					_searchInitialFlip = _brain.AIPhysicsController.CollisionInformation.IsFlip;
					_searchCurrentFlip = _searchInitialFlip;
				}

				// Turns to the back when the forced ray direction is non-zero and differs from
				// both the starting and the current facing. Example: a start of 1 with direction
				// -1 queues a turn back and sets current to -1; a later direction of 1 matches the
				// start and triggers the turn front block below. A direction of 0 matches neither
				// block unless the search started at 0.
				if (_searchAnimationStarted
				    && _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection != 0
				    && _searchInitialFlip != _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection
				    && _searchCurrentFlip != _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection)
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchTurnBackAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchBackIdleAnimationRequest);
					
					_searchCurrentFlip = _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection;
				}

				if (_searchAnimationStarted
				    && _searchInitialFlip == _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection
				    && _searchCurrentFlip != _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection)
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchTurnFrontAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchFrontIdleAnimationRequest);
					
					_searchCurrentFlip = _brain.AIPerceivedWorld.SearchingInfo.ForceRayDirection;
				}
			}
			// Paused is excluded, so the search pose is kept rather than ended when the AI
			// is briefly paused.
			if(_brain.AIActionState.CurrentState != AIStatus.AIActionStates.Searching
			   && _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Paused
			   && _searchAnimationStarted)
			{
				// A search that ended while turned away plays the back end clip, otherwise the
				// front end clip, and either is followed by the empty request.
				if (_searchInitialFlip != _searchCurrentFlip)
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchBackEndAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchEmptyAnimationRequest);
				}
				else
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchFrontEndAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchEmptyAnimationRequest);
				}
				
				_searchAnimationStarted = false;
			}

			if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Alerting
			    && (_brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking
			        || _brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running
			        || _brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle
			        || _brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Flying))
			{
				// Plays only when an enemy is known and lies on the side the character faces.
				// Example: facing 1 at x 2 with the enemy at x 5 queues the alert, while facing -1
				// in the same spot does not. The flag holds until the AI leaves Alerting or the
				// character leaves these four action states.
				if (_brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null
				    && ((_brain.AICharacter.IsFlip() == 1
				         && transform.position.x < _brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x)
				        || (_brain.AICharacter.IsFlip() == -1
				            && transform.position.x > _brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x))
				    && !_alertAnimationStarted)
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_alertAnimationRequest);
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_alertEmptyAnimationRequest);

					_alertAnimationStarted = true;
				}
			} else if(_alertAnimationStarted)
			{
				_alertAnimationStarted = false;
			}
			
			// Starts the idle loop once for each unreachable stretch of hunting; the flag keeps it
			// from restarting on every call.
			if (_brain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting
			    && !_brain.AIPerceivedWorld.HuntingInfo.EnemyReachable
			    && !_huntIdleAnimationStarted)
			{
				
				if (_huntIdleAnimationsCoroutine != null)
				{
					StopCoroutine(_huntIdleAnimationsCoroutine);
				}
				
				_huntIdleAnimationsCoroutine = StartCoroutine(HuntIdleCoroutine());
			    _huntIdleAnimationStarted = true;
			}
			
			// When the enemy becomes reachable or hunting ends, the loop stops, and a Clear
			// request is queued once if the loop had been started.
			if (_brain.AIPerceivedWorld.HuntingInfo.EnemyReachable
			    || _brain.AIActionState.CurrentState != AIStatus.AIActionStates.Hunting)
			{
				if (_huntIdleAnimationsCoroutine != null)
				{
					StopCoroutine(_huntIdleAnimationsCoroutine);
				}
				
				if (_huntIdleAnimationStarted)
				{
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchClearAnimationRequest);
					_huntIdleAnimationStarted = false;
				}
			}
			
			// MeleeStompOutput stays true until AIOutputController.ResetOutput, so _stompStarted
			// keeps one stomp from restarting while its coroutine runs. A stomp starts only from
			// Walking, Running or Idle.
			if (_brain.AIOutputController.MeleeStompOutput && !_stompStarted)
			{
				if (_brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Walking
					|| _brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Running
					|| _brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle)
				{
					_stompStarted = true;
					
					if (_stompAnimationCoroutine != null)
					{
						StopCoroutine(_stompAnimationCoroutine);
					}
					_stompAnimationCoroutine = StartCoroutine(StompAnimationCoroutine());
				}
			}
			
			// Starts once each time ReactToPlayerDeath turns true; when it turns false the flag
			// clears, so the next rise celebrates again.
			if (_brain.ReactToPlayerDeath && !_celebrationStarted)
			{
				if (_celebrationAnimationCoroutine != null)
				{
					StopCoroutine(_celebrationAnimationCoroutine);
				}
				
				_celebrationStarted = true;
				_celebrationAnimationCoroutine = StartCoroutine(CelebrationIdleCoroutine());
			}
			else if (!_brain.ReactToPlayerDeath && _celebrationStarted)
			{
				_celebrationStarted = false;
			}
		}

		private IEnumerator HuntIdleCoroutine()
		{
			WaitForEndOfFrame w = new WaitForEndOfFrame();
			// The timer starts between half the interval and half the interval plus 0.5 s.
			// Example: an interval of 2 starts it at 1.0 to 1.5, so the first play comes after 0.5
			// to 1.0 s.
			float timer = _timeBetweenAnimations / 2f + Random.Range(0.0f, 0.5f);
			
			while (true)
			{
				// Plays only when the character is idle, but the timer restarts either way, so a
				// play time that falls while moving is skipped. With a positive interval the new
				// value is below the threshold, so this loop runs once per play.
				while (timer >= _timeBetweenAnimations)
				{
					if (_brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle)
					{
						_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
						_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_huntIdleAnimationRequest);
						_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchEmptyAnimationRequest);
					}

					timer = Random.Range(-_timeBetweenAnimations / 2.0f, _timeBetweenAnimations / 2.0f);
				}
				
				// While the character is not idle, a Clear request is queued on every frame.
				if (_brain.AICharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Idle) {
					
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
					_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_searchClearAnimationRequest);
				}
				
				// Advanced once per frame after WaitForEndOfFrame, so the spacing follows
				// Time.deltaTime.
				timer += Time.deltaTime;
				yield return w;
			}
		}

		private IEnumerator StompAnimationCoroutine()
		{
			// Lunges over 0.2 s, moving this transform to half its own collider width outside the
			// enemy's near edge. Example: an enemy to the right with bounds min x of 10 and an own
			// width of 1 gives a target x of 9.5. An enemy at the same x, or no enemy at all,
			// means no lunge.
			if (_brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null
			    && _brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x
			    > transform.position.x)
			{
				transform.DOMoveX(_brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds
					                  .min.x - _brain.AICharacter.GetCharacterCollider().bounds.size.x / 2, 0.2f);
			} else if (_brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy() != null
			           && _brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().transform.position.x
			           < transform.position.x)
			{
				transform.DOMoveX(_brain.AIPerceivedWorld.HuntingInfo.GetCurrentEnemy().GetCharacterCollider().bounds
					.max.x + _brain.AICharacter.GetCharacterCollider().bounds.size.x / 2, 0.2f);
			}
			
			_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Clear();
			_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_stompAnimation);
			_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_1].Add(_stompEmptyAnimation);

			// The hit collider is on from 20% of the stomp clip's duration until its end. Example:
			// a 1 s clip enables it at 0.2 s and disables it at 1.0 s, after which the next stomp
			// may start.
			yield return new WaitForSeconds(_stompAnimationAsset.Animation.Duration * 0.2f);
			
			if (_meleeStompCollider != null)
			{
				_meleeStompCollider.enabled = true;
			}
			
			yield return new WaitForSeconds(_stompAnimationAsset.Animation.Duration * 0.8f);
			
			if (_meleeStompCollider != null)
			{
				_meleeStompCollider.enabled = false;
			}

			_stompStarted = false;

			yield return null;
		}
		
		/// <summary>
		/// Waits between the start delay and the delay plus 0.5 s, so a group of enemies does not
		/// celebrate in unison. It plays only if the character is idle at that moment, and it uses
		/// a track of its own (OVERRIDE_LOW_2).
		/// </summary>
		private IEnumerator CelebrationIdleCoroutine()
		{
			yield return new WaitForSeconds(_celebrationStartDelay + Random.Range(0.0f, 0.5f));
			// The idle check happens once after the wait. If it fails, nothing is queued, and no
			// retry comes until ReactToPlayerDeath turns false and then true again.
			if (_brain.AICharacter.CharacterActionState.CurrentState == CharacterStatus.CharacterActionStates.Idle)
			{
				_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_2].Clear();
				_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_2].Add(_celebrationAnimationRequest);
				_brain.AICharacter.NextAnimationDictionary[(int)AnimationConstants.Tracks.OVERRIDE_LOW_2].Add(_celebrationEmptyAnimationRequest);
			}
		}

		private void OnDestroy()
		{
			// Stops the hunt idle, stomp and celebration coroutines together with the component.
			StopAllCoroutines();
		}
	}
}
