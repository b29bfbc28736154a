/*
 * World-space range disc drawn by a mesh renderer. It sits at a target transform plus an offset
 * or, when bound to a widget, moves to the ground point under each touch or mouse input. Its
 * material's _TintColor switches between a selected colour and a half-alpha deselected one, and
 * SetRange scales the renderer. Unlike the screen-space version it starts visible, and visibility
 * toggles the renderer.
 */
using UnityEngine;

public class RangeIndicator3D : NGBehaviour
{
	internal Transform target;
    internal UIWidget targetWidget;
    internal Character targetCharacter;
    internal Squad targetSquad;

    internal Vector3 targetOffset;
    public MeshRenderer rangeRenderer;
    
    /// <summary>
    /// Taken from rangeRenderer.material, which gives this renderer its own material instance, so
    /// tint changes do not reach other objects that share the material.
    /// </summary>
    internal Material rangeMaterial;
    Color selectedColor;
    Color deselectedColor;

	bool selected;

	/// <summary>
	/// Starts false, so the indicator is visible and tracking until HideBar is called.
	/// </summary>
	bool bHidden;

	/// <summary>
	/// Shared parent for indicators, created on first request by GetRangeContainer.
	/// </summary>
	static Transform indicatorContainer;

	void Start()
	{
        Gesture.onMouse1E += this.OnTouch;
        Gesture.onTouchE += this.OnTouch;

		if(rangeMaterial == null && rangeRenderer != null)
		{
			rangeMaterial = rangeRenderer.material;
		}
		
		if( rangeMaterial != null )
		{
			selectedColor = deselectedColor = rangeMaterial.GetColor("_TintColor");
			deselectedColor.a = 0.5F;
		}

        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();
            UpdateBarAlpha(true);
        }
    }

    void OnDestroy()
    {
        Gesture.onMouse1E -= this.OnTouch;
        Gesture.onTouchE -= this.OnTouch;
    }

    void OnTouch(Vector2 pos)
	{
		// Unity's == reports a destroyed component as null, so a call arriving after destruction
		// is ignored.
		if (this == null)
		{
			return;
		}

		// Only an indicator bound to a widget follows the pointer; the offset is added in screen
		// pixels before casting to the ground, and a miss leaves the indicator where it was.
		if (bHidden || targetWidget == null)
			return;

		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(pos + (Vector2)targetOffset);
		if (ToolKit.TraceGround(ray, out hit))
		{
			cachedTransform.position = hit.point;
		}
	}

	void LateUpdate()
	{
		if (bHidden)
			return;

		if(target)
		{
            cachedTransform.position = target.position + targetOffset;
		}

        if (targetCharacter)
        {
            UpdateBar();
        }
        else if (targetSquad)
        {
            UpdateBar();
        }
    }

    internal static Transform GetRangeContainer()
	{
		// Recreated when missing or destroyed, since Unity's null check also covers destroyed
		// objects.
		if(indicatorContainer == null)
		{
			indicatorContainer = new GameObject("RangeContainer").transform;
			indicatorContainer.ResetLocal();
		}
		
		return indicatorContainer;
	}

	void UpdateBarAlpha(bool isSelected)
	{
		if(rangeMaterial == null && rangeRenderer != null)
		{
			rangeMaterial = rangeRenderer.material;
		}
		
		if( rangeMaterial != null )
		{
			rangeMaterial.SetColor("_TintColor", isSelected ? selectedColor : deselectedColor);
		}
	}

    public void UpdateBar()
    {
       
    }

    void Show(bool status)
    {
        if (rangeRenderer != null)
        {
            rangeRenderer.enabled = (status);
        }
    }
    public void ShowBar()
    {
        if (!bHidden)
            return;

        bHidden = false;
        Show(true);
       
    }

    public void HideBar()
    { 
        if (bHidden)
            return;

        bHidden = true;
        Show(false);
        
    }

    public bool IsHidden()
    {
        return bHidden;
    }


    public void SetColor(Color color)
    {
        selectedColor = deselectedColor = color;
        // The deselected colour keeps half the alpha, e.g. 0.4 becomes 0.2; the material shows the
        // selected colour at once.
        deselectedColor.a *= 0.5f;

		if(rangeMaterial == null && rangeRenderer != null)
		{
			rangeMaterial = rangeRenderer.material;
		}
		
		if( rangeMaterial != null )
		{
			rangeMaterial.SetColor("_TintColor", selectedColor);
		}
	}

	public void SetRange(float range)
	{
		if(rangeRenderer != null)
		{
			// Scale is twice the range on every axis, e.g. range 3 gives local scale 6.
			rangeRenderer.transform.localScale = Vector3.one * range * 2.0f;
		}
	}
}
