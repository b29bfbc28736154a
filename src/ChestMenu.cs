/*
 * Builds the scrolling chest list from the chest config and shows details for the chest that is
 * centred. The selection is the static ChestItem.m_SelectedItem, which PopulateGrid seeds and the
 * centring callback updates. Refresh rebuilds the labels, arrows, count indicators and unlock
 * button from that selection. It runs on enable, after population, on every centring change, and
 * when ChestUnlockSequence on the same GameObject calls it after a server reply.
 * FreeChestManager.onChestUpdated is listened to only while enabled, and only toggles the unlock
 * button and timer for free chests.
 */
using UnityEngine;
using PlayerCommandsModule;
using PlayerUnitsModule;

public class ChestMenu : MonoBehaviour
{
    public UIGrid 				m_ChestGrid			= null;
	public UICenterOnChild 		m_CenterScript		= null;
	public UILabel 				m_ItemNameLabel 	= null;
	public UILabel 				m_ItemDescriptionLabel = null;
    public UILabel              m_ItemContentDescriptionLabel = null;
	public UILabel 				m_ItemCostLabel 	= null;
	public UILabel 				m_ItemFreeLabel 	= null;
	public UISprite 			m_ItemCurrencySprite= null;
	public UIButton 			m_UnlockButton 		= null;
	public FreeChestIndicator   m_availableChestAmount = null;
    public FreeChestIndicator   m_leftArrowIndicator = null;
    public FreeChestIndicator   m_rightArrowIndicator = null;
    public GameObject           m_leftArrow = null;
    public GameObject           m_rightArrow = null;
    public GameObject           freeChestIndicator = null;
    public UILabel              freeChestTimer = null;

    /// <summary>
    /// Each label takes one segment of the content description, in order. Segments beyond the array
    /// length are dropped and null slots are skipped.
    /// </summary>
    public UILabel[]            m_descriptionLabels = new UILabel[3];

    /// <summary>
    /// Channels are 0–255 values divided by 255. Refresh picks this colour for GOLDEN_KEYS, the
    /// free colour for FREE, and plain white for any other currency.
    /// </summary>
    public Color 		m_ItemNameGoldColor = new Color(249.0f / 255.0f, 189.0f / 255.0f, 59.0f / 255.0f);
	public Color 		m_ItemNameFreeColor = new Color(101.0f / 255.0f, 201.0f / 255.0f, 53.0f / 255.0f);
	public Color 		m_ItemNameColor 	= new Color(1f, 1f, 1f);
	
	void Start ()
	{
		// The centring handler is attached before the grid exists. PopulateGrid ends with its own
		// Refresh, so the details show even if no centring event arrives.
		Subscribe ();
		PopulateGrid ();
	}
	
	void OnDestroy ()
	{
		UnSubscribe ();
	}
	
	void OnEnable ()
	{
		Refresh ();
        // This is paired with the removal in OnDisable, so the handler is attached only while the
        // menu is enabled.
        FreeChestManager.onChestUpdated += UpdateIndicatorVisibility;
	}

    void OnDisable()
    {
        FreeChestManager.onChestUpdated -= UpdateIndicatorVisibility;
    }
	
	void Subscribe ()
	{
		// Removing first keeps repeated Subscribe calls from adding OnItemChanged twice. Removing
		// a delegate that is not attached does nothing.
		UnSubscribe ();
		if (m_CenterScript)
			m_CenterScript.onCenter += OnItemChanged;
	}
	
	void UnSubscribe ()
	{
		if (m_CenterScript)
			m_CenterScript.onCenter -= OnItemChanged;
	}
	
	/// <summary>
	/// Creates one ChestItem instance per config entry. A failed instantiation stops the loop,
	/// while an instance without a ChestItem component is skipped and the next entry is tried.
	/// </summary>
	void PopulateGrid ()
	{
		if (!m_ChestGrid) {
			return;
		}

		foreach (var item in ConfigData.GetChestConfig().GetData()) {
			GameObject uiPrefab = Instantiate (Resources.Load ("GUI/ChestItem")) as GameObject;
			if (!uiPrefab) {
				break;
			}
			else {
				ChestItem scriptItem = uiPrefab.GetComponent<ChestItem> ();
				if (!scriptItem) {
					continue;
				}
				else {
					// Populate item with data
					scriptItem.PopulateFromData (item.Value);
					
					// If empty, set this as stored item
					if (ChestItem.m_SelectedItem == null) {
						// The selection is static, so a value left from an earlier menu is kept.
						// Only when it is empty does the first populated chest become selected.
						ChestItem.m_SelectedItem = scriptItem;
					};
					
					// Place new chest item into scrolling grid
					Transform itemTransform = uiPrefab.transform;
					itemTransform.parent = m_ChestGrid.transform;
					// Setting parent keeps the world transform, which changes local scale under a
					// scaled grid. Resetting it makes the item take the grid's scale.
					itemTransform.localScale = Vector3.one;
				}
			}
		}
		
		// Lays out the new children before Refresh fills the details for the current selection.
		m_ChestGrid.Reposition ();
		Refresh ();
	}
	
	void OnItemChanged (GameObject obj)
	{        
		// GetComponent returns null when the centred child has no ChestItem. Refresh then returns
		// early and the panel keeps its old contents.
		ChestItem.m_SelectedItem = obj.GetComponent<ChestItem> ();        
        Refresh();
	}
	
