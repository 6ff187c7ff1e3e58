/*
 * Steers a walking character toward a destination one call at a time, turning the brain's
 * perceived world into a horizontal move, a jump or a stop on the given output controller. Move
 * first deals with being airborne or facing against the wanted direction, then hands off to one
 * helper chosen by the sensed gap state. Each helper branches on the sensed obstacle state and,
 * where both exist, on whichever of gap and obstacle is nearer, comparing the destination and
 * these distances with the brain's proximity, jump length and jump ability settings. A false
 * result means a helper chose to stop and sent no command.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class ManagementWalkingToDestination : ManagementAIMovementToDestination
    {
        /// <summary>
        /// Angle in degrees below the horizontal that marks a destination as steeply lower. The
        /// down-gap helpers accept walking on toward a close gap only when alpha is under -ALPHA,
        /// that is, the destination is more than 20 degrees down.
        /// </summary>
        private const float ALPHA = 20f;
        public ManagementWalkingToDestination(AIBrain aIBrain) : base()
        {
            // The brain supplies the perceived world, the proximity thresholds, the jump length
            // and the jump ability that every helper reads on each call.
            _aiBrain = aIBrain;
        }

        /// <summary>
        /// Nothing is subscribed or allocated by this class, so there is nothing to release.
        /// </summary>
        public override void Destroy()
        {
        }

        /// <summary>
        /// Sends at most one command per call. The run flag picks full input 1 or
        /// GameConstants.MIN_RUN_INPUT as the magnitude, and the sign points toward the destination
        /// along x; a destination at exactly the character's x counts as being to the right. True
        /// comes back with no command when the gap state matches none of the five handled values.
        /// </summary>
        public override bool Move(Vector2 destination, Vector2 characterPosition, CharacterPhysicsController.CollisionInfo collisionInfo, bool run, AIOutputController controller)
        {
            float movement;
            // While not touching ground below, no sensor is consulted: IsFlip itself is sent as
            // the horizontal input and the call reports true.
            if (!collisionInfo.Below)
            {
                movement = collisionInfo.IsFlip;
                controller.MoveHorizontally(movement);
                return true;
            }

            //Calculate the direction to the destination.
            if (characterPosition.x > destination.x)
                movement = run ? -1f : -GameConstants.MIN_RUN_INPUT;
            else
                movement = run ? 1f : GameConstants.MIN_RUN_INPUT;

            //Check if the character is in the correct direction other wise change the direction to move.
            if (Mathf.Sign(movement) != collisionInfo.IsFlip)
            {
                // IsFlip is compared with the sign of the wanted movement. When they differ, this
                // call only moves toward the destination and skips every gap and obstacle check;
                // those run on a later call once the two agree. Example: destination to the left
                // gives a negative movement, sign -1, so an IsFlip of 1 lands here.
                controller.MoveHorizontally(movement);
                return true;
            }

            //Move depending on the perceived world.
            if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.None)
                return MoveWithNoGap(movement, destination, characterPosition, controller);
            if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.JumpableForward)
                return MoveWithJumpableForwardGap(movement, destination, characterPosition, controller);
            if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.JumpableDown)
                return MoveWithJumpableDownGap(movement, destination, characterPosition, controller);
            if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.JumpableForwardDown)
                return MoveWithJumpableForwardDownGap(movement, destination, characterPosition, controller);
            if (_aiBrain.AIPerceivedWorld.GapInfo.ActualState == AIStatus.SensorGap.NotJumpable)
                return MoveWithNotJumpableGap(movement, destination, characterPosition, controller);

            // Gap state is none of the five handled values: no controller call is made and true is
            // returned.
            return true;
        }

        /// <summary>
        /// Handles ground with no gap ahead, so only the obstacle reading matters. Open ground and
        /// slopes are simply walked. A jumpable obstacle is jumped once within ObstacleProximity if
        /// the destination is far enough along x, and a not-jumpable one stops the character at
        /// that proximity unless the destination lies before it.
        /// </summary>
        private bool MoveWithNoGap(float movement, Vector2 destination, Vector2 characterPosition, AIOutputController controller)
        {
            AIPerceivedWorld currentPerceivedWorld = _aiBrain.AIPerceivedWorld;

            //Check if there is a obstacle with the ground.
            if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None)
            {
                controller.MoveHorizontally(movement);
            }

            //Check if the obstacle is a slope.
            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Slope)
            {
                controller.MoveHorizontally(movement);
            }

            //Check if the obstacle is jumpable.
            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Jumpable)
            {
                // Destination is nearer in a straight line than the obstacle, so it can be reached
                // without meeting it. Example: destination 2 units away, obstacle at 3: walk.
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance)
                {
                    controller.MoveHorizontally(movement);
                }

                //Check if the obstacle is in jump proximity.
                else if (currentPerceivedWorld.ObstacleInfo.Distance <= _aiBrain.ObstacleProximity)
                {
                    //Check if the character can jump
                    if (_aiBrain.CanJump && Mathf.Abs(destination.x - characterPosition.x) > currentPerceivedWorld.GapInfo.Lenght)
                    {
                        // Jumps only when the brain allows jumping and the x distance to the
                        // destination exceeds GapInfo.Lenght; otherwise the else below returns
                        // false with no command. Example: gap length reading 1.5, destination 4
                        // units along x jumps, destination 1 unit along x stops.
                        controller.Jump();
                    }

                    //Stop the character.
                    else return false;
                }

                //Move normally.
                else controller.MoveHorizontally(movement);
            }

            //Check if the obstacle isn't jumpable.
            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.NotJumpable)
            {
                //Check the distance to the obstacle.
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance)
                {
                    // Three ways to keep walking toward a not-jumpable obstacle are tried in
                    // order: destination nearer in a straight line, destination nearer along x
                    // alone, or obstacle still farther than ObstacleProximity. Straight-line
                    // distance is never below the x distance, so the x test also admits
                    // destinations well above or below that lie within the obstacle's horizontal
                    // reach.
                    controller.MoveHorizontally(movement);
                }

                //Check if the destination is nearer than the obstacle.
                else if (Mathf.Abs(destination.x - characterPosition.x) < currentPerceivedWorld.ObstacleInfo.Distance)
                {
                    controller.MoveHorizontally(movement);
                }

                //Check if the obstacle is in marge of stop the character.
                else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                {
                    // Only with the obstacle inside ObstacleProximity and the destination beyond
                    // it along x does the method return false, stopping short of the obstacle.
                    controller.MoveHorizontally(movement);
                }

                //Stop the character
                else return false;
            }

            // Reached after any move or jump, and also with no command at all when the obstacle
            // state is none of the four handled values.
            return true;
        }

        /// <summary>
        /// Handles a gap that can be jumped straight across. With no obstacle or a slope, the gap
        /// alone decides. With a jumpable or not-jumpable obstacle, the nearer of gap and obstacle
        /// is handled, and an exact tie goes to the obstacle because the gap branch needs a
        /// strictly smaller gap distance.
        /// </summary>
        private bool MoveWithJumpableForwardGap(float movement, Vector2 destination, Vector2 characterPosition, AIOutputController controller)
        {
            AIPerceivedWorld currentPerceivedWorld = _aiBrain.AIPerceivedWorld;

            if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None)
            {
                // Destination is nearer than the gap's start, so walking reaches it before the
                // gap.
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance)
                {
                    controller.MoveHorizontally(movement);
                }
                else if (currentPerceivedWorld.GapInfo.Distance <= _aiBrain.GapProximity)
                {
                    // Without jump ability the gap cannot be crossed, so the method stops instead
                    // of walking on.
                    if (!_aiBrain.CanJump)
                        return false;
                    // Refuses to jump when the destination's x lies before the gap's far edge,
                    // found from the character's x plus gap distance plus gap length on the
                    // destination's side. Example moving right: x 0, gap distance 1, gap length 3,
                    // destination x 3 gives 3 - (0 + 1) = 2 < 3, so false; destination x 5 gives
                    // 4, so the character jumps.
                    if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                        (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                        return false;
                    controller.Jump();
                }
                else
                    controller.MoveHorizontally(movement);
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Slope)
            {
                // A slope ahead is treated exactly like open ground; the same gap tests decide.
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance)
                {
                    controller.MoveHorizontally(movement);
                }
                else if (currentPerceivedWorld.GapInfo.Distance <= _aiBrain.GapProximity)
                {
                    if (!_aiBrain.CanJump)
                        return false;
                    if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                        (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                        return false;
                    controller.Jump();
                }
                else
                    controller.MoveHorizontally(movement);
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Jumpable)
            {
                // Gap strictly nearer than the jumpable obstacle: the gap logic of the open-ground
                // case runs and the obstacle is left for later calls.
                if (currentPerceivedWorld.GapInfo.Distance < currentPerceivedWorld.ObstacleInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (currentPerceivedWorld.GapInfo.Distance <= _aiBrain.GapProximity)
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                            (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                            return false;
                        controller.Jump();
                    }
                    else
                        controller.MoveHorizontally(movement);
                }
                else
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (currentPerceivedWorld.ObstacleInfo.Distance <= _aiBrain.ObstacleProximity)
                    {
                        // Obstacle comes first and is within ObstacleProximity: the jump goes
                        // ahead only if the gap starts closer than the brain's JumpLenght,
                        // otherwise the method stops. Example: JumpLenght 4, gap distance 3 jumps;
                        // gap distance 5 stops.
                        if (_aiBrain.CanJump && currentPerceivedWorld.GapInfo.Distance < _aiBrain.JumpLenght)
                            controller.Jump();
                        else return false;
                    }
                    else
                        controller.MoveHorizontally(movement);
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.NotJumpable)
            {
                // Gap strictly nearer than the not-jumpable obstacle: handled by the same gap
                // logic as open ground.
                if (currentPerceivedWorld.GapInfo.Distance < currentPerceivedWorld.ObstacleInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (currentPerceivedWorld.GapInfo.Distance <= _aiBrain.GapProximity)
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                            (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                            return false;
                        controller.Jump();
                    }
                    else
                        controller.MoveHorizontally(movement);
                }
                else
                {
                    // Obstacle at or before the gap cannot be jumped, so the character walks until
                    // it is within ObstacleProximity and then stops; the destination distance is
                    // not consulted in this branch.
                    if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                        controller.MoveHorizontally(movement);
                    else return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles a gap that is taken downward. Walking on toward a close gap is accepted only
        /// when the destination lies steeply below; otherwise the character stops once the gap is
        /// within GapProximity. An obstacle that comes first is handled on its own, and a jumpable
        /// one may be jumped even with the drop beyond it.
        /// </summary>
        private bool MoveWithJumpableDownGap(float movement, Vector2 destination, Vector2 characterPosition, AIOutputController controller)
        {
            AIPerceivedWorld currentPerceivedWorld = _aiBrain.AIPerceivedWorld;

            // alpha is the destination's angle from the horizontal in degrees: Acos of the x
            // offset over the straight-line distance gives 0 to 180 from the positive x axis, the
            // next line folds leftward targets into 0 to 90, and the one after makes it negative
            // when the destination is lower. Example: 3 left and 3 below gives Acos(-0.707) = 135,
            // then 45, then -45, under -20.
            float alpha = Mathf.Acos((destination.x - characterPosition.x)/Vector2.Distance(characterPosition, destination)) * Mathf.Rad2Deg;

            if (characterPosition.x > destination.x) alpha = 180 - alpha;
            if (characterPosition.y > destination.y) alpha *= -1;

            if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None)
            {
                // Destination more than 20 degrees below: walking on toward the gap is accepted
                // however close it is.
                if (destination.y < characterPosition.y && alpha < -ALPHA)
                {
                    controller.MoveHorizontally(movement);
                }
                else if (Mathf.Abs(_aiBrain.AIPerceivedWorld.GapInfo.Distance) > _aiBrain.GapProximity)
                {
                    // Not steeply below: keep walking only while the gap is farther than
                    // GapProximity, else stop before it.
                    controller.MoveHorizontally(movement);
                }
                else return false;
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Slope)
            {
                // A slope ahead is walked with no check of the gap or the destination.
                controller.MoveHorizontally(movement);
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Jumpable)
            {
                // Obstacle strictly nearer than the gap is handled first; equal distances fall to
                // the gap branch below.
                if (currentPerceivedWorld.ObstacleInfo.Distance < currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (currentPerceivedWorld.ObstacleInfo.Distance <= _aiBrain.ObstacleProximity)
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        // Gap starts beyond JumpLenght: the jump over the obstacle still goes
                        // ahead only when the destination is steeply below, otherwise the method
                        // stops. Example: JumpLenght 3, gap distance 5, destination 30 degrees
                        // down gives alpha -30 < -20, so jump.
                        if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.JumpLenght)
                        {
                            if (!(destination.y < characterPosition.y && alpha < -ALPHA))
                                return false;
                        }
                        controller.Jump();
                    }
                    else
                        controller.MoveHorizontally(movement);
                }
                else
                {
                    // Gap comes first: same steep-descent and GapProximity tests as with no
                    // obstacle.
                    if (destination.y < characterPosition.y && alpha < -ALPHA)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (_aiBrain.AIPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else return false;
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.NotJumpable)
            {
                // Here the gap branch needs the gap strictly nearer, so a tie goes to the obstacle
                // branch, the reverse of the jumpable case above.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (destination.y < characterPosition.y && alpha < -ALPHA)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (_aiBrain.AIPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else return false;
                }
                else
                {
                    // Obstacle comes first and cannot be jumped: walk while the destination is
                    // before it or it is beyond ObstacleProximity, else stop.
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else return false;
                }
            }

            // True after any command, and with no command when the obstacle state matches none of
            // the four handled values.
            return true;
        }

        /// <summary>
        /// Handles a gap that can be jumped across or descended. The destination-before-gap and
        /// gap-beyond-GapProximity tests come first. Once the gap is close, a steeply lower
        /// destination makes the character walk on, or, with a slope or a not-jumpable obstacle
        /// ahead, jump when the landing check allows. Otherwise the forward-gap landing check
        /// decides between a jump and a stop.
        /// </summary>
        private bool MoveWithJumpableForwardDownGap(float movement, Vector2 destination, Vector2 characterPosition, AIOutputController controller)
        {
            AIPerceivedWorld currentPerceivedWorld = _aiBrain.AIPerceivedWorld;
            // Same elevation angle as in MoveWithJumpableDownGap: negative when the destination is
            // lower, and under -ALPHA when more than 20 degrees down.
            float alpha = Mathf.Acos((destination.x - characterPosition.x) / Vector2.Distance(characterPosition, destination)) * Mathf.Rad2Deg;

            if (characterPosition.x > destination.x) alpha = 180 - alpha;
            if (characterPosition.y > destination.y) alpha *= -1;

            if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None)
            {
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                    controller.MoveHorizontally(movement);
                }
                else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                    controller.MoveHorizontally(movement);
                }
                else if (destination.y < characterPosition.y && alpha < -ALPHA)
                {
                    // Gap close and destination steeply below: walk on rather than jump.
                    controller.MoveHorizontally(movement);
                }
                else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                {
                    controller.MoveHorizontally(movement);
                }
                else
                {
                    // Gap close and destination not steeply below: cross by jumping, subject to
                    // jump ability and the landing check.
                    if (!_aiBrain.CanJump)
                        return false;
                    if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                    (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                        return false;
                    controller.Jump();
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Slope)
            {
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                    controller.MoveHorizontally(movement);
                }

                else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                    controller.MoveHorizontally(movement);
                }

                else if (destination.y < characterPosition.y && alpha < -ALPHA)
                {
                    // With a slope ahead a steeply lower destination prefers a jump; the character
                    // walks instead only if it cannot jump or the destination lies before the
                    // gap's far edge, so the landing test that stops the character elsewhere turns
                    // the jump into a walk here.
                    if (!_aiBrain.CanJump)
                        controller.MoveHorizontally(movement);
                    else if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                    (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                        controller.MoveHorizontally(movement);
                    else
                        controller.Jump();
                }

                else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                {
                    controller.MoveHorizontally(movement);
                }

                else
                {
                    if (!_aiBrain.CanJump)
                        return false;
                    if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                    (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                        return false;
                    controller.Jump();
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Jumpable)
            {
                // Gap strictly nearer than the jumpable obstacle: same tests as with no obstacle,
                // a steep destination being walked rather than jumped.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (destination.y < characterPosition.y && alpha < -ALPHA)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    
                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }

                    else
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                        (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                            return false;
                        controller.Jump();
                    }
                }
                else
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity) {
                        controller.MoveHorizontally(movement);
                    }
                    else
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        // Obstacle is close: if the destination lies within the gap length along
                        // x, the jump is made only when the destination is steeply below,
                        // otherwise the method stops. Example: gap length 2, destination 1.5 along
                        // x and 10 degrees down gives alpha -10, not under -20, so false.
                        if (Mathf.Abs(destination.x - characterPosition.x) < currentPerceivedWorld.GapInfo.Lenght)
                            if (!(destination.y < characterPosition.y && alpha < -ALPHA))
                                return false;
                        controller.Jump();
                    }
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.NotJumpable)
            {
                // Gap strictly nearer than the not-jumpable obstacle: same tests as the slope
                // case, where a steep destination still leads to a jump when the landing check
                // allows.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (destination.y < characterPosition.y && alpha < -ALPHA)
                    {
                        if (!_aiBrain.CanJump)
                            controller.MoveHorizontally(movement);
                        else if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                        (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                            controller.MoveHorizontally(movement);
                        else
                            controller.Jump();
                    }
                    
                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }

                    else
                    {
                        if (!_aiBrain.CanJump)
                            return false;
                        if ((characterPosition.x <= destination.x && destination.x - (characterPosition.x + currentPerceivedWorld.GapInfo.Distance) < currentPerceivedWorld.GapInfo.Lenght) ||
                        (characterPosition.x > destination.x && characterPosition.x - currentPerceivedWorld.GapInfo.Distance - destination.x < currentPerceivedWorld.GapInfo.Lenght))
                            return false;
                        controller.Jump();
                    }
                }
                else
                {
                    // Obstacle comes first and cannot be jumped: walk while the destination is
                    // before it or it is beyond ObstacleProximity, else stop.
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    
                    else return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles a gap that cannot be crossed, so no branch jumps, even with a jumpable obstacle
        /// ahead. The nearer of gap and obstacle limits walking: the character moves while the
        /// destination is before it or it is farther than the matching proximity setting, and
        /// otherwise returns false. A slope at or before the gap is walked with no further check.
        /// </summary>
        private bool MoveWithNotJumpableGap(float movement, Vector2 destination, Vector2 characterPosition, AIOutputController controller)
        {
            AIPerceivedWorld currentPerceivedWorld = _aiBrain.AIPerceivedWorld;

            if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.None)
            {
                // No obstacle is sensed, so the destination is compared with the gap distance.
                if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                    controller.MoveHorizontally(movement);
                }

                else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                    // Gap still farther than GapProximity: keep walking; only inside that margin
                    // does the method stop.
                    controller.MoveHorizontally(movement);  
                }

                else return false; 
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Slope)
            {
                // Gap strictly nearer than the slope: stop at the gap as with no obstacle;
                // otherwise the slope comes first and is walked.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                        controller.MoveHorizontally(movement);
                    }

                    else return false;
                }
                else
                {
                    controller.MoveHorizontally(movement);
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.Jumpable)
            {
                // A jumpable obstacle is never jumped here; the nearer of gap and obstacle only
                // decides where walking stops.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                        controller.MoveHorizontally(movement);
                    }

                    else return false;
                }
                else
                {
                    // Obstacle at or before the gap: stop within ObstacleProximity of it unless
                    // the destination is nearer than the obstacle.
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }
                    else return false;
                }
            }

            else if (currentPerceivedWorld.ObstacleInfo.ActualState == AIStatus.SensorObstacle.NotJumpable)
            {
                // Same tests as the jumpable-obstacle case, so with no jump anywhere in this
                // method the obstacle type does not change the outcome.
                if (currentPerceivedWorld.ObstacleInfo.Distance > currentPerceivedWorld.GapInfo.Distance)
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.GapInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.GapInfo.Distance > _aiBrain.GapProximity) {
                        controller.MoveHorizontally(movement);
                    }

                    else return false;
                }
                else
                {
                    if (Vector2.Distance(characterPosition, destination) < currentPerceivedWorld.ObstacleInfo.Distance) {
                        controller.MoveHorizontally(movement);
                    }

                    else if (currentPerceivedWorld.ObstacleInfo.Distance > _aiBrain.ObstacleProximity)
                    {
                        controller.MoveHorizontally(movement);
                    }

                    else return false;
                }
            }

            // True after a move, and also with no command when the obstacle state matches none of
            // the four handled values.
            return true;
        }
    }
}
