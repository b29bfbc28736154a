using UnityEngine;

/// <summary>
/// The lobby's home panel: the player's name field and the company name under it.
/// </summary>
public class LobbyMainMenu : MonoBehaviour
{
    public static LobbyMainMenu instance;

    public UIInput playerNameInput;
    public UILabel clanNameLabel;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void UpdateClanNameLabel(string clanName)
    {
        if (clanNameLabel)
        {
            clanNameLabel.text = clanName;
        }
    }
}
