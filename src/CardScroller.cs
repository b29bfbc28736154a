/*
 * Collects the player's unit ids and then command ids, skipping any excluded ids, and shows one
 * page of that list by recreating CardSelectItem children under a grid. Subclasses call InitScroll
 * to fill the list, and SelectPage redraws the grid from it. Picks arrive through the static
 * CardSelectItem.onCardSelected event, which is subscribed only while the scroller is enabled.
 * They are stored by id, so a card rebuilt on another page comes back picked.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayerUnitsModule;
using PlayerCommandsModule;

/// <summary>
/// Pages through the player's cards as CardSelectItems: every unit, then every command, except the
/// ids given to InitScroll (the card being upgraded and the deck). Picks are kept across pages
/// and cleared when the scroller is disabled or filled again.
/// </summary>
public class CardScroller : MonoBehaviour
{
    public UIGrid grid;
    public GameObject cardPrefab;
    public PageBullets pageBullets;
    public int cardsPerPage = 8;

    protected List<string> scrollCards = new List<string>();
    protected HashSet<string> pickedCards = new HashSet<string>();
    protected int currentPage = 0;

    protected virtual void OnEnable()
    {
        CardSelectItem.onCardSelected += OnItemSelected;
        // Redraws the page the scroller was left on; pickedCards was emptied on disable, so every
        // card comes back unpicked.
        SelectPage(currentPage);
    }

    protected virtual void OnDisable()
    {
        CardSelectItem.onCardSelected -= OnItemSelected;
        pickedCards.Clear();
    }

    private void OnItemSelected(bool selected, string id)
    {
        if (selected)
            pickedCards.Add(id);
        else
            pickedCards.Remove(id);
    }

    protected void InitScroll(List<string> ids)
    {
        scrollCards.Clear();
        pickedCards.Clear();
        foreach (PlayerUnit unit in PlayerUnitsManager._playerunits)
        {
            // ids.Contains is a linear scan of the list for each card, so excluded ids are matched
            // by exact string equality.
            if (unit != null && !ids.Contains(unit.Id))
                scrollCards.Add(unit.Id);
        }
        foreach (PlayerCommand command in PlayerCommandsManager._playerCommands)
        {
            if (command != null && !ids.Contains(command.Id))
                scrollCards.Add(command.Id);
        }

        // Ceiling division with a minimum of one page, so cardsPerPage must be positive. With 8
        // per page, 17 cards give (17+7)/8 = 3 pages, and 0 cards give one empty page.
        int pages = Mathf.Max(1, (scrollCards.Count + cardsPerPage - 1) / cardsPerPage);
        if (pageBullets != null)
            pageBullets.InitBullets(pages, 0);
        SelectPage(0);
    }

    public void SelectPage(int page)
    {
        int pages = Mathf.Max(1, (scrollCards.Count + cardsPerPage - 1) / cardsPerPage);
        // Out-of-range requests land on the nearest valid page: asking for page 5 when there are 3
        // pages shows page 2.
        currentPage = Mathf.Clamp(page, 0, pages - 1);
        if (pageBullets != null)
            pageBullets.SetPage(currentPage);
        if (grid == null || cardPrefab == null)
            return;

        // Walks the children from the last index down, so the remaining indexes stay valid however
        // fast each child is removed.
        for (int i = grid.transform.childCount - 1; i >= 0; i--)
            NGUITools.Destroy(grid.transform.GetChild(i).gameObject);

        // Page 2 at 8 per page covers indexes 16 to 23, and the loop stops early at the end of the
        // list.
        int first = currentPage * cardsPerPage;
        for (int i = first; i < scrollCards.Count && i < first + cardsPerPage; i++)
        {
            GameObject card = NGUITools.AddChild(grid.gameObject, cardPrefab);
            card.name = "Card" + (i - first);
            // The second argument restores a pick made on an earlier visit to this page.
            card.GetComponent<CardSelectItem>().Init(scrollCards[i], pickedCards.Contains(scrollCards[i]));
        }
        grid.Reposition();
    }
}
