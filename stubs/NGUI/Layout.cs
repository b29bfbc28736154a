// Stand-in for NGUI 3.x layout and scrolling (UIGrid, UITable, UIScrollView, UIDragScrollView, SpringPanel, UICenterOnChild): grids and tables order and place their children; scrolling moves transforms plainly.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Custom }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive;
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
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || NGUITools.GetActive(t.gameObject)) list.Add(t);
        }
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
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

// Rows of `columns` children (0 = one row), each cell as large as the child's widget, plus padding.
public class UITable : UIWidgetContainer
{
    public enum Sorting { None, Alphabetic }

    public int columns;
    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public Vector2 padding = Vector2.zero;

    public virtual void Reposition()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || NGUITools.GetActive(t.gameObject)) list.Add(t);
        }
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        float x = 0f, y = 0f, rowHeight = 0f;
        for (int i = 0; i < list.Count; ++i)
        {
            UIWidget w = list[i].GetComponent<UIWidget>();
            list[i].localPosition = new Vector3(x + padding.x, -y - padding.y, list[i].localPosition.z);
            x += (w != null ? w.width : 0) + padding.x * 2f;
            rowHeight = Mathf.Max(rowHeight, (w != null ? w.height : 0) + padding.y * 2f);
            if (columns > 0 && (i + 1) % columns == 0) { x = 0f; y += rowHeight; rowHeight = 0f; }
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
