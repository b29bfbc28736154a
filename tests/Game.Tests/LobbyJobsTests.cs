/*
 * Runs the start and lobby screens against the in-process GameServer through GameHarness. It logs
 * in as a veteran device with no company, or as an officer device who leads one, and checks that
 * each action shows in the UI, in the static managers and in the server's stored player or clan.
 * Several tests stop the server mid-run to check that a failed request leaves the client usable.
 * The later tests set static manager fields directly, after GameHarness.Fresh or a loaded lobby,
 * to check single rules: balance clamps, free chest timing, chest prices, member actions and
 * company creation.
 */
using System;
using System.Linq;
using Area730.Notifications;
using CompanyModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start and lobby jobs (J01-J09, J16-J31, J47) as a player runs them, then the rules
    /// they rest on.
    /// </summary>
    public class LobbyJobsTests
    {
        /// <summary>
        /// Veteran has no company; Officer belongs to c-wolves at rank 1 with kick rights.
        /// </summary>
        const string Veteran = "device-veteran", Officer = "device-officer";

        /// <summary>
        /// Waits only for the profile and GUI, not for the card lists, then runs one more second.
        /// </summary>
        static GameHarness Lobby(string device)
        {
            GameHarness g = new GameHarness(device);
            Assert.True(g.RunUntil(() => ProfileManager.Instance && ProfileManager.Instance.Loaded && GUIManager.instance, 30f));
            g.Run(1f);
            return g;
        }

        static GameServer.Player Stored(GameHarness g, string device)
        {
            // First throws if the device has no stored player, failing the test at that point.
            return g.Server.State.Players.First(p => p.Device == device);
        }

        [Fact]
        public void J01_BootLoadsConfigAndStats()
        {
            using GameHarness g = Lobby(Veteran);
            Assert.True(ConfigData.ConfigsLoaded());
            Assert.True(CharacterModule.CharacterManager.characterStatsLoaded && WeaponModule.WeaponManager.weaponStatsLoaded);
            // The default passed here is 0, so 25 can only come from the loaded config rows.
            Assert.Equal(25f, GameConfig.GetConfigValue("TOPLIST_PLAYERS_LIMIT", 0f));
        }

        [Fact]
        public void J02_AKnownDeviceReachesTheLobby()
        {
            using GameHarness g = Lobby(Veteran);
            Assert.Contains("PlayerName input \"Veteran\"", g.Do("show UI Root/Lobby"));
            Assert.Contains("Amount \"20000\"", g.Do("show UI Root/TopMenu/Gold"));
            Assert.Contains("nothing shown", g.Do("show UI Root/LoadingScreen"));

            using GameHarness down = new GameHarness(Veteran);
            Assert.True(down.RunUntil(() => ConfigData._requestedConfigs == 5, 30f));
            down.Server.Stop();
            down.Run(2f);
            Assert.False(ProfileManager.Instance.Loaded);
            Assert.False(TutorialManager.Instance.IsInTutorial());
        }

        [Fact]
        public void J03_ResumingRenewsTheToken()
        {
            using GameHarness g = Lobby(Veteran);
            // Resuming asks the server for a new token; the client must end up holding exactly the
            // stored one.
            string before = ProfileManager.m_ServerToken;
            g.Do("pause");
            g.Do("resume");
            g.Run(1f);
            Assert.NotEqual(before, ProfileManager.m_ServerToken);
            Assert.Equal(Stored(g, Veteran).Token, ProfileManager.m_ServerToken);

            // With the server down the resume request fails, and the client keeps the token it
            // has, which still matches the stored one.
            g.Server.Stop();
            g.Do("pause");
            g.Do("resume");
            g.Run(1f);
            Assert.Equal(Stored(g, Veteran).Token, ProfileManager.m_ServerToken);
        }

        [Fact]
        public void J04_SaveSendsTheTotals()
        {
            using GameHarness g = Lobby(Veteran);
            // Medals set on the client reach the server as the player's Score once a save is sent.
            ProfileManager.m_PlayerMedals = 1234;
            ProfileManager.Instance.SavePlayer();
            g.Run(1f);
            Assert.Equal(1234, Stored(g, Veteran).Score);
        }

        [Fact]
        public void J05_TypingANameSavesIt()
        {
            using GameHarness g = Lobby(Veteran);
            // A name with accented letters must be stored unchanged.
            g.Do("type UI Root/Lobby/PlayerName Général Müller");
            g.Run(1f);
            Assert.Equal("Général Müller", Stored(g, Veteran).Name);
        }

        [Fact]
        public void J06_TopBarShowsBalancesAndOpensTheBuyDialog()
        {
            using GameHarness g = Lobby(Veteran);
            Assert.Contains("Amount \"12\"", g.Do("show UI Root/TopMenu/SilverKeys"));
            g.Do("click UI Root/TopMenu/GoldenKeys");
            string dialog = g.Do("show UI Root/IAPDialog");
            Assert.Contains("Title \"BUY GOLDEN KEYS\"", dialog);
            Assert.Contains("pack3_gold_key", dialog);
        }

        [Fact]
        public void J07_AnUnpaidPurchaseFailsAndLeavesTheBalance()
        {
            using GameHarness g = Lobby(Veteran);
            // A purchase can only start once the purchase manager has initialized. The pack is
            // never paid for, so the failure dialog shows and gold stays at 20000.
            Assert.True(g.RunUntil(() => PurchaseManager.initialized, 10f));
            g.Do("click UI Root/TopMenu/Gold");
            g.Do("click UI Root/IAPDialog/Pack2");
            Assert.True(g.RunUntil(() => GUIManager.instance.purchaseResultsDialog.activeSelf, 10f));
            Assert.Contains("PURCHASE FAILED", g.Do("show UI Root/PurchaseResultsDialog"));
            Assert.Equal(20000, ProfileManager.m_PlayerGold);
        }

        [Fact]
        public void J08_BottomTabsAndWidgetsSwitchWhatIsShown()
        {
            using GameHarness g = Lobby(Veteran);
            Assert.Contains("Selected \"BATTLE\"", g.Do("show UI Root/BottomMenu/Battle"));
            g.Do("click UI Root/Lobby/Battle/HelpButton");
            Assert.Contains("Help \"", g.Do("show UI Root/Lobby/Battle"));
            g.Do("click UI Root/BottomMenu/Chests");
            Assert.Equal(GUIManager.Panel.Chests, GUIManager.CurrentPanel);
            Assert.Contains("nothing shown", g.Do("show UI Root/Lobby"));
            Assert.Contains("Selected \"CHESTS\"", g.Do("show UI Root/BottomMenu/Chests"));
        }

        [Fact]
        public void J09_CrossPromotionOpensTheLink()
        {
            using GameHarness g = Lobby(Veteran);
            // The click writes an OpenURL line to standard error. Stderr is swapped for a
            // StringWriter around the click and restored before the assert, so later output goes
            // back to the real stream even if the assert fails.
            System.IO.TextWriter stderr = Console.Error;
            System.IO.StringWriter log = new System.IO.StringWriter();
            Console.SetError(log);
            g.Do("click UI Root/Lobby/CrossPromo");
            Console.SetError(stderr);
            Assert.Contains("OpenURL: http://crosspromo.example", log.ToString());
        }

        [Fact]
        public void J16_ChestShopListsTheChests()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Chests");
            string shop = g.Do("show UI Root/Chests");
            // The chest grid must hold exactly four chests; selecting the golden chest switches
            // the shown name and shows a premium key as its price.
            Assert.Equal(4, GUIManager.instance.chestPanel.GetComponent<ChestMenu>().m_ChestGrid.transform.childCount);
            Assert.Contains("Name \"Supply Crate\"", shop);
            Assert.Contains("Free \"FREE\"", shop);
            g.Do("click UI Root/Chests/Grid/Chest_golden_chest");
            shop = g.Do("show UI Root/Chests");
            Assert.Contains("Name \"Officer's Chest\"", shop);
            Assert.Contains("Key [Premium_Key]", shop);
        }

        [Fact]
        public void J17_OpeningAChestPaysAndShowsTheRewards()
        {
            using GameHarness g = Lobby(Veteran);
            int units = Stored(g, Veteran).Units.Count;
            g.Do("click UI Root/BottomMenu/Cards");
            g.Do("click UI Root/BottomMenu/Chests");
            g.Do("click UI Root/Chests/Grid/Chest_silver_chest");
            g.Do("click UI Root/Chests/Unlock");
            // The silver chest takes 3 silver keys, 12 down to 9, both stored and shown. The
            // reward card is added as new to the server list and to the client list, and the Cards
            // badge shows 1.
            g.Do("click UI Root/ChestUnlockDialog/TapToUnlock/Chest");
            Assert.True(g.RunUntil(() => GUIManager.instance.collectDialog.activeSelf && !GUIManager.instance.chestUnlockDialog.activeSelf, 10f));
            Assert.Contains("Amount \"+", g.Do("show UI Root/CollectDialog/Gold"));
            Assert.Equal(9, Stored(g, Veteran).SilverKeys);
            Assert.Contains("Amount \"9\"", g.Do("show UI Root/TopMenu/SilverKeys"));
            g.Do("click UI Root/CollectDialog/Gold/Collect");
            string card = g.Do("show UI Root/CollectDialog/Card");
            Assert.Contains("Star1 [Star]", card);
            Assert.Contains("Image [UnitIcon_", card);
            Assert.Equal(units + 1, Stored(g, Veteran).Units.Count);
            Assert.Equal(units + 1, PlayerUnitsModule.PlayerUnitsManager._playerunits.Count);
            Assert.True(Stored(g, Veteran).Units.Last().IsNew);
            Assert.Contains("Amount \"1\"", g.Do("show UI Root/BottomMenu/Cards/NewCards"));
            g.Do("click UI Root/CollectDialog/Card/Collect");
            Assert.Contains("nothing shown", g.Do("show UI Root/CollectDialog"));

            // A second tap during the tap animation still starts the rewards at the gold.
            g.Do("click UI Root/Chests/Unlock");
            // Both taps arrive before the animation ends; the second must not skip the gold step.
            g.Do("click UI Root/ChestUnlockDialog/TapToUnlock/Chest");
            g.Do("click UI Root/ChestUnlockDialog/TapToUnlock/Chest");
            g.Run(1f);
            Assert.Contains("Amount \"+", g.Do("show UI Root/CollectDialog/Gold"));
            g.Do("click UI Root/CollectDialog/Gold/Collect");
            g.Do("click UI Root/CollectDialog/Card/Collect");

            // A refusal that comes after the tap, as a slow server's does, leaves no dialog open.
            Stored(g, Veteran).SilverKeys = 0;
            ChestUnlockSequence unlock = GUIManager.instance.chestPanel.GetComponent<ChestUnlockSequence>();
            unlock.OnChestUnlockStartClicked();
            unlock.NextState();
            g.Run(1f);
            Assert.False(GUIManager.instance.collectDialog.activeSelf);
        }

        [Fact]
        public void J18_UsingTheLastFreeChestStartsTheTimer()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Chests");
            // Three free unlocks empty the free stack: the Unlock button hides and the timer shows
            // the full four hours.
            for (int i = 0; i < 3; i++)
            {
                g.Do("click UI Root/Chests/Unlock");
                g.Do("click UI Root/ChestUnlockDialog/TapToUnlock/Chest");
                Assert.True(g.RunUntil(() => GUIManager.instance.collectDialog.activeSelf && !GUIManager.instance.chestUnlockDialog.activeSelf, 10f));
                g.Do("click UI Root/CollectDialog/Gold/Collect");
                g.Do("click UI Root/CollectDialog/Card/Collect");
            }
            Assert.Equal(0, FreeChestManager.currentChestAmount);
            Assert.Contains("nothing shown", g.Do("show UI Root/Chests/Unlock"));
            Assert.True(GUIManager.instance.chestPanel.GetComponent<ChestMenu>().freeChestTimer.enabled);
            Assert.Contains("Timer \"NEXT AVAILABLE IN: 4H 0MIN\"", g.Do("show UI Root/Chests"));
            Assert.Contains("Amount \"14\"", g.Do("show UI Root/BottomMenu/Chests/Badge"));
            g.Do("click UI Root/Chests/Grid/Chest_silver_chest");
            g.Do("click UI Root/Chests/Unlock");
            Assert.Contains("Amount \"11\"", g.Do("show UI Root/BottomMenu/Chests/Badge"));
        }

        [Fact]
        public void J19_ASaveSchedulesTheFreeChestReminder()
        {
            using GameHarness g = Lobby(Veteran);
            // Opening a free chest starts its timer, and the save then schedules exactly one
            // reminder. 14400 s is four hours; the range allows for time spent before the save.
            FreeChestManager.ChestOpened();
            ProfileManager.Instance.SavePlayer();
            g.Run(1f);
            Notification n = Assert.Single(AndroidNotifications.scheduled);
            Assert.Equal("Free chests available, Sir!", n.body);
            Assert.InRange(n.delay.TotalSeconds, 14000, 14400);
        }

        [Fact]
        public void J20_OwnCompanyAndRankAreLoaded()
        {
            using GameHarness g = Lobby(Officer);
            // The officer's company and rank come back with the profile and show in the lobby
            // without opening the company tab.
            Assert.Equal("Iron Wolves", CompanyManager._myCompany._name);
            Assert.Equal(1, CompanyManager._myRankInfo._rank);
            Assert.True(CompanyManager._myRankInfo._canKick);
            Assert.Contains("CompanyName \"Iron Wolves\"", g.Do("show UI Root/Lobby"));
        }

        [Fact]
        public void J21_CompanyTabRoutesByMembership()
        {
            // Each harness is disposed at the end of its block before the next one boots, because
            // both drive the same static managers.
            using (GameHarness g = Lobby(Veteran))
            {
                g.Do("click UI Root/BottomMenu/Company");
                Assert.Equal(GUIManager.Panel.CompanyCreatePanel, GUIManager.CurrentPanel);
                Assert.Contains("Create", g.Do("show UI Root/CompanyMenu"));
            }
            using (GameHarness g = Lobby(Officer))
            {
                g.Do("click UI Root/BottomMenu/Company");
                Assert.Equal(GUIManager.Panel.CompanyChatPanel, GUIManager.CurrentPanel);
                Assert.DoesNotContain("Create", g.Do("show UI Root/CompanyMenu"));
            }
        }

        [Fact]
        public void J22_CreatingACompanyCostsGold()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            // The default type is toggled once to CLOSED and the first badge is picked. Creating
            // costs 5000 gold (20000 to 15000) and sets the veteran's stored clan to the new one.
            g.Do("type UI Root/CompanyCreate/Name Steel Rain");
            g.Do("click UI Root/CompanyCreate/SelectBadge");
            g.Do("click UI Root/BadgeSelection/Grid/Badge(Clone)");
            g.Do("click UI Root/BadgeSelection/Select");
            g.Do("click UI Root/CompanyCreate/ChangeType");
            Assert.Contains("Type \"CLOSED\"", g.Do("show UI Root/CompanyCreate"));
            g.Do("click UI Root/CompanyCreate/Create");
            Assert.True(g.RunUntil(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanyChatPanel, 10f));
            GameServer.Clan clan = g.Server.State.Clans.First(c => c.Name == "Steel Rain");
            Assert.Equal("Badge_01", clan.Badge);
            Assert.Equal("CLOSED", clan.Type);
            Assert.Equal(clan.Id, Stored(g, Veteran).Clan);
            Assert.Contains("Amount \"15000\"", g.Do("show UI Root/TopMenu/Gold"));
        }

        [Fact]
        public void J23_TheLeaderEditsTheSettings()
        {
            using GameHarness g = new GameHarness(Officer);
            // The clan is made CLOSED before the client loads, so the one toggle in the settings
            // turns it to OPEN.
            g.Server.State.Clans.First(c => c.Id == "c-wolves").Type = "CLOSED";
            Assert.True(g.RunUntil(() => ProfileManager.Instance && ProfileManager.Instance.Loaded && GUIManager.instance, 30f));
            g.Run(1f);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyChat/Info");
            g.Do("click UI Root/CompanyInfo/Settings");
            Assert.Contains("Update", g.Do("show UI Root/CompanyCreate"));
            g.Do("type UI Root/CompanyCreate/Description Night raids only");
            g.Do("click UI Root/CompanyCreate/ChangeType");
            g.Do("click UI Root/CompanyCreate/Update");
            Assert.True(g.RunUntil(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanyChatPanel, 10f));
            GameServer.Clan clan = g.Server.State.Clans.First(c => c.Id == "c-wolves");
            Assert.Equal("Night raids only", clan.Description);
            Assert.Equal("OPEN", clan.Type);
        }

        [Fact]
        public void J24_SearchShowsMatchingCompanies()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyMenu/Search");
            Assert.Contains("SUGGESTED COMPANIES", g.Do("show UI Root/CompanySearch"));
            // Searching for foxes must return Desert Foxes and leave out Iron Wolves, which the
            // suggested list contains.
            g.Do("type UI Root/CompanySearch/Query foxes");
            g.Do("click UI Root/CompanySearch/Search");
            g.Run(1f);
            string found = g.Do("show UI Root/CompanySearch");
            Assert.Contains("SEARCH RESULT", found);
            Assert.Contains("Name \"Desert Foxes\"", found);
            Assert.DoesNotContain("Iron Wolves", found);
        }

        [Fact]
        public void J25_InfoShowsTheMembers()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyMenu/Search");
            // The first suggested company is c-wolves, the one J26_J27 joins. Its info shows 4 of
            // 50 members, a Commander, and a JOIN button for a player outside it.
            g.Do("click UI Root/CompanySearch/Results/Grid/CompanySearchItem(Clone)/Info");
            string info = g.Do("show UI Root/CompanyInfo");
            Assert.Contains("Members \"Members 4/50\"", info);
            Assert.Contains("Rank \"Commander\"", info);
            Assert.Contains("Join \"JOIN\"", info);
        }

        [Fact]
        public void J26_J27_JoinAnOpenCompanyThenLeave()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyMenu/Search");
            g.Do("click UI Root/CompanySearch/Results/Grid/CompanySearchItem(Clone)/Info");
            g.Do("click UI Root/CompanyInfo/Join");
            Assert.True(g.RunUntil(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanyChatPanel, 10f));
            Assert.Equal("c-wolves", Stored(g, Veteran).Clan);
            g.Do("click UI Root/CompanyChat/Info");
            // Leaving clears the stored clan to an empty string and routes back to the create
            // panel.
            g.Do("click UI Root/CompanyInfo/Leave");
            Assert.True(g.RunUntil(() => GUIManager.CurrentPanel == GUIManager.Panel.CompanyCreatePanel, 10f));
            Assert.Equal("", Stored(g, Veteran).Clan);
        }

        [Fact]
        public void J28_TheLeaderPromotesAMember()
        {
            using GameHarness g = Lobby(Officer);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyChat/Info");
            // Tapping the row opens its Actions; promoting p-tomas sets the stored rank to 5, and
            // the row then shows Sergeant.
            g.Do("click UI Root/CompanyInfo/List/Member(Clone)#4");
            g.Do("click UI Root/CompanyInfo/List/Member(Clone)#4/Actions/Promote");
            g.Run(1f);
            Assert.Equal(5, g.Server.State.Clans.First(c => c.Id == "c-wolves").Members.First(m => m.PlayerId == "p-tomas").Rank);
            Assert.Contains("Rank \"Sergeant\"", g.Do("show UI Root/CompanyInfo/List/Member(Clone)#4"));
        }

        [Fact]
        public void J29_ChatShowsAndSendsMessages()
        {
            using GameHarness g = Lobby(Officer);
            g.Do("click UI Root/BottomMenu/Company");
            g.Run(1f);
            Assert.Contains("Message \"Welcome Tomas!\"", g.Do("show UI Root/CompanyChat/Messages"));
            g.Do("type UI Root/CompanyChat/Message Hold the bridge, Jürgen");
            g.Run(1f);
            // The sent message must be stored with the officer as sender and also appear in the
            // client's list.
            Assert.Contains(g.Server.State.Clans.First(c => c.Id == "c-wolves").Chat, m => m.Msg == "Hold the bridge, Jürgen" && m.SenderId == "p-officer");
            Assert.Contains("Message \"Hold the bridge, Jürgen\"", g.Do("show UI Root/CompanyChat/Messages"));
            // An outage fails a send and a poll; both go on after it, and a message posted before
            // the player's next one still comes in.
            g.Server.Stop();
            // m-late is added while the server is down, before the player's next message.
            g.Server.State.Clans.First(c => c.Id == "c-wolves").Chat.Add(new GameServer.ChatMessage { Id = "m-late", Type = "MESSAGE", Msg = "Enemy at the gate", SenderId = "p-tomas" });
            g.Do("type UI Root/CompanyChat/Message Lost in the static");
            // Seven seconds of game time run while both the send and polling fail.
            g.Run(7f);
            // The server restarts on its old port, so the client's address still works.
            g.Server.Start(g.Server.Port);
            g.Do("type UI Root/CompanyChat/Message Bridge held");
            g.Run(7f);
            Assert.Contains(g.Server.State.Clans.First(c => c.Id == "c-wolves").Chat, m => m.Msg == "Bridge held");
            string shown = g.Do("show UI Root/CompanyChat/Messages");
            Assert.Contains("Message \"Enemy at the gate\"", shown);
            // Splitting on the text gives two parts only when it occurs once, so the message must
            // appear once and not be doubled by a later poll.
            Assert.Equal(2, shown.Split("Message \"Bridge held\"").Length);
            // The item of an event notice, filled again with a message, shows the message.
            ChatModule.ChatItem notice = GUIManager.instance._companyChatPanel.GetComponentsInChildren<ChatModule.ChatItem>(false).First(i => i._eventLabel.gameObject.activeSelf);
            notice.PopulateFromJSON(new JSONObject("{\"message\":{\"msg\":\"Reused\"}}"));
            Assert.True(notice._msgLabel.gameObject.activeSelf && notice._bgSprite.gameObject.activeSelf);
        }

        [Fact]
        public void J30_FriendsOfferTheFacebookConnect()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            g.Do("click UI Root/CompanyMenu/Friends");
            Assert.Contains("Connect", g.Do("show UI Root/CompanyFriends"));
            // After Connect the grid holds three friends. Switching to Search and back must
            // neither add rows nor bring back the Connect button.
            g.Do("click UI Root/CompanyFriends/Connect");
            Assert.DoesNotContain("Connect", g.Do("show UI Root/CompanyFriends"));
            Assert.Equal(3, GUIManager.instance._companyFriendsPanel.GetComponent<FriendsPanel>().Grid.transform.childCount);
            g.Do("click UI Root/CompanyMenu/Search");
            g.Do("click UI Root/CompanyMenu/Friends");
            Assert.Equal(3, GUIManager.instance._companyFriendsPanel.GetComponent<FriendsPanel>().Grid.transform.childCount);
            Assert.DoesNotContain("Connect", g.Do("show UI Root/CompanyFriends"));
        }

        [Fact]
        public void J31_LeaderboardListsPlayersThenCompanies()
        {
            using GameHarness g = Lobby(Veteran);
            // An empty description must still show as an empty Description in company info opened
            // from the leaderboard.
            g.Server.State.Clans.First(c => c.Id == "c-owls").Description = "";
            g.Do("click UI Root/BottomMenu/Leaderboard");
            g.Run(1f);
            string players = g.Do("show UI Root/Leaderboard");
            Assert.Contains("Name \"Ingrid\"", players);
            Assert.Contains("Own", players);
            g.Do("click UI Root/Leaderboard/Companies");
            g.Run(1f);
            string companies = g.Do("show UI Root/Leaderboard");
            Assert.Contains("Name \"Iron Wolves\"", companies);
            // The veteran has no company, so the companies list shows this notice instead of an
            // own row.
            Assert.Contains("You don't belong to a company", companies);
            g.Do("click UI Root/Leaderboard/Scroll/Top/Item_3/Name");
            Assert.Contains("Description \"\"", g.Do("show UI Root/CompanyInfo"));
            // A failed request ends the loading state.
            g.Server.Stop();
            // With the server stopped the request fails, and the Loading node must be hidden
            // again.
            g.Do("click UI Root/BottomMenu/Leaderboard");
            g.Run(1f);
            Assert.Contains("nothing shown", g.Do("show UI Root/Leaderboard/Loading"));
        }

        [Fact]
        public void J47_LoginIsReportedToAttributionAndAnalytics()
        {
            using GameHarness g = Lobby(Veteran);
            Assert.Contains("OldPlayerLogin", Tenjin.getInstance(Loader._TenjinAPIKey).events);
            Assert.Contains(DeltaDNA.DDNA.Instance.Recorded, e => e.Name == "loading" && (string)e.Params["phase"] == "POST");
        }

        [Fact]
        public void TheTutorialsEndIsSavedAndLeadsToTheLobby()
        {
            using GameHarness g = new GameHarness();
            Assert.True(g.RunUntil(() => MatchManager.instance && MatchManager.instance.matchStarted, 30f));
            // Adding minus team 1's score brings it to zero; the test then waits for MatchManager
            // to be gone and checks that the tutorial's end is stored and the lobby is shown.
            MatchManager.instance.AddTeamPoints(1, -MatchManager.instance.team1score);
            Assert.True(g.RunUntil(() => !MatchManager.instance, 10f));
            g.Run(1f);
            Assert.False(TutorialManager.Instance.IsInTutorial());
            Assert.True(Stored(g, g.Device).TutorialCompleted);
            Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
            Assert.Contains("PlayerName", g.Do("show UI Root/Lobby"));
        }

        [Fact]
        public void ProfileBalancesAreClamped()
        {
            using GameHarness g = new GameHarness(Veteran);
            // Balances are set on the server before the profile loads. Gold over the limit comes
            // in as 1000000000, silver keys over theirs as 1000, and negative golden keys as 0.
            GameServer.Player p = Stored(g, Veteran);
            p.Gold = 2000000000;
            p.SilverKeys = 5000;
            p.GoldenKeys = -4;
            Assert.True(g.RunUntil(() => ProfileManager.Instance && ProfileManager.Instance.Loaded, 30f));
            Assert.Equal(1000000000, ProfileManager.m_PlayerGold);
            Assert.Equal(1000, ProfileManager.m_PlayerSilverKeys);
            Assert.Equal(0, ProfileManager.m_PlayerGoldenKeys);
        }

        [Fact]
        public void FreeChestsPileUpToTheStackAndTheTimerRestartsWhenFull()
        {
            using GameHarness g = Lobby(Veteran);
            DateTime now = DateTime.UtcNow;
            // Starting 2.5 periods of 14400 s ago with none stacked yields two chests and half a
            // period, 7200 s, until the third; the reminder is due at the same time.
            FreeChestManager.InitChestStatus(now.AddSeconds(-2.5 * 14400), 0);
            Assert.Equal(2, FreeChestManager.currentChestAmount);
            Assert.InRange((FreeChestManager.nextChestReceiveTime - now).TotalSeconds, 7190, 7210);
            Assert.InRange(FreeChestManager.GetChestNotificationSchedule().TotalSeconds, 7190, 7210);

            // Three days ago with one stacked would give more than three, but the stack stops at 3
            // and no reminder is due. Opening one drops the stack to 2 and restarts the full 14400
            // s wait from now.
            FreeChestManager.InitChestStatus(now.AddDays(-3), 1);
            Assert.Equal(3, FreeChestManager.currentChestAmount);
            Assert.Equal(TimeSpan.Zero, FreeChestManager.GetChestNotificationSchedule());
            FreeChestManager.ChestOpened();
            Assert.Equal(2, FreeChestManager.currentChestAmount);
            Assert.InRange((FreeChestManager.nextChestReceiveTime - DateTime.UtcNow).TotalSeconds, 14390, 14400);
        }

        [Fact]
        public void ChestsAreAffordableWithEnoughOfTheirCurrency()
        {
            // No harness runs here; Fresh resets the statics so the chest reads only the values
            // set below.
            GameHarness.Fresh();
            ChestItem chest = new GameObject("chest").AddComponent<ChestItem>();
            chest.PopulateFromData(new ChestData { Id = "c", Currency = InGameCurrency.SILVER_KEYS, Cost = 3 });
            // A cost equal to the balance is affordable: for a cost of 3, 2 keys fail and 3 pass,
            // and 2499 gold fails for 2500. A FREE chest depends on the free chest count, not on a
            // cost.
            ProfileManager.m_PlayerSilverKeys = 2;
            Assert.False(chest.CanAfford());
            ProfileManager.m_PlayerSilverKeys = 3;
            Assert.True(chest.CanAfford());
            chest.PopulateFromData(new ChestData { Id = "g", Currency = InGameCurrency.GOLD, Cost = 2500 });
            ProfileManager.m_PlayerGold = 2499;
            Assert.False(chest.CanAfford());
            chest.PopulateFromData(new ChestData { Id = "f", Currency = InGameCurrency.FREE });
            FreeChestManager.currentChestAmount = 0;
            Assert.False(chest.CanAfford());
            FreeChestManager.currentChestAmount = 1;
            Assert.True(chest.CanAfford());
        }

        [Theory]
        [InlineData(1, 6, true, false, true)]
        [InlineData(1, 2, true, true, false)]
        [InlineData(3, 5, true, false, true)]
        [InlineData(3, 3, false, false, false)]
        public void MemberActionsFollowRankAndPermissions(int myRank, int memberRank, bool kick, bool demote, bool promote)
        {
            GameHarness.Fresh();
            CompanyManager._myRankInfo = new CompanyRank { _rank = myRank, _canKick = true, _canPromote = true, _canDemote = myRank < 3 };
            CompanyMemberActions actions = new GameObject("actions").AddComponent<CompanyMemberActions>();
            actions._parent = new GameObject("row").AddComponent<VisualMemberInfoItem>();
            actions._parent._member = new CompanyMember { _rank = memberRank };
            actions._kickButton = Button();
            actions._demoteButton = Button();
            actions._promoteButton = Button();
            actions.SetButtons();
            // A button counts as enabled when SetButtons has turned its label white.
            Assert.Equal(kick, actions._kickButton._label.color.Equals(Color.white));
            Assert.Equal(demote, actions._demoteButton._label.color.Equals(Color.white));
            Assert.Equal(promote, actions._promoteButton._label.color.Equals(Color.white));
        }

        static CompanyMemberInteractionButton Button()
        {
            // The label sits on the button's own object, because SetButtons colors _label.
            CompanyMemberInteractionButton b = new GameObject("b").AddComponent<CompanyMemberInteractionButton>();
            b._label = b.gameObject.AddComponent<UILabel>();
            return b;
        }

        [Fact]
        public void ACompanyNeedsARealNameAndTheGold()
        {
            using GameHarness g = Lobby(Veteran);
            g.Do("click UI Root/BottomMenu/Company");
            UIButton create = GUIManager.instance._companyCreatePanel.GetComponent<CreateCompanyPanel>()._createButton.GetComponent<UIButton>();
            Assert.False(create.isEnabled);
            // The text CompanyName is rejected as a name, while Iron Rain is accepted at 20000
            // gold.
            g.Do("type UI Root/CompanyCreate/Name CompanyName");
            Assert.False(create.isEnabled);
            g.Do("type UI Root/CompanyCreate/Name Iron Rain");
            Assert.True(create.isEnabled);
            // At 4999 gold, one below the 5000 that creation costs in J22, typing again re-checks
            // and disables the button.
            ProfileManager.m_PlayerGold = 4999;
            g.Do("type UI Root/CompanyCreate/Name Iron Rain II");
            Assert.False(create.isEnabled);
        }
    }
}
