using UnityEngine;
using CharacterModule;
using CommandModule;
using PlayerUnitsModule;
using PlayerCommandsModule;

/// <summary>
/// A unit or command card of the collection or of a deck slot. Tapping it opens the card info;
/// dropping it on a SelectionSlot puts it in that deck slot, and dropping a slot's card anywhere
/// else takes it out of the deck.
/// </summary>
public class CardDragItem : UIDragDropItem
{
    public UISprite image;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public UILabel newLabel;
    public CardStars stars;

    internal string cardID { get; private set; }

    /// <summary>
    /// Shows the card; the NEW label when the card is flagged new or seenNew is set.
    /// </summary>
    internal void Init(string id, bool seenNew)
    {
        cardID = id;
        PlayerUnit unit = PlayerUnitsManager.GetPlayerUnit(id);
        PlayerCommand command = unit == null ? PlayerCommandsManager.GetPlayerCommand(id) : null;
        ShowCard(id, image, nameLabel, levelLabel, stars);
        if (newLabel != null)
            NGUITools.SetActive(newLabel.gameObject, seenNew || (unit ? unit._new : (command && command._new)));
    }

    /// <summary>
    /// Fills a card's art, name, level and stars from the player's unit or command with this id.
    /// </summary>
    internal static void ShowCard(string id, UISprite image, UILabel nameLabel, UILabel levelLabel, CardStars stars)
    {
        PlayerUnit unit = PlayerUnitsManager.GetPlayerUnit(id);
        PlayerCommand command = unit == null ? PlayerCommandsManager.GetPlayerCommand(id) : null;
        if (unit == null && command == null)
            return;

        int rank = unit ? unit.Rank : command.Rank;
        int level = unit ? unit.Level : command.Level;
        string cardName;
        if (unit)
        {
            CharacterStat stat = CharacterManager.GetCharacterStats(unit.Type, rank, level);
            cardName = stat ? stat.Name : unit.Type.ToString();
        }
        else
        {
            CommandStat stat = CommandManager.GetCommandStats(command.Type, rank, level);
            cardName = stat ? stat.Name : command.Type.ToString();
        }

        if (image != null)
            image.spriteName = unit ? PlayerUnitsManager.GetCardSprite(unit.Type) : PlayerCommandsManager.GetCardSprite(command.Type);
        if (nameLabel != null)
            nameLabel.text = cardName.ToUpper();
        if (levelLabel != null)
            levelLabel.text = "Level " + level;
        if (stars != null)
            stars.SetStars(rank);
    }

    void OnClick()
    {
        if (GUIManager.instance == null || GUIManager.instance.cardInfoPanel == null || string.IsNullOrEmpty(cardID))
            return;

        CardInfoPanel info = GUIManager.instance.cardInfoPanel.GetComponent<CardInfoPanel>();
        if (info == null)
            return;
        CardInfoPanel.previousPanel = GUIManager.Panel.SquadSelection;
        info.Init(cardID);
        GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfo);
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        SelectionSlot from = NGUITools.FindInParents<SelectionSlot>(transform);
        SelectionSlot to = surface != null ? NGUITools.FindInParents<SelectionSlot>(surface) : null;

        if (to != null && to != from)
        {
            // The card already in the target slot leaves the deck. A card of the other kind is
            // taken out explicitly, since SetSlot only replaces a card of the same kind.
            bool isUnit = PlayerUnitsManager.GetPlayerUnit(cardID) != null;
            bool slotHoldsUnit = PlayerUnitsManager.GetPlayerUnit(to.cardID) != null;
            if (!string.IsNullOrEmpty(to.cardID) && isUnit != slotHoldsUnit)
            {
                to.RemoveFromSlot();
            }
            else if (to.cardRootObj != null)
            {
                foreach (CardDragItem old in to.cardRootObj.GetComponentsInChildren<CardDragItem>())
                {
                    if (old != this)
                        Destroy(old.gameObject);
                }
            }
        }

        base.OnDragDropRelease(surface);

        if (to == from)
            return;

        // The old slot is emptied after this card has left it, so only the slot is cleared.
        if (from != null)
            from.RemoveFromSlot();
        if (to != null)
            to.SetSlot(cardID);
    }
}
