/*
 * Shows one card, either a player unit or a player command, and animates its upgrade from the old
 * record to the new one. Init looks the card id up as a unit first and then as a command, loads
 * the matching stats (plus weapon stats for units), and Refresh draws the static view.
 * StartUpgradingUnit and StartUpgradingCommand store the old and upgraded records, then run
 * UpgradeRoutine. That routine waits for the loading dialog to close, then lerps XP and stats over
 * two seconds, raising the level as XP passes RequiredXP and redrawing through RefreshUpgrade each
 * frame. For commands, the health label shows agent count, movement speed shows duration and
 * attack range shows radius.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardInfoUpgrade : MonoBehaviour
{
	[Header("Info data")]
	public UILabel 	unitName;
	public UILabel 	statsHeaderLabel;
	public UILabel 	descriptionLabel;
	public UILabel 	levelLabel;
	public UISprite	imageSprite;
	public CardStars cardStars;
	public UISprite cardTypeSprite;
	public UILabel 	health;
	public UILabel 	movementSpeed;
	public UILabel 	attackRange;
	public UILabel 	damage;
	public UILabel 	deployCost;
	public UISprite	cardHealthNoASprite;
	public UISprite	cardMoveDurationSprite;

	[Header("UpgradeStats")]
	public GameObject continueButtonContainer;
	public GameObject upgradeContainer;
	public UILabel	levelUPLabel;
	public UILabel 	upgradeHealth;
	public UILabel	upgradeMovementSpeed;
	public UILabel 	upgradeAttackRange;
	public UILabel 	upgradeDamage;

	[Header("Misc")]
	public UILabel	xpLabel;
	public UISprite	xpBarSprite;
	/// <summary>
	/// Cast to int width and height for SetSpriteKeepProportins in Refresh, so any fractional part
	/// is dropped.
	/// </summary>
	public Vector2	insigniaIconSize = new Vector2(100, 100);

	/// <summary>
	/// Shown uppercased by Refresh, so this placeholder appears until a stat lookup supplies the
	/// real name.
	/// </summary>
	private string _cardName = "UNKNOWN";
	/// <summary>
	/// The current stat follows the displayed level and is replaced during the animation as the
	/// level rises; the upgrade stat is the fixed target the deltas are measured against.
	/// </summary>
	private CharacterModule.CharacterStat 			_currentUnitStat = null;
	private CharacterModule.CharacterStat 			_upgradeUnitStat = null;
	private WeaponModule.WeaponStat 				_weaponStat = null;
	private WeaponModule.WeaponStat 				_upgradeWeaponStat = null;
	/// <summary>
	/// Which of _playerUnit or _playerCommand is set decides the unit or command branch in almost
	/// every method; Init sets at most one of them.
	/// </summary>
	private PlayerUnitsModule.PlayerUnit 			_playerUnit = null;
	private PlayerUnitsModule.PlayerUnit 			_upgradeUnit = null;
	private CharacterModule.CharacterManager.CharacterTypes _unitType = CharacterModule.CharacterManager.CharacterTypes.NONE;
	private CommandModule.CommandStat				_currentCommandStat = null;
	private CommandModule.CommandStat				_upgradeCommandStat = null;
	private PlayerCommandsModule.PlayerCommand		_playerCommand = null;
	private PlayerCommandsModule.PlayerCommand		_upgradeCommand = null;
	private CommandModule.CommandManager.CommandTypes _commandType = CommandModule.CommandManager.CommandTypes.NONE;

	/// <summary>
	/// Displayed level, rank and experience; UpgradeRoutine rewrites these frame by frame, so they
	/// are not always the stored record's values.
	/// </summary>
	private int						_cardLevel = 0;
	private int						_cardRank = 0;
	private int						_cardExperience = 0;
	/// <summary>
	/// RequiredXP of the level below, which is the floor of the XP bar in RefreshUpgrade; Refresh
	/// computes its own local of the same name instead.
	/// </summary>
	private int						previousStatXP = 0;

	/// <summary>
	/// _rankLvlUP marks an upgrade that lands on level 1 with zero experience; it forces the
	/// display to level 1 and 0 XP. _maxLevel turns the level label green once level 10 is reached.
	/// </summary>
	private bool 					_rankLvlUP = false;
	private bool 					_maxLevel = false;

	/// <summary>
	/// Start and end experience for the XP lerp, captured when the animation begins.
	/// </summary>
	private int 					_upgradeFromXP = 0;
	private int 					_upgradeToXP = 0;

	/// <summary>
	/// Each stat has a from, to and current triple: start value, target value and the per-frame
	/// interpolated value that RefreshUpgrade prints.
	/// </summary>
	private float 					_fromHealth = 0;
	private float 					_toHealth = 0;
	private float 					_currentHealth = 0;
	
	/// <summary>
	/// Number of agents, the command counterpart of health; stays 0 for units.
	/// </summary>
	private int 					_fromNoA = 0;
	private int 					_toNoA = 0;
	private int 					_currentNoA = 0;

	private float 					_fromAttackRange = 0;
	private float 					_toAttackRange = 0;
	private float 					_currentAttackRange = 0;

	private float 					_fromMovementSpeed = 0;
	private float 					_toMovementSpeed = 0;
	private float 					_currentMovementSpeed = 0;

	private float 					_fromDamage = 0;
	private float 					_toDamage = 0;
	private float 					_currentDamage = 0;
	
	/// <summary>
	/// Non-null while UpgradeRoutine is running; the start paths check it so a second copy is not
	/// launched.
	/// </summary>
	private Coroutine 				runningUpgradeCoroutine = null;

	/// <summary>
	/// Becomes true only after the loading dialog has closed and the animation has started; the
	/// update handlers use it to leave a running animation alone.
	/// </summary>
	private	bool					upgradeInProgress = false;

	/// <summary>
	/// Static, so the value is shared by every instance. Nothing in this class sets it true; it is
	/// cleared in ClearData and when the matching update event arrives, and while true the continue
	/// button stays hidden.
	/// </summary>
	internal static bool			waitingForUpgradeData = false;
	/// <summary>
	/// Set by the start methods and consumed in OnEnable, so an upgrade requested while this object
	/// is inactive plays once it is shown.
	/// </summary>
	internal static bool			delayedUpgrade = false;

	/// <summary>
	/// Chooses the header that ShowHeader displays: the stats label, or the level-up label with
	/// LEVEL UP! or RANK UP! text.
	/// </summary>
	private enum HeaderState
	{
		STATS,
		LEVELUP,
		RANKUP,
	}
	/// <summary>
	/// Panel that BackClicked returns to; it is static so it can be set before this panel is
	/// opened.
	/// </summary>
	internal static GUIManager.Panel previousPanel = GUIManager.Panel.SquadSelection;
	
	/// <summary>
	/// Subscribes to the static update events; OnDestroy removes the same handlers so the static
	/// events stop calling this component once it is destroyed.
	/// </summary>
	private void Start()
	{
		PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated += OnUnitUpdated;
		PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated += OnCommandUpdated;
	}

	private void OnDestroy()
	{
		PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated -= OnUnitUpdated;
		PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated -= OnCommandUpdated;
	}

	/// <summary>
	/// Redraws from whatever data is held, then starts an upgrade that was requested while
	/// inactive; the flag is cleared first so that upgrade starts only once.
	/// </summary>
	private void OnEnable()
	{
		Refresh();
		if(delayedUpgrade && gameObject != null && gameObject.activeSelf)
		{
			delayedUpgrade = false;
			if(runningUpgradeCoroutine == null)
			{
				runningUpgradeCoroutine = StartCoroutine(UpgradeRoutine());
			}
		}
	}

	/// <summary>
	/// Wipes card data, both static flags and the upgrade container, so a reopened panel shows
	/// nothing stale until Init or a start method fills it again.
	/// </summary>
	private void OnDisable()
	{
		ClearData();
		if(runningUpgradeCoroutine != null)
		{
			StopCoroutine(UpgradeRoutine());
		}
		// Cleared unconditionally so the next OnEnable or start call is free to launch a new
		// routine.
		runningUpgradeCoroutine = null;
		upgradeInProgress = false;

		ShowStats(false);
	}

	/// <summary>
	/// Resets the types to NONE and the level and rank to 0, and clears both static flags for every
	/// instance, then returns the header to the stats state.
	/// </summary>
	private void ClearData()
	{
		_playerUnit 		= null;
		_upgradeUnit 		= null;
		_currentUnitStat	= null;
		_upgradeUnitStat 	= null;
		_weaponStat 		= null;
		_upgradeWeaponStat 	= null;
		
		_playerCommand		= null;
		_upgradeCommand		= null;
		_currentCommandStat = null;
		_upgradeCommandStat = null;
		
		
		_unitType 			= CharacterModule.CharacterManager.CharacterTypes.NONE;
		_commandType 		= CommandModule.CommandManager.CommandTypes.NONE;
		_cardLevel 			= 0;
		_cardRank 			= 0;

		waitingForUpgradeData = false;
		delayedUpgrade = false;

		ShowHeader(HeaderState.STATS);
	}
		
	/// <summary>
	/// Looks the id up as a unit first and only falls back to commands when no unit matches; if
	/// neither matches, the panel closes.
	/// </summary>
	internal void Init(string cardID)
	{
		// Unity's overloaded equality reports a destroyed component as null, so calls that arrive
		// after destruction return here.
		if(this == null)
		{
			return;
		}

		_playerUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(cardID);
		if(_playerUnit == null)
		{
			_playerCommand = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(cardID);
		}

		if(_playerUnit == null && _playerCommand == null)
		{
			CloseForcefully();
			return;
		}
		
		if(_playerUnit != null)
		{
			InitUnitStats(_playerUnit.Type, _playerUnit.Level, _playerUnit.Rank);
		}
		else if(_playerCommand != null)
		{
			InitCommandStats(_playerCommand.Type, _playerCommand.Level, _playerCommand.Rank);
		}
		
	}
	
	/// <summary>
	/// Experience is read from _playerUnit, so callers set that field first, as StartUpgradingUnit
	/// does. Any failed stat or weapon lookup closes the panel. When inactive, Refresh is skipped
	/// here because OnEnable runs it.
	/// </summary>
	internal void InitUnitStats(CharacterModule.CharacterManager.CharacterTypes type, int level, int rank)
	{
		if(this == null)
		{
			return;
		}

		_unitType 		= type;
		_cardLevel 		= level;
		_cardRank 		= rank;
		if(_playerUnit != null)
		{
			_cardExperience	= _playerUnit.Experience;
		}
		else
		{
			_cardExperience = 0;
		}

		_currentUnitStat = CharacterModule.CharacterManager.GetCharacterStats(_unitType, _cardRank, _cardLevel);
		if(_currentUnitStat == null)
		{
			CloseForcefully();
			return;
		}

		_cardName	= _currentUnitStat.Name;
		// Weapon stats at the same rank and level supply a unit's range and damage.
		_weaponStat = WeaponModule.WeaponManager.instance.GetWeaponStats(_currentUnitStat.Weapon, _cardRank, _cardLevel);
		if(_weaponStat == null)
		{
			CloseForcefully();
			return;
		}

		// Resetting these drops any rank-up or max-level state left over from an earlier upgrade
		// before the view is redrawn.
		_maxLevel = false;
		_rankLvlUP = false;
		ShowStats(false);

		if(gameObject != null && gameObject.activeSelf)
		{
			Refresh();
		}
	}
	
	/// <summary>
	/// Same flow as InitUnitStats without a weapon lookup; a command's range and damage come from
	/// its own stat.
	/// </summary>
	internal void InitCommandStats(CommandModule.CommandManager.CommandTypes type, int level, int rank)
	{
		if(this == null)
		{
			return;
		}
		
		_commandType	= type;
		_cardLevel 		= level;
		_cardRank 		= rank;
		if(_playerCommand != null)
		{
			_cardExperience	= _playerCommand.Experience;
		}
		else
		{
			_cardExperience = 0;
		}
		
		_currentCommandStat = CommandModule.CommandManager.GetCommandStats(_commandType, _cardRank, _cardLevel);
		if(_currentCommandStat == null)
		{
			CloseForcefully();
			return;
		}
		
		_cardName	= _currentCommandStat.Name;

		_maxLevel = false;
		_rankLvlUP = false;
		ShowStats(false);

		
		if(gameObject != null && gameObject.activeSelf)
		{
			Refresh();
		}
	}
	
	/// <summary>
	/// Hiding the container also brings back the stats header; showing it leaves the header as it
	/// is.
	/// </summary>
	private void ShowStats(bool visible)
	{
		if(upgradeContainer != null)
		{
			NGUITools.SetActive(upgradeContainer, visible);
		}
		if(!visible && statsHeaderLabel != null)
		{
			NGUITools.SetActive(statsHeaderLabel, true);
		}
	}
	
	/// <summary>
	/// STATS shows only the stats label; LEVELUP and RANKUP both show the level-up label and differ
	/// only in its text.
	/// </summary>
	private void ShowHeader(HeaderState headerState)
	{
		if(statsHeaderLabel != null)
		{
			NGUITools.SetActive(statsHeaderLabel, headerState == HeaderState.STATS);
		}
		if(levelUPLabel != null)
		{
			NGUITools.SetActive(levelUPLabel, !(headerState == HeaderState.STATS));
			if(headerState == HeaderState.LEVELUP)
			{
				levelUPLabel.text = "LEVEL UP!";
			}
			else
			{
				levelUPLabel.text = "RANK UP!";
			}
		}
	}
	
	/// <summary>
	/// Swaps the level-up label and stats header without changing the level-up label's text.
	/// </summary>
	private void ShowRankUP(bool show)
	{
		if(levelUPLabel != null)
		{
			NGUITools.SetActive(levelUPLabel, show);
		}
		if(statsHeaderLabel != null)
		{
			NGUITools.SetActive(statsHeaderLabel, !show);
		}
	}

	/// <summary>
	/// Does nothing unless both records are given. InitUnitStats resets the view to the old record,
	/// then the upgraded stat is loaded; if that lookup fails, the method returns before showing
	/// the container or scheduling the animation.
	/// </summary>
	internal void StartUpgradingUnit(PlayerUnitsModule.PlayerUnit oldUnit, PlayerUnitsModule.PlayerUnit upgradeUnit)
	{
		if(oldUnit == null || upgradeUnit == null)
		{
			return;
		}
		
		_playerUnit = oldUnit;
		InitUnitStats(oldUnit.Type, oldUnit.Level, oldUnit.Rank);
		_upgradeUnit = upgradeUnit;
		_upgradeUnitStat = CharacterModule.CharacterManager.GetCharacterStats(upgradeUnit.Type, upgradeUnit.Rank, upgradeUnit.Level);
		if(_upgradeUnitStat == null)
		{
			return;
		}
		// Not null-checked here; RefreshUpgrade skips drawing when it is missing.
		_upgradeWeaponStat = WeaponModule.WeaponManager.instance.GetWeaponStats(_upgradeUnitStat.Weapon, upgradeUnit.Rank, upgradeUnit.Level);

		// For example, an old card at level 10 that becomes a higher rank at level 1 with 0 XP
		// counts as a rank-up.
		_rankLvlUP = _upgradeUnit.Level == 1 && _upgradeUnit.Experience == 0;

		ShowStats(true);
		ShowHeader(HeaderState.STATS);
		if(continueButtonContainer != null)
		{
			NGUITools.SetActive(continueButtonContainer, !waitingForUpgradeData);
		}

		// If this object is inactive, OnEnable starts the routine later; if active, it starts now
		// unless one is already running.
		delayedUpgrade = true;
		if(gameObject != null && gameObject.activeSelf)
		{
			if(runningUpgradeCoroutine == null)
			{
				runningUpgradeCoroutine = StartCoroutine(UpgradeRoutine());
			}
		}

	}
	
	/// <summary>
	/// Command version of StartUpgradingUnit, with the same order of steps and no weapon stat.
	/// </summary>
	internal void StartUpgradingCommand(PlayerCommandsModule.PlayerCommand oldCommand, PlayerCommandsModule.PlayerCommand upgradeCommand)
	{
		if(oldCommand == null || upgradeCommand == null)
		{
			return;
		}
		
		_playerCommand = oldCommand;
		InitCommandStats(oldCommand.Type, oldCommand.Level, oldCommand.Rank);
		_upgradeCommand = upgradeCommand;
		_upgradeCommandStat = CommandModule.CommandManager.GetCommandStats(upgradeCommand.Type, upgradeCommand.Rank, upgradeCommand.Level);
		if(_upgradeCommandStat == null)
		{
			return;
		}

		_rankLvlUP = _upgradeCommand.Level == 1 && _upgradeCommand.Experience == 0;
		
		ShowStats(true);
		ShowHeader(HeaderState.STATS);
		if(continueButtonContainer != null)
		{
			NGUITools.SetActive(continueButtonContainer, !waitingForUpgradeData);
		}
		
		delayedUpgrade = true;
		if(gameObject != null && gameObject.activeSelf)
		{
			if(runningUpgradeCoroutine == null)
			{
				runningUpgradeCoroutine = StartCoroutine(UpgradeRoutine());
			}
		}
		
	}
	
	/// <summary>
	/// When card info is the current panel, navigates back to previousPanel; otherwise only
	/// deactivates this object.
	/// </summary>
	void CloseForcefully()
	{
		if(GUIManager.CurrentPanel == GUIManager.Panel.CardInfo)
		{
			BackClicked();
		}
		else if(gameObject != null)
		{
			NGUITools.SetActive(gameObject, false);
		}
	}

	public void BackClicked()
	{
		if(GUIManager.instance != null)
		{
			GUIManager.instance.ChangeTo(previousPanel);
		}
	}

	/// <summary>
	/// Reinitialises the card info panel with this card's id, preferring the unit id, then switches
	/// to that panel.
	/// </summary>
	public void ContinueClicked()
	{
		if(GUIManager.instance != null)
		{
			CardInfoPanel cardInfoPanel = GUIManager.instance.cardInfoPanel.GetComponent<CardInfoPanel>();
			if(cardInfoPanel != null)
			{
				if(_playerUnit != null || _playerCommand != null)
				{
					cardInfoPanel.Init(_playerUnit ? _playerUnit.Id : _playerCommand.Id);
				}
			}
			
			GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfo);
		}
	}

	/// <summary>
	/// Ignores updates for other cards. If the animation is already under way, it returns; the
	/// routine then calls Init at its end because the waiting flag is now false. Otherwise the
	/// upgrade restarts toward the fresh record, and a routine still waiting on the dialog picks up
	/// the new fields.
	/// </summary>
	void OnUnitUpdated(string card)
	{
		if(this == null || _playerUnit == null || _playerUnit.Id != card)
		{
			return;
		}
		waitingForUpgradeData = false;
		if(runningUpgradeCoroutine != null && upgradeInProgress)
		{//if the update happens before the loading panel is out
			return;
		}

		if(continueButtonContainer != null)
		{
			NGUITools.SetActive(continueButtonContainer, true);
		}
		
		PlayerUnitsModule.PlayerUnit newUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(card);
		StartUpgradingUnit(_playerUnit, newUnit);
	}
	
	/// <summary>
	/// Command counterpart of OnUnitUpdated with the same early-return rules.
	/// </summary>
	void OnCommandUpdated(string card)
	{
		if(this == null || _playerCommand == null || _playerCommand.Id != card)
		{
			return;
		}
		
		waitingForUpgradeData = false;
		if(runningUpgradeCoroutine != null && upgradeInProgress)
		{//if the update happens before the loading panel is out
			return;
		}
		
		if(continueButtonContainer != null)
		{
			NGUITools.SetActive(continueButtonContainer, true);
		}
		
		PlayerCommandsModule.PlayerCommand newCommand = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(card);
		StartUpgradingCommand(_playerCommand, newCommand);
		
	}
	
	/// <summary>
	/// Draws the static card view from the fields. The unit or command branch is chosen by whether
	/// _playerUnit is set.
	/// </summary>
	private void Refresh()
	{
		if(levelLabel)
		{
			levelLabel.text = "Level " + _cardLevel;
		}
		
		if(imageSprite)
		{
			imageSprite.spriteName = _playerUnit ? PlayerUnitsModule.PlayerUnitsManager.GetCardSprite(_unitType) : PlayerCommandsModule.PlayerCommandsManager.GetCardSprite(_commandType);
		}

		if(cardTypeSprite)
		{
			cardTypeSprite.SetSpriteKeepProportins(_playerUnit ? PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(_unitType) : PlayerCommandsModule.PlayerCommandsManager.GetCommandInsigniaSprite(_commandType), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
		}

		if(_playerUnit)
		{
			if(cardHealthNoASprite)
			{
				cardHealthNoASprite.spriteName = "Stat_Health";
			}
			if(cardMoveDurationSprite)
			{
				cardMoveDurationSprite.spriteName = "Stat_Speed";
			}
		}
		else if(_playerCommand)
		{
			if(cardHealthNoASprite)
			{
				cardHealthNoASprite.spriteName = "Stat_Shellamount";
			}
			if(cardMoveDurationSprite)
			{
				cardMoveDurationSprite.spriteName = "Stat_Duration";
			}
		}
			
		if(cardStars != null)
		{
			cardStars.SetStars(_cardRank);
		}

		if(unitName != null)
		{
			unitName.text = _cardName.ToUpper();
		}
		if(descriptionLabel != null)
		{
			descriptionLabel.text = _playerUnit ? PlayerUnitsModule.PlayerUnitsManager.GetUnitDescription(_unitType, _cardRank, _cardLevel) : PlayerCommandsModule.PlayerCommandsManager.GetCommandDescription(_commandType, _cardRank, _cardLevel);
		}
		
		CharacterModule.CharacterStat 			previousUnitStat = null;
		CommandModule.CommandStat				previousCommandStat = null;

		int previousStatXP = 0;
		// For example, if level 2 needs 120 XP, level 3 needs 300 XP and the card has 200 XP, the
		// text reads "80 / 180 XP" and the bar fills to about 0.44.
		if(_cardLevel > 1)
		{
			if(_playerUnit != null)
			{
				previousUnitStat = CharacterModule.CharacterManager.GetCharacterStats(_unitType, _cardRank, _cardLevel - 1);
			}
			else if(_playerCommand != null)
			{
				previousCommandStat = CommandModule.CommandManager.GetCommandStats(_commandType, _cardRank, _cardLevel - 1);
			}
			if(previousUnitStat != null ||previousCommandStat != null)
			{
				previousStatXP = previousUnitStat ? previousUnitStat.RequiredXP : previousCommandStat.RequiredXP;
			}
		}



		if(_currentUnitStat != null || _currentCommandStat != null)
		{
			if(xpLabel != null)
			{
				// Cases are checked in order: a rank-up shows 0 against the new requirement; level
				// 10 with enough XP shows MAX LEVEL; level 1 shows raw XP; any other level shows
				// XP relative to the previous level's requirement.
				if(_rankLvlUP)
				{
					xpLabel.text = "0 / " + (_upgradeUnitStat ? _upgradeUnitStat.RequiredXP : _upgradeCommandStat.RequiredXP) + " XP";
				}
				else if(_cardExperience >= (_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) && _cardLevel == 10)
				{
					xpLabel.text = "MAX LEVEL";
				}
				else if(_cardLevel == 1)
				{
					xpLabel.text = _cardExperience + " / " + (_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) + " XP";
				}
				else
				{
					xpLabel.text = (_cardExperience - previousStatXP) + " / " + ((_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - previousStatXP) + " XP";
				}
			}
			
			if(xpBarSprite != null)
			{
				if(_rankLvlUP)
				{
					xpBarSprite.fillAmount = 0;
				}
				else
				{
					// The result is not clamped; at level 1 the floor is 0, so the fill is simply
					// experience divided by RequiredXP.
					xpBarSprite.fillAmount = (float)(_cardExperience - previousStatXP) / (float)((_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - previousStatXP);
				}
			}
			
			if(deployCost != null)
			{
				deployCost.text = (_currentUnitStat ? _currentUnitStat.Deploycost : _currentCommandStat.DeployCost).ToString();
			}
		}

		if(continueButtonContainer != null)
		{
			// Hidden while waiting for data or when the card is fully maxed: level 10, enough XP
			// for it, and rank 6.
			NGUITools.SetActive(continueButtonContainer, !waitingForUpgradeData && !(_cardExperience >= (_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) && _cardLevel == 10 && _cardRank == 6));
		}
	}

	/// <summary>
	/// Runs the upgrade animation. It waits for the loading dialog and one extra frame, snaps the
	/// rank to the new value, captures start and target stats, pauses one second, then lerps for
	/// two seconds and finally reinitialises from the stored record.
	/// </summary>
	IEnumerator UpgradeRoutine()
	{
		upgradeInProgress = false;
		// Polls once per frame; if GUIManager.instance is null, the wait ends at once.
		while(GUIManager.instance && NGUITools.GetActive(GUIManager.instance.cardUpgradeLoadingDialog))
		{
			yield return null;
		}
		
		yield return null;
		upgradeInProgress = true;
		// Rank jumps straight to the upgraded value; only level, XP and stats are animated.
		_cardRank = _upgradeUnit ? _upgradeUnit.Rank : _upgradeCommand.Rank;

		_upgradeFromXP = _cardExperience;
		_upgradeToXP = _upgradeUnit ? _upgradeUnit.Experience : _upgradeCommand.Experience;


		if(_upgradeUnit != null)
		{
			// Health is floored to a whole number; commands carry agent count instead and keep
			// health at 0.
			_fromHealth = Mathf.FloorToInt(_currentUnitStat.MaxHealth);
			_fromNoA = 0;
		}
		else if(_upgradeCommand != null)
		{
			_fromNoA = _currentCommandStat.NumberOfAgents;
			_fromHealth = 0;
		}

		// For commands, the movement-speed slot carries Duration and the range slot carries
		// CommandRadius.
		_fromMovementSpeed = _currentUnitStat ? _currentUnitStat.MovementSpeed : _currentCommandStat.Duration;
		_fromAttackRange = _weaponStat ? _weaponStat.range : _currentCommandStat.CommandRadius;
		// Unit damage is per-shot damage times burst size; for example, 12 damage with a burst of
		// 3 gives 36.
		_fromDamage = _weaponStat ? _weaponStat.damage * _weaponStat.burst_amount : _currentCommandStat.DamageOfAgents;

		if(_upgradeUnit != null)
		{
			_toHealth = Mathf.FloorToInt(_upgradeUnitStat.MaxHealth);
			_toMovementSpeed = _upgradeUnitStat.MovementSpeed;
			_toNoA = 0;
		}
		else if(_upgradeCommand != null)
		{
			_toNoA = _upgradeCommandStat.NumberOfAgents;
			_toHealth = 0;
			_toMovementSpeed = _upgradeCommandStat.Duration;
		}

		_toAttackRange = _upgradeWeaponStat ? _upgradeWeaponStat.range : _upgradeCommandStat.CommandRadius;
		_toDamage = _upgradeWeaponStat ? _upgradeWeaponStat.damage * _upgradeWeaponStat.burst_amount : _upgradeCommandStat.DamageOfAgents;

		_currentHealth = _fromHealth;
		_currentNoA = _fromNoA;
		_currentMovementSpeed = _fromMovementSpeed;
		_currentAttackRange = _fromAttackRange;
		_currentDamage = _fromDamage;




		// Delta labels are blanked so no stale numbers show before the first RefreshUpgrade.
		if(upgradeHealth != null)
		{
			upgradeHealth.text = string.Empty;
		}
		if(upgradeMovementSpeed != null)
		{
			upgradeMovementSpeed.text = string.Empty;
		}
		if(upgradeAttackRange != null)
		{
			upgradeAttackRange.text = string.Empty;
		}
		if(upgradeDamage != null)
		{
			upgradeDamage.text = string.Empty;
		}
		
		
		// Recomputed with the new rank and the old level, into the field this time, so
		// RefreshUpgrade sees the right XP floor.
		previousStatXP = 0;

		if(_cardLevel > 1)
		{
			CharacterModule.CharacterStat 			previousUnitStat = null;
			CommandModule.CommandStat				previousCommandStat = null;

			if(_upgradeUnit != null)
			{
				previousUnitStat = CharacterModule.CharacterManager.GetCharacterStats(_upgradeUnit.Type, _cardRank, _cardLevel - 1);
			}
			else if(_upgradeCommand != null)
			{
				previousCommandStat = CommandModule.CommandManager.GetCommandStats(_upgradeCommand.Type, _cardRank, _cardLevel - 1);
			}
			if(previousUnitStat != null || previousCommandStat != null)
			{
				previousStatXP = previousUnitStat ? previousUnitStat.RequiredXP : previousCommandStat.RequiredXP;
			}
		}

		RefreshUpgrade();
		
		if(cardStars != null)
		{
			if(_playerUnit != null || _playerCommand != null)
			{
				// A rank-up passes the rank twice; any other upgrade uses the single-argument
				// form.
				if(_rankLvlUP)
				{
					cardStars.SetStars(_cardRank, _cardRank);
				}
				else
				{
					cardStars.SetStars(_cardRank);
				}
			}
		}
		
		if(_rankLvlUP)
		{
			ShowHeader(HeaderState.RANKUP);
		}

		yield return new WaitForSeconds(1);//timer
		
		// animLerp rises by deltaTime/2 each frame and is clamped at 1; at 60 frames per second
		// the tween lasts about 120 frames.
		float tweenTime = 2f;
		float animLerp = 0;


		while((_upgradeUnit != null || _upgradeCommand != null) && animLerp < 1f)
		{
			animLerp += Time.deltaTime / tweenTime;
			if(animLerp > 1f)
			{
				animLerp = 1f;
			}

			//shared calcs
			_cardExperience = (int)Mathf.Lerp(_upgradeFromXP, _upgradeUnit ? _upgradeUnit.Experience : _upgradeCommand.Experience, animLerp);
			if(_rankLvlUP)
			{
				_cardExperience = 0;
			}

			if(_upgradeUnit != null)
			{
				_currentHealth = Mathf.Lerp(_fromHealth, _toHealth, animLerp);
			}
			else if(_upgradeCommand != null)
			{
				_currentNoA = Mathf.FloorToInt(Mathf.Lerp(_fromNoA, _toNoA, animLerp));
			}

			_currentAttackRange = Mathf.Lerp(_fromAttackRange, _toAttackRange, animLerp);
			_currentMovementSpeed = Mathf.Lerp(_fromMovementSpeed, _toMovementSpeed, animLerp);
			_currentDamage = Mathf.Lerp(_fromDamage, _toDamage, animLerp);

			// At most one level is gained per frame, so a jump over several thresholds is spread
			// across frames. For example, if level 3 needs 300 XP and XP reaches 310, the level
			// becomes 4, the floor becomes 300 and the stat is reloaded for level 4.
			if(_cardExperience >= (_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP))
			{//the player may have skipped a level or several by getting tons of xp
				

				// Level 10 is the cap. Past it the level, header, floor and stats stay put.
				if(_cardLevel != 10)
				{
					_cardLevel++;					
					ShowHeader(HeaderState.LEVELUP);

					previousStatXP = _currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP;

					if(_upgradeUnit != null)
					{
						_currentUnitStat = CharacterModule.CharacterManager.GetCharacterStats(_upgradeUnit.Type, _cardRank, _cardLevel);
					}
					else if(_upgradeCommand != null)
					{
						_currentCommandStat = CommandModule.CommandManager.GetCommandStats(_upgradeCommand.Type, _cardRank, _cardLevel);
					}
				}

				if(_cardLevel == 10)
				{
					_maxLevel = true;
				}
				else
				{
					_maxLevel = false;
				}
			}
			
			RefreshUpgrade();
			yield return null;
		}
		
		// The level snaps to the upgraded record's value after the tween.
		if(_upgradeUnit)
		{
			_cardLevel 			= _upgradeUnit.Level;	
		}
		else if(_upgradeCommand)
		{
			_cardLevel 			= _upgradeCommand.Level;	
		}


		RefreshUpgrade();
		
		if(cardStars != null)
		{
			if(_upgradeUnit != null || _upgradeCommand != null)
			{
				if(_cardRank != (_upgradeUnit ? _upgradeUnit.Rank : _upgradeCommand.Rank))
				{
					cardStars.SetStars(_cardRank, _upgradeUnit ? _upgradeUnit.Rank : _upgradeCommand.Rank);
				}
				else
				{
					cardStars.SetStars(_upgradeUnit ? _upgradeUnit.Rank : _upgradeCommand.Rank);
				}
			}
		}
		

		// Cleared before Init, so a later update event is free to restart the upgrade. While data
		// is still awaited, the animated values stay on screen.
		runningUpgradeCoroutine = null;
		upgradeInProgress = false;
		if(!waitingForUpgradeData)
		{
			Init(_playerUnit ? _playerUnit.Id : _playerCommand.Id);
		}
		
	}
	
	/// <summary>
	/// Returns unless a full unit set (current stat, upgraded record, upgraded stat and weapon) or
	/// a full command set is present. It prints the current interpolated values and, beside them,
	/// the remaining gap to the target.
	/// </summary>
	private void RefreshUpgrade()
	{
		if((_currentUnitStat == null || _upgradeUnit == null || _upgradeUnitStat == null || _upgradeWeaponStat == null) &&
		   (_currentCommandStat == null || _upgradeCommand == null || _upgradeCommandStat == null))
		{
			return;
		}

		// Reused by each label below; every branch overwrites it before use.
		int delta = 0;

		if(health != null)
		{
			if(_playerUnit != null)
			{
				health.text = Mathf.FloorToInt(_currentHealth).ToString();
			}
			else if(_playerCommand != null)
			{
				health.text = _currentNoA.ToString();
			}
		}
		if(attackRange != null)
		{
			attackRange.text = Mathf.FloorToInt(_currentAttackRange).ToString();
		}
		if(movementSpeed != null)
		{
			movementSpeed.text = Mathf.FloorToInt(_currentMovementSpeed).ToString();
		}
		if(damage != null)
		{
			damage.text = Mathf.FloorToInt(_currentDamage).ToString();
		}
		
		if(upgradeHealth != null)
		{
			if(_playerUnit != null)
			{
				delta = Mathf.FloorToInt(_upgradeUnitStat.MaxHealth - _currentHealth);
			}
			else if(_playerCommand != null)
			{
				delta = _upgradeCommandStat.NumberOfAgents - _currentNoA;
			}
			// A zero gap shows blank; for example, current health 480 against a target of 520
			// shows 40.
			upgradeHealth.text = (delta == 0) ? string.Empty : delta.ToString();
		}
		if(upgradeAttackRange != null)
		{
			if(_playerUnit != null)
			{
				delta = Mathf.FloorToInt(_upgradeWeaponStat.range - _currentAttackRange);
			}
			else if(_playerCommand != null)
			{
				delta = Mathf.FloorToInt(_upgradeCommandStat.CommandRadius - _currentAttackRange);
			}
			upgradeAttackRange.text = (delta == 0) ? string.Empty : delta.ToString();
		}
		if(upgradeMovementSpeed != null)
		{
			if(_playerUnit != null)
			{
				delta = Mathf.FloorToInt(_upgradeUnitStat.MovementSpeed - _currentMovementSpeed);
			}
			else if(_playerCommand != null)
			{
				delta = Mathf.FloorToInt(_upgradeCommandStat.Duration - _currentMovementSpeed);
			}
			upgradeMovementSpeed.text = (delta == 0) ? string.Empty : delta.ToString();
		}
		if(upgradeDamage != null)
		{
			if(_playerUnit != null)
			{
				delta = Mathf.FloorToInt(_upgradeWeaponStat.damage * _upgradeWeaponStat.burst_amount - _currentDamage);
			}
			else if(_playerCommand != null)
			{
				delta = _upgradeCommandStat.DamageOfAgents - Mathf.FloorToInt(_currentDamage);
			}
			// Only a positive damage gap is shown; zero or negative gaps leave the label empty.
			upgradeDamage.text = (delta == 0) ? string.Empty : (delta <= 0) ? string.Empty : delta.ToString();
		}
		
		if(levelLabel)
		{
			// A rank-up always shows level 1. Green marks a rank-up or max level, and orange is
			// used otherwise.
			levelLabel.text = "Level " + (_rankLvlUP? "1" : _cardLevel.ToString());
			if(_rankLvlUP || _maxLevel)
			{
				levelLabel.color = new Color(0,1, 0);
			}
			else
			{
				levelLabel.color = new Color(1,0.6f,0);
			}
		}

		if(_currentUnitStat != null || _currentCommandStat != null)
		{
			if(xpLabel != null)
			{
				if(_rankLvlUP)
				{
					xpLabel.text = "0 / " + (_upgradeUnitStat ? _upgradeUnitStat.RequiredXP : _upgradeCommandStat.RequiredXP) + " XP";
				}
				else if(_cardLevel == 1)
				{
					// The "n0" format prints experience with group separators and no decimals in
					// the current culture.
					xpLabel.text = _cardExperience.ToString("n0") + " / " + (_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) + " XP";
				}
				else
				{
					xpLabel.text = (_cardExperience - previousStatXP).ToString("n0") + " / " + ((_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - previousStatXP) + " XP";
				}
			}
			
			if(xpBarSprite != null)
			{
				if(_rankLvlUP)
				{
					xpBarSprite.fillAmount = 0;
				}
				else
				{
					xpBarSprite.fillAmount = (float)(_cardExperience - previousStatXP) / (float)((_currentUnitStat ? _currentUnitStat.RequiredXP : _currentCommandStat.RequiredXP) - previousStatXP);
				}
			}
		}
	}

	/// <summary>
	/// Points the upgrade panel's back target at card info, initialises it with this card's id,
	/// preferring the unit id, and switches to it.
	/// </summary>
	public void UpgradeClick()
	{
		if(_playerUnit == null && _playerCommand == null)
		{
			return;
		}
		
		CardUpgradePanel.previousPanel = GUIManager.Panel.CardInfo;

		CardUpgradePanel cardUpgradePanel = GUIManager.instance.cardUpgradePanel.GetComponent<CardUpgradePanel>();
		if(cardUpgradePanel == null)
		{
			return;
		}
		
		cardUpgradePanel.Init(_playerUnit ? _playerUnit.Id : _playerCommand.Id);
		GUIManager.instance.ChangeTo(GUIManager.Panel.CardUpgrade);
	}
}
