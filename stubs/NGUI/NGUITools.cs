// Stand-in for NGUI 3.x NGUITools: child creation, destruction, parent lookup and the active-state helpers.
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    // Detached first, as NGUI does, so a loop over childCount sees it gone before the end-of-frame destroy.
    public static void Destroy(Object obj)
    {
        // When not playing, NGUI destroys with Object.DestroyImmediate; this stub always detaches
        // the object and calls Object.Destroy.
        if (!obj) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : FindInParents<T>(go.transform);
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

    public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }

    // As NGUI's compatibility mode: activating an object whose children are all inactive activates them too.
    public static void SetActive(GameObject go, bool state)
    {
        if (!go) return;
        // After activating, NGUI also has each widget under the object find or create its panel;
        // this stub only activates the objects.
        if (state) Activate(go.transform, true);
        else go.SetActive(false);
    }

    public static void SetActive(Component comp, bool state)
    {
        if (comp) SetActive(comp.gameObject, state);
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            if (state) Activate(t.GetChild(i), false);
            else t.GetChild(i).gameObject.SetActive(false);
        }
    }

    static void Activate(Transform t, bool compatibilityMode)
    {
        t.gameObject.SetActive(true);
        if (!compatibilityMode) return;
        for (int i = 0; i < t.childCount; ++i) if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; ++i) Activate(t.GetChild(i), true);
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        return comp;
    }
}
