/*
 * Shows a badge with the number of chests the player can open. It counts only the chest kinds
 * switched on, and hides the badge when the total is zero. It refreshes on start, on enable and
 * whenever the chest manager raises its update event.
 */
using P31RestKit;
using UnityEngine;

public class FreeChestIndicator : MonoBehaviour {

	public UILabel chestAmountLabel;
	public UISprite chestAmountBackground;
	public bool _countFreeChest, _countBasicChest, _countEliteChest;

	private void Start()
	{
		FreeChestManager.onChestUpdated += RefreshChestIndicator;
		RefreshChestIndicator();
	}

	private void OnDestroy()
	{
		FreeChestManager.onChestUpdated -= RefreshChestIndicator;
	}
	
	private void OnEnable()
	{
		RefreshChestIndicator();
	}

	/// <summary>
	/// Only stores the flags; the badge changes on the next refresh.
	/// </summary>
	public void SetChestCountType(bool free = false, bool basic = false, bool elite = false)
	{
		_countFreeChest = free;
		_countBasicChest = basic;
		_countEliteChest = elite;
	}
	
	public void RefreshChestIndicator()
	{
		// The null check catches a destroyed component still reached through the static event. The
		// manager flags keep counts from being read before they are loaded.
		if (this == null || !FreeChestManager.intervalInited || !FreeChestManager.chestStatusInited)
			return;

		int amount = 0;

		if(_countFreeChest)
			amount += GetFreeChestAmount;

		if(_countBasicChest)
			amount += GetBasicChestAmount;

		if(_countEliteChest)
			amount += GetEliteChestAmount;

			if(chestAmountLabel != null)
			{
				// Label and background are hidden together at zero, so no empty badge is shown.
				chestAmountLabel.enabled = amount > 0;
				chestAmountLabel.text = amount.ToString();
			}

			if(chestAmountBackground != null)
			{
				chestAmountBackground.enabled = amount > 0;
			}
	}

	public int GetFreeChestAmount { get { return FreeChestManager.currentChestAmount; } }
	public int GetBasicChestAmount { get { return ProfileManager.m_PlayerSilverKeys; } }
	/// <summary>
	/// Integer division: 7 golden keys count as 2 elite chests.
	/// </summary>
	public int GetEliteChestAmount { get { return ProfileManager.m_PlayerGoldenKeys / 3; } }
	
	private int CalculateAvailableTotalChests { get { return GetFreeChestAmount + GetBasicChestAmount + GetFreeChestAmount; } }
}
