/*
 * Runs one two-team networked battle from the server, through a single shared instance, and
 * settles the result on each client. StartMatch starts a coroutine that spawns capture areas,
 * resets scores and supply (manpower), waits for the pre-battle animation, fixes the end time, and
 * then starts the per-second supply regeneration and, when needed, the bot opponent. Update counts
 * the clock down on the server. Time running out, a base reaching zero points, or an HQ dying
 * sends an RPC that sets resultSequence, which stops every loop. A second later the RPC calls the
 * network manager's back delegate, and CalculateScores later picks the winner and writes rewards
 * into ProfileManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using UnityEngine.Networking;

public class MatchManager : NGNetworkBehaviour
{
	/// <summary>
	/// Set by the first Awake and cleared only by that same object's OnDestroy, so any later copy
	/// destroys itself.
	/// </summary>
	private static MatchManager _instance;

	/// <summary>
	/// Drives the pre-battle wait: StartMatchCoroutine loops while the state is StartPrebattleAnim,
	/// and StopPrebattleAnim ends that wait early by switching to EndPrebattleAnim.
	/// </summary>
	public enum BattleState 
	{
		none,
		StartPrebattleAnim,
		EndPrebattleAnim
	}

	protected BattleState _currentState;

	/// <summary>
	/// Called by RpcPrebattleAnim with both team names and no null check, so a handler must be
	/// attached whenever that RPC runs outside the tutorial.
	/// </summary>
	public static System.Action<string,string> onStartPrebattleAnim;

	/// <summary>
	/// Maps each captured Energy-type area to the index of the team that holds it. PointCaptured
	/// fills it, and GetEnergyPointOwner returns -1 for areas not in it.
	/// </summary>
	public System.Collections.Generic.Dictionary<CaptureAreaComponent, int> capturedEnergyPoints = new System.Collections.Generic.Dictionary<CaptureAreaComponent, int>();

	/// <summary>
	/// An absolute Time.realtimeSinceStartup value, not a duration; StartMatchCoroutine replaces
	/// the default.
	/// </summary>
	public float endTime = 5f;

    /// <summary>
    /// True only from one second after setup until the pre-battle wait ends.
    /// </summary>
    [SyncVar]
    public bool matchStarting;

    [SyncVar]
    public int playerAmount;

    /// <summary>
    /// Fills the match up to two sides: one player gives 1 bot, two players give 0.
    /// </summary>
    [SyncVar]
    public int botAmount;

    [SyncVar]
    public bool matchStarted;

    /// <summary>
    /// Once true, Update, BaseManPowerGain and BotPlayerThink all stop at their next check.
    /// </summary>
    [SyncVar]
    public bool resultSequence;

    public static System.Action<string,string> onNamesChanged;

    public static System.Action<int,int> onRanksChanged;

    public static System.Action onSupplyGainDoubled;

    /// <summary>
    /// Null for PvP and tutorial matches; Start sets it only for campaign matches.
    /// </summary>
    public static CampaignBattleData m_CampaignBattleData = null;

    /// <summary>
    /// Reused yield between bot thinks; BotPlayerThink replaces it with the bot's ThinkInterval.
    /// </summary>
    WaitForSeconds m_ThinkWait = new WaitForSeconds(2f);
    /// <summary>
    /// Whole seconds left, floored, kept at 120 during the tutorial.
    /// </summary>
    [SyncVar]
    [HideInInspector]
    public int totalTimeLeft;

    /// <summary>
    /// Starting scores, overwritten by InitPoints before each match.
    /// </summary>
    public int m_InitialTeam0Points = 100;
    
    public int m_InitialTeam1Points = 100;

    [SyncVar]
    public int team0score = 100;
    [SyncVar]
    public int team1score = 100;

    /// <summary>
    /// Raises that team's supply cap: AddManPower clamps to BASE_SUPPLY_CAP plus this value.
    /// </summary>
    [SyncVar]
    public int team0scorecapincrease = 0;
    [SyncVar]
    public int team1scorecapincrease = 0;

    /// <summary>
    /// Spendable supply, kept between 0 and the team's cap and spent on deploy cost in
    /// CmdSpawnBotAt.
    /// </summary>
    [SyncVar]
    public float team0manpower = 5f;
    [SyncVar]
    public float team1manpower = 5f;

    /// <summary>
    /// Once true, positive AddManPower amounts count twice; Update sets it once near the end of the
    /// clock and always during the tutorial.
    /// </summary>
    public bool _supplyDoubled;

    /// <summary>
    /// Indexed by team + 1, so team -1 maps to white; GetTeamColor may swap the two team entries.
    /// </summary>
    public static Color[] TeamColors = new Color[]{Color.white, new Color(15.0f/255.0f,114.0f/255.0f,252.0f/255.0f), new Color(1f,24f/255.0f,24f/255.0f), Color.green}; // white, blue, red, green

    /// <summary>
    /// The bot's next unit, written by reference in BotAI.NextUnitToSpawn.
    /// </summary>
    CharacterManager.CharacterTypes m_SpawnType;
    int m_SpawnRank;
    int m_SpawnLevel;

    /// <summary>
    /// Start of play, used only to measure battle length for analytics.
    /// </summary>
    float _startTime = 0f;

    /// <summary>
    /// Upper bound on the pre-battle wait, set 15 seconds after the animation RPC.
    /// </summary>
    float preBattleAnimEndTime = 0f;

    /// <summary>
    /// With a hook, clients call Name0Changed instead of assigning the new value, so the hook
    /// stores it itself.
    /// </summary>
    [SyncVar(hook = "Name0Changed")]
    public string team0name = "Player 0";
    [SyncVar(hook = "Name1Changed")]
    public string team1name = "Player 1";

    /// <summary>
    /// Static defaults that InitPoints copies into the synced names and XP at every match start.
    /// </summary>
    public static string initname0 = "Player 0";
    public static string initname1 = "Player 1";

    [SyncVar(hook = "XP0Changed")]
    public int team0xp = 0;
    [SyncVar(hook = "XP1Changed")]
    public int team1xp = 0;

    public static int initxp0 = 0;
    public static int initxp1 = 0;

    public static MatchManager instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Also clears any campaign data left over from an earlier scene, so Start decides it afresh.
    /// </summary>
    void Awake()
    {
        if (_instance)
        {
            Object.Destroy(gameObject);
            return;
        }
        _instance = this;
        m_CampaignBattleData = null;
    }

    /// <summary>
    /// Only the registered instance clears the static state and drops the death handler added in
    /// StartMatchCoroutine.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
            m_CampaignBattleData = null;
			InterfaceInstances.onDeath -= OnDeath;
        }
    }

    /// <summary>
    /// Campaign data is used only when the category is CampaignMatch and an item is selected; BotAI
    /// is configured early in that case.
    /// </summary>
    void Start()
    {
        MatchCategory cat = NGNetworkManager.instance._matchCategory;
        m_CampaignBattleData = cat == MatchCategory.CampaignMatch && CampaignItem.m_SelectedItem != null
                                ? CampaignItem.m_SelectedItem.m_Data : null;

        if (m_CampaignBattleData != null)
        {
            BotAI.Configure();
        }
    }

    /// <summary>
    /// Server-only countdown; the NetworkServer.active check also guards against running on a pure
    /// client. Example: endTime 1000 and clock 880.4 give 119.6, floored to 119.
    /// </summary>
    [ServerCallback]
    public void Update()
    {
		if (!NetworkServer.active)
			return;

		if (!matchStarted || instance.resultSequence)
			return;

		bool tutorialActive = TutorialManager.Instance.IsInTutorial ();

		// Marking supply as doubled here also keeps the doubling RPC below from ever firing in the
		// tutorial.
		if (tutorialActive) {
			totalTimeLeft = 120;
			_supplyDoubled = true;
			return;
		}

		totalTimeLeft = Mathf.FloorToInt(endTime - Time.realtimeSinceStartup);

		// Fires once per match, since _supplyDoubled stays true until StartMatchCoroutine resets
		// it.
		if (totalTimeLeft <= GameConfig.SUPPLY_GAIN_INCREASE_TIME && !_supplyDoubled)
		{
			_supplyDoubled = true;
            RpcBattleSupplyGainDoubledAnim();
		}

		if (totalTimeLeft <= 0)
		{
            // Clamped so clients never show a negative clock.
            totalTimeLeft = 0;
			RpcTimeRanOut();
		}

    }

    public override void OnStartServer()
    {
        base.OnStartServer();
    }

    internal void InitPlayer(LobbyPlayer lobby, Squad squad)
    {
        CmdSetTeamName(lobby.playerIndex, lobby.playerName);
    }

    /// <summary>
    /// Clearing matchStarted keeps Update and the loops idle until setup finishes.
    /// </summary>
    [Server]
    public void StartMatch()
    {
        matchStarted = false;
        StartCoroutine(StartMatchCoroutine());

    }

    internal void StopPrebattleAnim()
    {
        _currentState = BattleState.EndPrebattleAnim;
    }

    IEnumerator StartMatchCoroutine()
    {
        // Waits one frame before spawning capture areas and resetting points.
        yield return null;

        CmdSpawnCapturePoints();
        InitPoints();

        // Subscribed here and removed in OnDestroy.
        InterfaceInstances.onDeath += OnDeath;

        playerAmount = Squad.allInstances.Count;
        botAmount = Mathf.Max(0, 2 - playerAmount);
        if (botAmount > 0)
        {
            team1name = BotAI.BotName();
            team1xp = BotAI.BotXP();
        }

        resultSequence = false;
        _supplyDoubled = false;

        // send startmatch event to all clients, they will handle the pre-battle animation
        yield return new WaitForSeconds(1f);

        matchStarting = true;

        // The wait below ends when StopPrebattleAnim is called or after 15 seconds, whichever
        // comes first.
        _currentState = BattleState.StartPrebattleAnim;
        preBattleAnimEndTime = Time.realtimeSinceStartup + 15f;
        RpcPrebattleAnim();

        while (_currentState == BattleState.StartPrebattleAnim && Time.realtimeSinceStartup < preBattleAnimEndTime)
            yield return null;

        // get the battle duration
        float battleLength = GameConfig.RANKED_BATTLE_DURATION;
        if (m_CampaignBattleData != null)
        {
            battleLength = m_CampaignBattleData.BattleDuration;
        }

        // assign the end time
        endTime = Time.realtimeSinceStartup + battleLength;
        _startTime = Time.realtimeSinceStartup;

        matchStarting = false;
        matchStarted = true;

        AnalyticsEventSender.SendBattleStartEvent(m_CampaignBattleData == null, NGNetworkManager.instance.CurrentMatchID.ToString(), playerAmount, botAmount, NGNetworkManager.instance.IsHosting ? "HOST" : "GUEST");

        AnalyticsEventSender.SendMatchmakingEvent(NGNetworkManager.instance.IsHosting ? "HOST" : "GUEST");


        // The bot runs only when at most one human squad exists and no tutorial is active.
        if (playerAmount <= 1 && !TutorialManager.Instance.IsInTutorial())
		{
			// lets start up the bot.
			StartCoroutine(BotPlayerThink());
        }
        StartCoroutine(BaseManPowerGain());
    }

    [ServerCallback]
    IEnumerator BaseManPowerGain()
    {
        while (matchStarted && !MatchManager.instance.resultSequence)
        {
            bool tutorialActive = TutorialManager.Instance.IsInTutorial();

            if (tutorialActive)
            {
                if (TutorialManager.Instance.generateResources)
                {
                    AddManPower(0, GameConfig.BASE_SUPPLY_REGEN / 2.0f);
                    AddManPower(1, GameConfig.BASE_SUPPLY_REGEN / 2.0f);
                }
            }
            else
            {
                AddManPower(0, GameConfig.BASE_SUPPLY_REGEN);
                AddManPower(1, GameConfig.BASE_SUPPLY_REGEN);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Only the death of a Building_HQ ends the match; the cast yields null for every other unit.
    /// </summary>
    void OnDeath(IHealth unit)
    {
        Building_HQ hq = unit as Building_HQ;
        if (!hq)
        {
            return;
        }

        RpcHQDestroyed();
    }

    [Command]
    public void CmdSpawnCapturePoints()
    {
        if (!NetworkServer.active)
            return;


        Transform[] objs = FindObjectsOfType<Transform>();
        foreach (Transform marker in objs)
        {
            if (marker.name.Contains("SupplyDepot")
                || marker.name.Contains("SupplyPoint")
                || marker.name.Contains("VictoryPoint"))
            {
                GameObject clone = Instantiate(Resources.Load("Characters/CapturePointArea")) as GameObject;
                CaptureAreaComponent comp = clone.GetComponent<CaptureAreaComponent>();

                if (marker.transform.parent.name == "Depots")
                {
                    comp.CurrentType = CaptureAreaComponent.PointType.Energy;
                }
                else if (marker.transform.parent.name == "Points")
                {
                    comp.CurrentType = CaptureAreaComponent.PointType.Supply;
                }
				
				if (marker.name == "VictoryPoint")
				{
					comp.CurrentType = CaptureAreaComponent.PointType.Flag;
				}

                Transform captureAreaTransform = clone.transform;
                captureAreaTransform.position = marker.position;
                // The marker name is appended so each spawned area can be told apart.
                captureAreaTransform.name = captureAreaTransform.name + " " + marker.name;

                NetworkServer.Spawn(clone);
            }
        }
    }

    /// <summary>
    /// Maps team -1 to white and any out-of-range team to white. When the local player is on team 1
    /// the two teams swap, so the local side always shows blue: with local team 1, team 1 gives
    /// index 2, which is flipped to 1 (blue), and team 0 goes to 2 (red).
    /// </summary>
    public static Color GetTeamColor(int team)
    {
        int i = team + 1;

        if (i < 0 || i >= TeamColors.Length)
            return Color.white;

        if (i > 0 && Squad.playerInstance != null)
        {
            if (Squad.playerInstance.team == 1)
            {
                // flip it
                i = team == 0 ? 2 : 1;
            }
        }
        
        return TeamColors[i];
    }

    [ClientRpc(channel = 3)]
    public void RpcBaseCaptured()
    {
        resultSequence = true;
        StartCoroutine(BackDelegateDelay());
    }

    [ClientRpc(channel = 3)]
    public void RpcPrebattleAnim()
    {
        if(!TutorialManager.Instance.IsInTutorial())
            onStartPrebattleAnim(team0name, team1name);
    }

    [ClientRpc(channel = 3)]
    public void RpcBattleSupplyGainDoubledAnim()
    {
        if(!TutorialManager.Instance.IsInTutorial())
            onSupplyGainDoubled();
    }
    /**
     * EFFECTS
     * 
     */
    public void PointCaptured(CaptureAreaComponent point, int team)
    {
        if (point.CurrentType == CaptureAreaComponent.PointType.Energy)
        {
            if (capturedEnergyPoints.ContainsKey(point))
                capturedEnergyPoints[point] = team;
            else
                capturedEnergyPoints.Add(point, team);
        }
    }

    public int GetEnergyPointOwner(CaptureAreaComponent point)
    {
        int ret;
        if (capturedEnergyPoints.TryGetValue(point, out ret))
        {
            return ret;
        }

        return -1;
    }

    /// <summary>
    /// Averages m_totalCaptureAmount over Flag areas only, skipping destroyed entries. Example:
    /// flags at 30 and 50 give 40, and no flags gives 0.
    /// </summary>
    private float totalCaptureAmount
    {
        get
        {
            float total = 0f;
            int count = 0;
            for (int i = 0; i < CaptureAreaComponent.allInstances.Count; i++)
            {
                CaptureAreaComponent point = CaptureAreaComponent.allInstances[i];
                if (point == null)
                    continue;

                if (point.CurrentType != CaptureAreaComponent.PointType.Flag)
                    continue;

                total += point.m_totalCaptureAmount;
                count++;
            }

            if (count > 0)
                total /= count;

            return total;
        }
    }

    /// <summary>
    /// Hooks store the value themselves and then send both names, so listeners always get the full
    /// pair.
    /// </summary>
    void Name0Changed(string str)
    {
        team0name = str;
        if (onNamesChanged != null)
        {
            onNamesChanged(team0name, team1name);
        }
    }

    void Name1Changed(string str)
    {
        team1name = str;
        if (onNamesChanged != null)
        {
            onNamesChanged(team0name, team1name);
        }
    }

    /// <summary>
    /// Converts both teams' XP to ranks on every change.
    /// </summary>
    void XP0Changed(int xp)
    {
        team0xp = xp;
        if (onRanksChanged != null)
        {
            onRanksChanged(ProfileManager.GetRankForXP(team0xp), ProfileManager.GetRankForXP(team1xp));
        }
    }

    void XP1Changed(int xp)
    {
        team1xp = xp;
        if (onRanksChanged != null)
        {
            onRanksChanged(ProfileManager.GetRankForXP(team0xp), ProfileManager.GetRankForXP(team1xp));
        }
    }

    /// <summary>
    /// Any team other than 0 maps to team 1; the same rule holds in the setters and getters below.
    /// </summary>
    internal string GetTeamName(int team)
    {
        return team == 0 ? team0name : team1name;
    }

    [Command]
    internal void CmdSetTeamName(int team, string name)
    {
        // An empty name is ignored, so the previous name stays.
        if (name == string.Empty)
            return;

        if (team == 0)
        {
            team0name = name;
        }
        else
        {
            team1name = name;
        }
    }

    [Command]
    internal void CmdSetTeamXP(int team, int xp)
    {
        // Zero or negative XP is ignored.
        if (xp <= 0)
            return;

        if (team == 0)
        {
            team0xp = xp;
        }
        else
        {
            team1xp = xp;
        }
    }

    internal int GetTeamPoints(int team)
    {
        return (team == 0) ? team0score : team1score;
    }

    /// <summary>
    /// Negative amounts lower the score, which is floored at 0. Example: score 3 with amount -5
    /// gives -2, floored to 0, which ends the match through RpcBaseCaptured. In the tutorial the
    /// score changes only when losePoints is on and never ends the match.
    /// </summary>
    internal void AddTeamPoints(int team, int amount)
	{
        bool tutorialActive = TutorialManager.Instance.IsInTutorial();

		if (team == 0)
		{
			if (tutorialActive)
			{
				if(TutorialManager.Instance.losePoints)
				{
					team0score += amount;
					team0score = Mathf.Max(0, team0score);
				}
			}
			else
			{
				team0score += amount;
				team0score = Mathf.Max(0, team0score);
			}
			
			if (team0score <= 0 && !tutorialActive)
			{
				RpcBaseCaptured();
			}
		}
		else
		{
			if (tutorialActive)
			{
				if(TutorialManager.Instance.losePoints)
				{
					team1score += amount;
					team1score = Mathf.Max(0, team1score);
				}
			}
			else
			{
				team1score += amount;
				team1score = Mathf.Max(0, team1score);
			}

            if (team1score <= 0 && !tutorialActive)
			{
				RpcBaseCaptured();
			}
		}
	}

	/// <summary>
	/// After taking points from a team, it gives that same team CAPTURE_POINT_GENERATION supply,
	/// doubled once _supplyDoubled is set.
	/// </summary>
	internal void RemoveTeamPoints(int team, int amount)
	{
		AddTeamPoints(team, -amount);

        // removing points
        AddManPower(team, GameConfig.CAPTURE_POINT_GENERATION);
	}

	internal float GetManPower(int team)
	{
		return (team == 0) ? team0manpower : team1manpower;
	}

	/// <summary>
	/// Negative amounts apply as-is, and positive ones are doubled once _supplyDoubled is set. The
	/// result is clamped to 0 and to BASE_SUPPLY_CAP plus the team's cap increase. Example: 5 plus
	/// 3 doubled gives 11, unless the cap is lower.
	/// </summary>
	internal void AddManPower(int team, float amount)
	{
		if (team == 0)
		{
			team0manpower += amount < 0 ? amount : _supplyDoubled ? amount * 2.0f : amount;
			team0manpower = Mathf.Clamp(team0manpower, 0, GameConfig.BASE_SUPPLY_CAP + team0scorecapincrease);
			team0manpower = Mathf.Max(0, team0manpower);
		}
		else
		{
			team1manpower += amount < 0 ? amount : _supplyDoubled ? amount * 2.0f : amount;
			team1manpower = Mathf.Clamp(team1manpower, 0, GameConfig.BASE_SUPPLY_CAP + team1scorecapincrease);
			team1manpower = Mathf.Max(0, team1manpower);
		}
	}
	/// <summary>
	/// Same clamping as AddManPower, but never doubled.
	/// </summary>
	internal void AddManPowerAbsolute(int team, float amount)
	{
		if (team == 0)
		{
			team0manpower += amount;
			team0manpower = Mathf.Clamp(team0manpower, 0, GameConfig.BASE_SUPPLY_CAP + team0scorecapincrease);
			team0manpower = Mathf.Max(0, team0manpower);
		}
		else
		{
			team1manpower += amount;
			team1manpower = Mathf.Clamp(team1manpower, 0, GameConfig.BASE_SUPPLY_CAP + team1scorecapincrease);
			team1manpower = Mathf.Max(0, team1manpower);
		}
	}

    /// <summary>
    /// The negated amount takes AddManPower's negative path, so spending is never doubled.
    /// </summary>
    internal void RemoveManPower(int team, int amount)
    {
        AddManPower(team, -amount);
    }

	/// <summary>
	/// Decides by the local player's team and sets the opposing score to 0 directly, without going
	/// through AddTeamPoints or any end RPC.
	/// </summary>
	internal void WinMatch()
	{
		if (Squad.playerInstance.team == 0)
		{
			team1score = 0;
		}
		else
		{
			team0score = 0;
		}
	}

	internal void LoseMatch()
	{
		if (Squad.playerInstance.team == 0)
		{
			team0score = 0;
		}
		else
		{
			team1score = 0;
		}
	}

	/// <summary>
	/// In DestroyHQ matches, the HQ with more health wins and a health tie goes to team 1. If
	/// either HQ is missing, more supply wins and a tie goes to team 0. Otherwise the higher score
	/// wins, and equal scores fall back to supply, with ties to team 0.
	/// </summary>
	internal int GetWinningTeam()
	{
		if (NGNetworkManager.instance._matchType == MatchType.DestroyHQ)
		{
			int winningTeam = (team0manpower >= team1manpower) ? 0 : 1;
			if (Building_HQ.team0 && Building_HQ.team1)
			{
				winningTeam = (Building_HQ.team0.health > Building_HQ.team1.health) ? 0 : 1;
			}
			return winningTeam;
		}
		if (team0score > team1score)
		{
			return 0;
		}
		if (team0score < team1score)
		{
				return 1;
		}
		
		// Team 0/1 score is the same
                
        return (team0manpower >= team1manpower) ? 0 : 1;
	}

	/// <summary>
	/// Tutorial matches go back to the main menu with no rewards.
	/// </summary>
	internal void CalculateScores()
	{
        if (NGNetworkManager.instance._matchCategory == MatchCategory.Tutorial)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            return;
        }

        int winningTeam = GetWinningTeam();
        int win = (int)GameConfig.GetConfigValue("XP_FOR_WIN_DEFAULT", 25f);
        int loss = (int)GameConfig.GetConfigValue("XP_FOR_LOSS_DEFAULT", 5f);

        float playerMedals = ProfileManager.m_PlayerMedals;
        // The opponent is always rated 10 medals above the player, so mmrDif is always 10 and the
        // swap below always happens. Traced: winCost is about 28.66 and loseCost about 20.07, so
        // after the swap a win gives +20 medals and a loss gives -29.
        float botMedals = playerMedals + 10;

        float mmrDif = Mathf.Abs(playerMedals - botMedals);

        float winCost = -0.63599f + 60.07066f / (1f + 0.991798f * Mathf.Exp(0.00576f * mmrDif)); // mmr if win the battle
        float loseCost = 39.0907f - 39.0619f / (1f + 0.993f * Mathf.Exp(0.00595f * mmrDif));

        if (playerMedals < botMedals)
        {
            float tmp = winCost;
            winCost = loseCost;
            loseCost = tmp;
        }

        int gold = 0;
        int goldKey = 0;
        int silverKey = 0;

        bool playerWon = winningTeam == Squad.playerInstance.team;
        // Campaign battles grant no medals and take XP, gold and keys from the battle data.
        // Progress moves forward only on a win past the stored index.
        if (m_CampaignBattleData != null)
        {
            winCost = 0;
            loseCost = 0;

            win = m_CampaignBattleData.WinXP;
            loss = m_CampaignBattleData.LossXP;

            gold = m_CampaignBattleData.WinGold;
            goldKey = m_CampaignBattleData.WinGoldenKeys;
            silverKey = m_CampaignBattleData.WinSilverKeys;

            if (playerWon && ProfileManager.m_CampaignProgress < m_CampaignBattleData.BattleIndex)
            {
                ProfileManager.m_CampaignProgress = m_CampaignBattleData.BattleIndex;
            }
        }
        else
        {
            goldKey = (int)GameConfig.GetConfigValue("GOLDEN_KEYS_FOR_PVP_WIN", 0);
            silverKey = (int)GameConfig.GetConfigValue("SILVER_KEYS_FOR_PVP_WIN", 0);
        }

        // Gold and keys are paid only on a win, while XP and medals apply either way. Medals are
        // floored at 0 below.
        ProfileManager.m_LastResultGold = playerWon ? gold : 0;
        ProfileManager.m_LastResultSilverKeys = playerWon ? silverKey : 0;
        ProfileManager.m_LastResultGoldenKeys = playerWon ? goldKey : 0;
        ProfileManager.m_LastResultMedals = Mathf.RoundToInt(playerWon ? winCost : -loseCost);
        ProfileManager.m_LastResultXP = playerWon ? win : loss;
        ProfileManager.m_LastResultWin = playerWon;

        ProfileManager.m_PlayerMedals = Mathf.Max(0, ProfileManager.m_PlayerMedals + ProfileManager.m_LastResultMedals);

        ProfileManager.m_PlayerXP += ProfileManager.m_LastResultXP;
        // apply xp, see if we've ranked up..
        ProfileManager.m_PlayerRank = ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP);

        ProfileManager.m_PlayerGold += ProfileManager.m_LastResultGold;
        ProfileManager.m_PlayerGoldenKeys += ProfileManager.m_LastResultGoldenKeys;
        ProfileManager.m_PlayerSilverKeys += ProfileManager.m_LastResultSilverKeys;

        // send analytics
        IAPProductCurrency goldCurrency = new IAPProductCurrency("GOLD", "Gold", ProfileManager.m_LastResultGold);
        IAPProductCurrency goldenKeyCurrency = new IAPProductCurrency("KEY", "Gold key", ProfileManager.m_LastResultGoldenKeys);

        AnalyticsEventSender.SendIAPEvent(NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch ? "Campaign reward" : "Match reward",
            "TRADE", string.Empty, string.Empty, goldCurrency, goldenKeyCurrency, new IAPProductCurrency("KEY", "Silver key", ProfileManager.m_LastResultSilverKeys));

        ProfileManager.Instance.SavePlayer();

        // Measured in milliseconds for the analytics event.
        float battleDuration = (Time.realtimeSinceStartup - _startTime) * 1000f;

        // analytics
        string matchId = NGNetworkManager.instance.CurrentMatchID.ToString();
        bool isCampaignBattle = false;
        string campaignId = string.Empty;
        if (m_CampaignBattleData != null)
        {
            // True only the first time this battle index is reported, because the key is written
            // after the event. Example: index 7 gives "Campaign_000007".
            isCampaignBattle = PlayerPrefs.HasKey("Campaign" + m_CampaignBattleData.BattleIndex) == false;
            campaignId = "Campaign_" + m_CampaignBattleData.BattleIndex.ToString("000000");

        }

		AnalyticsEventSender.SendBattleEndEvent(m_CampaignBattleData == null, matchId, playerAmount, botAmount, playerWon ? "WIN" : "LOSS", (int)battleDuration, NGNetworkManager.instance.IsHosting ? "HOST" : "GUEST", isCampaignBattle, campaignId);

        // only send event for the first time
        if (isCampaignBattle)
        {
            PlayerPrefs.SetInt("Campaign" + m_CampaignBattleData.BattleIndex, 1);
        }

        // Clears the static area registry and bot data so the next match starts empty.
        CaptureAreaComponent.allInstances.Clear();
        BotAI.InvalidateData();

        resultSequence = false;

        GUIManager.instance.ChangeTo(playerWon ? GUIManager.Panel.VictoryScreen : GUIManager.Panel.DefeatScreen);
    }

    /// <summary>
    /// Does the same cleanup as CalculateScores but grants no rewards and changes no panel.
    /// </summary>
    internal void ClearInvalidMatch()
    {
        resultSequence = false;

        CaptureAreaComponent.allInstances.Clear();
        BotAI.InvalidateData();
    }

    [ClientRpc(channel = 3)]
    public void RpcTimeRanOut()
    {
        resultSequence = true;
        StartCoroutine(BackDelegateDelay());
    }

    /// <summary>
    /// Waits one second, calls backDelegate if set, then clears matchStarted, which together with
    /// resultSequence stops the server loops.
    /// </summary>
    IEnumerator BackDelegateDelay()
    {
        yield return new WaitForSeconds(1f);

        if (NGNetworkManager.instance.backDelegate != null)
        {
            NGNetworkManager.instance.backDelegate();
        }
            
        matchStarted = false;

    }

    [ClientRpc(channel = 3)]
    public void RpcHQDestroyed()
    {
        resultSequence = true;
        StartCoroutine(BackDelegateDelay());
    }

    /**
     * BOTS
     */
    IEnumerator BotPlayerThink()
	{
		if (!isServer)
		{
			yield break;
		}

        BotAI.Configure();
        BotData botData = BotAI.GetData();
        m_ThinkWait = new WaitForSeconds(botData.ThinkInterval);

        yield return new WaitForSeconds(Random.Range(botData.BattleStartDelayMin, botData.BattleStartDelayMax));

		BotAI.NextUnitToSpawn(ref m_SpawnType, ref m_SpawnRank, ref m_SpawnLevel);
		
		while (matchStarted && !MatchManager.instance.resultSequence)
		{
            float botManPower = MatchManager.instance.GetManPower(1);

			// each "think" ai checks the state of the match, and decides what to spawn next, and where.

			CharacterStat stats = CharacterManager.GetCharacterStats(m_SpawnType, m_SpawnRank, m_SpawnLevel);

			if (stats != null)
			{
                if (botManPower >= stats.Deploycost)
				{
                    // determine where to spawn the bots
                    Vector3 spawnPos = BotAI.GetSpawnPosition();
                    Vector3 targetPos = BotAI.BotFindTargetPosition(spawnPos);

                    if (m_SpawnType == CharacterManager.CharacterTypes.PARATROOPER)
                    {
                        // Paratroopers start 260 units straight above their target.
                        spawnPos = targetPos + Vector3.up * 260f;
                    }

					MatchManager.instance.SpawnBotAt(1, m_SpawnType, m_SpawnRank, m_SpawnLevel, spawnPos, targetPos);

                    // The next unit is picked only after a successful spawn, so a costly unit is
                    // retried until it can be paid for.
                    BotAI.NextUnitToSpawn(ref m_SpawnType, ref m_SpawnRank, ref m_SpawnLevel);

                    // spawn cost might not be available yet, so a delay is mandatory
                    float wait = Mathf.Max(Random.Range(botData.SpawnCooldownMin, botData.SpawnCooldownMax), stats.DeployDelay);

                    yield return new WaitForSeconds(wait);
				}
            }
            yield return m_ThinkWait;
        }
	}

    public void SpawnBotAt(int playerIndex, CharacterManager.CharacterTypes characterType, int rank, int level, Vector3 position, Vector3 waypoint)
	{
		CmdSpawnBotAt(playerIndex, characterType, rank, level, position, waypoint);
	}

    [Command]
    public void CmdSpawnBotAt(int playerIndex, CharacterManager.CharacterTypes characterType, int rank, int level, Vector3 position, Vector3 waypoint)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        bool isBot = playerIndex > 0;

        if (playerIndex >= 0)
        {
            CharacterStat stats = CharacterManager.GetCharacterStats(characterType, rank, level);
            if (stats == null)
                return;

            int cost = stats.Deploycost;
            if (GetManPower(playerIndex) < cost && !TutorialManager.Instance.IsInTutorial())
                return;

            RemoveManPower(playerIndex, cost);
        }

        Quaternion rot = position.x > 0
            ? Quaternion.Euler(0f, 90, 0f)
            : Quaternion.Euler(0f, -90, 0f);

        GameObject squadObject = (GameObject)Instantiate(NGNetworkManager.instance.playerPrefab, position, rot);
        squadObject.name = "BotSquad_" + characterType;

        if (isBot)
        {
            squadObject.AddComponent<BotAI>();

            NetworkIdentity ni = squadObject.GetComponent<NetworkIdentity>();
            // Bots are driven by the server, so the client does not steer this object.
            ni.localPlayerAuthority = false;
        }

        Squad squad = squadObject.GetComponent<Squad>();
        squad.playerIndex = playerIndex;
        squad.isBot = isBot;

        squad.Type = characterType;
        squad.Rank = rank;
        squad.Level = level;

        if (isBot)
        {
            NetworkServer.Spawn(squadObject);
        }
        else
        {
            // set owner here
            NetworkServer.SpawnWithClientAuthority(squadObject, connectionToClient);
        }

        // Team and index are set only after the squad is spawned on the network.
        squad.CmdTeamChange(playerIndex);
		squad.CmdIndexChange(playerIndex);
        
        if (!isBot)
        {
            squad.SetSelected(true);
        }
        SquadMovement sm = squadObject.GetComponent<SquadMovement>();
        // The waypoint is applied only when the prefab has a SquadMovement.
        if(sm)
            sm.wantedSquadPosition = waypoint;
    }

    private Transform GetStartPosition()
    {
        return transform;
    }

    /// <summary>
    /// Campaign battles take starting scores from the battle data; other matches use 100 each. The
    /// tutorial overrides both with 80 points and 1 supply. Names and XP are reset from the static
    /// defaults every time.
    /// </summary>
    internal void InitPoints()
    {
        if (m_CampaignBattleData != null)
        {
            m_InitialTeam0Points = m_CampaignBattleData.PlayerPoints;
            m_InitialTeam1Points = m_CampaignBattleData.EnemyPoints;
        }
        else
        {
            m_InitialTeam0Points = m_InitialTeam1Points = 100;
        }

        if (TutorialManager.Instance.IsInTutorial())
        {
            team0manpower = 1.0f;
            team1manpower = 1.0f;

            team0score = 80;
            team1score = 80;
        }
        else
        {
            team0manpower = GameConfig.PVP_START_SUPPLY;
            team1manpower = GameConfig.PVP_START_SUPPLY;

            team0score = m_InitialTeam0Points;
            team1score = m_InitialTeam1Points;
        }

        team0name = initname0;
        team1name = initname1;

        team0xp = initxp0;
        team1xp = initxp1;
    }
}
