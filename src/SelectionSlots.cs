/*
 * Holds the ordered array of deck slots and answers card-ID queries across it. Awake stores the
 * latest instance in the static field, and OnDestroy clears that field only if it still points
 * here. RemoveCardFromSlots goes through RemoveFromSlot, so the battle deck is updated.
 * ClearAllSlots calls ClearSlot, which only clears the slots themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayerUnitsModule;


public class SelectionSlots : UIDragDropContainer
{
    public static SelectionSlots instance;
    /// <summary>
    /// Array order gives each slot its deck index, which each slot reads in its own Awake.
    /// </summary>
    public SelectionSlot[] slots;

    void Awake ()
    {
        instance = this;
    }

    void OnDestroy ()
    {
        if (instance == this)
        {
            instance = null;
        }
   }

    /// <summary>
    /// Removes the card from every matching slot, not just the first.
    /// </summary>
    public void RemoveCardFromSlots(string cardID)
    {
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            SelectionSlot slot = slots[i];
            if (slot.cardID == cardID)
            {
                slot.RemoveFromSlot();
            }
        }
    }

    public void ClearAllSlots()
    {
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            // Null entries are skipped here, unlike in the lookups below.
            if (slots[i] != null)
                slots[i].ClearSlot();
        }
    }

    /// <summary>
    /// Returns the first CardDragItem under the first matching slot, or null if there is none.
    /// </summary>
    public CardDragItem GetCardFromSlots(string cardID)
    {
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            SelectionSlot slot = slots[i];
            if (slot.cardID == cardID)
            {
                return slot.GetComponentInChildren<CardDragItem>();
            }
        }

        return null;
    }

    /// <summary>
    /// An empty cardID matches any empty slot, so HasCard("") is true while a slot is free.
    /// </summary>
    public bool HasCard(string cardID)
    {
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            SelectionSlot slot = slots[i];
            if (slot.cardID == cardID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Out-of-range indices return null; with 3 slots, index 3 gives null.
    /// </summary>
    public SelectionSlot GetSlotAt(int index)
    {
        if (index < 0 || index >= slots.Length)
            return null;

        return slots[index];
    }

    public SelectionSlot GetFirstSlot()
    {
        for (int i = 0, imax = slots.Length; i < imax; ++i)
        {
            SelectionSlot slot = slots[i];
            // Unity's bool conversion skips both null and destroyed slots.
            if (slot)
                return slot;
        }

        return null;
    }

    public void ActivateCardUpgradeParticles()
    {
        StopCoroutine(ShowUpgradeParticles());
        StartCoroutine(ShowUpgradeParticles());
    }

    public IEnumerator ShowUpgradeParticles()
    {
        yield break;
    }
}
