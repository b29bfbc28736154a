/*
 * Drives the card screens of a running game through GameHarness, whose Do calls click, drag and
 * show UI paths. After each action it reads both the client managers and the server's stored
 * player, to check that the action reached the server and came back. Every test starts from the
 * veteran device's profile via Lobby, so the card ids and deck slots named here refer to that
 * profile. Units and the command loader overwrite the client lists afterwards for the rule tests.
 * Gold starts at 20000 unless Lobby is given another amount.
 */
using System.Linq;
using PlayerUnitsModule;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The card jobs (J10-J15) as a player runs them, then the rules they rest
    /// on: fuse XP merged into levels up to the cap, the rank-up condition, deck slot
    /// replacement, and an UPGRADE tap that is not allowed.
    /// </summary>
    public class CardJobsTests
    {
        /// <summary>
        /// The device whose stored profile holds every card id and deck slot the tests name.
        /// </summary>
        const string Veteran = "device-veteran";
        /// <summary>
        /// Prefix of the deck slot paths; Slot0 to Slot4 follow it.
        /// </summary>
        const string Deck = "UI Root/SquadSelection/Deck/";

        /// <summary>
        /// Starts a game for the veteran device and waits up to 30 seconds of game time until the
        /// profile, unit list, command list and GUI are all loaded, then runs one more second so
        /// the panels settle. The default gold of -1 leaves the stored gold as it is.
        /// </summary>
        static GameHarness Lobby(int gold = -1)
        {
            GameHarness g = new GameHarness(Veteran);
            // Gold is written to the server's copy before any frame runs, so the client reads the
            // new amount when its profile loads.
            if (gold >= 0)
            {
                Stored(g).Gold = gold;
            }
            Assert.True(g.RunUntil(() => ProfileManager.Instance && ProfileManager.Instance.Loaded && PlayerUnitsManager.playerUnitsLoaded
                && PlayerCommandsModule.PlayerCommandsManager.playerCommandsLoaded && GUIManager.instance, 30f));
            g.Run(1f);
            return g;
        }

        static GameServer.Player Stored(GameHarness g)
        {
            // First throws when the device has no stored player, so a missing profile fails the
            // test here.
            return g.Server.State.Players.First(p => p.Device == Veteran);
        }

        static GameServer.Card Card(GameHarness g, string id)
        {
            // Searches units and then commands; FirstOrDefault gives null for a card the server no
            // longer holds, which is how sacrificed cards are checked.
            return Stored(g).Units.Concat(Stored(g).Commands).FirstOrDefault(c => c.Id == id);
        }

        /// <summary>Cards tab, then a card's info, then its upgrade panel.</summary>
        static void OpenUpgrade(GameHarness g, string cardPath)
        {
            g.Do("click UI Root/BottomMenu/Cards");
            g.Do("click " + cardPath);
            // The card path must point at a card the Cards tab shows, because the info panel opens
            // from that click.
            g.Do("click UI Root/CardInfo/Upgrade");
        }

        /// <summary>Replaces the local unit list, as a list reply would.</summary>
        static void Units(string json)
        {
            PlayerUnitsManager.LoadPlayerUnitsFromJSON(new JSONObject(json));
        }

        [Fact]
        public void J10_CollectionShowsDeckAndPagesAndMarksNewCardsViewed()
        {
            using GameHarness g = Lobby();
            // The badge counts one new card before the collection is opened; viewing the grid
            // clears the new flag of v-u8, the sniper at Card5, on the server and drops the badge
            // to 0.
            Assert.Contains("Amount \"1\"", g.Do("show UI Root/BottomMenu/Cards/NewCards"));
            g.Do("click UI Root/BottomMenu/Cards");
            g.Run(0.5f);
            Assert.Contains("SHERMAN TANK", g.Do("show " + Deck + "Slot3"));
            string sniper = g.Do("show UI Root/SquadSelection/Grid/Card5");
            Assert.Contains("SNIPER", sniper);
            Assert.Contains("New \"NEW\"", sniper);
            Assert.False(Card(g, "v-u8").IsNew);
            Assert.Contains("Amount \"0\"", g.Do("show UI Root/BottomMenu/Cards/NewCards"));
            // Switching to the second bullet page changes the grid to a set of cards that includes
            // ROCKET STRIKE.
            g.Do("click UI Root/SquadSelection/Bullets/Grid/1");
            Assert.Contains("ROCKET STRIKE", g.Do("show UI Root/SquadSelection/Grid"));
        }

        [Fact]
        public void J11_DraggingCardsInAndOutOfTheDeck()
        {
            using GameHarness g = Lobby();
            g.Do("click UI Root/BottomMenu/Cards");
            // Dropping at 460,560 lands on deck slot 1: the sniper takes slot 1, v-u2 leaves the
            // deck with -1, and the grid then lists MACHINE GUNNERS.
            g.Do("drag UI Root/SquadSelection/Grid/Card5 460 560");
            g.Run(0.5f);
            Assert.Equal(1, Card(g, "v-u8").Deck);
            Assert.Equal(-1, Card(g, "v-u2").Deck);
            Assert.Contains("SNIPER", g.Do("show " + Deck + "Slot1"));
            Assert.Contains("MACHINE GUNNERS", g.Do("show UI Root/SquadSelection/Grid"));

            // Dragging the deck card to 1200,700, away from every slot, empties slot 1 and sets
            // the sniper's deck back to -1; an empty slot shows no Name.
            g.Do("drag " + Deck + "Slot1/Card/Card 1200 700");
            g.Run(0.5f);
            Assert.Equal(-1, Card(g, "v-u8").Deck);
            Assert.DoesNotContain("Name", g.Do("show " + Deck + "Slot1"));
        }

        [Fact]
        public void J12_TappingACardShowsItsStats()
        {
            using GameHarness g = Lobby();
            g.Do("click UI Root/BottomMenu/Cards");
            g.Do("click " + Deck + "Slot2/Card/Card");
            string info = g.Do("show UI Root/CardInfo");
            Assert.Contains("Name \"MORTAR TEAM\"", info);
            Assert.Contains("Level \"Level 2\"", info);
            Assert.Contains("Image [UnitIcon_MORTAR]", info);
            // Back returns to the squad selection panel, so Slot4's card can be tapped again
            // without reopening the Cards tab.
            g.Do("click UI Root/CardInfo/Back");
            Assert.Equal(GUIManager.Panel.SquadSelection, GUIManager.CurrentPanel);
            g.Do("click " + Deck + "Slot4/Card/Card");
            Assert.Contains("Speed \"4\"", g.Do("show UI Root/CardInfo"));
        }

        [Fact]
        public void J13_UpgradeSacrificesTwoCardsOnTheServer()
        {
            using GameHarness g = Lobby();
            // Slot1 holds v-u2 at level 3. Picking grid cards 0 and 1 costs 200 gold, so the
            // server deletes the two picks, v-u5 and v-u6, raises v-u2 to level 4 and leaves 20000
            // - 200 = 19800 gold, which the top bar and result panel then show.
            OpenUpgrade(g, Deck + "Slot1/Card/Card");
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card0");
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card1");
            Assert.Contains("Cost \"200\"", g.Do("show UI Root/CardUpgrade"));
            g.Do("click UI Root/CardUpgrade/Upgrade");
            // Five seconds give the request and its reply time to finish before the server state
            // is read.
            g.Run(5f);
            Assert.Null(Card(g, "v-u5"));
            Assert.Null(Card(g, "v-u6"));
            Assert.Equal(4, Card(g, "v-u2").Level);
            Assert.Equal(19800, Stored(g).Gold);
            Assert.Contains("Amount \"19800\"", g.Do("show UI Root/TopMenu/Gold"));
            Assert.Contains("Level \"Level 4\"", g.Do("show UI Root/CardInfoUpgrade"));
        }

        [Fact]
        public void J14_RankUpReachesTheServerAndComesBack()
        {
            using GameHarness g = Lobby();
            // Slot0 holds v-u1, which already meets the rank-up condition, so the button reads
            // RANK UP. The server moves it to rank 2 at level 1 and takes 1000 gold (20000 to
            // 19000), and the result shows a second star.
            OpenUpgrade(g, Deck + "Slot0/Card/Card");
            Assert.Contains("Label \"RANK UP\"", g.Do("show UI Root/CardUpgrade/Upgrade"));
            g.Do("click UI Root/CardUpgrade/Upgrade");
            g.Run(5f);
            Assert.Equal(2, Card(g, "v-u1").Rank);
            Assert.Equal(1, Card(g, "v-u1").Level);
            Assert.Equal(19000, ProfileManager.m_PlayerGold);
            string result = g.Do("show UI Root/CardInfoUpgrade");
            Assert.Contains("Level \"Level 1\"", result);
            Assert.Contains("Star2 [Star]", result);

            // A command ready for rank-up after that unit shows its own radius and damage.
            PlayerCommandsModule.PlayerCommandsManager.LoadPlayerCommandsFromJSON(new JSONObject(
                @"[{""_id"": ""c"", ""command_type"": ""NAVAL_BOMBARDMENT"", ""level"": 10, ""experience"": 2145, ""battle_deck_position"": 4}]"));
            OpenUpgrade(g, Deck + "Slot4/Card/Card");
            string stats = g.Do("show UI Root/CardUpgrade/Stats");
            Assert.Contains("Range \"12\"", stats);
            Assert.Contains("Damage \"87\"", stats);
        }

        [Fact]
        public void J15_ResultGoesFromTheOldCardToTheNewAndContinuesToInfo()
        {
            using GameHarness g = Lobby();
            // Only one pick here. Right after the tap the result panel still shows the old level
            // 3; once the reply arrives it switches to level 4, and Continue opens card info with
            // the new level.
            OpenUpgrade(g, Deck + "Slot1/Card/Card");
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card0");
            g.Do("click UI Root/CardUpgrade/Upgrade");
            Assert.Contains("Level \"Level 3\"", g.Do("show UI Root/CardInfoUpgrade"));
            g.Run(5f);
            Assert.Contains("Level \"Level 4\"", g.Do("show UI Root/CardInfoUpgrade"));
            g.Do("click UI Root/CardInfoUpgrade/Continue");
            Assert.Equal(GUIManager.Panel.CardInfo, GUIManager.CurrentPanel);
            Assert.Contains("Level \"Level 4\"", g.Do("show UI Root/CardInfo"));
        }

        [Fact]
        public void FuseXpMergesIntoLevelsUpToTheCap()
        {
            using GameHarness g = Lobby();
            // Card a is a level-9 LIGHT_INFANTRY at 1300 XP in slot 0; b and c are rank-2 cards
            // that can be fed to it.
            Units(@"[{""_id"": ""a"", ""unit_type"": ""LIGHT_INFANTRY"", ""level"": 9, ""experience"": 1300, ""battle_deck_position"": 0},
                {""_id"": ""b"", ""unit_type"": ""LIGHT_INFANTRY"", ""rank"": 2}, {""_id"": ""c"", ""unit_type"": ""MORTAR"", ""rank"": 2}]");
            OpenUpgrade(g, Deck + "Slot0/Card/Card");
            // The bar counts XP from the start of the level: level 9 spans 1080 to 1350, so 1300
            // XP reads 220 / 270 XP.
            Assert.Contains("XP \"" + (1300 - 1080) + " / " + (1350 - 1080) + " XP\"", g.Do("show UI Root/CardUpgrade"));
            // One pick lifts the preview to 1500 XP, past 1350, so it reads level 10 at 150 / 300
            // (1350 to 1650).
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card0");
            string one = g.Do("show UI Root/CardUpgrade");
            Assert.Contains("Level \"Level 10\"", one);
            Assert.Contains("XP \"" + (1500 - 1350) + " / " + (1650 - 1350) + " XP\"", one);
            // With both picks the level stays at 10, the cap, the bar reads MAX LEVEL instead of
            // numbers, and the cost is 600.
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card1");
            string two = g.Do("show UI Root/CardUpgrade");
            Assert.Contains("Level \"Level 10\"", two);
            Assert.Contains("XP \"MAX LEVEL\"", two);
            Assert.Contains("Cost \"600\"", two);
            // Tapping Card0 again leaves one pick, and the preview returns to 150 / 300.
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card0");
            Assert.Contains("XP \"150 / 300 XP\"", g.Do("show UI Root/CardUpgrade"));
        }

        [Fact]
        public void RankUpNeedsLevelTenWithTheRanksXp()
        {
            using GameHarness g = Lobby();
            // 1649 XP is one short of the 1650 that ends level 10, so a rank-1 card at level 10
            // still gets UPGRADE at cost 0 rather than RANK UP.
            Units(@"[{""_id"": ""a"", ""unit_type"": ""LIGHT_INFANTRY"", ""rank"": 1, ""level"": 10, ""experience"": 1649, ""battle_deck_position"": 0}]");
            OpenUpgrade(g, Deck + "Slot0/Card/Card");
            string panel = g.Do("show UI Root/CardUpgrade");
            Assert.Contains("Label \"UPGRADE\"", panel);
            Assert.Contains("Cost \"0\"", panel);
        }

        [Fact]
        public void DroppingAUnitOnACommandsSlotReplacesTheCommand()
        {
            using GameHarness g = Lobby();
            g.Do("click UI Root/BottomMenu/Cards");
            // Dropping at 1000,560 lands on deck slot 4, which holds the command v-c1; the unit
            // takes the slot and v-c1 leaves the deck.
            g.Do("drag UI Root/SquadSelection/Grid/Card5 1000 560");
            g.Run(0.5f);
            Assert.Equal(4, Card(g, "v-u8").Deck);
            Assert.Equal(-1, Card(g, "v-c1").Deck);
            Assert.Contains("SNIPER", g.Do("show " + Deck + "Slot4"));
        }

        [Fact]
        public void UpgradeTapWithoutPicksOrGoldLeavesCardAndGold()
        {
            using GameHarness g = Lobby(gold: 150);
            OpenUpgrade(g, Deck + "Slot1/Card/Card");
            // The first tap has no picks, and the second has picks but too little gold. Neither
            // leaves the upgrade panel, charges gold on the client or server, or changes the
            // cards.
            g.Do("click UI Root/CardUpgrade/Upgrade");
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card0");
            g.Do("click UI Root/CardUpgrade/Cards/Grid/Card1");
            g.Do("click UI Root/CardUpgrade/Upgrade");
            g.Run(1f);
            Assert.Equal(GUIManager.Panel.CardUpgrade, GUIManager.CurrentPanel);
            Assert.Equal(150, ProfileManager.m_PlayerGold);
            Assert.Equal(150, Stored(g).Gold);
            Assert.Equal(3, Card(g, "v-u2").Level);
            Assert.NotNull(Card(g, "v-u5"));
        }
    }
}
