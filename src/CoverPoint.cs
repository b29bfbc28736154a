/*
 * Tracks which of a fixed set of cover positions are occupied, one free flag per serialized
 * transform; callers pick a slot with GetNextFreePoint, then claim or release it through SetPoint.
 */
using UnityEngine;

public class CoverPoint : NGBehaviour
{

	[SerializeField]
	internal Transform[] coverPoints;
	internal bool[] free;

	internal void Awake()
	{
		if (coverPoints != null)
		{
			free = new bool[coverPoints.Length];
			for (int i = 0; i < free.Length; i++)
			{
				free[i] = true;
			}
		}
	}

	/// <summary>
	/// Returns the lowest free index, so flags [false, true, true] give 1; -1 when all are taken or
	/// no flags exist.
	/// </summary>
	internal int GetNextFreePoint()
	{
		if (free != null)
		{
			for (int i = 0; i < free.Length; i++)
			{
				if (free[i])
				{
					// free
					return i;
				}
			}
		}
		// no points free
		return -1;
	}

	internal bool IsPointFree(int index)
	{
		if (free == null || index < 0 || index >= free.Length)
		{
			return false;
		}
		return free[index];
	}

	internal void SetPoint(int index, bool isFree)
	{
		if (free == null || index < 0 || index >= free.Length)
		{
			return;
		}
		free[index] = isFree;
	}

}
