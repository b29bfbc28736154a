/*
 * Drives the game through a GameHarness the way a player would: it clicks, drags and double-taps
 * named HUD elements at screen points, then checks battle state, HUD text and the saved server
 * profile. Each test builds its own harness for the veteran device and waits in the lobby with
 * RunUntil, and most start a battle from there. Run advances game time, and Do runs a command
 * whose returned text the asserts search. World points become drag targets through Screen, and
 * TimeOut ends a match by its clock. The later tests pin down the numbers the jobs rest on: damage
 * factors, capture ticks, supply regeneration, winners and rewards, and the bot's unit picks.
 */
using System.Linq;
using CharacterModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle jobs (J32-J46) as a player runs them, then the rules they rest on. The battle
    /// camera maps world (x, z) to screen (640 + 9x, 432 + 9z).
    /// </summary>
    public class BattleJobsTests
    {
        const string Veteran = "device-veteran";
        /// <summary>
        /// The drop point for most deployments. Screen(0, 2) gives 640 + 0 and 432 + 18, so this is
        /// world (0, 2), and J41 shows a squad dropped here takes the flag.
        /// </summary>
        const string VictoryPoint = "640 450";

        /// <summary>
        /// Fails the test unless, within RunUntil's default wait, the lobby menu exists and its
        /// name field reads Veteran, the name the later HUD checks expect.
        /// </summary>
        static GameHarness Lobby()
        {
            GameHarness g = new GameHarness(Veteran);
            Assert.True(g.RunUntil(() => LobbyMainMenu.instance && LobbyMainMenu.instance.playerNameInput.value == "Veteran"));
            return g;
        }

        /// <summary>
        /// A mode, when given, is clicked before Start, so it picks the kind of match Start
        /// launches (J43 passes DestroyHQ). Without one, the match is the ranked one that J32
        /// checks.
        /// </summary>
        static GameHarness Battle(string mode = null)
        {
            GameHarness g = Lobby();
            if (mode != null)
            {
                g.Do("click UI Root/Lobby/Battle/" + mode);
            }
            g.Do("click UI Root/Lobby/Battle/Start");
            Assert.True(g.RunUntil(() => MatchManager.instance && MatchManager.instance.matchStarted));
            return g;
        }

        /// <summary>
        /// LastOrDefault takes the newest squad of that type and team that still has members. It
        /// gives null when none exists, which J37 relies on to show a refused card.
        /// </summary>
        static Squad Own(CharacterManager.CharacterTypes type, int team = 0)
        {
            return Squad.allInstances.LastOrDefault(s => s.Type == type && s.team == team && s.characters.Count > 0);
        }

        /// <summary>
        /// Turns world (x, z) into the camera's tap and drag coordinates. For example, (-40, 20)
        /// gives 640 - 360 and 432 + 180, which is "280 612". The sums are floats, so fractional
        /// inputs print with decimals.
        /// </summary>
        static string Screen(float x, float z)
        {
            return (640 + 9 * x) + " " + (432 + 9 * z);
        }

        /// <summary>Ends the match by its clock and waits for the lobby to load again.</summary>
        static void TimeOut(GameHarness g)
        {
            // Setting endTime to now leaves no time on the clock. The ten-second wait then covers
            // the match ending until MatchManager is gone and the lobby is back.
            MatchManager.instance.endTime = Time.realtimeSinceStartup;
            Assert.True(g.RunUntil(() => !MatchManager.instance && LobbyMainMenu.instance, 10));
        }

        [Fact]
        public void J32_RankedSearchHostsAndPlaysTheBot()
        {
            using GameHarness g = Battle();
            // With no mode clicked, Start gives a ranked match that this client hosts with one
            // player and one bot. The player's side is team 0, and its HUD slot shows the profile
            // name.
            Assert.True(NGNetworkManager.instance.IsHosting);
            Assert.Equal(MatchCategory.RankedMatch, NGNetworkManager.instance._matchCategory);
            Assert.Equal(1, MatchManager.instance.playerAmount);
            Assert.Equal(1, MatchManager.instance.botAmount);
            Assert.Equal(0, Squad.playerInstance.team);
            Assert.Contains("Name \"Veteran\"", g.Do("show HUD/TopCenter/Team0"));
        }

        [Fact]
        public void J33_MatchSetUpIntroTimerAndSupplyBanner()
        {
            using GameHarness g = Lobby();
            g.Do("click UI Root/Lobby/Battle/Start");
            // The intro panel is read while the match is still starting, a tenth of a second in.
            // Once matchStarted is set, within 5 s, the panel is gone.
            Assert.True(g.RunUntil(() => MatchManager.instance && MatchManager.instance.matchStarting));
            g.Run(0.1f);
            string intro = g.Do("show HUD/PreBattle/BattleStart");
            Assert.Contains("PlayerName \"Veteran\"", intro);
            Assert.Contains("OpponentName \"" + MatchManager.instance.team1name + "\"", intro);
            Assert.Contains("PlayerRank [" + ProfileManager.GetRankIconNameForXP(MatchManager.instance.team0xp) + "]", intro);
            Assert.Contains("OpponentRank [" + ProfileManager.GetRankIconNameForXP(MatchManager.instance.team1xp) + "]", intro);
            Assert.True(g.RunUntil(() => MatchManager.instance.matchStarted, 5));
            Assert.DoesNotContain("BattleStart", g.Do("show HUD/PreBattle"));
            // A fresh match has five capture points: two energy, two supply and one flag.
            var points = CaptureAreaComponent.allInstances;
            Assert.Equal(2, points.Count(p => p.CurrentType == CaptureAreaComponent.PointType.Energy));
            Assert.Equal(2, points.Count(p => p.CurrentType == CaptureAreaComponent.PointType.Supply));
            Assert.Single(points, p => p.CurrentType == CaptureAreaComponent.PointType.Flag);
            g.Run(1);
            Assert.InRange(MatchManager.instance.totalTimeLeft, 177, 179);

            // Leaving 61 s and then running 1.5 s puts the clock near 59.5 s, where supply gain is
            // doubled. Rules_SupplyRegenCapAndDoubling shows that 60 s left already doubles. The
            // banner text shows, and two seconds later that element is gone.
            MatchManager.instance.endTime = Time.realtimeSinceStartup + 61;
            g.Run(1.5f);
            Assert.True(MatchManager.instance._supplyDoubled);
            Assert.Contains("SUPPLY GAIN DOUBLED", g.Do("show HUD/SupplyBanner"));
            g.Run(2);
            Assert.DoesNotContain("SupplyGainDoubled", g.Do("show HUD/SupplyBanner"));
        }

        [Fact]
        public void J34_TheBotDeploysAndHeadsForAPoint()
        {
            using GameHarness g = Battle();
            Assert.True(g.RunUntil(() => Squad.allInstances.Any(s => s.isBot && s.characters.Count > 0), 15));
            Squad bot = Squad.allInstances.First(s => s.isBot);
            Assert.Equal(1, bot.team);
            Assert.NotNull(bot.GetComponent<BotAI>());
            Assert.InRange(bot.transform.position.x, 49f, 51f);
            Assert.True(g.RunUntil(() => bot.movement.wantedSquadPosition != Vector3.zero, 5));
            float distance = CaptureAreaComponent.allInstances.Min(p => ToolKit.Distance2D(p.transform.position, bot.movement.wantedSquadPosition));
            Assert.True(distance < 8f);
        }

        [Fact]
        public void J35_CampaignBattleAndItsRewards()
        {
            using GameHarness g = Lobby();
            // The campaign button names the next battle, here the second, which the match then
            // reports as BattleIndex 2.
            Assert.Contains("Battle 2: Hedgerows", g.Do("show UI Root/Lobby/Campaign"));
            g.Do("click UI Root/Lobby/Campaign");
            Assert.True(g.RunUntil(() => MatchManager.instance && MatchManager.instance.matchStarted));
            Assert.Equal(2, MatchManager.m_CampaignBattleData.BattleIndex);
            Assert.Equal("Cpt. Vogel", MatchManager.instance.team1name);
            g.Run(1);
            // "2:5" matches any reading from 2:50 to 2:59, one second after the start.
            Assert.Contains("Timer \"2:5", g.Do("show HUD/TopCenter"));
            // Zeroing the enemy score makes the timed-out battle a win. The asserts then show 300
            // more gold and campaign progress of 2, both locally and on the server.
            MatchManager.instance.team1score = 0;
            int gold = ProfileManager.m_PlayerGold;
            TimeOut(g);
            Assert.Equal(gold + 300, ProfileManager.m_PlayerGold);
            Assert.Equal(2, ProfileManager.m_CampaignProgress);
            Assert.Equal(2, g.Server.State.Players.First(p => p.Device == Veteran).CampaignProgress);
        }

        [Fact]
        public void J36_TutorialOfANewDevice()
        {
            using GameHarness g = new GameHarness("tutorial-device");
            // The new device is taken into the tutorial match with no click, which may take up to
            // 40 s.
            Assert.True(g.RunUntil(() => MatchManager.instance && MatchManager.instance.matchStarting, 40));
            Assert.True(g.RunUntil(() => MatchManager.instance.matchStarted, 1));
            Assert.Equal(MatchCategory.Tutorial, NGNetworkManager.instance._matchCategory);
            Assert.Equal("Sgt. Brandt", MatchManager.instance.team1name);
            // Unlike a normal battle, team 0 starts at 80 points, there is no timer, the light
            // infantry and mortar cards are shown, and there is no Card3.
            Assert.Equal(80, MatchManager.instance.team0score);
            string hud = g.Do("show HUD");
            Assert.DoesNotContain("Timer", hud);
            Assert.Contains("Image [UnitIcon_LIGHT_INFANTRY]", hud);
            Assert.Contains("Image [UnitIcon_MORTAR]", hud);
            Assert.DoesNotContain("Card3", hud);
            Assert.True(g.RunUntil(() => Squad.allInstances.Any(s => s.isBot && s.characters.Count > 0), 5));
            Squad bot = Squad.allInstances.First(s => s.isBot);
            Assert.Equal(1, bot.team);
            // The bot's target is taken as the capture point nearest its wanted position, and in
            // the tutorial that point is not the flag.
            CaptureAreaComponent target = CaptureAreaComponent.allInstances.OrderBy(p => ToolKit.Distance2D(p.transform.position, bot.movement.wantedSquadPosition)).First();
            Assert.NotEqual(CaptureAreaComponent.PointType.Flag, target.CurrentType);
            // Quitting ends the tutorial early, yet the server still records it as completed.
            g.Do("click HUD/Quit");
            Assert.True(g.RunUntil(() => !MatchManager.instance && LobbyMainMenu.instance, 10));
            Assert.True(g.Server.State.Players.First(p => p.Device == "tutorial-device").TutorialCompleted);
        }

        [Fact]
        public void J37_DeployASquadByDraggingAUnitCard()
        {
            using GameHarness g = Battle();
            float supply = MatchManager.instance.GetManPower(0);
            int squads = Squad.allInstances.Count;
            // a card without a name label drags without an error
            Player.Commands.Find("HUD/CardSelection/Cards/Card0").GetComponent<CardSelectionButton>()._cardName = null;
            // Debug writes every message to Console.Error, so a StringWriter swapped in here
            // captures any exception the drag logs. The old writer is put back before the asserts.
            System.IO.TextWriter stderr = System.Console.Error;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetError(log);
            // "640 150" is world (0, about -31.3). The unchanged squad count shows this drop made
            // no squad.
            g.Do("drag HUD/CardSelection/Cards/Card0 640 150");
            System.Console.SetError(stderr);
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.Equal(squads, Squad.allInstances.Count);
            g.Do("drag HUD/CardSelection/Cards/Card0 " + VictoryPoint);
            Squad squad = Own(CharacterManager.CharacterTypes.LIGHT_INFANTRY);
            // The 1.5 to 2 drop in supply leaves room for supply regained during the drag.
            Assert.InRange(MatchManager.instance.GetManPower(0), supply - 2, supply - 1.5f);
            Assert.Equal(4, squad.characters.Count);
            // The squad of four appears near x = -50, not at the drop point at x = 0, mirroring
            // the bot's x near 50 in J34.
            Assert.InRange(squad.leaderCharacter.transform.position.x, -51f, -49f);
            Assert.Contains("Countdown", g.Do("show HUD/CardSelection/Cards/Card0"));

            // With supply cut to 1, dragging the second card makes no squad, so Own finds no heavy
            // infantry.
            MatchManager.instance.team0manpower = 1;
            g.Run(0.1f);
            g.Do("drag HUD/CardSelection/Cards/Card1 " + VictoryPoint);
            Assert.Null(Own(CharacterManager.CharacterTypes.HEAVY_INFANTRY));

            // Six more seconds take the leader from about -50 toward the drop point at x = 0, into
            // the range -30 to -10.
            g.Run(6);
            Assert.InRange(squad.leaderCharacter.transform.position.x, -30f, -10f);
        }

        [Fact]
        public void J38_CommandStrikeHitsTheEnemiesInItsRadius()
        {
            using GameHarness g = Battle();
            Building_HQ hq = Building_HQ.team1;
            // Ten supply pays for the strike card. The supply left must lie between 10 minus its
            // cost and half a unit above that, the slack being regeneration.
            MatchManager.instance.team0manpower = 10;
            g.Run(0.2f);
            // Screen(55, 0) is "1135 432", world (55, 0), aimed at the enemy side where each
            // agent's distance to the team 1 HQ is then measured.
            g.Do("drag HUD/CardSelection/Cards/Card4 " + Screen(55, 0));
            Squad strike = Squad.allInstances.Last(s => s.CommandType == CommandModule.CommandManager.CommandTypes.NAVAL_BOMBARDMENT);
            CommandModule.CommandStat stat = CommandModule.CommandManager.GetCommandStats(strike.CommandType, strike.Rank, strike.Level);
            Assert.InRange(MatchManager.instance.GetManPower(0), 10 - stat.DeployCost, 10.5f - stat.DeployCost);
            Assert.Equal(stat.NumberOfAgents, strike.commandAgents.Count);
            Assert.True(strike.commandAgents.All(a => a.transform.position.y >= 200f && ToolKit.Distance2D(a.transform.position, hq.transform.position) <= stat.CommandRadius));
            // Each agent deals full DamageOfAgents at distance 0 and nothing at RadiusOfAgents or
            // beyond, with SmoothStep in between. An agent at half the radius gives t = 0.5, and
            // 3·0.25 - 2·0.125 = 0.5, so half the damage.
            float expected = strike.commandAgents.Sum(a =>
            {
                float d = ToolKit.Distance2D(a.transform.position, hq.transform.position);
                return d < stat.RadiusOfAgents ? Mathf.SmoothStep(0, stat.DamageOfAgents, 1 - d / stat.RadiusOfAgents) : 0f;
            });
            // The wait ends when every agent object is destroyed. After that, the HQ's health must
            // match the expected damage to one decimal place.
            Assert.True(g.RunUntil(() => strike.commandAgents.All(a => !a), 20));
            Assert.Equal(hq.maxHealth - expected, hq.health, 1);
        }

        [Fact]
        public void J39_DoubleTapSendsOwnSquadsToThePoint()
        {
            using GameHarness g = Battle();
            g.Do("drag HUD/CardSelection/Cards/Card0 " + VictoryPoint);
            Squad squad = Own(CharacterManager.CharacterTypes.LIGHT_INFANTRY);
            g.Run(1);
            // "280 612" maps back to exactly (-40, 0, 20), so the wanted position is compared
            // without tolerance.
            g.Do("doubletap " + Screen(-40, 20));
            Assert.Equal(new Vector3(-40, 0, 20), squad.movement.wantedSquadPosition);
            // the leader still faces along x when it sets off, so it starts slower than it wants
            CharacterMovement leader = squad.leaderCharacter.movement;
            Assert.True(g.RunUntil(() => leader.wantedVelocity > 0, 3));
            Assert.True(squad.leaderCharacter.navAgent.velocity.magnitude < leader.wantedVelocity * 0.9f);
            g.Run(5);
            // Five seconds on, the leader has moved past z = 8 toward the tapped point at z = 20.
            Assert.True(squad.leaderCharacter.transform.position.z > 8f);
        }

        [Fact]
        public void J40_DrawAPathFromTheSquadsBar()
        {
            using GameHarness g = Battle();
            g.Do("drag HUD/CardSelection/Cards/Card0 " + VictoryPoint);
            Squad squad = Own(CharacterManager.CharacterTypes.LIGHT_INFANTRY);
            g.Run(1);
            // The drag starts on the squad's health bar, named by unit type and netId, and ends at
            // Screen(-45, -20), "235 252". More than three waypoints and spline knots show a drawn
            // path rather than a single target.
            g.Do("drag UI Root/Battle/Bars/HealthBar LIGHT_INFANTRY " + squad.netId + " " + Screen(-45, -20));
            Assert.True(squad.leaderCharacter.movement.waypoints.Count > 3);
            Assert.True(squad.movement.trail.spline.knots.Count > 3);
            Assert.True(g.RunUntil(() => squad.leaderCharacter.transform.position.z < -10f, 10));
        }

        [Fact]
        public void J41_CaptureTheVictoryPointAndDrainTheEnemy()
        {
            using GameHarness g = Battle();
            g.Do("drag HUD/CardSelection/Cards/Card0 " + VictoryPoint);
            CaptureAreaComponent flag = CaptureAreaComponent.allInstances.First(p => p.CurrentType == CaptureAreaComponent.PointType.Flag);
            // The squad dropped at the victory point takes the flag within 25 s, and the capture
            // bar then names the owner.
            Assert.True(g.RunUntil(() => flag.CurrentTeamOwner == 0, 25));
            Assert.Contains("Flag: Veteran", g.Do("show UI Root/Battle/Bars/CaptureBar VictoryPoint"));
            int points = MatchManager.instance.team1score;
            // Holding the flag drains the enemy's score by 4 to 8 points over three seconds.
            g.Run(3);
            Assert.InRange(MatchManager.instance.team1score, points - 8, points - 4);
        }

        [Fact]
        public void J42_UnitsTargetTakeCoverShootAndDie()
        {
            using GameHarness g = Battle();
            // Screen(-10, 8) is "550 504". A wanted position of zero means the squad has no goal
            // left, and only then is the enemy spawned at (0, 0, 8), ten units along x.
            g.Do("drag HUD/CardSelection/Cards/Card0 " + Screen(-10, 8));
            Squad squad = Own(CharacterManager.CharacterTypes.LIGHT_INFANTRY);
            Assert.True(g.RunUntil(() => squad.movement.wantedSquadPosition == Vector3.zero, 15));
            MatchManager.instance.team1manpower = 10;
            MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.HEAVY_INFANTRY, 1, 1, new Vector3(0, 0, 8), new Vector3(0, 0, 8));
            Squad enemy = Own(CharacterManager.CharacterTypes.HEAVY_INFANTRY, 1);
            Assert.True(g.RunUntil(() => squad.leaderCharacter.shootAI.currentTarget is Character c && c.team == 1, 3));
            // the leader takes the free cover point of the wall at (-12, 6) on the side away from the enemy
            Assert.True(g.RunUntil(() => squad.leaderCharacter.isInCover, 5));
            Assert.True(g.RunUntil(() => enemy.characters.Any(c => c.health < c.maxHealth), 5));
            // One death on either side is enough, as long as the dead character carries
            // CharacterCleanup.
            Assert.True(g.RunUntil(() => squad.characters.Concat(enemy.characters).Any(c => !c.isAlive && c.GetComponent<CharacterCleanup>()), 20));
        }

        [Fact]
        public void J43_DestroyHQMode()
        {
            using GameHarness g = Battle(mode: "DestroyHQ");
            Assert.Equal(MatchType.DestroyHQ, NGNetworkManager.instance._matchType);
            // In this mode the HUD has no Quit button, and the bars include the enemy HQ's health.
            Assert.DoesNotContain("Quit", g.Do("show HUD"));
            Assert.Contains("HealthBar HQ1", g.Do("show UI Root/Battle/Bars"));
            MatchManager.instance.team1manpower = 10;
            MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.LIGHT_INFANTRY, 1, 1, new Vector3(-40, 0, 0), new Vector3(-40, 0, 0));
            // A team 1 light infantry squad spawned at (-40, 0, 0) must damage team 0's HQ within
            // 10 s.
            Assert.True(g.RunUntil(() => Building_HQ.team0.health < Building_HQ.team0.maxHealth, 10));
            int deaths = 0;
            InterfaceInstances.onDeath += unit => deaths++;
            // The first hit takes exactly the HQ's remaining health. The extra 100 then lands on a
            // destroyed building, and onDeath must fire only once.
            Building_HQ.team1.TakeDamage(Building_HQ.team1.health);
            Building_HQ.team1.TakeDamage(100);
            Assert.Equal(1, deaths);
            Assert.True(g.RunUntil(() => !MatchManager.instance && LobbyMainMenu.instance, 10));
            Assert.Equal(GUIManager.Panel.VictoryScreen, GUIManager.CurrentPanel);
        }

        [Fact]
        public void J44_BattleHUDShowsTimerPointsSupplyAndMinimap()
        {
            using GameHarness g = Battle();
            g.Run(2);
            string hud = g.Do("show HUD");
            Assert.Contains("Timer \"2:5", hud);
            Assert.Contains("Points \"100\"", hud);
            Assert.Contains("Name \"" + MatchManager.instance.team1name + "\"", hud);
            // The HUD amount is a whole number. It must equal the supply rounded down, or one
            // less, so a change of supply between HUD update and this read still passes.
            int shown = int.Parse(System.Text.RegularExpressions.Regex.Match(hud, "Amount \"(\\d+)\"").Groups[1].Value);
            Assert.InRange(shown, (int)MatchManager.instance.GetManPower(0) - 1, (int)MatchManager.instance.GetManPower(0));
            Assert.Contains("Max \"/10\"", hud);
            g.Do("drag HUD/CardSelection/Cards/Card0 " + VictoryPoint);
            g.Run(1);
            // Split yields one more piece than there are "Own [" icons, so five pieces mean four
            // icons, one per member of the dropped squad.
            Assert.Equal(4, g.Do("show UI Root/Battle/Minimap").Split("Own [").Length - 1);
        }

        [Fact]
        public void J45_TimeOutScoresTheMatchAndShowsTheResults()
        {
            using GameHarness g = Battle();
            // An enemy score of 90 makes the timed-out match a victory. It brings 20 medals and 25
            // XP, and the server stores the medals as Score along with 13 silver keys.
            MatchManager.instance.team1score = 90;
            int xp = ProfileManager.m_PlayerXP, medals = ProfileManager.m_PlayerMedals;
            TimeOut(g);
            Assert.Equal(GUIManager.Panel.VictoryScreen, GUIManager.CurrentPanel);
            g.Run(4);
            string results = g.Do("show UI Root/VictoryScreen");
            Assert.Contains("Result \"VICTORY\"", results);
            Assert.Contains("Total \"" + (medals + 20) + "\"", results);
            Assert.Equal(xp + 25, ProfileManager.m_PlayerXP);
            GameServer.Player saved = g.Server.State.Players.First(p => p.Device == Veteran);
            Assert.Equal(medals + 20, saved.Score);
            Assert.Equal(13, saved.SilverKeys);
            // Continue on the results panel returns to the lobby panel.
            g.Do("click UI Root/VictoryScreen/Continue");
            Assert.Equal(GUIManager.Panel.Lobby, GUIManager.CurrentPanel);
        }

        [Fact]
        public void Rules_AnOpponentWhoLeavesLosesTheMatch()
        {
            using GameHarness g = Battle();
            MatchManager.instance.team1score = 90;
            // A server disconnect, here with a null connection, zeroes the opponent's score, so
            // the match ends as the player's victory.
            NGNetworkManager.instance.OnServerDisconnect(null);
            Assert.Equal(0, MatchManager.instance.team1score);
            Assert.True(g.RunUntil(() => !MatchManager.instance && LobbyMainMenu.instance, 10));
            Assert.Equal(GUIManager.Panel.VictoryScreen, GUIManager.CurrentPanel);
        }

        [Fact]
        public void J46_BattleMusicAndBackToMenuMusic()
        {
            using GameHarness g = Battle();
            string battle = g.Do("show Managers");
            // The Managers text lists what each audio source plays. During a match that is battle
            // music and ambience. After the win it is menu music and the victory sound, with no
            // ambience.
            Assert.Contains("Music playing battleMusic", battle);
            Assert.Contains("Ambience playing ambience", battle);
            // a looping sound follows its transform; a spatial one-shot without a clip plays nothing
            Transform follow = new GameObject("Follow").transform;
            AudioSource loop = AudioManager.instance.PlayLooping(AudioManager.instance.gainXPSound, follow);
            follow.position = new Vector3(10, 0, 5);
            g.Run(0.1f);
            Assert.Equal(follow.position, loop.transform.position);
            Assert.Null(AudioManager.instance.PlayOneShot(null, follow));
            MatchManager.instance.team1score = 90;
            TimeOut(g);
            string lobby = g.Do("show Managers");
            Assert.Contains("Music playing menuMusic", lobby);
            Assert.Contains("playing victorySound", lobby);
            Assert.DoesNotContain("Ambience playing", lobby);
        }

        // The rules the jobs rest on.

        [Fact]
        public void Rules_DamageTypesAndMatrix()
        {
            using GameHarness g = Lobby();
            // The three types beat each other in a circle: piercing beats armour plating, plating
            // beats explosive, and explosive beats piercing, each at 1.2. The reverse gives 0.8,
            // and equal types give 1.
            Assert.Equal(1.2f, DamageType.CalculateStrength(DamageType.Type.Piercing, DamageType.Type.ArmorPlating));
            Assert.Equal(1.2f, DamageType.CalculateStrength(DamageType.Type.ArmorPlating, DamageType.Type.Explosive));
            Assert.Equal(1.2f, DamageType.CalculateStrength(DamageType.Type.Explosive, DamageType.Type.Piercing));
            Assert.Equal(0.8f, DamageType.CalculateStrength(DamageType.Type.Piercing, DamageType.Type.Explosive));
            Assert.Equal(1f, DamageType.CalculateStrength(DamageType.Type.Piercing, DamageType.Type.Piercing));
            // GetDamage scales a base of 50 by the factor for the unit pair, checked to three
            // decimals. 60 is 50 × 1.2, 12 is 50 × 0.24 and 36 is 50 × 0.72.
            Assert.Equal(60f, GameConfig.GetDamage(50f, CharacterManager.CharacterTypes.LIGHT_INFANTRY, CharacterManager.CharacterTypes.M4_SHERMAN), 3);
            Assert.Equal(12f, GameConfig.GetDamage(50f, CharacterManager.CharacterTypes.SNIPER, CharacterManager.CharacterTypes.M4_SHERMAN), 3);
            Assert.Equal(36f, GameConfig.GetDamage(50f, CharacterManager.CharacterTypes.BAZOOKA, CharacterManager.CharacterTypes.LIGHT_INFANTRY), 3);
            // An attacker of type NONE, or a command attack, leaves the base damage unchanged.
            Assert.Equal(50f, GameConfig.GetDamage(50f, CharacterManager.CharacterTypes.NONE, CharacterManager.CharacterTypes.MORTAR));
            Assert.Equal(50f, GameConfig.GetDamage(50f, CommandModule.CommandManager.CommandTypes.MISSILE_STRIKE, CharacterManager.CharacterTypes.M4_SHERMAN));
        }

        [Fact]
        public void Rules_CaptureProgressOwnershipAndEnergyCap()
        {
            using GameHarness g = Battle();
            CaptureAreaComponent depot = CaptureAreaComponent.allInstances.First(p => p.name.EndsWith("SupplyDepot1"));
            g.Do("drag HUD/CardSelection/Cards/Card0 " + Screen(-25, 15));
            // Screen(-25, 15) is "415 567", the drop from which the squad walks into SupplyDepot1.
            Assert.True(g.RunUntil(() => depot.m_totalCaptureAmount > 0, 10));
            // a tick adds 0.05 for each member inside, up to the squad's four
            Assert.InRange(depot.m_totalCaptureAmount, 0.05f, 0.2001f);
            // While capture progress builds, the owner stays -1, meaning neutral, until it passes
            // to team 0 within 3 s.
            Assert.Equal(-1, depot.CurrentTeamOwner);
            Assert.True(g.RunUntil(() => depot.CurrentTeamOwner == 0, 3));
            // Owning the depot raises team 0's supply cap by 1. Supply set to 10.8 would reach
            // 11.3 after a second at 0.5 a second, but stops at 11, and the HUD shows /11.
            Assert.Equal(1, MatchManager.instance.team0scorecapincrease);
            MatchManager.instance.team0manpower = 10.8f;
            g.Run(1);
            Assert.Equal(11f, MatchManager.instance.team0manpower);
            string supply = g.Do("show HUD/Supply");
            Assert.Contains("Max \"/11\"", supply);
            Assert.Contains("Rate \"15/sec\"", supply);

            g.Do("doubletap " + Screen(-45, -20));
            // left alone, the owner keeps the point while its progress drains, 0.05 a tick
            Assert.True(g.RunUntil(() => depot.m_totalCaptureAmount < 0.9f, 10));
            Assert.Equal(0, depot.CurrentTeamOwner);
            // Once the progress has drained far enough, the point turns neutral again within 15 s,
            // and the cap increase returns to 0.
            Assert.True(g.RunUntil(() => depot.CurrentTeamOwner == -1, 15));
            Assert.Equal(0, MatchManager.instance.team0scorecapincrease);
        }

        [Fact]
        public void Rules_TwoSquadsDroppedAtOnceKeepFinitePositions()
        {
            using GameHarness g = Battle();
            // Ten supply pays for both cards. "600 460" and "700 460" are world (about -4.4, 3.1)
            // and (about 6.7, 3.1), some 11 apart.
            MatchManager.instance.team0manpower = 10;
            g.Run(0.2f);
            g.Do("drag HUD/CardSelection/Cards/Card0 600 460");
            g.Do("drag HUD/CardSelection/Cards/Card1 700 460");
            g.Run(3);
            var own = Squad.allInstances.Where(s => s.team == 0 && s.characters.Count > 0).ToList();
            Assert.Equal(2, own.Count);
            // Both squads must exist, and no member's x or z may be NaN or infinite three seconds
            // later.
            Assert.All(own.SelectMany(s => s.characters), c => Assert.True(float.IsFinite(c.transform.position.x) && float.IsFinite(c.transform.position.z)));
        }

        [Fact]
        public void Rules_SupplyRegenCapAndDoubling()
        {
            using GameHarness g = Battle();
            MatchManager mm = MatchManager.instance;
            // Setting supply to 2 and running one second gives 2.5, so regeneration is 0.5 a
            // second. Supply at 9.8 stops at the cap of 10. With 60 s left the rate doubles, so 2
            // becomes 3.
            mm.team0manpower = 2;
            g.Run(1);
            Assert.Equal(2.5f, mm.team0manpower, 3);
            mm.team0manpower = 9.8f;
            g.Run(1);
            Assert.Equal(10f, mm.team0manpower);
            mm.endTime = Time.realtimeSinceStartup + 60;
            mm.team0manpower = 2;
            g.Run(1);
            Assert.Equal(3f, mm.team0manpower, 3);
            // Removing 5 from 3 stops at 0 rather than going negative.
            mm.RemoveManPower(0, 5);
            Assert.Equal(0f, mm.team0manpower);
        }

        [Fact]
        public void Rules_WinnerAndLossRewards()
        {
            using GameHarness g = Battle();
            MatchManager mm = MatchManager.instance;
            // With equal scores, the team with more supply wins, and a tie in supply goes to team
            // 0. Supply of 3 against 4 gives team 1, and 4 against 4 gives team 0.
            mm.team0score = mm.team1score = 50;
            mm.team0manpower = 3;
            mm.team1manpower = 4;
            Assert.Equal(1, mm.GetWinningTeam());
            mm.team0manpower = 4;
            Assert.Equal(0, mm.GetWinningTeam());
            // Raising team 1 to 60 makes the time-out a defeat. A defeat still pays 5 XP, costs 29
            // medals and gives no silver keys.
            mm.team1score = 60;
            int xp = ProfileManager.m_PlayerXP, medals = ProfileManager.m_PlayerMedals, keys = ProfileManager.m_PlayerSilverKeys;
            TimeOut(g);
            Assert.Equal(GUIManager.Panel.DefeatScreen, GUIManager.CurrentPanel);
            Assert.Equal(xp + 5, ProfileManager.m_PlayerXP);
            Assert.Equal(medals - 29, ProfileManager.m_PlayerMedals);
            Assert.Equal(keys, ProfileManager.m_PlayerSilverKeys);
            Assert.Contains("Result \"DEFEAT\"", g.Do("show UI Root/DefeatScreen"));
        }

        [Fact]
        public void Rules_BotUnitChoice()
        {
            using GameHarness g = Lobby();
            // Configure sets up the bot's unit list. After the 200 draws, spawnedTypes must hold
            // one to four types, all from that list.
            BotAI.Configure();
            var inConfig = BotAI.GetData().Units.Select(u => u.type).ToList();
            // Units with a BattleDeckPosition of 0 or more are in the battle deck. ToDictionary
            // throws if two of them share a type.
            var deck = PlayerUnitsModule.PlayerUnitsManager._playerunits.Where(u => u.BattleDeckPosition >= 0).ToDictionary(u => u.Type);
            CharacterManager.CharacterTypes type = CharacterManager.CharacterTypes.NONE;
            int rank = 0, level = 0;
            for (int i = 0; i < 200; i++)
            {
                // the first listed unit is always a candidate, so only a full type list without it
                // can leave no pick and fall back to a random type at rank 1, level 1
                bool mayFallBack = BotAI.spawnedTypes.Count == 4 && !BotAI.spawnedTypes.Contains(inConfig[0]);
                BotAI.NextUnitToSpawn(ref type, ref rank, ref level);
                if (!mayFallBack)
                {
                    Assert.Contains(type, inConfig);
                    // A type that is also in the player's battle deck is spawned at that deck
                    // entry's rank and level.
                    if (deck.ContainsKey(type))
                    {
                        Assert.Equal((deck[type].Rank, deck[type].Level), (rank, level));
                    }
                }
            }
            Assert.InRange(BotAI.spawnedTypes.Count, 1, 4);
            Assert.All(BotAI.spawnedTypes, t => Assert.Contains(t, inConfig));
        }
    }
}
