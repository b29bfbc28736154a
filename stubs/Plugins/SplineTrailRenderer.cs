// Stand-in for the SplineTrailRenderer asset (SplineTrailRenderer, CatmullRomSpline, Knot): keeps the knots and their distances along the path; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class Knot
{
    public Vector3 position;
    public float distanceFromStart = -1f;

    public Knot(Vector3 position) { this.position = position; }
}

public class CatmullRomSpline
{
    public List<Knot> knots = new List<Knot>();

    public void Clear() { knots.Clear(); }

    // Distance from the first knot along the straight segments between knots.
    public void Parametrize()
    {
        float d = 0f;
        for (int i = 0; i < knots.Count; ++i)
        {
            if (i > 0) d += Vector3.Distance(knots[i - 1].position, knots[i].position);
            knots[i].distanceFromStart = d;
        }
    }
}

public class SplineTrailRenderer : MonoBehaviour
{
    public CatmullRomSpline spline = new CatmullRomSpline();

    public void Clear() { spline.Clear(); }
}
