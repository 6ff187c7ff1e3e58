/*
 * Holds four enumerations that describe a character: what it is doing, what kind it is, its mode,
 * and which animation state to play.
 */
namespace SelveRa.EvbeLia
{
    public static class CharacterStatus
    {
        /// <summary>
        /// None is value zero, so an unset action state reads as None rather than Idle.
        /// </summary>
        public enum CharacterActionStates
        {
            None,
            Idle,
            Walking,
            Running,
            Flying,
            Melee,
            Falling,
            Jumping,
            Sliding,
            LedgeHanging,
            LedgeHangPartial,
            LedgeClimbing,
            ///<summary>Special state for climbing up the ledge when short on space</summary>
            LedgeClimbPartialFinish,
            Interacting,
            UsingEquipment,
            Hiding,
            PrepareHiding,
            Freeing,
            Suiciding
        };

        /// <summary>
        /// None comes first, so an unset type reads as None and not as Seven.
        /// </summary>
        public enum CharacterTypes 
        {
            None,
            Seven,
            I0b, 
            Sentinel,
            Hunter,
            Drone,
            NPC,
            Special,
        }

        /// <summary>
        /// Seven members in declaration order, from None at 0 to Dead at 6.
        /// </summary>
        public enum CharacterModes
        {
            None,
            Ready,
            Normal,
            Control,
            Script,
            Paused,
            Dead
        }

        /// <summary>
        /// Blank lines group the members into related sets such as walking, flying, landing, death
        /// and search, but they change no number: values count on across groups, so Empty is 0,
        /// Clear is 1 and Idle is 2.
        /// </summary>
        public enum CharacterAnimationStates
        {
            Empty,
            Clear,

            Idle,
            IdleLocked,

            WalkForward,
            WalkBackward,

            RunForward,
            RunBackward,

            FlyingForward,
            FlyingBackward,
            FlyingUp,
            FlyingDown,

            Collision,

            JumpRunStart,
            JumpIdleStart,
            LongJumpIdle,
            RollingDownSlope,

            FallIdle,
            Land,
            LandHighHeights,
            LandVeryHighHeights,

            PreHanging,
            Hang,
            MidPreHanging,
            Climb,
            ClimbPartial,
            DropDown,

            /// <summary>
            /// Seven's lever interaction is a single member, while the AI lever has start, idle and
            /// end members.
            /// </summary>
            InteractWithSevenLever,
            InteractWithAILeverStart,
            InteractWithAILeverIdle,
            InteractWithAILeverEnd,

            DischargeDriveGun,

            Hide,

            ControlStart,
            ControlIdle,
            ControlEnd,
            ControlMidair,

            FreeStart,
            FreeContinue,
            FreeEnd,

            Stun,

            SuicideStart,
            SuicideIdle,
            SuicideEnd,

            /// <summary>
            /// Nine death members in a row, from DieFromGeneric to DieFromHunterBackIdle, with the
            /// front and back pose members after them.
            /// </summary>
            DieFromGeneric,
            DieFromExplosion,
            DieFromCrush,
            DieFromMeleeFront,
            DieFromMeleeBack,
            DieFromHunterFrontStart,
            DieFromHunterBackStart,
            DieFromHunterFrontIdle,
            DieFromHunterBackIdle,

            DeathBackPose,
            DeathFrontPose,
            ApproachingDeer,

            FallDeathIdle,
            FallDeathCrash,
            FallDeathPose,

            /// <summary>
            /// ShootStart and ShootIdle have no end member; the alternative fire set below has two
            /// end members, one of them tired.
            /// </summary>
            ShootStart,
            ShootIdle,

            Melee,
            MeleeRun,

            PreHunt,
            HuntIdle,

            /// <summary>
            /// The search set has a start and a turn-back member, then idle and end members for
            /// both the front and back sides.
            /// </summary>
            SearchStart,
            SearchTurnBack,
            SearchFrontIdle,
            SearchBackIdle,
            SearchFrontEnd,
            SearchBackEnd,

            Crawl,

            Howl,
            Barking,
            Hiss,
            Flip,

            EnterShadowPose,
            Teleport,

            TeleportingIdle,

            TeleportCoreStart,
            TeleportCoreIdle,
            TeleportCoreEnd,

            AlternativeFireStart,
            AlternativeFireIdle,
            AlternativeFireEnd,
            AlternativeFireEndTired,
            PickUpDriveGun,

            LightDriveControlStart,
            LightDriveControlIdle,
            LightDriveControlFinished,

            RaiseAfterFall,

            WakingFromFainting,
            ScratchingStart,
            ScratchingIdle,
            ScratchingEnd,

            StumbleToGround,
            StumbleToIdle,

            RaiseHandStart,
            RaiseHandIdle,

            LookingAroundDisperatly,

            HeadacheStart,
            HeadacheIdle,
            HeadacheEnd,

            Stomp,
            Scared,
            ScaredEnteringHive,
            FingerTouch,

             /// <summary>
             /// The indentation changes from here on, but the members stay in the same enum and
             /// keep counting on.
             /// </summary>
             LimpingAwakens,
             LimpingActivate,

             CurveBasedWalk,
             LimpingToCrawling,

             CurveBasedWalkIdle,
             CurveBasedWalkStart,
             CurveBasedWalkIdleStarted,
             CurveBasedFlip,
             LogInteraction,
             IdleTired,
             WalkTired,
             FlipTired,
             FallExhaustedFinalBattle,
             LandingHard,
             LandingHardGetUp,

             Jumpscare,
             JumpscareToSneaky,

             SneakyWalk,
             SneakyWalkToSneakyIdle,
             SneakyIdle,
             SneakyIdleToIdle,
             JumpOnCapsule,
             ExtractLight,

             DeadInCapsule,
             IdleInCapsule,

             WakingFirstLevel,
             EnemyCelebrating,

             DarkLightReaction,
             ThrowOnTheGround,

             WalkBackwardCutscene,
             /// <summary>
             /// Last member; appending after it keeps every earlier number, while inserting higher
             /// up renumbers all later states and alters any state stored as a number.
             /// </summary>
             i0BEntranceCutscene,
        }
    }
}
