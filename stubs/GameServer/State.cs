// Stands in for the game's HTTP server: the in-memory state it keeps (players, their cards, companies
// and their chat). Loaded from data/players.json and data/clans.json (snake_case field names).
using System.Collections.Generic;

namespace GameServer
{
    public class State
    {
        public List<Player> Players = new List<Player>();
        public List<Clan> Clans = new List<Clan>();
        public int NextId = 1;
    }

    public class Player
    {
        public string Id, Device, Token, Name = "", Clan = "";
        public int Score, Xp, Gold, SilverKeys, GoldenKeys, CampaignProgress, Sessions, FreeChestStack;
        /// <summary>Unix seconds of the last free chest received (counted from here to the next).</summary>
        public long FreeChestTime;
        public bool TutorialCompleted;
        public List<Card> Units = new List<Card>(), Commands = new List<Card>();
    }

    /// <summary>A unit or command card; Type is a CharacterTypes or CommandTypes name, Deck the battle deck slot or -1.</summary>
    public class Card
    {
        public string Id, Type;
        public int Rank = 1, Level = 1, Experience, Deck = -1;
        public bool IsNew;
    }

    public class Clan
    {
        public string Id, Name, Description = "", Badge, Type = "OPEN";
        public int ScoreRequirement;
        public List<Member> Members = new List<Member>();
        public List<string> Applicants = new List<string>();
        public List<ChatMessage> Chat = new List<ChatMessage>();
    }

    /// <summary>Rank 1 leads; a higher number is a lower position (COMPANY_RANKS).</summary>
    public class Member
    {
        public string PlayerId;
        public int Rank;
    }

    public class ChatMessage
    {
        public string Id, Type, SubType, Msg, SenderId = "", SenderName = "";
    }
}