	internal void Refresh ()
	{
		if (!m_ChestGrid) {
			return;
		}
		
		if (!ChestItem.m_SelectedItem) {
			return;
		}
		
		ChestItem chestItem = ChestItem.m_SelectedItem;
		
		// Set name and name color
		if (m_ItemNameLabel) {
			m_ItemNameLabel.text = chestItem.m_ChestName;
			m_ItemNameLabel.color = chestItem.m_Currency == InGameCurrency.GOLDEN_KEYS ? m_ItemNameGoldColor :
									chestItem.m_Currency == InGameCurrency.FREE ? m_ItemNameFreeColor : m_ItemNameColor;
		}
		
		if (m_UnlockButton) {
            // Replaces the inspector value on every Refresh with the indicator under the unlock
            // button. This can be null if the button has none.
            m_availableChestAmount = m_UnlockButton.gameObject.GetComponentInChildren<FreeChestIndicator>();
        }
        
        // Custom Settings
		switch(chestItem.m_Currency) {
		    
		    // NOT USED
		    case InGameCurrency.NONE:
		        break;
		
		    case InGameCurrency.SILVER_KEYS:
		        if(m_availableChestAmount)
		        {
		            m_availableChestAmount.SetChestCountType(false, true, false);
		            m_availableChestAmount.RefreshChestIndicator();
		        }
		        
                if (m_rightArrow && !NGUITools.GetActive(m_rightArrow))
                    NGUITools.SetActive(m_rightArrow, true);

                if (m_leftArrow && !NGUITools.GetActive(m_leftArrow))
                    NGUITools.SetActive(m_leftArrow, true);
		            
                if(m_leftArrowIndicator)
                {
                    m_leftArrowIndicator.SetChestCountType(true, false, false);
                    m_leftArrowIndicator.RefreshChestIndicator();
                }

                if (m_rightArrowIndicator)
                {
                    m_rightArrowIndicator.SetChestCountType(false, false, true);
                    m_rightArrowIndicator.RefreshChestIndicator();
                }
                    
		        break;
		    
		    case InGameCurrency.GOLDEN_KEYS:
                if (m_availableChestAmount)
                {
                    m_availableChestAmount.SetChestCountType(false, false, true);
                    m_availableChestAmount.RefreshChestIndicator();
                }

                if (m_rightArrow)
                    NGUITools.SetActive(m_rightArrow, false);

                if (m_leftArrowIndicator)
                {
                    m_leftArrowIndicator.SetChestCountType(true, true, false);
                    m_leftArrowIndicator.RefreshChestIndicator();
                }
		        break;
		    
		    // NOT USED
		    case InGameCurrency.GOLD:
		        break;
		    
		    case InGameCurrency.FREE:
                if (m_availableChestAmount)
                {
                    m_availableChestAmount.SetChestCountType(true, false, false);
                    m_availableChestAmount.RefreshChestIndicator();
                }

                if (m_leftArrow)
                    NGUITools.SetActive(m_leftArrow, false);

                if (m_rightArrowIndicator)
                {
                    m_rightArrowIndicator.SetChestCountType(false, true, true);
                    m_rightArrowIndicator.RefreshChestIndicator();
                }

                break;
		}

		// Set description, cost and cost icon
        // Both '*' and newline act as separators, so "a*b\nc" fills three labels with "a", "b" and
        // "c".
        string[] contentLines = chestItem.m_ContentDescription.Split('*', '\n');

        // Both lengths bound the loop. With two segments and three labels, the third label keeps
        // its previous text.
        for (int i = 0; i < contentLines.Length && i < m_descriptionLabels.Length; i++)
        {
            if (m_descriptionLabels[i] != null)
                m_descriptionLabels[i].text = contentLines[i];
        }
		
		if (m_ItemCostLabel) {
			m_ItemCostLabel.text = chestItem.m_Cost.ToString ();
		}		
		
		if (m_ItemCostLabel) {
			NGUITools.SetActive (m_ItemCostLabel.gameObject, chestItem.m_Currency != InGameCurrency.FREE);
		}
		
		if (m_ItemCurrencySprite) {
			// Golden keys use the premium key icon and every other currency the normal one. Cost
			// and icon are hidden for FREE, where the free label shows instead.
			m_ItemCurrencySprite.spriteName = chestItem.m_Currency == InGameCurrency.GOLDEN_KEYS ? "Premium_Key" : "Normal_Key";
			NGUITools.SetActive (m_ItemCurrencySprite.gameObject, chestItem.m_Currency != InGameCurrency.FREE);
		}
		
		if (m_ItemFreeLabel) {
			NGUITools.SetActive (m_ItemFreeLabel.gameObject, chestItem.m_Currency == InGameCurrency.FREE);
		}
		
		if (m_UnlockButton) {			
			// Affordability enables the button. For FREE, whether the button is shown at all also
			// depends on the free chest count.
			m_UnlockButton.isEnabled = chestItem.CanAfford();

            if (chestItem.m_Currency == InGameCurrency.FREE)
            {
                UpdateIndicatorVisibility();
            }
            else
            {
                NGUITools.SetActive(m_UnlockButton.gameObject, true);

                if (freeChestTimer != null)
                    freeChestTimer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs from Refresh and from FreeChestManager.onChestUpdated, and returns unless the selected
    /// chest is free. With a count of 0, the button is hidden and the timer label enabled. With 2,
    /// the button shows and the timer is off.
    /// </summary>
    void UpdateIndicatorVisibility()
    {
        if (ChestItem.m_SelectedItem.m_Currency != InGameCurrency.FREE)
            return;

        NGUITools.SetActive(m_UnlockButton.gameObject, FreeChestManager.currentChestAmount > 0);

        if (freeChestTimer != null)
            freeChestTimer.enabled = FreeChestManager.currentChestAmount <= 0;
    }
}
