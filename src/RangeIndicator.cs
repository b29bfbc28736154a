/*
 * Screen-space range ring drawn as an NGUI sprite. It follows a widget, or a world target
 * projected onto the screen; its size comes from a range value, and it is shown or hidden by
 * changing its alpha.
 */
using UnityEngine;

public class RangeIndicator : NGBehaviour
{
	[System.NonSerialized]
	public Transform target;
    [System.NonSerialized]
    public UIWidget targetWidget;
    [System.NonSerialized]
    public Character targetCharacter;
    [System.NonSerialized]
    public Squad targetSquad;

    [System.NonSerialized]
    public Vector3 targetOffset;
    
    /// <summary>
    /// Starts hidden, so LateUpdate does no tracking until ShowBar is called.
    /// </summary>
    bool bHidden = true;
    UISprite sprite;
	bool selected;

	void Start()
	{
		sprite = GetComponent<UISprite>();

        if (targetCharacter)
        {
            UpdateBar();
        }
	    else if (targetSquad)
	    {
	        UpdateBar();
            if (!bHidden)
                UpdateBarAlpha(true);
        }
    }

	void LateUpdate()
	{
        if (bHidden)
            return;

		// A target widget takes precedence over a world transform; the transform path projects the
		// position plus the offset and keeps z at 0.
		if(targetWidget)
		{
			cachedTransform.position = targetWidget.cachedTransform.position;
		}
		else if(target)
		{
			Vector3 pos = ToolKit.GetPositionOnScreen(target.position + targetOffset);
			cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0);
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


	void UpdateBarAlpha(bool isSelected)
	{
		sprite.alpha = isSelected ? 1F : 0.5F;
	}

    public void UpdateBar()
    {
       
    }

    /// <summary>
    /// Hiding sets alpha to 0 rather than deactivating the object, so the component keeps running;
    /// the shown alpha is 0.6.
    /// </summary>
    void Show(bool status)
    {
        if(!sprite)
        {
            sprite = GetComponent<UISprite>();
        }
        
        sprite.alpha = (status) ? 0.6f : 0;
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

        if (!sprite)
        {
            sprite = GetComponent<UISprite>();
        }

        sprite.color = color;
    }

    public void SetRange(float range)
    {
        if(!sprite)
        {
            sprite = GetComponent<UISprite>();
        }
        if (sprite)
        {
            // Range is multiplied by 22.5 to get pixels, e.g. range 4 gives a 90 by 90 sprite.
            range = range * 22.5F;
            sprite.height = (int)range;
            sprite.width = (int)range;
        }
    }
}
