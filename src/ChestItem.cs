using UnityEngine;

/// <summary>
/// One chest of the chest shop, filled from the chest config; the selected one is what the unlock
/// button opens.
/// </summary>
public class ChestItem : MonoBehaviour
{
    public static ChestItem m_SelectedItem;

    public string m_Id;
    public string m_ChestName;
    public string m_ContentDescription;
    public InGameCurrency m_Currency;
    public int m_Cost;
    public UISprite m_Sprite;

    void OnDestroy()
    {
        if (m_SelectedItem == this)
        {
            m_SelectedItem = null;
        }
    }

    public void PopulateFromData(ChestData data)
    {
        m_Id = data.Id;
        m_ChestName = data.Name;
        m_ContentDescription = data.ContentDescription;
        m_Currency = data.Currency;
        m_Cost = data.Cost;
        name = "Chest_" + data.Id;
        if (m_Sprite)
        {
            m_Sprite.spriteName = m_Currency == InGameCurrency.GOLDEN_KEYS ? "Chest_Premium" : m_Currency == InGameCurrency.FREE ? "Chest_Free" : "Chest_Common";
        }
    }

    public bool CanAfford()
    {
        switch (m_Currency)
        {
            case InGameCurrency.FREE: return FreeChestManager.currentChestAmount > 0;
            case InGameCurrency.GOLD: return ProfileManager.m_PlayerGold >= m_Cost;
            case InGameCurrency.SILVER_KEYS: return ProfileManager.m_PlayerSilverKeys >= m_Cost;
            case InGameCurrency.GOLDEN_KEYS: return ProfileManager.m_PlayerGoldenKeys >= m_Cost;
        }
        return false;
    }

    /// <summary>
    /// Tapping a chest centres the shop on it, which selects it.
    /// </summary>
    void OnClick()
    {
        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
        if (center)
        {
            center.CenterOn(transform);
        }
    }
}
