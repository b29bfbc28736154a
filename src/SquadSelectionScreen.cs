/*
 * Rebuilds itself from the unit and command lists. Each card whose BattleDeckPosition maps to an
 * empty SelectionSlot is placed there; the rest go into _collection for the paged grid. Every id
 * shown during a build is collected and passed to MarkViewed. While enabled, the screen listens to
 * both managers' refresh events. _seenNew keeps ids marked viewed in this session, so their cards
 * are still built as new after the manager's _new flag is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayerUnitsModule;
using PlayerCommandsModule;

/// <summary>
/// The card collection and battle deck: deck cards sit in their SelectionSlots, the other cards
/// are shown a page at a time in the grid. Cards shown as new are marked viewed on the server.
/// The screen is rebuilt whenever a card list is loaded again.
/// </summary>
public class SquadSelectionScreen : MonoBehaviour
{
    public static SquadSelectionScreen instance;

    public SelectionSlots selectionSlots;
    public UIGrid grid;
    public GameObject cardPrefab;
    public PageBullets pageBullets;
    public int cardsPerPage = 8;

    private List<string> _collection = new List<string>();
    /// <summary>
    /// Emptied on disable.
    /// </summary>
    private HashSet<string> _seenNew = new HashSet<string>();
    private int _currentPage = 0;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void OnEnable()
    {
        PlayerUnitsManager.RefreshNewUnitsIndicator += OnCardsLoaded;
        PlayerCommandsManager.RefreshNewCommandsIndicator += OnCardsLoaded;
        InitPage();
    }

    void OnDisable()
    {
        PlayerUnitsManager.RefreshNewUnitsIndicator -= OnCardsLoaded;
        PlayerCommandsManager.RefreshNewCommandsIndicator -= OnCardsLoaded;
        _seenNew.Clear();
    }

    void OnCardsLoaded()
    {
        // this != null uses Unity's check for a destroyed object, so a destroyed screen ignores
        // the refresh.
        if (this != null && gameObject.activeInHierarchy)
            InitPage();
    }

    public void InitPage()
    {
        // Gathers both slot cards and grid cards, so the whole build makes a single MarkViewed
        // call.
        List<string> shown = new List<string>();
        _collection.Clear();
        if (selectionSlots != null)
            selectionSlots.ClearAllSlots();

        foreach (PlayerUnit unit in PlayerUnitsManager._playerunits)
        {
            if (unit != null && !PutInSlot(unit.Id, unit.BattleDeckPosition, shown))
                _collection.Add(unit.Id);
        }
        foreach (PlayerCommand command in PlayerCommandsManager._playerCommands)
        {
            if (command != null && !PutInSlot(command.Id, command.BattleDeckPosition, shown))
                _collection.Add(command.Id);
        }

        int pages = Mathf.Max(1, (_collection.Count + cardsPerPage - 1) / cardsPerPage);
        // The page is kept across rebuilds and clamped if the collection shrank: page 2 becomes
        // page 1 when only 10 cards remain at 8 per page.
        _currentPage = Mathf.Clamp(_currentPage, 0, pages - 1);
        if (pageBullets != null)
            pageBullets.InitBullets(pages, _currentPage);
        ShowPage(shown);
    }

    public void SelectPage(int page)
    {
        int pages = Mathf.Max(1, (_collection.Count + cardsPerPage - 1) / cardsPerPage);
        _currentPage = Mathf.Clamp(page, 0, pages - 1);
        if (pageBullets != null)
            pageBullets.SetPage(_currentPage);
        // Starts with an empty list, so only grid cards are marked; slot cards were already marked
        // by InitPage.
        ShowPage(new List<string>());
    }

    private bool PutInSlot(string id, int position, List<string> shown)
    {
        SelectionSlot slot = selectionSlots != null ? selectionSlots.GetSlotAt(position) : null;
        // Returns false when no slot exists for the position, the slot already holds a card, or no
        // prefab is set. So when two cards share a position, the first keeps the slot and the
        // other goes to the grid.
        if (slot == null || !string.IsNullOrEmpty(slot.cardID) || cardPrefab == null)
            return false;

        GameObject card = NGUITools.AddChild(slot.cardRootObj != null ? slot.cardRootObj.gameObject : slot.gameObject, cardPrefab);
        card.name = "Card";
        card.GetComponent<CardDragItem>().Init(id, _seenNew.Contains(id));
        slot.SetSlot(id, true);
        shown.Add(id);
        return true;
    }

    private void ShowPage(List<string> shown)
    {
        if (grid == null || cardPrefab == null)
            return;

        for (int i = grid.transform.childCount - 1; i >= 0; i--)
            NGUITools.Destroy(grid.transform.GetChild(i).gameObject);

        int first = _currentPage * cardsPerPage;
        for (int i = first; i < _collection.Count && i < first + cardsPerPage; i++)
        {
            GameObject card = NGUITools.AddChild(grid.gameObject, cardPrefab);
            card.name = "Card" + (i - first);
            card.GetComponent<CardDragItem>().Init(_collection[i], _seenNew.Contains(_collection[i]));
            shown.Add(_collection[i]);
        }
        grid.Reposition();
        MarkViewed(shown);
    }

    /// <summary>
    /// New cards that were shown are marked viewed on the server and locally, so the badge
    /// refresh that follows the reply counts them no longer; they keep their NEW label until the
    /// screen closes. A page built while the screen is hidden marks nothing.
    /// </summary>
    private void MarkViewed(List<string> shown)
    {
        if (!gameObject.activeInHierarchy)
            return;
        List<string> units = new List<string>();
        List<string> commands = new List<string>();
        foreach (string id in shown)
        {
            PlayerUnit unit = PlayerUnitsManager.GetPlayerUnit(id);
            // Units are looked up first; an id is looked up as a command only when no unit has it.
            PlayerCommand command = unit == null ? PlayerCommandsManager.GetPlayerCommand(id) : null;
            // Only cards still flagged new are sent. Clearing the flag here means showing the card
            // again does not send it a second time.
            if (unit && unit._new)
            {
                unit._new = false;
                units.Add(id);
                _seenNew.Add(id);
            }
            else if (command && command._new)
            {
                command._new = false;
                commands.Add(id);
                _seenNew.Add(id);
            }
        }

        // The local flags are already cleared at this point, so without a NetworkRequestManager
        // these cards are never sent.
        if (NetworkRequestManager.Instance == null)
            return;
        // At most one request per card kind, and none for an empty list.
        if (units.Count > 0)
            NetworkRequestManager.Instance.MarkPlayerUnitsViewed(units);
        if (commands.Count > 0)
            NetworkRequestManager.Instance.MarkPlayerCommandsViewed(commands);
    }
}
