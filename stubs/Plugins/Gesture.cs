// Stand-in for the InputTouches gesture plug-in: static touch events with a screen position.
// Tap and DoubleTap are stand-in-only: the player program calls them for the device's touches.
using UnityEngine;

public static class Gesture
{
    public delegate void TouchHandler(Vector2 pos);

    public static event TouchHandler onTouchE;
    public static event TouchHandler onMouse1E;
    public static event TouchHandler onTouchUpE;
    public static event TouchHandler onMouse1UpE;
    public static event TouchHandler onShortTapE;
    public static event TouchHandler onDoubleTapE;

    static Gesture()
    {
        Host.onReset += () => onTouchE = onMouse1E = onTouchUpE = onMouse1UpE = onShortTapE = onDoubleTapE = null;
    }

    static void TouchDown(Vector2 pos)
    {
        if (onTouchE != null) onTouchE(pos);
        if (onMouse1E != null) onMouse1E(pos);
    }

    static void TouchUp(Vector2 pos)
    {
        if (onTouchUpE != null) onTouchUpE(pos);
        if (onMouse1UpE != null) onMouse1UpE(pos);
    }

    public static void Tap(Vector2 pos)
    {
        TouchDown(pos);
        if (onShortTapE != null) onShortTapE(pos);
        TouchUp(pos);
    }

    // The first touch is a short tap; the second one is reported as the double tap.
    public static void DoubleTap(Vector2 pos)
    {
        Tap(pos);
        TouchDown(pos);
        if (onDoubleTapE != null) onDoubleTapE(pos);
        TouchUp(pos);
    }
}
