/*
 * Base class for behaviour components that the AIBrain runs each frame through ProcessDrive and
 * resets through ResetDrive. Awake caches the brain and marks the drive initialized. ResetDrive
 * reruns LateInitialization and stops this drive's coroutines. FollowTrigger, which subclasses use
 * directly and others use through ForceTrigger, reads the border triggers in the brain's perceived
 * world. It turns them into steering, jumps, jump suppression, hunt stops, tuning overrides or
 * path removal.
 */
using UnityEngine;
using System.Collections;

namespace SelveRa.EvbeLia
{
	public class AIDrive : MonoBehaviour
	{
		[HideInInspector]
		public bool DriveInitialized => _driveInitialized;

        protected AIBrain _aiBrain;

        /// <summary>
        /// DriveInitialized exposes this, and the brain skips the drive while it is false.
        /// </summary>
        protected bool _driveInitialized;

		protected CharacterVisualEffects _characterVisualEffects;

        protected virtual void Awake()
        {
			Initialization();
        }

        protected virtual void Start()
        {
			LateInitialization();
        }

		protected virtual void Initialization()
        {
			_aiBrain = GetComponent<AIBrain>();
			_driveInitialized = true;
			_characterVisualEffects = GetComponent<CharacterVisualEffects>();
		}

		protected virtual void LateInitialization()
        {
		}

		public virtual void ProcessDrive()
        {
			if(!_driveInitialized)
            {
				return;
            }
        }

		/// <summary>
		/// StopAllCoroutines also ends a pending CheckNoJumpZone, so AllowJumps is not called from
		/// there.
		/// </summary>
		public virtual void ResetDrive()
        {
			LateInitialization();
			StopAllCoroutines();
		}

		public bool ForceTrigger()
        {
			return FollowTrigger();
        }

		/// <summary>
		/// Only Jump, Right and Left triggers make the result true; the other kinds act but leave
		/// it false. For each trigger, the first matching flag in this order wins, so a trigger
		/// flagged both Jump and Right only jumps.
		/// </summary>
		protected bool FollowTrigger()
        {
			bool triggerFound = false;
			for (int i = 0; i < _aiBrain.AIPerceivedWorld.CurrentTriggers.Count; i++)
            {
				if(_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.Jump)
                {
					// An IsFlip value above 1 steers right; any other value steers left. The jump
					// is then requested.
					if (_aiBrain.AIPerceivedWorld.CollisionInfo.IsFlip > 1)
					{
						_aiBrain.AIOutputController.MoveRight();
					}
					else
					{
						_aiBrain.AIOutputController.MoveLeft();
					}
					_aiBrain.AIOutputController.Jump();
					triggerFound = true;
				}
				else if (_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.Right)
				{
					_aiBrain.AIOutputController.MoveRight();
					triggerFound = true;
				}
				else if (_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.Left)
				{
					_aiBrain.AIOutputController.MoveLeft();
					triggerFound = true;
				}
				else if(_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.NoJumpZone)
                {
					// Checking CanJump first means only one wait runs per no-jump period. Jumping
					// returns once the trigger is no longer in CurrentTriggers.
					if(_aiBrain.CanJump)
                    {
						_aiBrain.AvoidJumps();
						StartCoroutine(CheckNoJumpZone(_aiBrain.AIPerceivedWorld.CurrentTriggers[i]));
                    }
                }
				else if(_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.StopHunt)
                {
					// Interrupts the hunt only while the AI is hunting or attacking.
					if(_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Hunting || _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Attacking)
                    {
						_aiBrain.StopHunt();
					}
                }
				else if(_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.OverrideParameters)
                {
					OverrideParameters(i);
					// Override and remove-path triggers are consumed. Decrementing i keeps the
					// next element from being skipped. For example, with [A, B, C], removing A at
					// i = 0 sets i to -1, and the loop then reads B at 0.
					_aiBrain.AIPerceivedWorld.CurrentTriggers.RemoveAt(i);
					i--;
                }
				else if(_aiBrain.AIPerceivedWorld.CurrentTriggers[i].borderInfo.RemovePath)
                {
					_aiBrain.AIPerceivedWorld.AIPathInfo.Reset();
					_aiBrain.AIPerceivedWorld.CurrentTriggers.RemoveAt(i);
					i--;
				}
			}

			return triggerFound;
		}

