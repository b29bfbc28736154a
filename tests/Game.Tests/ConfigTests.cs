/*
 * Loads config, rank and stat tables straight from JSON strings into the static managers and
 * checks their lookups, with no server involved. The constructor resets shared state through
 * GameHarness.Fresh. Because xUnit builds a new instance for each test, every test starts from
 * empty tables.
 */
using CharacterModule;
using CommandModule;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J01's rules: the game config rows, ranks by XP, and the stat tables' fallback lookups.
    /// </summary>
    public class ConfigTests
    {
        public ConfigTests()
        {
            GameHarness.Fresh();
        }

        [Fact]
        public void GameConfigKeepsKnownKeysAndTheFirstNumberOfOtherKeys()
        {
            // The rows cover a known key, a known key with a text value, a repeated key, a text
            // value, an empty key and a row with no value; the load must get through all of them
            // without throwing.
            GameConfig.LoadConfig(new JSONObject(@"[
                {""key"": ""BASE_SUPPLY_CAP"", ""value"": 40},
                {""key"": ""RANKED_BATTLE_DURATION"", ""value"": ""long""},
                {""key"": ""J01_FIRST"", ""value"": 7},
                {""key"": ""J01_FIRST"", ""value"": 9},
                {""key"": ""J01_NAME"", ""value"": ""Bot""},
                {""key"": """", ""value"": 1},
                {""key"": ""J01_NO_VALUE""}]"));

            Assert.Equal(40, GameConfig.BASE_SUPPLY_CAP);
            // The repeated key keeps its first value, 7, not the later 9; the key with no value
            // falls back to the caller's default of 3.
            Assert.Equal(7f, GameConfig.GetConfigValue("J01_FIRST", 0f));
            Assert.Equal("Bot", GameConfig.GetConfigValue("J01_NAME", "none"));
            Assert.Equal(3f, GameConfig.GetConfigValue("J01_NO_VALUE", 3f));
            Assert.True(GameConfig._gameConfigLoaded);
        }

        [Fact]
        public void RankForXpIsTheLastThresholdReached()
        {
            // The rows are out of order. 99 is below rank 2's 100, 180 lies between 100 and 250,
            // and 5000 is past the top threshold.
            RankConfig ranks = new RankConfig(new JSONObject(@"[
                {""rank"": 1, ""require_xp"": 0}, {""rank"": 3, ""require_xp"": 250}, {""rank"": 2, ""require_xp"": 100}]"));

            Assert.Equal(1, ranks.GetRankForXP(99));
            Assert.Equal(2, ranks.GetRankForXP(180));
            Assert.Equal(3, ranks.GetRankForXP(5000));
            Assert.Equal(3, ranks.MaxRank);
            // A rank past MaxRank has no threshold and returns 99999999.
            Assert.Equal(99999999, ranks.GetXPForRank(4));
        }

        [Fact]
        public void StatLookupsFallBackToTheLastLowerRankOrLevel()
        {
            CharacterManager.OnUnitStatsLoaded(@"[{""unit_type"": ""SNIPER"", ""name"": ""Sniper"", ""rank"": 1, ""level"": 1, ""max_health"": 50,
                ""level_stats"": [{""rank"": 1, ""level"": 2, ""max_health"": 60}, {""rank"": 2, ""level"": 1}]}]");
            CommandManager.OnCommandStatsLoaded(@"[{""command_type"": ""MINES"", ""rank"": 1, ""level"": 1, ""damage_of_agents"": 30,
                ""level_stats"": [{""rank"": 1, ""level"": 3, ""damage_of_agents"": 45}]}]");

            // SNIPER has its own row at (1,2). (2,3) has none, so it takes the rank-2 level-1 row;
            // that row leaves max_health out and keeps the 60 of the row before it, and the name
            // comes from the base entry. MINES at level 5 takes the level-3 row's 45, and a type
            // with no entry gives null.
            CharacterStat exact = CharacterManager.GetCharacterStats(CharacterManager.CharacterTypes.SNIPER, 1, 2);
            CharacterStat lower = CharacterManager.GetCharacterStats(CharacterManager.CharacterTypes.SNIPER, 2, 3);
            CommandStat command = CommandManager.GetCommandStats(CommandManager.CommandTypes.MINES, 1, 5);

            Assert.Equal(60f, exact.MaxHealth);
            Assert.Equal(2, lower.Rank);
            Assert.Equal(60f, lower.MaxHealth);
            Assert.Equal("Sniper", lower.Name);
            Assert.Equal(45, command.DamageOfAgents);
            Assert.Null(CharacterManager.GetCharacterStats(CharacterManager.CharacterTypes.RANGER, 1, 1));
        }
    }
}
