// Stands in for the game's HTTP server: answers every request the client sends (ref SERVER.md) on
// 127.0.0.1 from the JSON files in data/, keeping players, cards and companies in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        public static string DefaultDataDir { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

        /// <summary>Everything the requests change; lock it while reading it from another thread.</summary>
        public readonly State State;
        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        public Action<string> Log;

        /// <summary>Reads the data's snake_case names; writes text unescaped where JSON allows (names, chat).</summary>
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly HashSet<string> Words = new HashSet<string> { "gameconfig", "rank", "campaign", "bot", "chest", "open", "unitstats", "commandstats", "building", "weapon",
            "player", "update", "renew_token", "player_unit", "player_command", "mark_viewed", "levelup", "rankup", "update_units_to_deck", "update_commands_to_deck",
            "clan", "create", "search", "join", "member", "kick", "role", "leave", "apply", "request", "clanchat", "message", "get", "send", "toplist", "clantoplist", "iap", "purchase" };

        readonly string _dir, _start;
        readonly Random _random;
        readonly JsonArray _gameConfig, _ranks, _campaign, _bots, _chests, _unitStats, _commandStats, _buildings, _weapons;
        HttpListener _listener;
        Thread _thread;

        public Server(string dataDir = null)
        {
            _dir = dataDir ?? DefaultDataDir;
            _random = new Random(1);
            _gameConfig = Load("gameconfig");
            _ranks = Load("rank");
            _campaign = Load("campaign");
            _bots = Load("bot");
            _chests = Load("chest");
            _unitStats = Load("unitstats");
            _commandStats = Load("commandstats");
            _buildings = Load("building");
            _weapons = Load("weapon");
            _start = File.ReadAllText(Path.Combine(_dir, "start.json"));
            State = new State
            {
                Players = JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(Path.Combine(_dir, "players.json")), Options),
                Clans = JsonSerializer.Deserialize<List<Clan>>(File.ReadAllText(Path.Combine(_dir, "clans.json")), Options)
            };
            foreach (Player p in State.Players)
            {
                p.Token = NewToken();
            }
        }

        JsonArray Load(string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(_dir, name + ".json"))).AsArray();
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port) and returns the port.</summary>
        public int Start(int port)
        {
            for (int attempt = 0; _listener == null; attempt++)
            {
                int p = port;
                if (p == 0)
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    p = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    listener.Start();
                    _listener = listener;
                    Port = p;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                }
            }
            HttpListener running = _listener;
            _thread = new Thread(() => Loop(running)) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
            return Port;
        }

        public void Stop()
        {
            if (_listener == null)
            {
                return;
            }
            _listener.Close();
            _listener = null;
            _thread.Join();
        }

        void Loop(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Serve(context);
            }
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Tuple<int, string> reply;
            lock (State)
            {
                reply = Handle(req.HttpMethod, req.Url.AbsolutePath, req.Headers, body);
            }
            if (Log != null)
            {
                Log(req.HttpMethod + " " + req.Url.AbsolutePath + " -> " + reply.Item1);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
            try
            {
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
            }
        }

        /// <summary>A refused request: its status and body (by default {"msg": reason}).</summary>
        class Refused : Exception
        {
            public readonly int Status;
            public readonly string Body;

            public Refused(int status, string msg, string body = null) : base(msg)
            {
                Status = status;
                Body = body ?? new JsonObject { ["msg"] = msg }.ToJsonString(Options);
            }
        }

        /// <summary>A header value read as the UTF-8 bytes the client sent; the listener reads each byte as a character.</summary>
        static string Utf8(string value)
        {
            return value == null ? null : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
        }

        /// <summary>Routes on the method and the literal path segments; the other segments are the ids, in order.</summary>
        Tuple<int, string> Handle(string method, string path, NameValueCollection headers, string body)
        {
            List<string> words = new List<string>(), ids = new List<string>();
            foreach (string segment in path.Substring(1).Split('/'))
            {
                (Words.Contains(segment) && ids.Count == 0 ? words : ids).Add(segment);
            }
            Func<int, string> id = i => i < ids.Count ? ids[i] : string.Empty;
            string route = method + " " + string.Join("/", words);
            try
            {
                JsonNode reply;
                switch (route)
                {
                    case "GET gameconfig": reply = _gameConfig; break;
                    case "GET rank": reply = _ranks; break;
                    case "GET campaign": reply = _campaign; break;
                    case "GET bot": reply = _bots; break;
                    case "GET chest": reply = _chests; break;
                    case "GET unitstats": reply = _unitStats; break;
                    case "GET commandstats": reply = _commandStats; break;
                    case "GET building": reply = _buildings; break;
                    case "GET weapon": reply = _weapons; break;
                    case "GET player": reply = GetPlayer(Utf8(headers["x-dev"]), Utf8(headers["x-name"])); break;
                    case "POST player/update": reply = UpdatePlayer(PlayerById(id(0)), Bundle(body)); break;
                    case "GET player/renew_token": reply = RenewToken(PlayerById(id(0))); break;
                    case "GET player_unit": reply = CardsJson(PlayerById(id(0), "[]"), true); break;
                    case "GET player_command": reply = CardsJson(PlayerById(id(0), "[]"), false); break;
                    case "POST player_unit/mark_viewed": reply = MarkViewed(PlayerById(id(0)).Units, body); break;
                    case "POST player_command/mark_viewed": reply = MarkViewed(PlayerById(id(0)).Commands, body); break;
                    case "POST update_units_to_deck": reply = UpdateDeck(PlayerById(id(0), "[]"), body, true); break;
                    case "POST update_commands_to_deck": reply = UpdateDeck(PlayerById(id(0), "[]"), body, false); break;
                    case "POST player_unit/levelup": reply = LevelUp(PlayerById(id(0)), Parse(body), true); break;
                    case "POST player_command/levelup": reply = LevelUp(PlayerById(id(0)), Parse(body), false); break;
                    case "POST player_unit/rankup": reply = RankUp(PlayerById(id(0)), Str(Parse(body), "unit"), true); break;
                    case "POST player_command/rankup": reply = RankUp(PlayerById(id(0)), Str(Parse(body), "command"), false); break;
                    case "GET chest/open": reply = OpenChest(PlayerById(id(0)), id(1)); break;
                    case "POST iap/purchase": reply = new JsonObject { ["msg"] = "The store receipt could not be verified." }; break;
                    case "GET toplist": reply = TopList(id(0), PlayerById(id(1))); break;
                    case "GET clantoplist": reply = ClanTopList(id(0), ids.Count > 2 ? id(1) : string.Empty); break;
                    case "GET clan": reply = Reply(ClanById(id(0), string.Empty)); break;
                    case "POST clan/create": reply = CreateClan(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clan/update": reply = UpdateClan(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clan/search": reply = SearchClans(Bundle(body)); break;
                    case "POST clan/join": reply = JoinClan(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clan/member/kick": reply = ChangeMember(PlayerById(id(0)), Bundle(body), true); break;
                    case "POST clan/member/update/role": reply = ChangeMember(PlayerById(id(0)), Bundle(body), false); break;
                    case "POST clan/member/leave": reply = LeaveClan(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clan/member/apply/request": reply = ApplyToClan(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clanchat/message/get": reply = GetChat(PlayerById(id(0)), Bundle(body)); break;
                    case "POST clanchat/message/send": reply = SendChat(PlayerById(id(0)), Bundle(body)); break;
                    default: throw new Refused(404, "no such request: " + route);
                }
                return Tuple.Create(200, reply.ToJsonString(Options));
            }
            catch (Refused e)
            {
                // These replies are read for "msg" instead of the HTTP status (SERVER.md 0.4).
                bool msgStyle = route == "GET chest/open" || route == "POST iap/purchase" || route.EndsWith("/levelup") || route.EndsWith("/rankup");
                return Tuple.Create(msgStyle ? 200 : e.Status, e.Body);
            }
            catch (Exception e)
            {
                return Tuple.Create(500, new JsonObject { ["msg"] = e.Message }.ToJsonString(Options));
            }
        }

        #region Helpers

        /// <summary>The player with this id; refused with 404 and the given body (default {"msg"}) if there is none.</summary>
        Player PlayerById(string id, string refusal = null)
        {
            Player p = State.Players.Find(x => x.Id == id);
            if (p == null)
            {
                throw new Refused(404, "unknown player " + id, refusal);
            }
            return p;
        }

        string NewId(string prefix)
        {
            return prefix + State.NextId++;
        }

        static long Clock()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        static JsonNode Parse(string body)
        {
            try
            {
                JsonNode json = JsonNode.Parse(body);
                if (json != null)
                {
                    return json;
                }
            }
            catch (JsonException)
            {
            }
            throw new Refused(400, "the body is not JSON");
        }

        static JsonNode Bundle(string body)
        {
            JsonNode bundle = Parse(body)["bundle"];
            if (bundle == null)
            {
                throw new Refused(400, "no bundle");
            }
            return bundle;
        }

        static JsonValue Value(JsonNode n, string key)
        {
            JsonObject o = n as JsonObject;
            return o == null ? null : o[key] as JsonValue;
        }

        static string Str(JsonNode n, string key)
        {
            string s;
            JsonValue v = Value(n, key);
            return v != null && v.TryGetValue(out s) ? s : null;
        }

        static int Int(JsonNode n, string key, int def)
        {
            double d;
            JsonValue v = Value(n, key);
            return v != null && v.TryGetValue(out d) ? (int)d : def;
        }

        static bool Bool(JsonNode n, string key, bool def)
        {
            bool b;
            JsonValue v = Value(n, key);
            return v != null && v.TryGetValue(out b) ? b : def;
        }

        /// <summary>An id list sent as an array; anything else is empty.</summary>
        static List<string> Ids(JsonNode n)
        {
            string s;
            JsonArray a = n as JsonArray ?? new JsonArray();
            return a.Select(x => x is JsonValue v && v.TryGetValue(out s) ? s : null).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
        }

        static Dictionary<string, string> Form(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : string.Empty;
            }
            return form;
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        static JsonArray Array<T>(IEnumerable<T> items, Func<T, JsonNode> toJson)
        {
            return new JsonArray(items.Select(toJson).ToArray());
        }

        /// <summary>{toplist: the first limit rows of ranked, position: the rows of those that are mine}, each row with its place.</summary>
        static JsonNode Ranking<T>(string limitText, List<T> ranked, Func<T, bool> mine, Func<T, JsonObject> row)
        {
            int limit;
            if (!int.TryParse(limitText, out limit) || limit < 1)
            {
                throw new Refused(400, "bad limit");
            }
            Func<T, JsonNode> placed = x =>
            {
                JsonObject o = row(x);
                o["position"] = ranked.IndexOf(x) + 1;
                return o;
            };
            return new JsonObject { ["toplist"] = Array(ranked.Take(limit), placed), ["position"] = Array(ranked.Where(mine), placed) };
        }

        /// <summary>The value of a /gameconfig row.</summary>
        JsonNode Config(string key)
        {
            JsonNode row = _gameConfig.FirstOrDefault(r => Str(r, "key") == key);
            return row == null ? null : row["value"];
        }

        #endregion
    }
}
