/*
 * Abstract strategy for moving a character toward a destination through an AIOutputController;
 * each Move call returns a bool.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
	public abstract class ManagementAIMovementToDestination
	{
		protected AIBrain _aiBrain;

		public abstract bool Move(Vector2 destination, Vector2 characterPosition, CharacterPhysicsController.CollisionInfo collisionInfo, bool fast, AIOutputController controller);

		public abstract void Destroy();
	}
}
