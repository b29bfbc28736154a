/*
 * Manages a row of page-indicator bullets and a marker that sits on the current page. InitBullets
 * grows the pool as needed, wires each bullet's click to a page-selection receiver and then calls
 * SetPage. SetPage moves the marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class PageBullets : MonoBehaviour 
{
	/// <summary>
	/// Each entry holds the bullet's transform, object and button.
	/// </summary>
	List<Tuple<Transform, GameObject, UIButton>> bullets = new List<Tuple<Transform, GameObject, UIButton>>();
	public int currentIndex = -1;
	
	public Transform selected;
	public GameObject bulletPrefab;
	public UIGrid grid;

	public GameObject selectPageEventTarget;
	
	
	
	public void InitBullets(int count, int pageIndex = 0)
	{		
		if(bulletPrefab == null)
			return;
		
		// Only missing bullets are created, so repeated calls reuse earlier ones. For example,
		// going from 3 to 5 adds bullets 3 and 4.
		for(int i = bullets.Count; i < count; i++)
		{
			GameObject newBullet = Instantiate(bulletPrefab);
			newBullet.name = i.ToString();
			Transform t = newBullet.transform;

			if(grid)
			{
				t.parent = grid.transform;
				t.ResetLocal();
			}

			UIButton b = newBullet.GetComponent<UIButton>();
			bullets.Add(new Tuple<Transform, GameObject, UIButton>(t, newBullet, b));
			
			
			// The receiver is a CardScroller on the target, then a SquadSelectionScreen on the
			// target, then the SquadSelectionScreen singleton.
			MonoBehaviour eventReceiver = null;

			if(selectPageEventTarget != null)
			{
				eventReceiver = selectPageEventTarget.GetComponent<CardScroller>();

				if(eventReceiver == null)
					eventReceiver = selectPageEventTarget.GetComponent<SquadSelectionScreen>();

			}

			if(eventReceiver == null && SquadSelectionScreen.instance != null)
				eventReceiver = SquadSelectionScreen.instance;

			if(eventReceiver != null && b != null)
			{
				EventDelegate eventDelegate = new EventDelegate(eventReceiver, "SelectPage");
				// The bullet's index is passed as SelectPage's first argument.
				eventDelegate.parameters[0].value = i;
				
				EventDelegate.Add(b.onClick, eventDelegate);
			}
		}
		
		for(int i = 0; i < bullets.Count; i++)
		{
			// Surplus bullets are hidden, not destroyed, so a later larger count can show them
			// again.
			NGUITools.SetActive(bullets[i].Item2, i < count);
		}

		if(grid)
		{
			grid.Reposition();
		}
		SetPage(pageIndex);
	}
	
	public void SetPage(int index)
	{
		if(bullets.Count == 0)
			return;
		
		// With three bullets, an index of 5 becomes 2 and -1 becomes 0.
		index = Mathf.Clamp(index, 0, bullets.Count-1);
		currentIndex = index;
		
		
		if(selected)
		{
			Vector3 pos = bullets[currentIndex].Item1.position;
			
			// The marker is compared by x only and moved in world space onto the bullet.
			if(selected.position.x != pos.x)
			{
				selected.position = pos;
			}
		}
	}
}
