/*
 * Lets one deck slot hold a card ID and keeps the battle deck in step with it. SetSlot looks the
 * ID up first as a player unit and then as a player command, and unless init is set, reports the
 * swap (new entry, previous entry, slot index) to the matching manager. RemoveFromSlot reports the
 * removal the same way, with null as the new entry, then calls ClearSlot, which resets the ID,
 * destroys the card objects under cardRootObj and turns the collider back on. SetSlot turns the
 * collider off. Awake fills unset references and finds this slot's position in the parent's array,
 * which becomes its deck index.
 */
using UnityEngine;
using PlayerUnitsModule;
using PlayerCommandsModule;

public class SelectionSlot : UIDragDropContainer
{
    public UILabel _text;

	/// <summary>
	/// Empty string means no card. SetSlot stores any string it is given, even one that matches
	/// neither a unit nor a command.
	/// </summary>
	public string cardID { get; private set; }    

    public UIWidget widget;
    public UISprite background;
	public BoxCollider cachedCollider;
    public Transform cardRootObj;
    public SelectionSlots parentSlot;
	internal bool selected;
    /// <summary>
    /// Stays 0 when no parent is found or this slot is not in parentSlot.slots.
    /// </summary>
    private int slotIndex = 0;
    /// <summary>
    /// Passed to the manager as the previous entry when the slot is refilled or emptied.
    /// </summary>
    private PlayerUnit _currentUnit = null;
    private PlayerCommand _currentCommand = null;
    private int widgetDepth;

	public bool SetSlot(string newCardID, bool init = false)
    {
        PlayerCommand newCommand = null;
        // Units win: the command lookup runs only when no unit has this ID.
        var newUnit = PlayerUnitsManager.GetPlayerUnit(newCardID);
        if (newUnit == null) { newCommand = PlayerCommandsManager.GetPlayerCommand(newCardID);}

        if (newUnit != null || newCommand != null)
        {
            // With init true only this slot's fields change, and neither manager's battle deck is
            // touched.
            if (!init)
            {
                if (newUnit != null) {PlayerUnitsManager.UpdateBattleDeck(newUnit, _currentUnit, slotIndex);}
                else if (newCommand != null) {PlayerCommandsManager.UpdateBattleDeck(newCommand, _currentCommand, slotIndex);}
            }
        }

        cardID = newCardID;
        
        // Only the field for the resolved kind is replaced; the other keeps its earlier value.
        if(newUnit != null) { _currentUnit = newUnit; } 
        else if (newCommand != null) { _currentCommand = newCommand; }

        if (cachedCollider != null) { cachedCollider.enabled = false; }

        return true;
    }

    public void RemoveFromSlot()
    {
        if ( !string.IsNullOrEmpty(cardID))
        {
            // Looks the unit up again from cardID when none is cached, so the deck is updated even
            // after an init fill.
            if(_currentUnit == null) { _currentUnit = PlayerUnitsManager.GetPlayerUnit(cardID); } 

            if (_currentUnit != null)
            {
                PlayerUnitsManager.UpdateBattleDeck(null, _currentUnit, slotIndex);
            }
            // The command path runs only when no unit was resolved, matching SetSlot's precedence.
            if (_currentUnit == null && _currentCommand == null) { _currentCommand = PlayerCommandsManager.GetPlayerCommand(cardID); } 

            if (_currentUnit == null && _currentCommand != null)
            {
                PlayerCommandsManager.UpdateBattleDeck(null, _currentCommand, slotIndex);
            }
         }

        // Runs even when cardID is empty, so visuals and collider are always reset.
        ClearSlot();
    }

    public void ClearSlot()
    {
        cardID = string.Empty;
        _currentUnit = null;
        _currentCommand = null; 

        if (cardRootObj != null)
        {
            CardDragItem[] components = cardRootObj.GetComponentsInChildren<CardDragItem>();
            // Destroys each CardDragItem's whole GameObject, not just the component.
            for (int i = components.Length - 1; i >= 0; i--)
            {
                if (components[i] != null && components[i].gameObject != null)
                    Destroy(components[i].gameObject);
            }
        }
        

        if (cachedCollider != null) { cachedCollider.enabled = true; }
    }

    void Awake()
    {

		if (cachedCollider == null)
		{
			cachedCollider = GetComponent<BoxCollider>();
			if (cachedCollider!=null) {cachedCollider.enabled = true;}
		}

		if (widget == null) 
		{
			widget = GetComponent<UIWidget>();
		}

		if (widget)
		{
			widgetDepth = widget.depth;
		}


        // Prefers a child named "Card" as the drop target and falls back to this transform.
        if (reparentTarget == null)
        {
            reparentTarget = transform.FindChild("Card");
        }

        if (reparentTarget == null)
        {
            reparentTarget = transform;
        }


		if (parentSlot == null) 
		{
			parentSlot = NGUITools.FindInParents<SelectionSlots>(transform);
		}


        if (parentSlot != null)
        {
            for (int i = 0; i < parentSlot.slots.Length; i++)
            {
                // If the slot appears more than once, the last match sets the index.
                if (parentSlot.slots[i] == this)
                {
                    slotIndex = i;
                }
            }
        }

        cardID = string.Empty;
    }
}
