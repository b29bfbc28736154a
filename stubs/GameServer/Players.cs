// Stands in for the game's HTTP server: the profile, the unit and command cards (deck, level-up,
// rank-up), chests and the player top list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The client's caps for a card (CardUpgradePanel).</summary>
        const int MaxLevel = 10, MaxCardRank = 6;

        JsonNode GetPlayer(string device, string name)
        {
            if (string.IsNullOrEmpty(device))
            {
                throw new Refused(400, "no device id (x-dev)");
            }
            Player p = State.Players.Find(x => x.Device == device);
            if (p == null)
            {
                p = JsonSerializer.Deserialize<Player>(_start, Options);
                p.Id = NewId("p");
                p.Device = device;
                p.Token = NewToken();
                p.Name = name ?? string.Empty;
                p.FreeChestTime = Clock();
                foreach (Card c in p.Units.Concat(p.Commands))
                {
                    c.Id = NewId(p.Units.Contains(c) ? "u" : "c");
                }
                State.Players.Add(p);
            }
            AccrueFreeChests(p);
            JsonNode reply = Profile(p);
            p.Sessions++;
            return reply;
        }

        static JsonObject Profile(Player p)
        {
            return new JsonObject
            {
                ["playerId"] = p.Id, ["token"] = p.Token, ["name"] = p.Name, ["clan"] = p.Clan, ["score"] = p.Score, ["xp"] = p.Xp,
                ["campaign_progress"] = p.CampaignProgress, ["gold"] = p.Gold, ["silver_keys"] = p.SilverKeys, ["golden_keys"] = p.GoldenKeys,
                ["tutorial_completed"] = p.TutorialCompleted, ["sessions"] = p.Sessions,
                ["free_chest"] = new JsonObject { ["timestamp"] = p.FreeChestTime.ToString(), ["stack"] = p.FreeChestStack }
            };
        }

        static JsonNode UpdatePlayer(Player p, JsonNode b)
        {
            p.Name = Str(b, "name") ?? p.Name;
            p.Score = Int(b, "score", p.Score);
            p.Xp = Int(b, "xp", p.Xp);
            p.Gold = Int(b, "gold", p.Gold);
            p.SilverKeys = Int(b, "silver_keys", p.SilverKeys);
            p.GoldenKeys = Int(b, "golden_keys", p.GoldenKeys);
            p.CampaignProgress = Int(b, "campaign_progress", p.CampaignProgress);
            p.TutorialCompleted = Bool(b, "tutorial_completed", p.TutorialCompleted);
            return Profile(p);
        }

        static JsonNode RenewToken(Player p)
        {
            p.Token = NewToken();
            return new JsonObject { ["token"] = p.Token };
        }

        #region Cards

        static JsonObject CardJson(Card c, bool unit)
        {
            return new JsonObject
            {
                ["_id"] = c.Id, ["rank"] = c.Rank, ["level"] = c.Level, ["experience"] = c.Experience, ["battle_deck_position"] = c.Deck,
                [unit ? "unit_type" : "command_type"] = c.Type, ["is_new"] = c.IsNew
            };
        }

        /// <summary>The client parses any body of the UnityWebRequest replies that carry this list, so their refusals carry one too.</summary>
        static JsonArray CardsJson(Player p, bool unit)
        {
            return Array(unit ? p.Units : p.Commands, c => CardJson(c, unit));
        }

        static Card CardById(List<Card> cards, string id)
        {
            Card card = cards.Find(c => c.Id == id);
            if (card == null)
            {
                throw new Refused(404, "unknown card " + id);
            }
            return card;
        }

        static JsonNode MarkViewed(List<Card> cards, string body)
        {
            foreach (string id in Ids(Bundle(body)))
            {
                CardById(cards, id).IsNew = false;
            }
            return new JsonObject();
        }

        /// <summary>Form fields player_id, position, unit|command_to_add_id, unit|command_to_remove_id; replies with the whole list.</summary>
        static JsonNode UpdateDeck(Player p, string body, bool unit)
        {
            List<Card> cards = unit ? p.Units : p.Commands;
            Dictionary<string, string> form = Form(body);
            string kind = unit ? "unit" : "command", add, remove, text;
            form.TryGetValue(kind + "_to_add_id", out add);
            form.TryGetValue(kind + "_to_remove_id", out remove);
            int position;
            Card toAdd = cards.Find(c => c.Id == add), toRemove = cards.Find(c => c.Id == remove);
            if (!form.TryGetValue("position", out text) || !int.TryParse(text, out position) || position < 0
                || (!string.IsNullOrEmpty(add) && toAdd == null) || (!string.IsNullOrEmpty(remove) && toRemove == null))
            {
                throw new Refused(400, "bad deck update", CardsJson(p, unit).ToJsonString(Options));
            }
            if (toRemove != null)
            {
                toRemove.Deck = -1;
            }
            if (toAdd != null)
            {
                cards.ForEach(c => c.Deck = c.Deck == position ? -1 : c.Deck);
                toAdd.Deck = position;
            }
            return CardsJson(p, unit);
        }

        /// <summary>
        /// {xp_required, fuse_xp, fuse_cost} of a card, looked up as the client does: level_stats entries inherit
        /// from the entry before; an exact rank and level wins, else the last entry at or below both. Null if none.
        /// </summary>
        int[] StatOrNull(string type, int rank, int level, bool unit)
        {
            int[] found = null;
            foreach (JsonNode top in unit ? _unitStats : _commandStats)
            {
                if (Str(top, unit ? "unit_type" : "command_type") != type)
                {
                    continue;
                }
                int[] v = { 1000, 0, 0 };
                foreach (JsonNode e in new[] { top }.Concat((top["level_stats"] as JsonArray) ?? new JsonArray()))
                {
                    v = new[] { Int(e, "xp_required", v[0]), Int(e, "fuse_xp", v[1]), Int(e, "fuse_cost", v[2]) };
                    int r = Int(e, "rank", -1), l = Int(e, "level", -1);
                    if (r == rank && l == level)
                    {
                        return v;
                    }
                    if (r > 0 && l > 0 && r <= rank && l <= level)
                    {
                        found = v;
                    }
                }
            }
            return found;
        }

        int[] Stat(Card c, bool unit)
        {
            int[] stat = StatOrNull(c.Type, c.Rank, c.Level, unit);
            if (stat == null)
            {
                throw new Refused(404, "no stats for " + c.Type);
            }
            return stat;
        }

        /// <summary>Body {enhance, destroy: same-kind ids, command|unit: other-kind ids}; the reply's "units" holds the card's own kind.</summary>
        JsonNode LevelUp(Player p, JsonNode body, bool unit)
        {
            List<Card> own = unit ? p.Units : p.Commands, other = unit ? p.Commands : p.Units;
            Card target = CardById(own, Str(body, "enhance"));
            List<Tuple<Card, bool>> sacrificed = Ids(body["destroy"]).Select(id => Tuple.Create(CardById(own, id), unit))
                .Concat(Ids(body[unit ? "command" : "unit"]).Select(id => Tuple.Create(CardById(other, id), !unit))).ToList();
            if (sacrificed.Count == 0 || sacrificed.Any(s => s.Item1 == target))
            {
                throw new Refused(400, "no cards to merge");
            }
            int xp = 0, cost = 0;
            foreach (Tuple<Card, bool> s in sacrificed)
            {
                int[] stat = Stat(s.Item1, s.Item2);
                xp += stat[1];
                cost += stat[2];
            }
            if (p.Gold < cost)
            {
                throw new Refused(402, "not enough gold");
            }
            p.Gold -= cost;
            target.Experience += xp;
            while (target.Level < MaxLevel && target.Experience >= Stat(target, unit)[0])
            {
                target.Level++;
            }
            foreach (Tuple<Card, bool> s in sacrificed)
            {
                (s.Item2 ? p.Units : p.Commands).Remove(s.Item1);
            }
            return new JsonObject { ["gold"] = p.Gold, ["units"] = CardsJson(p, unit) };
        }

        /// <summary>Allowed when the client offers it: level 10, rank below 6, XP over the threshold; costs RANK_COST "to" the new rank.</summary>
        JsonNode RankUp(Player p, string cardId, bool unit)
        {
            Card c = CardById(unit ? p.Units : p.Commands, cardId);
            int[] previous = c.Rank > 1 ? StatOrNull(c.Type, c.Rank - 1, c.Level, unit) : null;
            if (c.Level < MaxLevel || c.Rank >= MaxCardRank || c.Experience < Stat(c, unit)[0] - (previous == null ? 0 : previous[0]))
            {
                throw new Refused(400, "the card cannot rank up yet");
            }
            JsonNode row = (Config("RANK_COST") as JsonArray ?? new JsonArray()).FirstOrDefault(r => Int(r, "to", 0) == c.Rank + 1);
            int cost = Int(row, "cost", 0);
            if (p.Gold < cost)
            {
                throw new Refused(402, "not enough gold");
            }
            p.Gold -= cost;
            c.Rank++;
            c.Level = 1;
            c.Experience = 0;
            return CardJson(c, unit);
        }

        #endregion

        #region Chests

        /// <summary>FREE_CHEST_STACK {max, interval}: one free chest per interval seconds, stacking up to max.</summary>
        void AccrueFreeChests(Player p)
        {
            JsonNode rule = Config("FREE_CHEST_STACK");
            int max = Int(rule, "max", 1), interval = Math.Max(1, Int(rule, "interval", 14400));
            long now = Clock(), due = (now - p.FreeChestTime) / interval;
            if (p.FreeChestStack >= max)
            {
                p.FreeChestTime = now;
            }
            else if (due > 0)
            {
                p.FreeChestStack = (int)Math.Min(max, p.FreeChestStack + due);
                p.FreeChestTime = p.FreeChestStack >= max ? now : p.FreeChestTime + due * interval;
            }
        }

        int Draw(JsonNode range)
        {
            JsonArray a = range as JsonArray;
            return a == null ? 0 : _random.Next((int)a[0], (int)a[1] + 1);
        }

        /// <summary>Takes the chest's cost, then draws from its "rewards": gold and golden_keys [min, max], a card from the "cards" weights, its rank from the "ranks" weights (rank 1 first).</summary>
        JsonNode OpenChest(Player p, string chestId)
        {
            JsonNode chest = _chests.FirstOrDefault(c => Str(c, "chest_id") == chestId);
            if (chest == null)
            {
                throw new Refused(404, "unknown chest " + chestId);
            }
            int cost = Int(chest, "cost", 0);
            string currency = Str(chest, "currency");
            if (currency == "FREE")
            {
                AccrueFreeChests(p);
            }
            int balance = currency == "GOLD" ? p.Gold : currency == "SILVER_KEYS" ? p.SilverKeys : currency == "GOLDEN_KEYS" ? p.GoldenKeys : currency == "FREE" ? p.FreeChestStack : 0;
            int price = currency == "FREE" ? 1 : cost;
            if (balance < price)
            {
                throw new Refused(402, currency == "FREE" ? "no free chest yet" : "not enough " + currency);
            }
            p.Gold -= currency == "GOLD" ? price : 0;
            p.SilverKeys -= currency == "SILVER_KEYS" ? price : 0;
            p.GoldenKeys -= currency == "GOLDEN_KEYS" ? price : 0;
            p.FreeChestStack -= currency == "FREE" ? price : 0;

            JsonNode rewards = chest["rewards"];
            int gold = Draw(rewards["gold"]), keys = Draw(rewards["golden_keys"]);
            List<int> rankWeights = ((rewards["ranks"] as JsonArray) ?? new JsonArray(1)).Select(w => (int)w).ToList();
            int rank = 1 + Pick(rankWeights);
            List<KeyValuePair<string, JsonNode>> cards = ((rewards["cards"] as JsonObject) ?? new JsonObject()).ToList();
            p.Gold += gold;
            p.GoldenKeys += keys;
            JsonObject reply = new JsonObject { ["rank"] = rank, ["gold"] = gold, ["golden_keys"] = keys };
            if (cards.Count > 0)
            {
                string type = cards[Pick(cards.Select(c => (int)c.Value).ToList())].Key;
                bool unit = _unitStats.Any(s => Str(s, "unit_type") == type);
                (unit ? p.Units : p.Commands).Add(new Card { Id = NewId(unit ? "u" : "c"), Type = type, Rank = rank, IsNew = true });
                reply[unit ? "unit" : "command"] = type;
            }
            reply["gold_balance"] = p.Gold;
            reply["silver_key_balance"] = p.SilverKeys;
            reply["gold_key_balance"] = p.GoldenKeys;
            reply["all_units"] = CardsJson(p, true);
            reply["all_commands"] = CardsJson(p, false);
            return reply;
        }

        /// <summary>An index drawn by weight.</summary>
        int Pick(List<int> weights)
        {
            int roll = _random.Next(Math.Max(1, weights.Sum()));
            for (int i = 0; i < weights.Count; i++)
            {
                roll -= weights[i];
                if (roll < 0)
                {
                    return i;
                }
            }
            return 0;
        }

        #endregion

        /// <summary>{toplist: the first limit players by medals, position: [the asking player's row]}.</summary>
        JsonNode TopList(string limitText, Player me)
        {
            List<Player> ranked = State.Players.OrderByDescending(x => x.Score).ThenByDescending(x => x.Xp).ThenBy(x => x.Id, StringComparer.Ordinal).ToList();
            return Ranking(limitText, ranked, x => x == me, x => new JsonObject { ["id"] = x.Id, ["name"] = x.Name, ["score"] = x.Score, ["xp"] = x.Xp });
        }
    }
}
