using System;
using UnityEngine;

/// <summary>
/// A card in the upgrade scroller; each tap toggles it in or out of the upgrade and tells
/// onCardSelected(selected, id).
/// </summary>
public class CardSelectItem : MonoBehaviour
{
    public static Action<bool, string> onCardSelected;

    public UISprite image;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public CardStars stars;
    public GameObject selectedMark;

    internal string cardID { get; private set; }
    internal bool selected { get; private set; }

    internal void Init(string id, bool isSelected)
    {
        cardID = id;
        selected = isSelected;
        CardDragItem.ShowCard(id, image, nameLabel, levelLabel, stars);
        if (selectedMark != null)
            NGUITools.SetActive(selectedMark, selected);
    }

    void OnClick()
    {
        if (string.IsNullOrEmpty(cardID))
            return;
        selected = !selected;
        if (selectedMark != null)
            NGUITools.SetActive(selectedMark, selected);
        if (onCardSelected != null)
            onCardSelected(selected, cardID);
    }
}
