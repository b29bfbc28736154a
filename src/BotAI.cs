/*
 * Drives a computer-controlled squad on the authority side by repeatedly choosing a capture area
 * and setting the squad's wanted position, and also supplies static helpers for the bot's config,
 * name, XP, spawn point and next unit to spawn. Configure loads one static BotData shared by all
 * instances, and it clears the shared list of spawned unit types. StartThinking configures first
 * and then restarts the Think coroutine, which waits one think interval per pass. Each pass checks
 * IsBotIdle, then calls BotFindTargetPosition, which calls BotFindNearestPointToCapture.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using CharacterModule;
using PlayerUnitsModule;

/// <summary>
/// A simple BOT AI
/// </summary>
public class BotAI : NGNetworkBehaviour
{
	/// <summary>
	/// May be set in the inspector; OnStartClient and OnStartServer only look up the component when
	/// it is still null.
	/// </summary>
	[SerializeField]
	private Squad squad;
	private SquadMovement squadMovement;
	private CharacterController controller;

	/// <summary>
	/// Shared by every bot instance. It is null until Configure runs or after InvalidateData.
	/// </summary>
	private static BotData data = null;

	/// <summary>
	/// Distinct unit types spawned since the last Configure, used by NextUnitToSpawn to cap variety
	/// at four types.
	/// </summary>
	internal static List<CharacterManager.CharacterTypes> spawnedTypes = new List<CharacterManager.CharacterTypes>();

	/// <summary>
	/// Reused between passes; StartThinking replaces it with the configured ThinkInterval.
	/// </summary>
	private WaitForSeconds m_ThinkWait = new WaitForSeconds(2.0f);

	private static List<string> m_BotNames = new List<string>
	{
		"000000yjz","企鹅丶喂喂","二赤、","2zZ","Kiadià","crank777andrey","AAaaa","66664555","多大地方东方红","王哥123",
		"long jio","zrc","652o082","zp8959720","VENUM","骨灰级家公共54","PATRYK","mambo","Graybrool","GM",
		"บินนะ","人馬星座","hdhhdnddn","CHAOyi","等不及自己","骨刺","也一样","1576164917","都会熟睡","。VGV刚刚GV",
		"лчовооыоуо","jdjhjz","乍一看","stete","晨风客","Jokerxxx","云游者.","Didoklisura","ZonBie","大酒店几点能",
		"SKTUJ","卡尔，西格玛","小星星520","笑意","K.o.B丨雪花","传奇旭哥","～(￣▽￣～)~","风云海盗","YZL","ghvgg f",
		"i二八","go go go。","青山远","dhhejwk","15454545454545","86868666888","宫殿大人","iijjj","ahbgdgdggsu","hdydhxhcgfyfuw",
		"战神兵团","符合VC回家","fgsvjmgkgj1jtp","ан","。。啊啊","jdjdjhxbenjxki","买的姐姐诶","hshdhdhhx","hfvdua","东方闪电。",
		"BANK,bsxcd","56tryrt","hxhjwjchdkc","战争之王丶","天羽ω","花灬佛","mak mak","pig_1","╭(°A°`)╮大写","不可一世的哥",
		"gwzhun","4646448","殇龙","CE3739","『星辰变』","Ytffffffff","流氓村","T9_Winston","nimabia","叶少丶",
		"skxjdkxsozkc","孤狼鬼刹","รานี่","แฟร์","并不好东西","Pirex","嘛马","尔泰","данил_2","aidos",
		"54255","benz123","汤姆猫一二一","river stone","nsj","？？？168455","给你了一个女孩","Sebastiann","dghf9","帝王‖龙游天下",
		"听你","+1+1+2+2","sudbdn","MIGHTYWARRIOR","意思是说","hengrry","苣","AvToR","Daniel_7_1","132584",
		"天星幻","fty","Alisson","baby^","atorain","带上我儿童","Dylanm","283779","大杀","海上明月",
		"Андрей_11","白桦","DROOK","幽悼子","vlad228","Rei_3","dggrfg","谢谢谢谢弟弟","DIDA","kostay",
		"99一生一世","丿传说","CZB","l i l i","msknnzj","mapia","一帅到底","258556","manu_1","☞达达",
		"rddddc","神宁国","veci","飛少","yez","Edward_00","elizabeth79","eddie11","Edwin","emma_2000",
		"elanor_x","Evelyn61","melvin123","MichaelXX","margaret02","MarjorieGoT","Mike_69","marlenee_","harryz","HarveyXO",
		"howard_","Hailey_zxy","hardy","Hanna69","hans_hans","Harriet_01"
	};

	/// <summary>
	/// Loads the data on first use, so callers never see null unless Configure itself leaves it
	/// null.
	/// </summary>
	internal static BotData GetData()
	{
		if (data == null)
		{
			Configure();
		}

		return data;
	}

	internal static void InvalidateData()
	{
		data = null;
	}

	public override void OnStartAuthority()
	{
		base.OnStartAuthority();

		StartThinking();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		if (squad == null)
		{
			squad = GetComponent<Squad>();
		}

		if (squadMovement == null)
		{
			squadMovement = GetComponent<SquadMovement>();
		}

		if (controller == null)
		{
			controller = GetComponent<CharacterController>();
		}
	}
	
	public override void OnStartServer()
	{
		base.OnStartServer();

		if (squad == null)
		{
			squad = GetComponent<Squad>();
		}

		if (squadMovement == null)
		{
			squadMovement = GetComponent<SquadMovement>();
		}

		if (controller == null)
		{
			controller = GetComponent<CharacterController>();
		}
	}

	internal void StartThinking()
	{
		Configure();

		if (data != null)
		{
			// Built once here so Think does not allocate a new wait object on every pass.
			m_ThinkWait = new WaitForSeconds(data.ThinkInterval);
		}

		// Stopping by name before starting ensures a repeated call leaves a single Think loop
		// running.
		StopCoroutine("Think");
		StartCoroutine("Think");
	}

	internal static void Configure()
	{
		spawnedTypes.Clear();

		// A random name goes on the default data. When the campaign data replaces it below, that
		// data's own name is used instead.
		data = ConfigData.GetBotConfig().GetDefaultBotData();

		data.BotName = m_BotNames[UnityEngine.Random.Range(0, m_BotNames.Count)];

		// Override with config from campaign
		if (MatchManager.m_CampaignBattleData != null)
		{
			BotData botData = ConfigData.GetBotConfig().GetBotData(MatchManager.m_CampaignBattleData.EnemyBot);
			// Campaign data with an empty BotId counts as absent, so the defaults stay.
			if (!string.IsNullOrEmpty(botData.BotId))
			{
				data = botData;
			}
		}
	}

	internal static Vector3 GetSpawnPosition()
	{
		// x is fixed at 50 and z falls in [-30, 30], because Random.value - 0.5 lies in [-0.5,
		// 0.5].
		return new Vector3(50f, 0f, (UnityEngine.Random.value - 0.5f) * 60f);
	}

	private IEnumerator Think()
	{
		// Ends once authority is lost. After that, StartThinking must be called again.
		while (hasAuthority)
		{
			// While the match is not running the bot only waits and gives no move orders.
			if (!MatchManager.instance.matchStarted || MatchManager.instance.resultSequence)
			{
				yield return m_ThinkWait;
				continue;
			}

			if (squad != null && squad.leaderCharacter != null && IsBotIdle())
			{
				Vector3 targetPos = BotFindTargetPosition(squad.leaderCharacter.cachedTransform.position);
				// A target within 10 units gives no order. This includes the no-target case, where
				// the target equals the leader's own position.
				if (ToolKit.Distance2D(targetPos, squad.leaderCharacter.cachedTransform.position) > 10f)
				{
					squadMovement.wantedSquadPosition = targetPos;
				}
			}
		
			yield return m_ThinkWait;
		}
	}

	internal static Vector3 BotFindTargetPosition(Vector3 currentPos)
	{
		Vector3 targetPos = currentPos;

		CaptureAreaComponent nearestPoint = BotFindNearestPointToCapture(currentPos);
		if (nearestPoint)
		{
			// Jitters the target by up to ±5 on x and z, so squads do not stack on the area's
			// centre.
			targetPos = nearestPoint.cachedTransform.position + new Vector3((UnityEngine.Random.value - 0.5f) * 10f, 0f, (UnityEngine.Random.value - 0.5f) * 10f);
		}

		return targetPos;
	}

	internal static CaptureAreaComponent BotFindNearestPointToCapture(Vector3 pos)
	{
		// Find nearest point
		CaptureAreaComponent nearestPoint = null;
		// The initial distance lets any real area win the first comparison.
		float nearestDistance = 99999f;

        bool isInTutorial = TutorialManager.Instance.IsInTutorial();

		// Count owned zones
		int ownedZones = 0;

		for (int i = 0; i < CaptureAreaComponent.allInstances.Count; i++)
		{
			CaptureAreaComponent area = CaptureAreaComponent.allInstances[i];
			if (area == null)
			{
				continue;
			}

			// Team 1 is taken as the bot's own team in both this check and the capturer check.
			if (area.IsMine(1))
			{
				ownedZones++;

				float d = ToolKit.Distance2D(pos, area.cachedTransform.position);
				// Standing on an owned area stops the whole search. A free slot makes this area
				// the result, otherwise the nearest unowned area seen earlier stands, and later
				// areas are never counted or compared.
				if (d < 10f)
				{
					foreach (CaptureAreaComponent.CapturerTeamData cap in area.m_capturerTeams)
					{
						int ownerTeam = 1;
						int capCount = 0;
						foreach (Character chara in cap.m_capturerTeamMembers)
						{
							// Members with a zero wanted position have no move order, so they
							// count as holding the area.
							if (chara.squadMovement.wantedSquadPosition == Vector3.zero)
							{
								capCount++;
							}
						}

						// Found a position to cap
						if (cap.m_capturerTeam == ownerTeam && capCount < 2)
						{
							nearestPoint = area;
							break;
						}
					}
					break;
				}
			}
			else
			{
				// Skip flags during tutorial
				if (isInTutorial && area.CurrentType == CaptureAreaComponent.PointType.Flag)
				{
					continue;
				}

				float d = ToolKit.Distance2D(pos, area.cachedTransform.position);
				if (d < nearestDistance)
				{
					nearestPoint = area;
					nearestDistance = d;
				}
			}
		}

		// In the tutorial, owning two areas makes the bot stop advancing. The count only covers
		// areas checked before any early break.
		if (isInTutorial && ownedZones >= 2)
		{
			return null;
		}

		return nearestPoint;
	}

	private bool IsBotIdle()
	{
		if (!squad.isAlive)
		{
			return false;
		}

		// Zero means no move order, so the squad is idle. A pending order counts as done once the
		// leader is within 15 units of it.
		if (squadMovement.wantedSquadPosition != Vector3.zero)
		{
			if (squad != null && squad.leaderCharacter != null && ToolKit.Distance2D(squadMovement.wantedSquadPosition, squad.leaderCharacter.cachedTransform.position) > 15f)
			{
				return false;
			}
		}

		return true;
	}

	internal static void NextUnitToSpawn(ref CharacterManager.CharacterTypes type, ref int rank, ref int level)
	{
		// The fallback is a random type from 1 to 10, at rank 1 and level 1, used when there is no
		// data or no unit is chosen.
		type = (CharacterManager.CharacterTypes)UnityEngine.Random.Range(1, 11);
		rank = 1;
		level = 1;
	
		if (data != null)
		{
			// We have config
			int sum = 0;
			BotData.Unit chosenUnit = null;

			for (int i = 0; i < data.Units.Count; i++)
			{
				BotData.Unit unit = data.Units[i];
				int w = unit.weight1;

				// Do we have this character?
				if (!PlayerUnitsManager.GetPlayerUnit(unit.type))
				{
					// Units the player does not own use the second weight.
					w = unit.weight2;
				}

				// Pick a random selection here
				int randomChoice = UnityEngine.Random.Range(0, sum + w);

				if (randomChoice >= sum)
				{
					// The idea of this is to limit amount of different classes in the battle to 4 so that choosing units has more meaning
					if (spawnedTypes.Count < 4 || spawnedTypes.Contains(unit.type))
					{
						chosenUnit = unit;
					}
				}

				sum += w;
			}

			if (chosenUnit != null)
			{
				type = chosenUnit.type;
				rank = chosenUnit.rank;
				level = chosenUnit.level;

				if (!spawnedTypes.Contains(type))
				{
					spawnedTypes.Add(type);
				}

				// Ranked matches replace the configured rank and level. They take them from the
				// player's own battle unit of that type when there is one, and from the player's
				// averages otherwise.
				if (NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch)
				{
					// During a ranked match, we have to modify rank and level because bots are picked by random
					PlayerUnit unit = PlayerUnitsManager.GetPlayerUnit(type);
					if (unit)
					{

						// check whether the unit is available
						unit = PlayerUnitsManager.GetPlayerUnitInBattle(type);
						if (unit)
						{
							// Get rank and level from there
							rank = unit.Rank;
							level = unit.Level;
						}
						else
						{
							// Average from the rank and level
							rank = PlayerUnitsManager.GetAverageUnitRank();
							level = PlayerUnitsManager.GetAverageUnitLevel(rank);
						}
					}
					else
					{
						// Average from the rank and level
						rank = PlayerUnitsManager.GetAverageUnitRank();
						level = PlayerUnitsManager.GetAverageUnitLevel(rank);
					}
				}
			}
		}
	}

	internal static string BotName()
	{
		// Do we have any data for bot that gives us a name
		if (TutorialManager.Instance.IsInTutorial())
		{
			// Tutorial bots always take the configured name, with a fixed fallback, and ignore
			// BotData.
			return GameConfig.GetConfigValue("TUTORIAL_BOT_NAME", "Dasajev");
		}

		return (data == null) ? m_BotNames[UnityEngine.Random.Range(0, m_BotNames.Count)] : data.BotName;
	}

	internal static int BotXP()
	{
		// Scales the player's XP by a random factor from 0.4 to 2, then truncates. For example,
		// 1000 XP gives 400 to 2000.
		return (int)(UnityEngine.Random.Range(0.4f, 2f) * ProfileManager.m_PlayerXP);
	}
}
