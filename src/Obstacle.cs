/*
 * An obstacle with up to four cover-point groups, one per side, picks the group a unit at a given
 * position should use. By default that is the side farthest from the position; with opposite false
 * it is the nearest.
 */
using UnityEngine;

public class Obstacle : NGBehaviour
{

    public enum PointLocation : int
	{
		NONE = 0,
		UP,
		DOWN,
		LEFT,
		RIGHT
	};

	[SerializeField]
	internal CoverPoint coverPointsDown;
	[SerializeField]
	internal CoverPoint coverPointsUp;
	[SerializeField]
	internal CoverPoint coverPointsLeft;
	[SerializeField]
	internal CoverPoint coverPointsRight;

	[SerializeField]
	internal BoxCollider obstacleCollider;

	internal void Awake()
	{
		if (obstacleCollider == null)
		{
			// look for it
			//NOTE: this collider is the one that fullfills the function to occlude the AI view when taking cover

			NavMeshObstacle navObstacle = GetComponentInChildren<NavMeshObstacle>();
			if (navObstacle)
			{
				obstacleCollider = navObstacle.GetComponent<BoxCollider>();
			}
		}
	}

	internal bool TryGetCover(Vector3 worldPosition, out CoverPoint coverPoint, bool opposite = true)
	{
		coverPoint = null;
		if (obstacleCollider == null)
		{
			// no obstacle collider, no cover
			return false;
		}

		CoverPoint closestCover = null;

		float bestDist;

		// Farthest mode starts at float.MinValue and nearest mode at float.MaxValue, so the first
		// non-null group always wins the first comparison; on ties the earlier group in the order
		// up, down, left, right is kept.
		if (opposite)
		{
			bestDist = float.MinValue;
		}
		else
		{
			bestDist = float.MaxValue;
		}

		CoverPoint[] points = new CoverPoint[4] { coverPointsUp, coverPointsDown, coverPointsLeft, coverPointsRight };

		for (int i = 0; i < points.Length; i++)
		{
			if (points[i] == null)
			{
				continue;
			}

            float dist = ToolKit.Distance2D(worldPosition, points[i].cachedTransform.position);

            if (opposite ? dist > bestDist : dist < bestDist)
			{
				closestCover = points[i];
                bestDist = dist;
			}
		}

		coverPoint = closestCover;

		return coverPoint != null;
	}
}
