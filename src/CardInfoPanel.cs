/*
 * Shows one card's stats for either an owned unit or an owned command, looked up by card id. Init
 * works out which kind the id belongs to, then InitUnitStats or InitCommandStats loads the stat
 * records for that card's type, rank and level into private fields. Refresh copies those fields
 * into the labels and sprites; it runs on OnEnable and again after init when the object is already
 * active. Any failed lookup ends in CloseForcefully, and disabling the object wipes the cached
 * card so the next enable starts empty.
 */
using UnityEngine;
using System;

public class CardInfoPanel : MonoBehaviour
{
	//instance
	private string _cardName = "UNKNOWN";
	private CharacterModule.CharacterStat _currentUnitStat;
	private WeaponModule.WeaponStat _weaponStat;
	private PlayerUnitsModule.PlayerUnit _playerUnit;
	private CharacterModule.CharacterManager.CharacterTypes _unitType;
	private CommandModule.CommandStat _currentCommandStat;
	private PlayerCommandsModule.PlayerCommand _playerCommand;
	private CommandModule.CommandManager.CommandTypes _commandType;
	private int _cardLevel;
	private int _cardRank;
	private int _cardExperience;

	/// <summary>
	/// Static, so every instance shares it; ClearData resets it to false whenever a panel is
	/// disabled.
	/// </summary>
	internal static Boolean delayedUpgrade = false;

	/// <summary>
	/// Panel that BackClicked, and so CloseForcefully, switches to when leaving this view.
	/// </summary>
	internal static GUIManager.Panel previousPanel = GUIManager.Panel.SquadSelection;

	[Header("Info data")]
	public UILabel cardName;
	public UILabel statsHeaderLabel;
	public UILabel descriptionLabel;
	public UILabel levelLabel;

	public UISprite imageSprite;
	public CardStars cardStars;
	public UISprite cardTypeSprite;
	/// <summary>
	/// Bounding size for the insignia sprite, truncated to whole pixels when passed to
	/// SetSpriteKeepProportins.
	/// </summary>
	public Vector2 insigniaIconSize = new Vector2(100f, 100f);
	
	public UILabel health;
	public UILabel movementSpeed;

	public UILabel attackRange;
	public UILabel damage;
	public UILabel deployCost;

	public UISprite cardHealthNoASprite;
	public UISprite cardMoveDurationSprite;

	[Header("UpgradeStats")]
	public UILabel upgradeButtonLabel;
	public GameObject upgradeButtonContainer;

	public GameObject upgradeContainer;
	public UILabel levelUPLabel;
	public UILabel upgradeHealth;
	public UILabel upgradeMovementSpeed;

	public UILabel upgradeAttackRange;
	public UILabel upgradeDamage;

	[Header("Misc")]
	public UILabel xpLabel;
	public UISprite xpBarSprite;

	/// <summary>
	/// When true, UpgradeClick returns without opening the upgrade panel.
	/// </summary>
	public bool collectCardView = false;

	private enum HeaderState {
		STATS,
		LEVELUP,
		RANKUP
	}

	/// <summary>
	/// If no card has been loaded yet, both stat records are null, so Refresh only writes "Level
	/// 0", zero stars and "UNKNOWN" and skips everything else.
	/// </summary>
	private void OnEnable() {
		Refresh();
	}

	/// <summary>
	/// Hides the upgrade preview but leaves the stats header visible.
	/// </summary>
	private void OnDisable() {
		ClearData();
		ShowStats(false);
	}
	
	private void ClearData() {
		_playerUnit = null;
		_playerCommand = null;
		_currentUnitStat = null;
		_currentCommandStat = null;
		_unitType = CharacterModule.CharacterManager.CharacterTypes.NONE;
		_commandType = CommandModule.CommandManager.CommandTypes.NONE;
		_cardLevel = 0;
		_cardRank = 0;
		delayedUpgrade = false;
		// Shows statsHeaderLabel and hides levelUPLabel; the label's text still becomes "RANK UP"
		// through ShowHeader's else branch.
		ShowHeader(HeaderState.STATS);
	}

