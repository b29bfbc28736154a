/*
 * Extension helpers for tolerant vector and quaternion equality, resetting a transform's local
 * pose, and rescaling vectors.
 */
using UnityEngine;

/// <summary>
/// Tolerant comparisons and small transform and vector helpers.
/// </summary>
public static class VectorExtensions
{
    const float Epsilon = 0.0001f;

    public static bool Compare(this Vector3 a, Vector3 b)
    {
        // Comparing squared distance with squared tolerance avoids a square root.
        return (a - b).sqrMagnitude < Epsilon * Epsilon;
    }

    public static bool Compare(this Quaternion a, Quaternion b)
    {
        // Checks each component separately, so q and -q, the same rotation, compare unequal.
        return Mathf.Abs(a.x - b.x) < Epsilon && Mathf.Abs(a.y - b.y) < Epsilon
            && Mathf.Abs(a.z - b.z) < Epsilon && Mathf.Abs(a.w - b.w) < Epsilon;
    }

    public static void ResetLocal(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    public static Vector3 SetLength(this Vector3 v, float length)
    {
        // A vector too small to normalize becomes zero, so the result stays zero.
        return v.normalized * length;
    }
}
