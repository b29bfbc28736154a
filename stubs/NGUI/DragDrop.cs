// Stand-in for NGUI 3.x drag and drop (UIDragDropItem, UIDragDropContainer): press, clone, drag under the touch and release onto a container.
using UnityEngine;

public class UIDragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}

public class UIDragDropItem : MonoBehaviour
{
    public bool cloneOnDrag;

    protected Transform mParent;
    protected bool mDragging;

    protected virtual void OnPress(bool isPressed) { }

    protected virtual void OnDragStart()
    {
        if (!enabled || mDragging) return;
        if (!cloneOnDrag)
        {
            mDragging = true;
            OnDragDropStart();
            return;
        }
        Transform t = transform;
        GameObject clone = t.parent != null ? NGUITools.AddChild(t.parent.gameObject, gameObject) : Object.Instantiate(gameObject) as GameObject;
        clone.transform.localPosition = t.localPosition;
        clone.transform.localRotation = t.localRotation;
        clone.transform.localScale = t.localScale;
        UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
        item.mDragging = true;
        UICamera.TouchMovedTo(clone);
        clone.SendMessage("OnClone", gameObject, SendMessageOptions.DontRequireReceiver);
        item.OnDragDropStart();
        UICamera.Notify(gameObject, "OnPress", false);
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (mDragging && enabled) OnDragDropMove(delta);
    }

    protected virtual void OnDragEnd()
    {
        if (!enabled || !mDragging) return;
        mDragging = false;
        OnDragDropRelease(UICamera.hoveredObject);
    }

    protected virtual void OnClone(GameObject original) { }

    protected virtual void OnDragDropStart() { mParent = transform.parent; }

    // Moves the item by the touch's screen delta as seen through the UI camera, so it stays under the touch.
    protected virtual void OnDragDropMove(Vector2 delta)
    {
        Camera cam = UICamera.currentCamera;
        if (cam == null) return;
        Vector3 sp = cam.WorldToScreenPoint(transform.position);
        transform.position = cam.ScreenToWorldPoint(new Vector3(sp.x + delta.x, sp.y + delta.y, sp.z));
    }

    protected virtual void OnDragDropRelease(GameObject surface)
    {
        if (cloneOnDrag)
        {
            NGUITools.Destroy(gameObject);
            return;
        }
        UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
        if (container != null)
        {
            transform.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
            Vector3 pos = transform.localPosition;
            pos.z = 0f;
            transform.localPosition = pos;
        }
        else transform.parent = mParent;
        mParent = transform.parent;
        UIGrid grid = NGUITools.FindInParents<UIGrid>(mParent);
        if (grid != null) grid.repositionNow = true;
        UITable table = NGUITools.FindInParents<UITable>(mParent);
        if (table != null) table.Reposition();
    }
}
