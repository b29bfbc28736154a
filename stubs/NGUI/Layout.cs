// Stand-in for NGUI 3.x layout and scrolling (UIGrid, UITable, UIScrollView, UIDragScrollView, SpringPanel, UICenterOnChild): grids and tables order and place their children; scrolling moves transforms plainly.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public Comparison<Transform> onCustomSort;

    public bool repositionNow { set { if (value) enabled = true; } }

    void Start()
    {
        Reposition();
        enabled = false;
    }

    void Update()
    {
        Reposition();
        enabled = false;
    }

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i) list.Add(transform.GetChild(i));
        // A grid that the code gives a custom sort is set in the scene to sort by it (Sorting.Custom).
        if (onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    public void AddChild(Transform trans)
    {
        if (trans == null) return;
        trans.parent = transform;
        ResetPosition(GetChildList());
    }

    public bool RemoveChild(Transform t)
    {
        List<Transform> list = GetChildList();
        if (!list.Remove(t)) return false;
        ResetPosition(list);
        return true;
    }

    public virtual void Reposition() { ResetPosition(GetChildList()); }

    void ResetPosition(List<Transform> list)
    {
        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

// One row of the active children, each cell as wide as the child's widget.
public class UITable : MonoBehaviour
{
    public virtual void Reposition()
    {
        float x = 0f;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (!NGUITools.GetActive(t.gameObject)) continue;
            t.localPosition = new Vector3(x, 0f, t.localPosition.z);
            UIWidget w = t.GetComponent<UIWidget>();
            x += w != null ? w.width : 0;
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    Vector3 mStart;
    bool mStartSet;

    void Awake() { mStart = transform.localPosition; mStartSet = true; }

    public void ResetPosition()
    {
        if (!mStartSet) return;
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
        transform.localPosition = mStart;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

// Eases the panel's local position to target, then turns itself off.
public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.AddMissingComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 p = Vector3.Lerp(transform.localPosition, target, 1f - (float)Math.Exp(-strength * Time.deltaTime));
        if ((p - target).sqrMagnitude < 0.01f) { p = target; enabled = false; }
        transform.localPosition = p;
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnCenterCallback onCenter;

    public void CenterOn(Transform target)
    {
        if (target != null && onCenter != null) onCenter(target.gameObject);
    }
}
