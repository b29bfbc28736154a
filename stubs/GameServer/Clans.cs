// Stands in for the game's HTTP server: companies (clans), their members and chat, and the company
// top list. Rank numbers and permissions come from the COMPANY_RANKS game config row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The client's CompanyManager values: creation cost and the member cap it shows ("n/50").</summary>
        const int ClanCost = 5000, MaxMembers = 50;

        int ClanScore(Clan c)
        {
            return c.Members.Sum(m => PlayerById(m.PlayerId).Score);
        }

        JsonObject ClanJson(Clan c)
        {
            return new JsonObject
            {
                ["_id"] = c.Id, ["name"] = c.Name, ["badge"] = c.Badge, ["description"] = c.Description, ["score"] = ClanScore(c),
                ["score_requirement"] = c.ScoreRequirement, ["type"] = c.Type,
                ["members"] = Array(c.Members, m =>
                {
                    Player x = PlayerById(m.PlayerId);
                    return new JsonObject { ["player_id"] = m.PlayerId, ["name"] = x.Name, ["xp"] = x.Xp, ["rank"] = m.Rank, ["score"] = x.Score };
                })
            };
        }

        JsonNode Reply(Clan c)
        {
            return new JsonObject { ["clan"] = ClanJson(c) };
        }

        /// <summary>
        /// The company with this id; refused with 404 and the given body (default {"msg"}) if there is none.
        /// GET /clan refuses with an empty body, which makes the client look for suggestions.
        /// </summary>
        Clan ClanById(string id, string refusal = null)
        {
            Clan c = State.Clans.Find(x => x.Id == id);
            if (c == null)
            {
                throw new Refused(404, "unknown company " + id, refusal);
            }
            return c;
        }

        static Member MemberOf(Clan c, string playerId)
        {
            return c.Members.Find(m => m.PlayerId == playerId);
        }

        List<JsonNode> Ranks()
        {
            return (Config("COMPANY_RANKS") as JsonArray ?? new JsonArray()).ToList();
        }

        bool Can(int rank, string permission)
        {
            JsonNode row = Ranks().FirstOrDefault(r => Int(r, "rank", 0) == rank);
            return Bool(row?["permission"], permission, false);
        }

        /// <summary>The lowest position, given to new members.</summary>
        int LowestRank()
        {
            return Ranks().Select(r => Int(r, "rank", 0)).DefaultIfEmpty(6).Max();
        }

        void Event(Clan c, string subType, string text)
        {
            c.Chat.Add(new ChatMessage { Id = NewId("m"), Type = "EVENT", SubType = subType, Msg = text });
        }

        void ApplySettings(Clan c, JsonNode b)
        {
            string name = (Str(b, "name") ?? c.Name ?? string.Empty).Trim(), type = Str(b, "type") ?? c.Type, badge = Str(b, "badge") ?? c.Badge;
            if (name == string.Empty || string.IsNullOrEmpty(badge) || (type != "OPEN" && type != "CLOSED"))
            {
                throw new Refused(400, "a company needs a name, a badge and type OPEN or CLOSED");
            }
            if (State.Clans.Any(x => x != c && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Refused(409, "the name is taken");
            }
            c.Name = name;
            c.Type = type;
            c.Badge = badge;
            c.Description = Str(b, "description") ?? c.Description;
            c.ScoreRequirement = Int(b, "score_requirement", c.ScoreRequirement);
        }

        JsonNode CreateClan(Player p, JsonNode b)
        {
            if (p.Clan != string.Empty)
            {
                throw new Refused(400, "already in a company");
            }
            if (p.Gold < ClanCost)
            {
                throw new Refused(402, "not enough gold");
            }
            Clan c = new Clan();
            ApplySettings(c, b);
            c.Id = NewId("clan");
            c.Members.Add(new Member { PlayerId = p.Id, Rank = 1 });
            p.Gold -= ClanCost;
            p.Clan = c.Id;
            State.Clans.Add(c);
            Event(c, "CREATE", p.Name + " founded the company");
            return Reply(c);
        }

        JsonNode UpdateClan(Player p, JsonNode b)
        {
            Clan c = ClanById(Str(b, "id"));
            Member me = MemberOf(c, p.Id);
            if (me == null || !Can(me.Rank, "settings"))
            {
                throw new Refused(403, "not allowed to change the settings");
            }
            ApplySettings(c, b);
            Event(c, "SETTINGS", p.Name + " changed the company settings");
            return Reply(c);
        }

        /// <summary>Companies whose name contains "item" (all for ""), by score.</summary>
        JsonNode SearchClans(JsonNode b)
        {
            string item = (Str(b, "item") ?? string.Empty).Trim();
            return Array(State.Clans.Where(c => c.Name.Contains(item, StringComparison.OrdinalIgnoreCase)).OrderByDescending(ClanScore).Take(20), c => ClanJson(c));
        }

        JsonNode JoinClan(Player p, JsonNode b)
        {
            Clan c = ClanById(Str(b, "id"));
            if (p.Clan != string.Empty || c.Type != "OPEN" || c.Members.Count >= MaxMembers || p.Score < c.ScoreRequirement)
            {
                throw new Refused(403, "cannot join this company");
            }
            c.Members.Add(new Member { PlayerId = p.Id, Rank = LowestRank() });
            c.Applicants.Remove(p.Id);
            p.Clan = c.Id;
            Event(c, "JOIN", p.Name + " joined the company");
            return Reply(c);
        }

        JsonNode ApplyToClan(Player p, JsonNode b)
        {
            Clan c = ClanById(Str(b, "clanId"));
            if (p.Clan != string.Empty)
            {
                throw new Refused(400, "already in a company");
            }
            if (!c.Applicants.Contains(p.Id))
            {
                c.Applicants.Add(p.Id);
                Event(c, "APPLY", p.Name + " asked to join");
            }
            return new JsonObject();
        }

        JsonNode LeaveClan(Player p, JsonNode b)
        {
            Clan c = ClanById(Str(b, "clanId"));
            Member me = MemberOf(c, p.Id);
            if (me == null)
            {
                throw new Refused(400, "not a member");
            }
            c.Members.Remove(me);
            p.Clan = string.Empty;
            Event(c, "LEAVE", p.Name + " left the company");
            if (c.Members.Count == 0)
            {
                State.Clans.Remove(c);
            }
            else if (!c.Members.Any(m => m.Rank == 1))
            {
                c.Members.OrderBy(m => m.Rank).ThenByDescending(m => PlayerById(m.PlayerId).Score).First().Rank = 1;
            }
            return new JsonObject();
        }

        /// <summary>Kick, or set the sent rank (promote = lower number). Only above the member, with the permission, and not to or above one's own rank.</summary>
        JsonNode ChangeMember(Player p, JsonNode b, bool kick)
        {
            Clan c = ClanById(Str(b, "clanId"));
            Member me = MemberOf(c, p.Id), member = MemberOf(c, Str(b, "memberId"));
            if (me == null || member == null)
            {
                throw new Refused(404, "not members of this company");
            }
            int rank = kick ? member.Rank : Int(b, "rank", member.Rank);
            string permission = kick ? "kick" : rank < member.Rank ? "promote" : "demote";
            if (me.Rank >= member.Rank || rank <= me.Rank || rank > LowestRank() || !Can(me.Rank, permission))
            {
                throw new Refused(403, "not allowed to " + permission);
            }
            Player x = PlayerById(member.PlayerId);
            if (kick)
            {
                c.Members.Remove(member);
                x.Clan = string.Empty;
                Event(c, "KICK", x.Name + " was removed from the company");
            }
            else if (rank != member.Rank)
            {
                Event(c, rank < member.Rank ? "PROMOTE" : "DEMOTE", x.Name + " is now " + Str(Ranks().FirstOrDefault(r => Int(r, "rank", 0) == rank), "name"));
                member.Rank = rank;
            }
            return Reply(c);
        }

        #region Chat

        Clan ChatClan(Player p, JsonNode b)
        {
            Clan c = ClanById(Str(b, "clanId"));
            if (MemberOf(c, p.Id) == null)
            {
                throw new Refused(403, "not a member");
            }
            return c;
        }

        static JsonNode ChatJson(ChatMessage m)
        {
            return new JsonObject
            {
                ["_id"] = m.Id, ["message"] = new JsonObject { ["type"] = m.Type, ["sub_type"] = m.SubType, ["msg"] = m.Msg },
                ["sender"] = new JsonObject { ["id"] = m.SenderId, ["name"] = m.SenderName }
            };
        }

        /// <summary>The messages after "newThan" (the last 50 without it), newest first.</summary>
        JsonNode GetChat(Player p, JsonNode b)
        {
            Clan c = ChatClan(p, b);
            string after = Str(b, "newThan");
            int from = after == null ? 0 : c.Chat.FindIndex(m => m.Id == after) + 1;
            return Array(c.Chat.Skip(Math.Max(from, c.Chat.Count - 50)).Reverse(), ChatJson);
        }

        JsonNode SendChat(Player p, JsonNode b)
        {
            Clan c = ChatClan(p, b);
            string text = Str(b, "message");
            if (string.IsNullOrEmpty(text))
            {
                throw new Refused(400, "empty message");
            }
            ChatMessage m = new ChatMessage { Id = NewId("m"), Type = "MESSAGE", SubType = "TEXT", Msg = text, SenderId = p.Id, SenderName = p.Name };
            c.Chat.Add(m);
            return ChatJson(m);
        }

        #endregion

        /// <summary>{toplist: companies by score with their members, position: [the given company's row] or []}.</summary>
        JsonNode ClanTopList(string limitText, string clanId)
        {
            List<Clan> ranked = State.Clans.OrderByDescending(ClanScore).ThenBy(c => c.Id, StringComparer.Ordinal).ToList();
            return Ranking(limitText, ranked, c => c.Id == clanId, c =>
            {
                JsonObject o = ClanJson(c);
                o.Remove("_id");
                o["id"] = c.Id;
                return o;
            });
        }
    }
}
