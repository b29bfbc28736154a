// Part of the start (stand-in for the Unity player): the battle scene ("Battle", build index 2),
// the battle prefabs that code loads by path or reads from the GUIManager, and the battle parts of
// the kept UI Root (the in-battle bars, the results screens, the campaign choice).
using System;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using UnityEngine;
using UnityEngine.Networking;

namespace Player
{
    public static class BattleScene
    {
        static readonly string[] s_Weapons = { "MP40", "MG42", "HEAVY_MG_MOUNTED", "MORTAR", "BAZOOKA", "TANK_CANNON", "RIFLE", "SNIPER_RIFLE", "FLAMETHROWER" };

        /// <summary>
        /// The weapon prefabs WeaponManager clones by name.
        /// </summary>
        public static List<Weapon> WeaponPrefabs()
        {
            var list = new List<Weapon>();
            foreach (string name in s_Weapons)
            {
                list.Add(Host.Prefab(() =>
                {
                    Weapon w = Ui.Go(name).AddComponent<Weapon>();
                    w.weaponName = name;
                    w.leftHandPoint = Ui.Go("LeftHand", w.transform).transform;
                    return w.gameObject;
                }).GetComponent<Weapon>());
            }
            return list;
        }

        /// <summary>
        /// The network manager's player prefab.
        /// </summary>
        public static GameObject SquadPrefab()
        {
            return Host.Prefab(() =>
            {
                GameObject go = Ui.Go("Squad");
                go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
                go.AddComponent<Squad>().characterSlots = new Vector3[0];
                go.AddComponent<SquadMovement>();
                return go;
            });
        }

        public static void RegisterPrefabs()
        {
            foreach (CharacterManager.CharacterTypes type in Enum.GetValues(typeof(CharacterManager.CharacterTypes)))
            {
                if (type != CharacterManager.CharacterTypes.NONE && type != CharacterManager.CharacterTypes.LAST_ITEM)
                {
                    Resources.Register("Characters/" + type, Host.Prefab(() => Character(type)));
                }
            }
            Resources.Register("Characters/CapturePointArea", Host.Prefab(CaptureArea));
            GameObject explosion = Host.Prefab(() => Ui.Go("Explosion").AddComponent<ParticleSystem>().gameObject);
            foreach (CommandManager.CommandTypes type in Enum.GetValues(typeof(CommandManager.CommandTypes)))
            {
                if (type != CommandManager.CommandTypes.NONE && type != CommandManager.CommandTypes.LAST_ITEM)
                {
                    Resources.Register("CommandAgents/" + type, Host.Prefab(() => CommandAgent(type, explosion)));
                }
            }
            Resources.Register("Parachute", Host.Prefab(() => Ui.Go("Parachute").AddComponent<Parachute>().gameObject));
            Resources.Register("TrailPath", Host.Prefab(() => Ui.Go("TrailPath").AddComponent<SplineTrailRenderer>().gameObject));
        }

        static GameObject Character(CharacterManager.CharacterTypes type)
        {
            GameObject go = Ui.Go(type.ToString());
            go.layer = LayerMask.NameToLayer("Character");
            go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 1f, 0f);
            box.size = new Vector3(1f, 2f, 1f);
            go.AddComponent<Animator>();
            Character c = go.AddComponent<Character>();
            c.navAgent = go.AddComponent<NavMeshAgent>();
            c.weaponMountPoint = Ui.Go("WeaponMount", go.transform).transform;
            c.weaponMountPoint.localPosition = new Vector3(0.3f, 1.2f, 0.3f);
            Ui.Go("Body", go.transform).AddComponent<SkinnedMeshRenderer>().rootBone = Ui.Go("Hips", go.transform).transform;
            c.rangeIndicator = RangeIndicator(go.transform);
            go.AddComponent<CharacterMovement>();
            go.AddComponent<CharacterAI>();
            go.AddComponent<ShootAI>();
            go.AddComponent<ShootWhileMoving>().character = c;
            go.AddComponent<TrailEffect>();
            return go;
        }

