// Stand-in for NGUI 3.x UICamera: delivers OnPress, OnClick, OnDragStart, OnDrag, OnDragEnd and OnDrop messages.
// Click and DragTo are stand-in-only: the player program calls them for the device's touches.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    const int DragSteps = 10;

    public static Camera currentCamera;

    internal static GameObject hoveredObject;
    static GameObject sPressed;
    static GameObject sDragged;

    static UICamera() { Host.onReset += () => currentCamera = null; }

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    void OnEnable()
    {
        if (currentCamera == null) currentCamera = cachedCamera;
    }

    internal static void Notify(GameObject go, string funcName, object obj)
    {
        if (NGUITools.GetActive(go)) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // A touch reaches an active object unless the object's collider is switched off.
    static bool Touchable(GameObject go)
    {
        if (!NGUITools.GetActive(go)) return false;
        Collider col = go.GetComponent<Collider>();
        return col == null || col.enabled;
    }

    static Camera FindCamera()
    {
        UICamera uc = FindObjectOfType<UICamera>();
        currentCamera = uc != null && uc.cachedCamera != null ? uc.cachedCamera : Camera.main;
        return currentCamera;
    }

    // Called by a dragged item that cloned itself: the touch now presses and drags the clone.
    internal static void TouchMovedTo(GameObject go)
    {
        sPressed = go;
        sDragged = go;
    }

    public static void Click(GameObject go)
    {
        if (!Touchable(go)) return;
        FindCamera();
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
    }

    // Press on item, start the drag, move it to screenPos over DragSteps frames, release it onto surface.
    public static void DragTo(GameObject item, GameObject surface, Vector2 screenPos)
    {
        if (!Touchable(item)) return;
        Camera cam = FindCamera();
        Vector2 last = cam != null ? (Vector2)cam.WorldToScreenPoint(item.transform.position) : screenPos;
        Vector2 from = last;
        sPressed = item;
        sDragged = item;
        hoveredObject = item;
        Notify(item, "OnPress", true);
        Notify(item, "OnDragStart", null);
        for (int i = 1; i <= DragSteps; ++i)
        {
            float f = i / (float)DragSteps;
            Vector2 p = new Vector2(from.x + (screenPos.x - from.x) * f, from.y + (screenPos.y - from.y) * f);
            Notify(sDragged, "OnDrag", p - last);
            last = p;
            Host.Frame();
        }
        GameObject dragged = sDragged;
        hoveredObject = surface;
        Notify(dragged, "OnDragEnd", null);
        Notify(sPressed, "OnPress", false);
        if (surface != null) Notify(surface, "OnDrop", dragged);
        sPressed = null;
        sDragged = null;
        hoveredObject = null;
    }
}
