/*
 * Drives the pre-battle intro by listening to MatchManager's static events: it activates the
 * battle-start object and fills in the player and opponent names and rank icons as they arrive.
 * Rank icons are hidden on each enable and shown again only when a positive rank is reported.
 */
using UnityEngine;

public class PreBattleAnimActivator : MonoBehaviour
{

    public GameObject battleStart;
    public UILabel playerNameLabel;
    public UILabel opponenNameLabel;
    public UISprite playerRankSprite;
    public UISprite opponentRankSprite;

	void Start () {
        // Subscribing in Start and removing in OnDestroy keeps the handlers for the object's whole
        // life, even while it is inactive.
        Subscribe();
        if (battleStart ==null)
        {
            // When not assigned, the child named BattleStart is used; if there is none, the start
            // event only updates the names.
            Transform battleStartTransform = transform.FindChild("BattleStart");
            if (battleStartTransform != null)
            {
                battleStart = battleStartTransform.gameObject;
            }
        }
	}
	void OnEnable()
	{
        if(playerRankSprite)
        NGUITools.SetActive(playerRankSprite.gameObject, false);
        if (opponentRankSprite)
        NGUITools.SetActive(opponentRankSprite.gameObject, false);
	}

	void OnDestroy()
	{
		UnSubscribe();
	}

	void Subscribe()
	{
        // Removing first prevents a handler from being added twice.
        UnSubscribe();
        MatchManager.onStartPrebattleAnim += OnStartPreBattleAnim;
        MatchManager.onNamesChanged += OnNamesChanged;
        MatchManager.onRanksChanged += OnRanksChanged;
		
	}

	void UnSubscribe()
	{
        MatchManager.onStartPrebattleAnim -= OnStartPreBattleAnim;
        MatchManager.onNamesChanged -= OnNamesChanged;
        MatchManager.onRanksChanged -= OnRanksChanged;
    }
    void OnStartPreBattleAnim(string player, string opponent)
    {
        if(battleStart != null)
        {
            NGUITools.SetActive(battleStart, true);
        }
        OnNamesChanged(player, opponent);
    }

    void OnNamesChanged(string player, string opponent)
    {

        if (playerNameLabel != null)
        {
            playerNameLabel.text = player;
        }
        if (opponenNameLabel != null)
        {
            opponenNameLabel.text = opponent;
        }
    }

    void OnRanksChanged(int player, int opponent)
    {

        // A rank of zero or less leaves that icon hidden.
        if (playerRankSprite != null && player > 0)
        {
            NGUITools.SetActive(playerRankSprite.gameObject, true);
            playerRankSprite.spriteName = ProfileManager.GetRankIcon(player);
        }
        if (opponentRankSprite != null && opponent > 0)
        {
            NGUITools.SetActive(opponentRankSprite.gameObject, true);
            
            opponentRankSprite.spriteName = ProfileManager.GetRankIcon(opponent);
        }
    }
}
