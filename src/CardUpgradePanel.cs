/*
 * Shows the upgrade screen for one player card, which may be a unit or a command, and projects the
 * result of fusing other selected cards into it or of ranking it up. Init resolves the card ID,
 * loads the card's current stats and fills the scroller with the card plus the battle-deck cards.
 * Card selection events then add or remove each selected card's fuse XP and cost from running
 * totals. CalculateMergeStat turns those totals into a projected rank, level and stat set, and
 * RefreshChangingInfo draws labels, bars and stat deltas from them, so it must run after the
 * calculation. UpgradeClicked charges gold, sends the upgrade or rank-up request and opens the
 * upgrade animation panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CharacterModule;
using WeaponModule;

public class CardUpgradePanel : CardScroller
{
    /// <summary>
    /// Current stats when the card is a unit. Most ternaries below test this first and fall back to
    /// statCommand when it is unset.
    /// </summary>
    protected CharacterStat stat;
    /// <summary>
    /// Projected unit stats after the merge or rank-up. CalculateMergeStat starts it at stat and
    /// walks it up level by level, falling back to stat if a lookup returns null.
    /// </summary>
    protected CharacterStat mergeStat;
    protected CharacterStat previousMergeStat;
    /// <summary>
    /// Scratch lookup reused for the stats one rank or one level below. Each use overwrites it, so
    /// its value only matters right after it is assigned.
    /// </summary>
    protected CharacterStat previousStat;

    /// <summary>
    /// Current weapon stats for a unit card. Init returns to the previous panel if these cannot be
    /// found.
    /// </summary>
    protected WeaponStat weaponStat;
    /// <summary>
    /// Weapon stats at the next rank. They are loaded only during a rank-up projection and feed the
    /// range and damage deltas.
    /// </summary>
    protected WeaponStat weaponMergeStat;

    /// <summary>
    /// Card being upgraded when it is a unit. Init tries units before commands, so a unit with the
    /// given ID wins.
    /// </summary>
    protected PlayerUnitsModule.PlayerUnit playerUnit;
    /// <summary>
    /// Unit as it was before the upgrade request, passed to the upgrade animation panel as the
    /// before state.
    /// </summary>
    protected PlayerUnitsModule.PlayerUnit oldUnit;

    /// <summary>
    /// Command counterpart of stat, used when the card is a command.
    /// </summary>
    protected CommandModule.CommandStat statCommand;
    /// <summary>
    /// Command counterpart of mergeStat. It goes through the same projection, using CommandManager
    /// lookups.
    /// </summary>
    protected CommandModule.CommandStat mergeStatCommand;
    protected CommandModule.CommandStat previousCommandMergeStat;
    /// <summary>
    /// Command counterpart of previousStat, also used as a scratch lookup.
    /// </summary>
    protected CommandModule.CommandStat previousCommandStat;

    /// <summary>
    /// Card being upgraded when it is a command. It is only looked up when no unit matches the ID.
    /// </summary>
    protected PlayerCommandsModule.PlayerCommand playerCommand;
    /// <summary>
    /// Command as it was before the upgrade request, passed to the animation panel as the before
    /// state.
    /// </summary>
    protected PlayerCommandsModule.PlayerCommand oldCommand;

 

    /// <summary>
    /// Display name taken from the current stats in Init and shown upper-cased.
    /// </summary>
    protected string _cardName = "UNKNOWN";

    /// <summary>
    /// RequiredXP of the level just below the projected level at the projected rank, or 0 at level
    /// 1. The projected XP label and bar measure progress from this base.
    /// </summary>
    protected int previousRequiredMergeXP = 0;
    /// <summary>
    /// The same base for the card's actual level, used by the current XP bar.
    /// </summary>
    protected int previousRequiredXP = 0;

    /// <summary>
    /// Card experience plus the fuse XP of every selected card. Deselection subtracts from it and
    /// never takes it below 0.
    /// </summary>
    protected int mergeXPTotal = 0;
    /// <summary>
    /// Gold cost of the upgrade: the sum of the selected cards' fuse costs, replaced by the rank
    /// cost when a rank-up is projected.
    /// </summary>
    protected int mergeCostTotal = 0;

    /// <summary>
    /// Projected level and rank, clamped by CalculateMergeStat to at most 10 and 6.
    /// </summary>
    protected int mergeLevel;
    protected int mergeRank;

    // how much XP was required for the last rank up
    protected int previousRankTotalXP = 0;

    /// <summary>
    /// Raised when no cards are selected and the card sits at level 10 of a rank below 6 with
    /// enough XP. It switches the panel from merge mode to rank-up mode, and because it is static
    /// it is shared across instances.
    /// </summary>
    protected static bool _rankLvlUP = false;
    internal static bool rankLvlUP 
    { 
        get { return _rankLvlUP;}
    }
    /// <summary>
    /// Raised when the projection passes the level cap, so the XP label reads MAX LEVEL. Also
    /// static and shared.
    /// </summary>
    protected static bool _maxLevel = false;
    internal static bool maxLevel
    { 
        get { return _maxLevel; }
    }



    /// <summary>
    /// Every selected card ID mapped to its fuse XP (First) and fuse cost (Second). Storing the
    /// pair lets deselection subtract exactly what selection added.
    /// </summary>
    protected Dictionary<string, Tuple<int, int>> selectedCards = new Dictionary<string, Tuple<int, int>>();
	/// <summary>
	/// Unit cards among the selection. Their keys are sent separately from the command keys when
	/// upgrading.
	/// </summary>
	protected Dictionary<string, Tuple<int, int>> selectedUnitCards = new Dictionary<string, Tuple<int, int>>();
	protected Dictionary<string, Tuple<int, int>> selectedCommandCards = new Dictionary<string, Tuple<int, int>>();

    /// <summary>
    /// Panel to return to. When it is CardInfo, BackClicked refreshes that panel and UpgradeClicked
    /// prepares the upgrade animation.
    /// </summary>
    internal static GUIManager.Panel previousPanel = GUIManager.Panel.CardInfo;

	[Header("Info data")]
    public UILabel cardName;
    public UILabel descriptionLabel;
    public UILabel levelLabel;
    public UISprite imageSprite;
    public CardStars cardStars;
    public UISprite cardTypeSprite;
    /// <summary>
    /// Width and height passed to the insignia sprite, truncated to int.
    /// </summary>
    public Vector2 insigniaIconSize = new Vector2(100, 100);

    public UILabel xpLabel;
    /// <summary>
    /// Projected XP fill, drawn alongside xpBarSprite, which shows the card's current XP.
    /// </summary>
    public UISprite newXpBarSprite;
    public UISprite xpBarSprite;
    public UILabel costLabel;

    /// <summary>
    /// Stat labels shown in rank-up mode. For command cards they show agent count, duration, radius
    /// and agent damage instead.
    /// </summary>
    public UILabel health;
    public UILabel movementSpeed;
    public UILabel attackRange;
    public UILabel damage;
    public UILabel deployCost;

    [Header("Containers")]
    public GameObject cardContainer;
    public GameObject statsContainer;

    /// <summary>
    /// Shown only in rank-up mode and holds the signed stat gains.
    /// </summary>
    public GameObject upgradeStatsContainer;

    [Header("Upgrade button")]
    public GameObject upgradeButtonContainer;
    public UILabel upgradeButtonLabel;

    [Header("Upgrade rank stats")]
    public UILabel upgradeHealth;
    public UILabel upgradeMovementSpeed;
    public UILabel upgradeAttackRange;
    public UILabel upgradeDamage;

    protected override void OnEnable() 
    {
        // OnDisable removes these subscriptions, so the panel only reacts to updates and
        // selections while it is enabled.
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated += OnUnitUpgraded;
        PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated += OnCommandUpgraded;
        CardSelectItem.onCardSelected += OnCardSelected;
        base.OnEnable();

        // Redraws with whatever Init last loaded. Init itself only redraws when the object is
        // already active.
        RefreshAll();
    }
    
    protected override void OnDisable() 
    {
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated -= OnUnitUpgraded;
        PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated -= OnCommandUpgraded;
        CardSelectItem.onCardSelected -= OnCardSelected;
        base.OnDisable();

        // Clearing the selection means a reopened panel starts with no fuse cards, and Init
        // rebuilds the totals.
        if (selectedCards != null)
        {
            selectedCards.Clear();
        }
        if (selectedCommandCards != null)
        {
            selectedCommandCards.Clear();
        }
        if (selectedUnitCards != null)
        {
            selectedUnitCards.Clear();
        }
        // With the card and stat references gone, CalculateMergeStat, RefreshChangingInfo and
        // RefreshPortraitMainInfo all skip their work until Init loads a card again.
        stat = null;
        statCommand = null;
        weaponStat = null;
        weaponMergeStat = null;
        playerUnit = null;
        playerCommand = null;
    }

    // update command receiver
    protected void OnUnitUpgraded(string unitID)
    {
        // A static event can reach a destroyed panel, which compares equal to null here.
        if (this == null)
        {
            return;
        }
        if (playerUnit == null)
        {
            return;
        }
        // Only an update to the shown card reloads it; any other update just rebuilds the scroll
        // below.
        if (unitID == playerUnit.Id)
        {
            Init(unitID);
        }

        // InitScroll receives only the shown card's ID here, unlike the deck-wide list that Init
        // passes.
        List<string> unitIDs = new List<string>() { playerUnit.Id };
        InitScroll(unitIDs);
    }

    protected void OnCommandUpgraded(string commandID)
    {
        if (this == null)
        {
            return;
        }
        // Same guards as OnUnitUpgraded, applied to the command card.
        if (!playerCommand)
        {
            return;
        }
        if (commandID == playerCommand.Id)
        {
            Init(commandID);
        }

        List<string> commandIDs = new List<string>() { playerCommand.Id };
        InitScroll(commandIDs);
    }

    // Entry point
    internal void Init(string cardID)
    {
        if (this == null)
        {
            return;
        }
        // The unit lookup comes first, and the command lookup runs only when no unit has this ID.
        playerUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(cardID);
        if (playerUnit == null)
        {
            playerCommand = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(cardID);
        }


		// The scroll list starts with the card itself, then adds every unit and command placed in
		// the battle deck (position above -1). It is built before the validity check, so the
		// scroll fills even when the card is not found.
		List<string> unitIDs = new List<string>() { cardID };
		for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
		{
			if (PlayerUnitsModule.PlayerUnitsManager._playerunits[i] != null)
			{
				if (PlayerUnitsModule.PlayerUnitsManager._playerunits[i].BattleDeckPosition > -1)
				{
					unitIDs.Add(PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id);
				}
			}
		}
		for (int i = 0; i < PlayerCommandsModule.PlayerCommandsManager._playerCommands.Count; i++)
		{
			if (PlayerCommandsModule.PlayerCommandsManager._playerCommands[i] != null)
			{
				if (PlayerCommandsModule.PlayerCommandsManager._playerCommands[i].BattleDeckPosition > -1)
				{
					unitIDs.Add(PlayerCommandsModule.PlayerCommandsManager._playerCommands[i].Id);
				}
			}
		}
		InitScroll(unitIDs);


		// With no matching card there is nothing to show, so the panel returns to where it came
		// from.
		if (playerUnit == null && playerCommand == null)
        {
            BackClicked();
            return;
        }
        //xp total always starts from card's xp
        mergeXPTotal = playerUnit? playerUnit.Experience : playerCommand.Experience;
        // Cost is rebuilt from selections, which are empty after OnDisable.
        mergeCostTotal = 0;

        // For a card above level 1, previousRankTotalXP becomes the RequiredXP of level 10 at the
        // rank below; otherwise it keeps its earlier value.
        if (playerUnit && playerUnit.Level > 1)
        {
            previousStat = CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank - 1, 10);
            if (previousStat != null)
            {
                previousRankTotalXP = previousStat.RequiredXP;
            }
        }
        else if(playerCommand && playerCommand.Level > 1)
        {
            previousCommandStat = CommandModule.CommandManager.GetCommandStats(playerCommand.Type, playerCommand.Rank - 1, 10);
            if (previousCommandStat != null)
            {
                previousRankTotalXP = previousCommandStat.RequiredXP;
            }
        }

        // Get character's current stat
        if(playerUnit)
        {
            // Current stats at the card's exact rank and level. The merge projection starts from
            // these.
            stat = CharacterModule.CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank, playerUnit.Level);

        }
        else 
        {
            statCommand = CommandModule.CommandManager.GetCommandStats(playerCommand.Type, playerCommand.Rank, playerCommand.Level);
        }
        // A missing stat row sends the panel back instead of drawing empty data.
        if (stat == null && statCommand ==  null)
        {
            BackClicked();
            return;
        }
        _cardName = !stat ? statCommand.Name : stat.Name;
        if (stat && playerUnit)
        {
            // Get character's current weapon stats
            weaponStat = WeaponManager.instance.GetWeaponStats(stat.Weapon, playerUnit.Rank, playerUnit.Level);
            // Units also need weapon stats for range and damage; without them the panel backs out.
            if (weaponStat == null)
            {
                BackClicked();
                return;
            }
        }

        // Draws only when visible; otherwise OnEnable draws later.
        if (gameObject != null && gameObject.activeSelf)
        {
            RefreshAll();
        }
    }

    // this is a card that is being added/removed as part of upgrade
    protected void OnCardSelected(bool selected, string ID)
    {
        if (this == null)
        {
            return;
        }
        // Include the card into upgrade
        if (selected)
        {
            // An already selected card is ignored, so its XP and cost are never counted twice.
            if (selectedCards.ContainsKey(ID))
            {
                return;
            }

			PlayerCommandsModule.PlayerCommand _playerCommand = null;
			// Resolved the same way as in Init: unit first, then command.
			PlayerUnitsModule.PlayerUnit _playerUnit = PlayerUnitsModule.PlayerUnitsManager.GetPlayerUnit(ID);
			if (_playerUnit == null)
			{
				_playerCommand = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(ID);
			}
			if (_playerUnit == null && _playerCommand == null)
			{
				return;
			}

			CharacterStat _stat = null;
			CommandModule.CommandStat _commandStat = null;

			if (_playerUnit)
			{
				_stat = CharacterModule.CharacterManager.GetCharacterStats(_playerUnit.Type, _playerUnit.Rank, _playerUnit.Level);
			}
			else if (_playerCommand)
			{
				_commandStat = CommandModule.CommandManager.GetCommandStats(_playerCommand.Type, _playerCommand.Rank, _playerCommand.Level);
			}

			if (_stat == null && _playerCommand == null)
            {
                return;
            }

			if (_stat)
			{
				// Each card goes into the combined map for the totals and into its kind's map for
				// the upgrade request. Example: a unit with FuseXP 50 and FuseCost 200, added to
				// totals of 300 XP and 0 gold, gives 350 and 200.
				selectedCards.Add(_playerUnit.Id, new Tuple<int, int>(_stat.FuseXP, _stat.FuseCost));
				selectedUnitCards.Add(_playerUnit.Id, new Tuple<int, int>(_stat.FuseXP, _stat.FuseCost));

				mergeXPTotal += _stat.FuseXP;
				mergeCostTotal += _stat.FuseCost;
			}
			else if (_commandStat)
			{
				selectedCards.Add(_playerCommand.Id, new Tuple<int, int>(_commandStat.FuseXP, _commandStat.FuseCost));
				selectedCommandCards.Add(_playerCommand.Id, new Tuple<int, int>(_commandStat.FuseXP, _commandStat.FuseCost));

				mergeXPTotal += _commandStat.FuseXP;
				mergeCostTotal += _commandStat.FuseCost;
			}

        }
        // Remove the card from upgrade
        else
        {
            // Deselection subtracts the pair stored at selection instead of reading the stats
            // again, and clamps each total at 0.
            Tuple<int, int> stats = new Tuple<int, int>(0, 0);
            if (selectedCards.TryGetValue(ID, out stats))
            {
                if (stats != null)
                {
                    // Example: totals of 350 XP and 200 gold minus the pair (50, 200) return to
                    // 300 and 0.
                    mergeXPTotal = Mathf.Max(0, mergeXPTotal - stats.First);
                    mergeCostTotal = Mathf.Max(0, mergeCostTotal - stats.Second);
                }
                selectedCards.Remove(ID);


				if (selectedUnitCards.ContainsKey(ID))
				{
					selectedUnitCards.Remove(ID);
				}
				else if (selectedCommandCards.ContainsKey(ID))
				{
					selectedCommandCards.Remove(ID);
				}
                
            }
            else
            {
                // Deselecting an ID that was never selected changes nothing, so the refresh is
                // skipped.
                return;
            }
        }

        // The projection must run before the redraw, which reads mergeLevel, mergeRank and the
        // flags set here.
        CalculateMergeStat();
        RefreshChangingInfo();
    }

   

    /// <summary>
    /// Returns to previousPanel. When that is the card info panel, it first reinitialises that
    /// panel with the current card so the panel shows fresh data.
    /// </summary>
    public void BackClicked()
    {
        //need to go back to the CardInfoPanel if that is where we came from
        if (previousPanel == GUIManager.Panel.CardInfo)
        {
            CardInfoPanel cInfo = GUIManager.instance.cardInfoPanel.GetComponent<CardInfoPanel>();
            if (cInfo != null)
            {
                // if there is no changes in info, don't update that
                if (playerUnit != null || playerCommand != null)
                {
                    cInfo.Init(playerUnit ? playerUnit.Id : playerCommand.Id);
                }
                
            }
        }

        GUIManager.instance.ChangeTo(previousPanel);
    }

    /// <summary>
    /// Computes the projection first, then draws the parts that depend on it, then the portrait
    /// side, which does not.
    /// </summary>
    protected void RefreshAll()
    {
        CalculateMergeStat();
        RefreshChangingInfo();

        // We can show left side info already since it won't be changing.
        RefreshPortraitMainInfo();
    }

    /// <summary>
    /// Draws the parts that do not depend on the selection: art, insignia, name, description and
    /// deploy cost of the card at its current rank and level.
    /// </summary>
    protected void RefreshPortraitMainInfo()
    {
        //no data, no reason to update
        if (playerUnit == null && playerCommand == null)
        {
            return;
        }       

        if (imageSprite)
        {
            // These ternaries pick the command version when no unit is loaded.
            imageSprite.spriteName = !playerUnit ? PlayerCommandsModule.PlayerCommandsManager.GetCardSprite(playerCommand.Type) : PlayerUnitsModule.PlayerUnitsManager.GetCardSprite(playerUnit.Type);
        }
        if (cardTypeSprite)
        {
            cardTypeSprite.SetSpriteKeepProportins(!playerUnit ? PlayerCommandsModule.PlayerCommandsManager.GetCommandInsigniaSprite(playerCommand.Type) : PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(playerUnit.Type), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
        }

        if (cardName != null)
        {
            cardName.text = _cardName.ToUpper();
        }        

		if (descriptionLabel != null)
		{
			descriptionLabel.text = !playerUnit ? PlayerCommandsModule.PlayerCommandsManager.GetCommandDescription(playerCommand.Type, playerCommand.Rank, playerCommand.Level) : PlayerUnitsModule.PlayerUnitsManager.GetUnitDescription(playerUnit.Type, playerUnit.Rank, playerUnit.Level);
		}

		if (deployCost != null)
		{
			if (stat != null || statCommand != null)
			{
				deployCost.text = !stat ? statCommand.DeployCost.ToString() : stat.Deploycost.ToString();
			}
		}
    }

    // How much character is projected to get.
    private void CalculateMergeStat()
    {
        // Without loaded stats there is nothing to project, and the flags and merge fields keep
        // their previous values.
        if (stat || statCommand)
        {
            // The flags are reset on every pass and raised again only by the checks below.
            _rankLvlUP = false;
			_maxLevel = false;
            // The projection starts at the card's own rank, level and stats.
            mergeStat = !stat ? null : stat;
            mergeStatCommand = !statCommand ? null : statCommand;
            mergeLevel = playerUnit ? playerUnit.Level : (playerCommand ? playerCommand.Level : 0);
            mergeRank = playerUnit ? playerUnit.Rank : (playerCommand ? playerCommand.Rank : 0);

			// RequiredXP at the same level one rank lower, used only in the rank-up check below.
			int previousRankRequiredXP = 0;

            if (playerUnit)
            {
                if (playerUnit.Rank > 1)
                {
                    previousStat = CharacterModule.CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank - 1, playerUnit.Level);
                    if (previousStat != null)
                    {
						previousRankRequiredXP = previousStat.RequiredXP;
                    }
                }

                // RequiredXP one level lower at the current rank, or 0 at level 1. This is the
                // start of the current level's XP range.
                previousRequiredXP = 0;
                if (playerUnit.Level > 1)
                {
                    previousStat = CharacterModule.CharacterManager.GetCharacterStats(playerUnit.Type, playerUnit.Rank, playerUnit.Level - 1);
                    if (previousStat != null)
                    {
                        previousRequiredXP = previousStat.RequiredXP;
                    }
                }
            }

            else if(playerCommand)
            {
                if (playerCommand.Rank > 1)
                {
                    previousCommandStat = CommandModule.CommandManager.GetCommandStats(playerCommand.Type, playerCommand.Rank - 1, playerCommand.Level);
                    if (previousCommandStat != null)
                    {
						previousRankRequiredXP = previousCommandStat.RequiredXP;
                    }
                }

                previousRequiredXP = 0;
                if (playerCommand.Level > 1)
                {
                    previousCommandStat = CommandModule.CommandManager.GetCommandStats(playerCommand.Type, playerCommand.Rank, playerCommand.Level - 1);
                    if (previousCommandStat != null)
                    {
                        previousRequiredXP = previousCommandStat.RequiredXP;
                    }
                }
            }

            // The projected level still equals the card's level here, so this starts equal to
            // previousRequiredXP, and the loop below advances it.
            previousRequiredMergeXP = 0;
            if (mergeLevel > 1)
            {
                if (playerUnit)
                {
                    previousStat = CharacterModule.CharacterManager.GetCharacterStats(playerUnit.Type, mergeRank, mergeLevel - 1);
                    if (previousStat != null)
                    {
                        previousRequiredMergeXP = previousStat.RequiredXP;
                    }
                }
                else if (playerCommand)
                {
                    previousCommandStat = CommandModule.CommandManager.GetCommandStats(playerCommand.Type, mergeRank, mergeLevel - 1);
                    if (previousCommandStat != null)
                    {
                        previousRequiredMergeXP = previousCommandStat.RequiredXP;
                    }
                }
            }

            // A rank-up is offered only when no fuse cards are selected.
            if(selectedCards != null && selectedCards.Count == 0)
            {
				// A rank-up needs a rank below 6, level 10, and experience of at least the stat's
				// RequiredXP minus the RequiredXP at the same level one rank lower. Example:
				// RequiredXP 1000 and 400 one rank lower means 600 experience qualifies.
				if(playerUnit && playerUnit.Rank < 6 && playerUnit.Experience >= (stat.RequiredXP - previousRankRequiredXP) && playerUnit.Level == 10)
				{
					_rankLvlUP = true;
					_maxLevel = true;
				}
				else if(playerCommand && playerCommand.Rank < 6 && playerCommand.Experience >= (statCommand.RequiredXP - previousRankRequiredXP) && playerCommand.Level == 10)
				{
					_rankLvlUP = true;
					_maxLevel = true;
				}
            }

            // Rank-up projection: the next rank at level 1, priced by the rank cost, with the next
            // rank's stats and weapon stats for the delta labels.
            if(_rankLvlUP)
            {
                mergeRank ++;
                mergeLevel = 1;
				_maxLevel = false;

                // The clamp keeps the projection at rank 6, level 10.
                if (mergeRank > 6)
                {
                    mergeRank = 6;
                    mergeLevel = 10;
                }

                // Replaces the fuse total, since no cards are selected in this mode.
                mergeCostTotal = GameConfig.GetRankCost(mergeRank);

                if(playerUnit)
                {
                    mergeStat = CharacterModule.CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel);
                    weaponMergeStat = WeaponModule.WeaponManager.instance.GetWeaponStats(stat.Weapon, mergeRank, mergeLevel);
                }
                else if(playerCommand)
                {
                    mergeStatCommand = CommandModule.CommandManager.GetCommandStats(statCommand.CommandType, mergeRank, mergeLevel);
                }
            }
            else
            {
                // Merge projection. RequiredXP is compared with the cumulative total, so each pass
                // climbs one level while the total still reaches the current level's threshold.
                // The loop stops when both merge stats are null. Example: thresholds of 100, 250
                // and 450 for levels 1 to 3 and a total of 300 at level 1 end at level 3 with
                // previousRequiredMergeXP 250.
                while ((mergeStat != null || mergeStatCommand != null) && mergeXPTotal >= (!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP))
                {
                    mergeLevel++;
                    if (mergeLevel <= 10)
                    {
                        if (mergeStat != null)
                        {
                            mergeStat = CharacterModule.CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel);
                            if (mergeLevel > 1)
                            {
                                previousStat = CharacterModule.CharacterManager.GetCharacterStats(stat.CharacterType, mergeRank, mergeLevel - 1);
                                if (previousStat != null)
                                {
                                    previousRequiredMergeXP = previousStat.RequiredXP;
                                }
                            }
                        }
                        else if (mergeStatCommand != null)
                        {
                            mergeStatCommand = CommandModule.CommandManager.GetCommandStats(statCommand.CommandType, mergeRank, mergeLevel);
                            if (mergeLevel > 1)
                            {
                                previousCommandStat = CommandModule.CommandManager.GetCommandStats(statCommand.CommandType, mergeRank, mergeLevel - 1);
                                if (previousCommandStat != null)
                                {
                                    previousRequiredMergeXP = previousCommandStat.RequiredXP;
                                }
                            }
                        }
                        _maxLevel = false;
                    }
                    else
                    {                        
                        // Going past level 10 clamps back to 10 and marks max level, so enough XP
                        // at level 10 shows MAX LEVEL instead of climbing further.
                        mergeLevel = 10;
						_maxLevel = true;
                        break;
                    }
                }
            }

            // A null lookup during the loop or the rank-up falls back to the current stats, so the
            // redraw still has stats to read.
            if (mergeStat == null)
            {
                mergeStat = !stat ? null : stat;
            }
            if (mergeStatCommand == null)
            {
                mergeStatCommand = !statCommand ? null : statCommand;
            }
        }
    }

    private int GetLevelXP(int xp)
    {
        return xp - previousRequiredXP - ((!stat ? statCommand.RequiredXP : stat.RequiredXP) - previousRankTotalXP);
    }

    private int GetStatLevelXP(int xp)
    {
        return xp - previousRankTotalXP - (previousRequiredXP);
    }

    /// <summary>
    /// Draws everything that depends on the projection, reading the fields that CalculateMergeStat
    /// set.
    /// </summary>
    private void RefreshChangingInfo()
    {
        if (stat != null || statCommand != null)
        {
            if (levelLabel)
            {
                if (playerUnit != null || playerCommand != null)
                {
                    levelLabel.text = "Level " + mergeLevel;
                    // Green marks a level that will change or a pending rank-up; orange means no
                    // change.
                    if (mergeLevel != (playerUnit ? playerUnit.Level : playerCommand.Level) || rankLvlUP)
                    {
                        levelLabel.color = new Color(0.0f, 1.0f, 0.0f);
                    }
                    else
                    {
                        levelLabel.color = new Color(1.0f, 0.6f, 0.0f);
                    }
                }
            }

            if (rankLvlUP && cardStars != null && mergeRank != 0)
            {
                cardStars.SetStars(mergeRank, mergeRank, true);
            }
            else
            {
                cardStars.SetStars(mergeRank, 7, true);
            }

            if (xpLabel != null)
            {
				// Max level overrides the other texts, and rank-up mode leaves the XP text blank.
				if (_maxLevel)
				{
					xpLabel.text = "MAX LEVEL";
				}
				else if (_rankLvlUP)
                {
                    xpLabel.text = string.Empty;
                }
                else if (mergeLevel == 1)
                {
                    xpLabel.text = (rankLvlUP ? 0 : mergeXPTotal) + " / " + (!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) + " XP";
                }
                else
                {
                    // Above level 1 the text shows progress within the projected level. Example: a
                    // total of 300, base 250 and threshold 450 reads 50 / 200 XP.
                    xpLabel.text = (rankLvlUP ? 0 : mergeXPTotal - previousRequiredMergeXP) + " / " + ((!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) - previousRequiredMergeXP) + " XP";
                }
                // Green when the selections add XP to the card's experience or a rank-up is
                // pending.
                if (mergeXPTotal > (playerUnit ? playerUnit.Experience : playerCommand.Experience) || rankLvlUP)
                {
                    xpLabel.color = new Color(0.0f, 1.0f, 0.0f);
                }
                else
                {
                    xpLabel.color = new Color(1.0f, 0.6f, 0.0f);
                }
            }

            if (xpBarSprite != null)
            {
                // The current bar empties when the projection leaves the card's level or rank,
                // because its progress no longer lies within the displayed level.
                if (mergeLevel != (playerUnit ? playerUnit.Level : playerCommand.Level) || mergeRank != (playerUnit ? playerUnit.Rank : playerCommand.Rank))
                {
                    xpBarSprite.fillAmount = 0.0f;
                }
                else if (mergeLevel == 1)
                {
                    xpBarSprite.fillAmount = (float)((playerUnit ? playerUnit.Experience : playerCommand.Experience)) / (float)(!stat ? statCommand.RequiredXP : stat.RequiredXP);
                }
                else
                {
                    // The fill is experience within the current level over that level's XP span.
                    // Example: experience 300, previous 250 and required 450 give 50 / 200 = 0.25.
                    xpBarSprite.fillAmount = (float)((playerUnit ? playerUnit.Experience : playerCommand.Experience) - previousRequiredXP) / (float)((!stat ? statCommand.RequiredXP : stat.RequiredXP) - previousRequiredXP);
                }
            }

            if (newXpBarSprite != null)
            {
				if (mergeLevel == 1)
                {
					// Min caps the projected fill at the threshold so it does not pass a full bar.
					// At level 1 the range starts at 0.
					newXpBarSprite.fillAmount = (float)Mathf.Min(rankLvlUP ? 0 : mergeXPTotal, !mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) / (float)(!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP);

                }
                else
                {
					// Example: a total of 500, base 250 and threshold 450 is capped to 200 / 200,
					// a full bar.
					newXpBarSprite.fillAmount = (float)Mathf.Min(rankLvlUP ? 0 : mergeXPTotal - previousRequiredMergeXP, (!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) - previousRequiredMergeXP) / (float)((!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) - previousRequiredMergeXP);

                }
            }

            if (costLabel != null)
            {
                // The Finnish culture with n0 groups thousands with a space and shows no decimals,
                // so 12500 is shown as 12 500.
                costLabel.text = mergeCostTotal.ToString("n0", CultureInfo.CreateSpecificCulture("fi-FI"));
            }

            // The cost turns red when it exceeds the player's gold.
            UpdateCostLabelColor(mergeCostTotal <= ProfileManager.m_PlayerGold);            

            if (upgradeButtonContainer != null)
            {
                // Enabled only when there is something to do, either fuse cards or a pending
                // rank-up, and enough gold to cover the cost.
                bool buttonActive = (selectedCards.Count > 0 && ProfileManager.m_PlayerGold >= mergeCostTotal) || (_rankLvlUP && ProfileManager.m_PlayerGold >= mergeCostTotal);
                upgradeButtonContainer.GetComponent<UIButton>().isEnabled = buttonActive;
            }

            if (upgradeButtonLabel != null)
            {
                if (_rankLvlUP)
                {
                    upgradeButtonLabel.text = "RANK UP";
                }
                else
                {
                    upgradeButtonLabel.text = "UPGRADE";
                }
            }

            if (cardContainer)
            {
                // Rank-up mode swaps the card view for the stats view.
                NGUITools.SetActive(cardContainer, !_rankLvlUP);
            }
            if (statsContainer)
            {
                NGUITools.SetActive(statsContainer, _rankLvlUP);
                if (_rankLvlUP)
                {
					if (stat != null || statCommand != null)
					{
						if (health != null)
						{
							// Command cards reuse the unit labels: agent count in health, duration
							// in movement speed, radius in range and agent damage in damage.
							health.text = Mathf.FloorToInt(!stat ? statCommand.NumberOfAgents :stat.MaxHealth).ToString();
						}
						if (movementSpeed != null)
						{
							movementSpeed.text = !stat ? statCommand.Duration.ToString() : stat.MovementSpeed.ToString();
						}
					}
					if (weaponStat != null || statCommand != null)
					{
						if (attackRange != null)
						{
							attackRange.text = !weaponStat ? statCommand.CommandRadius.ToString() :weaponStat.range.ToString();
						}
						if (damage != null)
						{
							if (weaponStat)
							{
								// The unit damage shown is per-shot damage times burst amount,
								// floored.
								damage.text = Mathf.FloorToInt(weaponStat.damage * weaponStat.burst_amount).ToString();
							}
							else if (statCommand)
							{
								damage.text = statCommand.DamageOfAgents.ToString();
							}
						}
					}
                }
            }


            if (upgradeStatsContainer)
            {
                NGUITools.SetActive(upgradeStatsContainer, _rankLvlUP);

                if (_rankLvlUP)
                {

					if (mergeStat != null || mergeStatCommand != null)
					{
						if (upgradeHealth != null)
						{
							int upHealth = 0;
							if (mergeStat)
							{
								// Each delta is the next-rank value minus the current value,
								// floored to int.
								upHealth = Mathf.FloorToInt(mergeStat.MaxHealth - stat.MaxHealth);
							}
							else if (mergeStatCommand)
							{
								upHealth = mergeStatCommand.NumberOfAgents - statCommand.NumberOfAgents;
							}
							// A zero delta shows nothing, a positive one gets a plus sign, and a
							// negative one keeps the minus sign from ToString.
							upgradeHealth.text = upHealth == 0 ? string.Empty : (upHealth > 0 ? "+" : string.Empty) + upHealth;
						}
						if (upgradeMovementSpeed != null)
						{
							int upMoveSpeed = 0;
							if (mergeStat)
							{
								upMoveSpeed = Mathf.FloorToInt(mergeStat.MovementSpeed - stat.MovementSpeed);
							}
							else if (mergeStatCommand)
							{
								upMoveSpeed = Mathf.FloorToInt(mergeStatCommand.Duration - statCommand.Duration);
							}
							upgradeMovementSpeed.text = upMoveSpeed == 0 ? string.Empty : (upMoveSpeed > 0 ? "+" : string.Empty) + upMoveSpeed;
						}
					}
					if (weaponMergeStat != null || mergeStatCommand != null)
					{
						if (upgradeAttackRange != null)
						{
							int upAttackRange = 0;
							if (weaponMergeStat)
							{
								upAttackRange = Mathf.FloorToInt(weaponMergeStat.range - weaponStat.range);
							}
							else if (mergeStatCommand)
							{
								upAttackRange = Mathf.FloorToInt(mergeStatCommand.CommandRadius - statCommand.CommandRadius);
							}
							upgradeAttackRange.text = upAttackRange == 0 ? string.Empty : (upAttackRange > 0 ? "+" : string.Empty) + upAttackRange;
						}

						if (upgradeDamage != null)
						{
							int upDamage = 0;
							if (weaponMergeStat)
							{
								upDamage = Mathf.FloorToInt((weaponMergeStat.damage * weaponMergeStat.burst_amount) - (weaponStat.damage * weaponStat.burst_amount));
							}
							else if (mergeStatCommand)
							{
								upDamage = mergeStatCommand.DamageOfAgents - statCommand.DamageOfAgents;
							}
							upgradeDamage.text = upDamage == 0 ? string.Empty : (upDamage > 0 ? "+" : string.Empty) + upDamage;
						}
					}
                }
            }
        }
    }
       
    /// <summary>
    /// Commits the projected upgrade: charges gold, sends the request, and hands before and after
    /// snapshots to the upgrade animation panel.
    /// </summary>
    public void UpgradeClicked()
    {
        if (playerUnit == null && playerCommand == null)
        {
            return;
        }

        // Gold is deducted locally right away, and a negative cost is treated as 0.
        ProfileManager.m_PlayerGold -= Mathf.Max(0, mergeCostTotal);
        
        if(playerUnit)
        {
            // Kept as the before state for the animation.
            oldUnit = playerUnit;
        }
        else if(playerCommand)
        {
            oldCommand = playerCommand;              
        }
        CardInfoUpgrade.waitingForUpgradeData = true;

        // A fuse upgrade sends the selected unit IDs and command IDs as separate lists. The unit
        // call takes units first, while the command call takes commands first.
        if (!rankLvlUP && selectedCards != null && selectedCards.Count > 0)
        {
            if (playerUnit != null)
            {
                PlayerUnitsModule.PlayerUnitsManager.UpgradeUnit(playerUnit.Id, selectedUnitCards.Keys.ToList(), selectedCommandCards.Keys.ToList());
            }
            else if (playerCommand != null)
            {
                PlayerCommandsModule.PlayerCommandsManager.UpgradeCommand(playerCommand.Id, selectedCommandCards.Keys.ToList(), selectedUnitCards.Keys.ToList());
            }
        }
        else if (rankLvlUP)
        {
            if (playerUnit != null)
            {
                PlayerUnitsModule.PlayerUnitsManager.RankUpUnit(playerUnit.Id);
            }
            else if (playerCommand != null)
            {
                PlayerCommandsModule.PlayerCommandsManager.RankUpCommand(playerCommand.Id);
            }
        }

        // The projected card is built only when returning to card info. The animation panel then
        // gets the old card and a new one built from JSON holding the projected values.
        if (previousPanel == GUIManager.Panel.CardInfo)
        {
            JSONObject data = new JSONObject(JSONObject.Type.OBJECT);

            if (playerUnit)
            {
				data.AddField("_id", playerUnit.Id);
                data.AddField("unit_type", playerUnit.Type.ToString());
            }
            else if (playerCommand)
            {
				data.AddField("_id", playerCommand.Id);
                data.AddField("command_type", playerCommand.Type.ToString());
            }

			// Experience for the projected card: the level threshold when a rank-up ends at rank 6
			// level 10 with enough XP, 0 after any other rank-up, and otherwise the merged total.
			int experience = (rankLvlUP && mergeLevel == 10 && mergeRank == 6 && (mergeStat != null || mergeStatCommand != null) && mergeXPTotal >= (!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP)) ? (!mergeStat ? mergeStatCommand.RequiredXP : mergeStat.RequiredXP) : (rankLvlUP ? 0 : mergeXPTotal);
			data.AddField("experience", experience);
            data.AddField("level", mergeLevel);
            data.AddField("rank", mergeRank);
            
            PlayerUnitsModule.PlayerUnit tempPlayerUnit = null;
            PlayerCommandsModule.PlayerCommand tempPlayerCommand = null;

            if (playerUnit != null)
            {
                // A temporary card built from the JSON fields above, separate from the card the
                // managers hold.
                tempPlayerUnit = new PlayerUnitsModule.PlayerUnit(data);
            }
            else if (playerCommand != null)
            {
                tempPlayerCommand = new PlayerCommandsModule.PlayerCommand(data);
            }

            CardInfoUpgrade cInfo = GUIManager.instance.cardInfoUpgradePanel.GetComponent<CardInfoUpgrade>();
            if (cInfo != null)
            {
                if (tempPlayerUnit != null)
                {
                    cInfo.StartUpgradingUnit(oldUnit, tempPlayerUnit);
                }
                else if (tempPlayerCommand != null)
                {
                    cInfo.StartUpgradingCommand(oldCommand, tempPlayerCommand);
                }
            }
        }

        // Once past the guard, the upgrade panel is always opened, whether or not it was started
        // above.
        GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfoUpgrade);
    }

    /// <summary>
    /// Green when the cost fits within the player's gold, red otherwise. The caller passes
    /// mergeCostTotal compared against ProfileManager.m_PlayerGold.
    /// </summary>
    private void UpdateCostLabelColor(bool canAfford)
    {
        if (canAfford)
        {
            costLabel.color = Color.green;
        }
        else
        {
            costLabel.color = Color.red;
        }
    }
}
