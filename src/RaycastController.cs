/*
 * Computes ray origins and ray counts for casting from a 2D collider's edges, working on the
 * collider's bounds shrunk by the skin width on every side. Both methods read the bounds at call
 * time, so they must be called again after the collider moves or resizes.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
	public class RaycastController
	{
		private const float			_DST_BETWEEN_RAYS = 0.15f;

		public Collider2D			Collider { get; private set; }
		public int					HorizontalRayCount { get; private set; }
		public int					VerticalRayCount { get; private set; }
		public float					HorizontalRaySpacing { get; private set; }
		public float					VerticalRaySpacing { get; private set; }

		public RaycastOrigins		Origins;


		public RaycastController(Collider2D collider)
		{
			Collider = collider;
		}


		/// <summary>
		/// Update raycast origin positions.
		/// </summary>
		public void UpdateRaycastOrigins()
		{
			Bounds bounds = Collider.bounds;
			// Expand with a negative amount shrinks the box by SKIN_WIDTH on each side, so rays
			// start just inside the collider.
			bounds.Expand(GameConstants.SKIN_WIDTH * -2);

			Origins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
			Origins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
			Origins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
			Origins.topRight = new Vector2(bounds.max.x, bounds.max.y);
		}

		public void CalculateRaySpacing()
		{
			Bounds bounds = Collider.bounds;
			bounds.Expand(GameConstants.SKIN_WIDTH * -2);

			float boundsWidth = bounds.size.x;
			float boundsHeight = bounds.size.y;

			// Example: a shrunken height of 1.0 gives 1.0 / 0.15 ≈ 6.67, which rounds to 7 rays
			// spaced 1/6 ≈ 0.167 apart.
			HorizontalRayCount = Mathf.Max(2, Mathf.RoundToInt(boundsHeight / _DST_BETWEEN_RAYS));
			VerticalRayCount = Mathf.Max(2, Mathf.RoundToInt(boundsWidth / _DST_BETWEEN_RAYS));

			// Counts are kept at 2 or more, so one ray always sits on each edge and the spacing
			// stays finite and non-negative.
			HorizontalRaySpacing = bounds.size.y / (HorizontalRayCount - 1);
			VerticalRaySpacing = bounds.size.x / (VerticalRayCount - 1);
		}


		public struct RaycastOrigins
		{
			public Vector2 topLeft, topRight;
			public Vector2 bottomLeft, bottomRight;
		}
	}
}