	internal void Init(string cardID) {
		// Unity's overloaded equality makes this true for a destroyed component, so calls on a
		// destroyed panel do nothing.
		if (this == null) {
			return;
		}

		// The unit lookup wins: commands are only searched when no unit has this id.
		_playerUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(cardID);

		if (_playerUnit == null) {
			_playerCommand = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(cardID);
		}

		// An id that matches neither an owned unit nor an owned command closes the panel.
		if (_playerUnit == null && _playerCommand == null) {
			CloseForcefully();
			return;
		}

		if (_playerUnit) {
			InitUnitStats(_playerUnit.Type, _playerUnit.Level, _playerUnit.Rank);
		}
		else if (_playerCommand) {
			InitCommandStats(_playerCommand.Type, _playerCommand.Level, _playerCommand.Rank);
		}
	}

	internal void InitUnitStats(CharacterModule.CharacterManager.CharacterTypes type, int level, int rank) {
		if (this == null) {
			return;
		}

		_unitType = type;
		_cardLevel = level;
		_cardRank = rank;
		// A card shown without an owned unit cached has zero experience, so its XP bar shows
		// empty.
		if (_playerUnit != null) {
			_cardExperience = _playerUnit.Experience;
		}
		else {
			_cardExperience = 0;
		}
		_currentUnitStat = CharacterModule.CharacterManager.GetCharacterStats(_unitType, _cardRank, _cardLevel);
		if (_currentUnitStat == null) {
			CloseForcefully();
			return;
		}

		// Card name
		_cardName = _currentUnitStat.Name;

		// Weapon stats.
		_weaponStat = WeaponModule.WeaponManager.instance.GetWeaponStats(_currentUnitStat.Weapon, _cardRank, _cardLevel);
		if (_weaponStat == null) {
			CloseForcefully();
			return;
		}

		ShowStats(false);

		// When the object is inactive, the refresh is left to OnEnable.
		if (gameObject != null && gameObject.activeSelf) {
			Refresh();
		}
	}

	internal void InitCommandStats(CommandModule.CommandManager.CommandTypes type, int level, int rank) {
		if (this == null) {
			return;
		}

		_commandType = type;
		_cardLevel = level;
		_cardRank = rank;
		if (_playerCommand != null) {
			_cardExperience = _playerCommand.Experience;
		}
		else {
			_cardExperience = 0;
		}
		_currentCommandStat = CommandModule.CommandManager.GetCommandStats(_commandType, _cardRank, _cardLevel);
		if (_currentCommandStat == null) {
			CloseForcefully();
			return;
		}

		// Card name
		_cardName = _currentCommandStat.Name;

		ShowStats(false);

		if (gameObject != null && gameObject.activeSelf) {
			Refresh();
		}
	}

	/// <summary>
	/// Showing only toggles the upgrade container; hiding it also forces the stats header back on.
	/// </summary>
	private void ShowStats(Boolean visible) {
		if (upgradeContainer != null) {
			NGUITools.SetActive(upgradeContainer, visible);
		}

		if (!visible && statsHeaderLabel != null) {
			NGUITools.SetActive(statsHeaderLabel, true);
		}
	}

	/// <summary>
	/// Exactly one header is visible: STATS shows statsHeaderLabel, while LEVELUP or RANKUP shows
	/// levelUPLabel with the matching text.
	/// </summary>
	private void ShowHeader(HeaderState headerState) {
		if (statsHeaderLabel != null) {
			NGUITools.SetActive(statsHeaderLabel, headerState == HeaderState.STATS);
		}
		if (levelUPLabel != null) {
			NGUITools.SetActive(levelUPLabel, headerState != HeaderState.STATS);
			if (headerState == HeaderState.LEVELUP) {
				levelUPLabel.text = "LEVEL UP";
			}
			else {
				levelUPLabel.text = "RANK UP";
			}
		}
	}

	/// <summary>
	/// Swaps the two header labels without changing the text of levelUPLabel.
	/// </summary>
	private void ShowRankUP(Boolean show) {
		if (levelUPLabel != null) {
			NGUITools.SetActive(levelUPLabel, show);
		}
		if (statsHeaderLabel != null) {
			NGUITools.SetActive(statsHeaderLabel, !show);
		}
	}

	/// <summary>
	/// Navigates back only when this is the current panel; otherwise it just deactivates this
	/// object and leaves the current panel as it is.
	/// </summary>
	private void CloseForcefully() {
		if (GUIManager.CurrentPanel == GUIManager.Panel.CardInfo) {
			BackClicked();
		}
		else if (gameObject != null) {
			NGUITools.SetActive(gameObject, false);
		}
	}

	public void BackClicked() {
		if (GUIManager.instance != null) {
			GUIManager.instance.ChangeTo(CardInfoPanel.previousPanel);
		}
	}

