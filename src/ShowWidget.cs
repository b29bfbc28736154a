/*
 * On click, sets the assigned widget's object active or inactive according to show.
 */
using UnityEngine;

public class ShowWidget : MonoBehaviour
{
	public UIWidget widget;
	public bool show = true;

	void OnClick()
	{
		if (widget)
		{
			NGUITools.SetActive(widget.cachedGameObject, show);
		}
	}
}