		/// <summary>
		/// A negative numeric value means "leave unchanged." For the two flag fields, -1 means
		/// unchanged, a positive value sets true and any other value sets false. An empty graph
		/// name and a null path also mean unchanged. Changing the jump length or height
		/// recalibrates the sensors.
		/// </summary>
		private void OverrideParameters(int index)
        {
			AIBorderTrigger.AIBrainInstructions instructions = _aiBrain.AIPerceivedWorld.CurrentTriggers[index].borderInfo.Instructions;

			if (instructions.JumpLenght >= 0)
            {
				_aiBrain.JumpLenght = instructions.JumpLenght;
				_aiBrain.RecalibrateSensors();
			}
			if (instructions.JumpHeight >= 0)
			{
				_aiBrain.JumpHeight = instructions.JumpHeight;
				_aiBrain.RecalibrateSensors();
			}
			if (instructions.GapProximity >= 0)
            {
				_aiBrain.GapProximity= instructions.GapProximity;
            }
			if (instructions.ObstacleProximity >= 0)
			{
				_aiBrain.ObstacleProximity = instructions.ObstacleProximity;
			}
			if (instructions.JumpDownHeight >= 0)
            {
				_aiBrain.JumpDownHeight = instructions.JumpDownHeight;
			}
			if (instructions.TopDownScannerTime >= 0)
            {
				_aiBrain.TopDownScannerTime = instructions.TopDownScannerTime;
			}
			if(instructions.MaxAlphaTopScanner >= 0)
            {
				_aiBrain.MaxAlphaTopScanner = instructions.MaxAlphaTopScanner;
			}
			if (instructions.MaxAlphaBottomScanner >= 0)
			{
				_aiBrain.MaxAlphaBottomScanner = instructions.MaxAlphaBottomScanner;
			}
			if (instructions.CanRotateHeadOnSearch != -1)
            {
				_aiBrain.CanRotateHeadOnSearch = (instructions.CanRotateHeadOnSearch > 0) ? true : false;
			}
			if(instructions.MinDistanceMelee >= 0)
            {
				_aiBrain.MinDistanceMelee = instructions.MinDistanceMelee;
			}
			if (instructions.MaxDistanceDriveGun >= 0)
			{
				_aiBrain.MaxDistanceDriveGun = instructions.MaxDistanceDriveGun;
			}
			if (instructions.CanAlert != -1)
            {
				_aiBrain.CanAlert = (instructions.CanAlert > 0) ? true : false;
			}
			if (instructions.MagicVisionTime >= 0)
            {
				_aiBrain.MagicVisionTime = instructions.MagicVisionTime;
			}
			if (instructions.DroneGraphName != "")
            {
				_aiBrain.ChangeGraphName(instructions.DroneGraphName);
			}
			// The Equals(null) test also rejects a destroyed Unity object, which compares equal to
			// null even though the reference is set.
			if(instructions.FixedAIPath != null && !instructions.FixedAIPath.Equals(null))
            {
				_aiBrain.FixedAIPath = instructions.FixedAIPath;
			}
			if(instructions.MaxSearchTime >= 0)
            {
				_aiBrain.MaxSearchTime = instructions.MaxSearchTime;
			}
		}

		/// <summary>
		/// Checks at the end of each frame until the trigger leaves the list, then restores jumping
		/// through the brain.
		/// </summary>
		private IEnumerator CheckNoJumpZone(AIBorderTrigger trigger)
        {
			while(_aiBrain.AIPerceivedWorld.CurrentTriggers.Contains(trigger))
            {
				yield return new WaitForEndOfFrame();
            }

			_aiBrain.AllowJumps();
        }
	}
}
