/*
 * Switches a bottom-menu button between its selected and normal looks. On click it opens its panel
 * and asks the owning BottomMenuPanel to mark it selected. Every visual part is null-checked, so
 * unassigned parts are skipped.
 */
using UnityEngine;

public class BottomMenuItem : MonoBehaviour
{
	public BottomMenuPanel _bottomPanel;
	public UILabel m_Label;
	public UILabel m_SelectedLabel;
	public UISprite m_Sprite;
	public UISprite m_LineSprite;

	/// <summary>
	/// Panel opened on click; BottomMenuPanel also compares this value to decide which items to
	/// deactivate.
	/// </summary>
	public GUIManager.Panel m_MenuPanel;

	internal void Deactivate()
	{
		if(m_Label && !NGUITools.GetActive(m_Label))
		{
			NGUITools.SetActive(m_Label, true);
		}
		if(m_SelectedLabel && NGUITools.GetActive(m_SelectedLabel)){

			NGUITools.SetActive( m_SelectedLabel, false);
		}

		if(m_LineSprite && NGUITools.GetActive(m_LineSprite))
		{
			NGUITools.SetActive(m_LineSprite, false);
		}

		if(m_Sprite)
		{
			// A normal item keeps a slight fade (0.9); Activate restores full opacity.
			m_Sprite.alpha = .9f;
		}
	}
	
	internal void Activate()
	{
		if(m_Label && NGUITools.GetActive(m_Label))
		{
			NGUITools.SetActive(m_Label, false);
		}
		
		if(m_SelectedLabel && !NGUITools.GetActive(m_SelectedLabel))
		{
			
			NGUITools.SetActive( m_SelectedLabel, true);
		}
		
		if(m_LineSprite && !NGUITools.GetActive(m_LineSprite))
		{
			NGUITools.SetActive(m_LineSprite, true);
		}
		
		if(m_Sprite)
		{
			m_Sprite.alpha = 1.0f;
		}
	}

	public virtual void OnClick()
	{
		// The panel change happens before the selection update, so the new panel is already
		// showing when the other items are dimmed.
		GUIManager.instance.ChangeTo(m_MenuPanel);

		if(_bottomPanel)
		{
			_bottomPanel.SetItemActive(this);
		}
	}
}