	/// <summary>
	/// Writes the cached card into every assigned widget; null widgets are skipped, so any of them
	/// can be left unassigned.
	/// </summary>
	private void Refresh() {
		if (levelLabel) {
			levelLabel.text = "Level " + _cardLevel;
		}
		if (cardStars != null) {
			cardStars.SetStars(_cardRank, 7, true);
		}
		if (cardName != null) {
			cardName.text = _cardName.ToUpper();
		}
		if (_currentUnitStat != null) {
			if (imageSprite) {
				imageSprite.spriteName = PlayerUnitsModule.PlayerUnitsManager.GetCardSprite(_unitType);
			}
			if (cardTypeSprite) {
				cardTypeSprite.SetSpriteKeepProportins(PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(_unitType),
					                                      (int)this.insigniaIconSize.x,
					                                      (int)this.insigniaIconSize.y);
			}
			if (descriptionLabel != null) {
				descriptionLabel.text = 
					PlayerUnitsModule.PlayerUnitsManager.GetUnitDescription(_unitType, _cardRank, _cardLevel);
			}

			if (cardHealthNoASprite) {
				cardHealthNoASprite.spriteName = "Stat_Health";
			}

			if (cardMoveDurationSprite) {
				cardMoveDurationSprite.spriteName = "Stat_Speed";
			}
		}
		else if (_currentCommandStat != null) {
			if (imageSprite) {
				imageSprite.spriteName = PlayerCommandsModule.PlayerCommandsManager.GetCardSprite(_commandType);
			}
			if (cardTypeSprite) {
				cardTypeSprite.SetSpriteKeepProportins(PlayerCommandsModule.PlayerCommandsManager.GetCommandInsigniaSprite(_commandType),
					(int)this.insigniaIconSize.x,
					(int)this.insigniaIconSize.y);
			}
			if (descriptionLabel != null) {
				descriptionLabel.text = PlayerCommandsModule.PlayerCommandsManager.GetCommandDescription(_commandType, _cardRank, _cardLevel);
			}

			if (cardHealthNoASprite) {
				cardHealthNoASprite.spriteName = "Stat_Shellamount";
			}

			if (cardMoveDurationSprite) {
				cardMoveDurationSprite.spriteName = "Stat_Duration";
			}
		}
		
		// Attempt to get previous levels stats.
		// If there are none, we compare it to zero!
		CharacterModule.CharacterStat _unitStatCompare = null;
		CommandModule.CommandStat _commandStatCompare = null;
		int _previousXp = 0;
		// Above level 1 the comparison is the same rank one level lower; the unit table is tried
		// first, then the command table. Its RequiredXP is the threshold already passed. Example:
		// level 3 needs 300, level 2 needed 200, experience 250, so the label reads "50 / 100 XP"
		// and the bar fills to 0.5.
		if (_cardLevel > 1) {
			_unitStatCompare = CharacterModule.CharacterManager.GetCharacterStats(_unitType, _cardRank, (_cardLevel - 1));
			if (_unitStatCompare == null) {
				_commandStatCompare = CommandModule.CommandManager.GetCommandStats(_commandType, _cardRank, (_cardLevel - 1));
			}
			if (_unitStatCompare != null || _commandStatCompare != null) {
				_previousXp = (_unitStatCompare != null ? _unitStatCompare.RequiredXP : _commandStatCompare.RequiredXP);
			}
		}
		else if (_cardRank > 1) {
			_unitStatCompare = CharacterModule.CharacterManager.GetCharacterStats(_unitType, (_cardRank - 1), _cardLevel);
			if (_unitStatCompare == null) {
				_commandStatCompare = CommandModule.CommandManager.GetCommandStats(_commandType, (_cardRank - 1), _cardLevel);
			}
			if (_unitStatCompare != null || _commandStatCompare != null) {
				_previousXp = (_unitStatCompare != null ? _unitStatCompare.RequiredXP : _commandStatCompare.RequiredXP);
			}
		}

		// Every RequiredXP ternary below relies on this check guaranteeing that one of the two
		// records is non-null.
		if (_currentUnitStat != null || _currentCommandStat != null) {
			if (health != null) {
				if (_currentUnitStat != null) {
					// The health slot shows floored max health for units and the agent count for
					// commands, matching the icons chosen above.
					health.text = Mathf.FloorToInt(_currentUnitStat.MaxHealth).ToString();
				}
				else if (_currentCommandStat != null) {
					health.text = _currentCommandStat.NumberOfAgents.ToString();
				}
			}
			
			if (movementSpeed != null) {
				if (_currentUnitStat != null) {
					movementSpeed.text = _currentUnitStat.MovementSpeed.ToString();
				}
				else if (_currentCommandStat != null) {
					movementSpeed.text = _currentCommandStat.Duration.ToString();
				}
			}

			if (xpLabel != null) {
				// "MAX LEVEL" needs both level 10 and experience at or above the current
				// RequiredXP.
				if (_cardExperience >= (_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) &&
					_cardLevel == 10) {
					xpLabel.text = "MAX LEVEL";
				}
				else
				if (_cardLevel == 1) {
					// At level 1 the raw experience is shown against the full requirement, with no
					// previous threshold subtracted.
					xpLabel.text = _cardExperience + " / " + (_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) + " XP";
				}
				else {
					xpLabel.text = (_cardExperience - _previousXp) + " / " + ((_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - _previousXp) + " XP";
				}
			}

			if (xpBarSprite != null) {
				if (_cardLevel > 1) {
					// Progress within the current level is the fraction of the gap between the
					// previous and current thresholds.
					xpBarSprite.fillAmount = ((float)(_cardExperience - _previousXp) / (float)((_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - _previousXp));
				}
				else {
					xpBarSprite.fillAmount = (float)_cardExperience / (float)(_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP);
				}
			}

			if (upgradeButtonContainer != null) {
				// Set this to false, or to true.
				NGUITools.SetActive(upgradeButtonContainer, !((_cardExperience >= (_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) && _cardLevel == 10 && _cardRank == 6)));
			}

			if (upgradeButtonLabel != null) {
				// "RANK UP" appears only at level 10 once the XP requirement is met; every other
				// case reads "UPGRADE".
				if (_cardLevel == 10) {
					if (_cardExperience >= (_currentUnitStat != null ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP)) {
						upgradeButtonLabel.text = "RANK UP";
					}
					else {
						upgradeButtonLabel.text = "UPGRADE";
					}
				}
				else {
					upgradeButtonLabel.text = "UPGRADE";
				}
			}
		}

		if (_currentUnitStat != null) {
			if (_weaponStat != null) {
				if (attackRange != null) {
					attackRange.text = _weaponStat.range.ToString();
				}
				if (damage != null) {
					// Damage is per burst and floored. Example: damage 12.5 with burst_amount 3
					// gives 37.5, shown as "37".
					damage.text = Mathf.FloorToInt(_weaponStat.damage * _weaponStat.burst_amount).ToString();
				}
			}
		}
		else if (_currentCommandStat != null) {
			if (attackRange != null) {
				// For commands the range slot shows CommandRadius and the damage slot shows
				// DamageOfAgents.
				attackRange.text = _currentCommandStat.CommandRadius.ToString();
			}
			if (damage != null) {
				damage.text = _currentCommandStat.DamageOfAgents.ToString();
			}
		}
		if (deployCost != null) {
			if (_currentUnitStat != null || _currentCommandStat != null) {
				// The two stat types spell the cost field differently, Deploycost and DeployCost.
				deployCost.text = (_currentUnitStat != null ? _currentUnitStat.Deploycost.ToString() : _currentCommandStat.DeployCost.ToString());
			}
		}
	}

	/// <summary>
	/// Ignored in collect view or when no owned unit or command is cached. Otherwise it sets
	/// CardUpgradePanel.previousPanel to CardInfo, passes the card id to the upgrade panel and
	/// switches to it.
	/// </summary>
	public void UpgradeClick() {
		if (collectCardView || (_playerUnit == null && _playerCommand == null)) {
			return;
		}

		if (GUIManager.instance == null || GUIManager.instance.cardInfoUpgradePanel == null) {
			return;
		}

		CardUpgradePanel.previousPanel = GUIManager.Panel.CardInfo;
		CardUpgradePanel upgradePanel = GUIManager.instance.cardUpgradePanel.GetComponent<CardUpgradePanel>();
		if (upgradePanel == null) {
			return;
		}
		upgradePanel.Init((_playerUnit != null ? _playerUnit.Id : _playerCommand.Id));
		GUIManager.instance.ChangeTo(GUIManager.Panel.CardUpgrade);
	}

	/// <summary>
	/// Plays the unit-appear clip once through the AudioManager singleton.
	/// </summary>
	public void PlayUnitAppearSound() {
		AudioManager.instance.PlayOneShot(AudioManager.instance.unitAppearSound);
	}
}