        static GameObject CaptureArea()
        {
            GameObject go = Ui.Go("CapturePointArea");
            go.AddComponent<NetworkIdentity>();
            CaptureAreaComponent area = go.AddComponent<CaptureAreaComponent>();
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 1f, 0f);
            trigger.size = new Vector3(area.Radius * 2f, 4f, area.Radius * 2f);
            for (int i = 0; i < 2; i++)
            {
                area.m_borderLines.Add(Ui.Go("Border" + i, go.transform).AddComponent<MeshRenderer>().gameObject);
            }
            foreach (string name in new[] { "border_team0", "border_team1", "border_neutral" })
            {
                area.m_borderMaterials.Add(new Material { name = name });
            }
            return go;
        }

        static GameObject CommandAgent(CommandManager.CommandTypes type, GameObject explosion)
        {
            GameObject go = Ui.Go(type.ToString());
            go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            go.AddComponent<CommandAgent>();
            Grenade grenade = go.AddComponent<Grenade>();
            grenade.rigidBody = go.AddComponent<Rigidbody>();
            grenade.grenadeTransform = go.transform;
            grenade.explosionPrefab = explosion;
            grenade.explosionSounds = new[] { new AudioClip { name = "explosion" } };
            return go;
        }

        static RangeIndicator3D RangeIndicator(Transform parent)
        {
            RangeIndicator3D indicator = Ui.Go("RangeIndicator", parent).AddComponent<RangeIndicator3D>();
            indicator.rangeRenderer = Ui.Go("Circle", indicator.transform).AddComponent<MeshRenderer>();
            indicator.rangeRenderer.material.SetColor("_TintColor", Color.white);
            return indicator;
        }

        /// <summary>
        /// A floating bar: a squad's bar carries the LinePath that a drag turns into a path, the
        /// capture bar names the point's owner.
        /// </summary>
        static GameObject Bar(string name)
        {
            GameObject go = Ui.Go(name);
            HealthBar bar = go.AddComponent<HealthBar>();
            FillBar(bar);
            if (name == "CaptureBar")
            {
                bar.playerName = Ui.Label(go.transform, "Label");
            }
            if (name != "HealthBar")
            {
                return go;
            }
            go.AddComponent<BoxCollider>().size = new Vector3(80f, 20f, 1f);
            go.AddComponent<LinePath>();
            bar.typeIcon = Ui.Sprite(go.transform, "Type");
            bar.stars = Ui.Stars(go.transform);
            bar.tutorialHint = Ui.Label(go.transform, "Hint", "DRAG TO MOVE").gameObject;
            bar.tutorialHint.SetActive(false);
            return go;
        }

        static void FillBar(HealthBar bar)
        {
            bar.bar = Ui.Bar(bar.transform, "Bar");
            UISprite fill = Ui.Sprite(bar.bar.transform, "Fill", "bar_fill");
            bar.bar.foregroundWidget = fill;
            bar.healthBarFill = fill;
        }

        /// <summary>
        /// The battle scene: match manager, both HQs, the point markers, the two cameras, the HUD.
        /// </summary>
        public static void Build()
        {
            MatchManager match = Ui.Go("MatchManager").AddComponent<NetworkIdentity>().gameObject.AddComponent<MatchManager>();
            HQ(0, -55f);
            HQ(1, 55f);

            Transform depots = Ui.Go("Depots").transform;
            Marker(depots, "SupplyDepot1", -25f, 15f);
            Marker(depots, "SupplyDepot2", 25f, -15f);
            Transform points = Ui.Go("Points").transform;
            Marker(points, "SupplyPoint1", -25f, -15f);
            Marker(points, "SupplyPoint2", 25f, 15f);
            Marker(points, "VictoryPoint", 0f, 0f);

            Transform obstacles = Ui.Go("Obstacles").transform;
            Obstacle(obstacles, "Wall1", -12f, 6f);
            Obstacle(obstacles, "Wall2", 12f, -6f);

            foreach (string name in new[] { "Main Camera (Player01)", "Main Camera (Player02)" })
            {
                GameObject cam = Ui.Go(name);
                cam.tag = "MainCamera";
                cam.transform.position = new Vector3(0f, 100f, -8f);
                cam.AddComponent<Camera>().orthographicSize = 40f;
            }

            BuildHUD(Ui.Go("HUD").transform, match);
        }

        static void HQ(int team, float x)
        {
            GameObject go = Ui.Go("HQ" + team);
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 6f);
            Building_HQ hq = go.AddComponent<Building_HQ>();
            hq._team = team;
            hq.weaponMountPoint = Ui.Go("WeaponMount", go.transform).transform;
            hq.weaponMountPoint.localPosition = new Vector3(0f, 4f, 0f);
        }

        static void Marker(Transform parent, string name, float x, float z)
        {
            Ui.Go(name, parent).transform.position = new Vector3(x, 0f, z);
        }

        static void Obstacle(Transform parent, string name, float x, float z)
        {
            GameObject go = Ui.Go(name, parent);
            go.transform.position = new Vector3(x, 0f, z);
            Obstacle obstacle = go.AddComponent<Obstacle>();
            obstacle.obstacleCollider = go.AddComponent<BoxCollider>();
            obstacle.obstacleCollider.size = new Vector3(4f, 2f, 1f);
            obstacle.coverPointsUp = Cover(go.transform, "CoverUp", 0f, 1.5f);
            obstacle.coverPointsDown = Cover(go.transform, "CoverDown", 0f, -1.5f);
            obstacle.coverPointsLeft = Cover(go.transform, "CoverLeft", -3f, 0f);
            obstacle.coverPointsRight = Cover(go.transform, "CoverRight", 3f, 0f);
        }

        static CoverPoint Cover(Transform parent, string name, float x, float z)
        {
            CoverPoint cover = Ui.Go(name, parent).AddComponent<CoverPoint>();
            cover.transform.localPosition = new Vector3(x, 0f, z);
            cover.coverPoints = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                cover.coverPoints[i] = Ui.Go("Point" + i, cover.transform).transform;
                cover.coverPoints[i].localPosition = new Vector3(i - 0.5f, 0f, 0f);
            }
            return cover;
        }

        static void BuildHUD(Transform hud, MatchManager match)
        {
            BattleHUD battleHud = hud.gameObject.AddComponent<BattleHUD>();
            battleHud.TopCenter = Ui.Go("TopCenter", hud).AddComponent<UITable>();
            Transform top = battleHud.TopCenter.transform;
            UILabel timer = Ui.Label(top, "Timer");
            timer.gameObject.AddComponent<TimeLeftUpdater>().timerLabel = timer;
            battleHud.Timer = timer.gameObject;
            TeamPoints(top, "Team0", 0);
            TeamPoints(top, "Team1", 1);
            // Quitting concedes: the player's points go to zero and the match ends.
            UIButton quit = Ui.Button(hud, "Quit", match, "LoseMatch");
            quit.onClick.Add(new EventDelegate(match, "RpcBaseCaptured"));
            battleHud.QuitButton = quit.gameObject;

            Transform supply = Ui.Go("Supply", hud).transform;
            ManPowerLabel manPower = supply.gameObject.AddComponent<ManPowerLabel>();
            manPower.m_Label = Ui.Label(supply, "Amount");
            manPower._rateLabel = Ui.Label(supply, "Rate");
            Ui.Label(supply, "Max").gameObject.AddComponent<ManPowerMaxLabel>();
            ManPowerProgressBar supplyBar = Ui.Go("SupplyBar", supply).AddComponent<ManPowerProgressBar>();
            supplyBar.m_ProBar = Ui.Bar(supplyBar.transform, "Bar");
            supplyBar.thisValue = GameConfig.BASE_SUPPLY_CAP;

            CardSelection cards = Ui.Go("CardSelection", hud).AddComponent<CardSelection>();
            cards._cardGrid = Ui.Grid(cards.transform, "Cards");
            for (int i = 0; i < CardScreens.DeckSlots; i++)
            {
                Card(cards, i);
            }

            PreBattleAnimActivator intro = Ui.Go("PreBattle", hud).AddComponent<PreBattleAnimActivator>();
            intro.battleStart = Banner(intro.transform, "BattleStart", 3f);
            intro.battleStart.AddComponent<PreBattleAnimRemoveTrigger>();
            intro.playerNameLabel = Ui.Label(intro.battleStart.transform, "PlayerName");
            intro.opponenNameLabel = Ui.Label(intro.battleStart.transform, "OpponentName");
            intro.playerRankSprite = Ui.Sprite(intro.battleStart.transform, "PlayerRank");
            intro.opponentRankSprite = Ui.Sprite(intro.battleStart.transform, "OpponentRank");
            Ui.Label(intro.battleStart.transform, "Versus", "VS");

            BattleSupplyGainDoubledAnimActivator doubled = Ui.Go("SupplyBanner", hud).AddComponent<BattleSupplyGainDoubledAnimActivator>();
            doubled._supplyGainDoubled = Banner(doubled.transform, "SupplyGainDoubled", 2f);
            doubled._supplyGainDoubled.AddComponent<BattleSupplyDoubledAnimRemoveTrigger>();
            Ui.Label(doubled._supplyGainDoubled.transform, "Text", "SUPPLY GAIN DOUBLED");
        }

        static void TeamPoints(Transform parent, string name, int team)
        {
            UIProgressBar bar = Ui.Bar(parent, name);
            TeamPointsLabel points = Ui.Label(bar.transform, "Points").gameObject.AddComponent<TeamPointsLabel>();
            points.m_Team = team;
            points.widget = bar.gameObject.AddComponent<UIWidget>();
            points.m_PlayerNameLabel = Ui.Label(bar.transform, "Name");
        }

        /// <summary>
        /// A deck card slot, shown once CardSelection gives it a card; the editor wired its drag end
        /// to CardSelection.OnDragEnd with the card.
        /// </summary>
        static void Card(CardSelection cards, int index)
        {
            GameObject go = Ui.Sprite(cards._cardGrid.transform, "Card" + index, "card_frame").gameObject;
            go.transform.localPosition = new Vector3(-300f + index * 160f, -290f, 0f);
            go.AddComponent<CardDragEnd>().target = cards;
            CardSelectionButton card = go.AddComponent<CardSelectionButton>();
            card.cloneOnDrag = true;
            card._buttonCollider = go.AddComponent<BoxCollider>();
            card._bgImage = Ui.Sprite(go.transform, "Background");
            card._otherbgImage = Ui.Sprite(go.transform, "Frame");
            card._image = Ui.Sprite(go.transform, "Image");
            card._icon = Ui.Sprite(go.transform, "Insignia");
            card._dtimage = Ui.Sprite(go.transform, "DamageType");
            card._costBG = Ui.Sprite(go.transform, "CostBackground");
            card._costIcon = Ui.Sprite(go.transform, "CostIcon");
            card._deployCost = Ui.Label(go.transform, "Cost");
            card._cardLevel = Ui.Label(go.transform, "Level");
            card._cardName = Ui.Label(go.transform, "Name");
            card._cardName.gameObject.SetActive(false);
            card._deployCountdown = Ui.Label(go.transform, "Countdown");
            card._deployCountdown.gameObject.SetActive(false);
            card._stars = Ui.Stars(go.transform);
            go.AddComponent<RangeIndicatorDragObject>();
            go.SetActive(false);
        }

        static GameObject Banner(Transform parent, string name, float length)
        {
            GameObject go = Ui.Go(name, parent);
            go.AddComponent<ClipEvent>().length = length;
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The parts of the battle that live on the kept UI Root: the two players' health widgets,
        /// the parent of the floating bars and minimap dots, the bar prefabs, the results screens
        /// and the campaign choice in the lobby.
        /// </summary>
        public static void BuildLobbyParts(GUIManager gm, Transform uiRoot)
        {
            GameObject battle = Ui.Go("Battle", uiRoot);
            gm.battlePanel = battle;
            gm.playerHealth = new[] { PlayerHealth(battle.transform, "Player0"), PlayerHealth(battle.transform, "Player1") };
            gm.barRoot = Ui.Go("Bars", battle.transform).transform;
            gm.minimap = Ui.Go("Minimap", battle.transform).transform;
            gm.healthBarPrefab = Host.Prefab(() => Bar("HealthBar")).GetComponent<HealthBar>();
            gm.captureBarPrefab = Host.Prefab(() => Bar("CaptureBar")).GetComponent<HealthBar>();
            gm.circularBarPrefab = Host.Prefab(() => Bar("CircularBar")).GetComponent<HealthBar>();
            gm.rangeIndicatorPrefab = Host.Prefab(() => RangeIndicator(null).gameObject).GetComponent<RangeIndicator3D>();
            gm.minimapDotPrefab = Host.Prefab(() =>
            {
                MinimapDot dot = Ui.Go("MinimapDot").AddComponent<MinimapDot>();
                dot.sprite = Ui.Sprite(dot.transform, "Dot", "minimap_dot");
                dot.playerSprite = Ui.Sprite(dot.transform, "Own", "minimap_own");
                return dot.gameObject;
            }).GetComponent<MinimapDot>();
            battle.SetActive(false);

            gm.victoryScreen = Results(gm, uiRoot, "VictoryScreen");
            gm.defeatScreen = Results(gm, uiRoot, "DefeatScreen");

            CampaignItem campaign = Ui.Button(gm.lobbyPanel.transform, "Campaign").gameObject.AddComponent<CampaignItem>();
            campaign.m_TitleLabel = Ui.Label(campaign.transform, "Title");
            campaign.m_DescriptionLabel = Ui.Label(campaign.transform, "Description");
        }

        static HealthBar PlayerHealth(Transform parent, string name)
        {
            HealthBar bar = Ui.Go(name, parent).AddComponent<HealthBar>();
            bar.playerName = Ui.Label(bar.transform, "Name");
            FillBar(bar);
            return bar;
        }

        static GameObject Results(GUIManager gm, Transform uiRoot, string name)
        {
            ResultsScreen screen = Ui.Go(name, uiRoot).AddComponent<ResultsScreen>();
            Transform t = screen.transform;
            screen.m_ResultLabel = Ui.Label(t, "Result");
            PlayerRank rank = Ui.Go("Rank", t).AddComponent<PlayerRank>();
            rank.m_RankLabel = Ui.Label(rank.transform, "Level");
            rank.m_RankIcon = Ui.Sprite(rank.transform, "Icon");
            rank.m_RankBarSprite = Ui.Sprite(rank.transform, "Bar");
            rank.m_RankBarTargetSprite = Ui.Sprite(rank.transform, "TargetBar");
            screen.m_PlayerRank = rank.gameObject;
            screen.m_PlayerRankLabel = Ui.Label(t, "PlayerLevel");
            screen.m_Grid = Ui.Grid(t, "Rewards");
            screen.m_Grid.arrangement = UIGrid.Arrangement.Vertical;
            screen.m_GridBackground = Ui.Sprite(t, "RewardsBackground");
            screen.m_GridBackground.height = 300;
            screen.m_RewardXPLabel = Ui.Label(Ui.Go("XP", screen.m_Grid.transform).transform, "Reward");
            Transform row;
            screen.m_PlayerMedals = (row = Ui.Go("Medals", screen.m_Grid.transform).transform).gameObject;
            screen.m_PlayerMedalsLabel = Ui.Label(row, "Total");
            screen.m_RewardMedalsLabel = Ui.Label(row, "Reward");
            screen.m_PlayerGold = (row = Ui.Go("Gold", screen.m_Grid.transform).transform).gameObject;
            screen.m_PlayerGoldLabel = Ui.Label(row, "Total");
            screen.m_RewardGoldLabel = Ui.Label(row, "Reward");
            screen.m_PlayerSilverKeys = (row = Ui.Go("SilverKeys", screen.m_Grid.transform).transform).gameObject;
            screen.m_PlayerSilverKeysLabel = Ui.Label(row, "Total");
            screen.m_RewardSilverKeysLabel = Ui.Label(row, "Reward");
            screen.m_PlayerGoldenKeys = (row = Ui.Go("GoldenKeys", screen.m_Grid.transform).transform).gameObject;
            screen.m_PlayerGoldenKeysLabel = Ui.Label(row, "Total");
            screen.m_RewardGoldenKeysLabel = Ui.Label(row, "Reward");
            EventDelegate toLobby = new EventDelegate(gm, "ChangeTo");
            toLobby.parameters[0].value = GUIManager.Panel.Lobby;
            Ui.Button(t, "Continue").onClick.Add(toLobby);
            screen.gameObject.SetActive(false);
            return screen.gameObject;
        }
    }

    /// <summary>
    /// The deck card's drag end as the editor wired it (an NGUI event trigger whose entry passes
    /// the dragged card): the released card, or its drag clone, goes to CardSelection.OnDragEnd.
    /// </summary>
    public class CardDragEnd : MonoBehaviour
    {
        public CardSelection target;

        void OnDragEnd()
        {
            if (target)
            {
                target.OnDragEnd(transform);
            }
        }
    }

    /// <summary>
    /// The event at the end of a banner's animation clip: once the banner shows, after the clip's
    /// length, DisableGameObject is sent to the banner's components, as Unity does at the event's frame.
    /// </summary>
    public class ClipEvent : MonoBehaviour
    {
        public float length;

        void OnEnable()
        {
            StartCoroutine(Play());
        }

        IEnumerator Play()
        {
            yield return new WaitForSeconds(length);
            gameObject.SendMessage("DisableGameObject", null, SendMessageOptions.RequireReceiver);
        }
    }
}
