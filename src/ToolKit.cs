using System;
using UnityEngine;

/// <summary>
/// Small helpers shared by the game's scripts.
/// </summary>
public static class ToolKit
{
    static readonly Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
    static readonly System.Random gaussian = new System.Random();

    /// <summary>
    /// Distance on the ground, ignoring height.
    /// </summary>
    public static float Distance2D(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    /// <summary>
    /// Keeps the root of the object alive across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(GameObject go)
    {
        UnityEngine.Object.DontDestroyOnLoad(go.transform.root.gameObject);
    }

    /// <summary>
    /// A normally distributed value (Box-Muller).
    /// </summary>
    public static float GaussianRandom(float mean, float stdDev)
    {
        double u1 = 1.0 - gaussian.NextDouble();
        double u2 = gaussian.NextDouble();
        return mean + stdDev * (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2));
    }

    /// <summary>
    /// A world point in UI coordinates: screen pixels from the centre of the screen.
    /// </summary>
    public static Vector3 GetPositionOnScreen(Vector3 worldPos)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(worldPos);
        return new Vector3(p.x - Screen.width * 0.5f, p.y - Screen.height * 0.5f, p.z);
    }

    /// <summary>
    /// Where the ray meets the ground.
    /// </summary>
    public static bool TraceGround(Ray ray, out RaycastHit hit)
    {
        hit = new RaycastHit();
        float enter;
        if (!groundPlane.Raycast(ray, out enter))
        {
            return false;
        }
        hit.point = ray.GetPoint(enter);
        return true;
    }

    /// <summary>
    /// Sets value from its name; leaves it as it was and returns false for an unknown name.
    /// </summary>
    public static bool TryParseEnum<T>(ref T value, string name) where T : struct
    {
        T parsed;
        if (!Enum.TryParse<T>(name, true, out parsed))
        {
            return false;
        }
        value = parsed;
        return true;
    }
}
