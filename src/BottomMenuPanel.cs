/*
 * Keeps exactly one bottom-menu item highlighted through a static active item that all panel
 * instances share. SetItemActive is the path items call on click.
 */
using UnityEngine;

public class BottomMenuPanel : MonoBehaviour
{
	public BottomMenuItem[] _menuItems = new BottomMenuItem[4];
	public static BottomMenuItem _activeItem;

	void OnEnable()
	{
		// With no item chosen yet, the Lobby item becomes the default.
		if(_activeItem == null)
		{
			foreach(BottomMenuItem item in _menuItems)
			{
				if(item.m_MenuPanel == GUIManager.Panel.Lobby)
				{
					_activeItem = item;
					break;
				}
			}
		}
		
		DeactivateItems();
	}

	public void DeactivateItems()
	{
		foreach(BottomMenuItem item in _menuItems)
		{
			// Items are matched by panel rather than by reference, so any item bound to the active
			// panel stays undimmed.
			if(item.m_MenuPanel != _activeItem.m_MenuPanel)
			{
				item.Deactivate();
			}
		}
	}

	public void SetItemActive(BottomMenuItem item)
	{
		_activeItem = item;

		DeactivateItems();

		item.Activate();
	}
}
