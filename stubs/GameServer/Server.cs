// Stand-in for the game server: answers /thug/services/<address> (directly or as an HTTP proxy) from
// in-memory users, tokens, scores and purchase tokens, with settings and catalogue from gameserver.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace GameServer
{
    public sealed class User
    {
        public int Id, Region, Balance, Score;
        public string Name, Password, CharacterConfig = "";
        public JsonObject Extra = new JsonObject { ["name"] = "", ["familyName"] = "", ["mobile"] = "", ["email"] = "", ["sex"] = -1 };
        public List<long> Achievements = new List<long>();
    }

    public sealed class Server
    {
        private const string Root = "/thug/services/";
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly JsonObject _data;
        private readonly List<User> _users = new List<User>();
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private readonly HashSet<string> _usedPurchaseTokens = new HashSet<string>();
        private HttpListener _listener;

        public int Port { get; private set; }

        public Server(string dataFile = null)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "gameserver.json"))).AsObject();
        }

        /// <summary>Port 0 picks a free port.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://+:" + port + "/");
            _listener.Start();
            Port = port;
            new Thread(Loop) { IsBackground = true }.Start(_listener);
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        /// <summary>Forgets the user's tokens, so the next call with one answers 401.</summary>
        public void ExpireTokens(string username)
        {
            lock (_users)
                foreach (var token in _tokens.Where(p => p.Value.Name == username).Select(p => p.Key).ToList())
                    _tokens.Remove(token);
        }

        private void Loop(object listener)
        {
            var l = (HttpListener)listener;
            while (l.IsListening)
            {
                HttpListenerContext context;
                try { context = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            (int status, object body) answer;
            try
            {
                var form = HttpUtility.ParseQueryString(request.Url.Query);
                if (request.HasEntityBody)
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                var auth = request.Headers["Authorization"];
                var bearer = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                var path = request.Url.AbsolutePath;
                var at = path.IndexOf(Root, StringComparison.Ordinal);
                lock (_users)
                    answer = at < 0 ? (404, "unknown address") : Handle(request.HttpMethod + " " + path.Substring(at + Root.Length), form, bearer);
            }
            catch (Exception e)
            {
                answer = (500, e.Message);
            }
            var text = answer.body as string ?? (answer.body is int n ? n.ToString() : JsonSerializer.Serialize(answer.body, Json));
            var bytes = Encoding.UTF8.GetBytes(text);
            try
            {
                context.Response.StatusCode = answer.status;
                context.Response.ContentType = (answer.body is string || answer.body is int ? "text/plain" : "application/json") + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                // Stopped (or the client left) while answering: nobody to answer.
            }
        }

        private (int, object) Handle(string call, NameValueCollection f, string bearer)
        {
            switch (call)
            {
                case "GET params/settings":
                    return (200, new { settings = _data["settings"] });
                case "GET user/regions":
                    return (200, _data["regions"]);
                case "POST user/login":
                {
                    var u = _users.FirstOrDefault(x => x.Name == f["username"]);
                    return u == null || u.Password != f["password"] ? (400, "invalid username or password") : (200, UserData(u, NewToken(u)));
                }
                case "POST user/register":
                {
                    var region = ParseInt(f["region"]);
                    if (string.IsNullOrEmpty(f["username"]) || string.IsNullOrEmpty(f["password"]) || RegionName(region) == null)
                        return (400, "username, password and a known region are needed");
                    if (_users.Any(x => x.Name == f["username"]))
                        return (409, "username is in use");
                    var startMoney = _data["settings"].AsArray().FirstOrDefault(s => (string)s["key"] == "StartMoney");
                    var u = new User { Id = _users.Count + 1, Name = f["username"], Password = f["password"], Region = region.Value, Balance = startMoney == null ? 0 : int.Parse((string)startMoney["value"]) };
                    _users.Add(u);
                    return (200, UserData(u, NewToken(u)));
                }
            }

            var user = bearer != null && _tokens.TryGetValue(bearer, out var known) ? known : null;
            if (user == null)
                return (401, "missing or unknown token");
            var board = _data["leaderBoard"];
            var ranked = _users.OrderByDescending(x => x.Score).ThenBy(x => x.Id).ToList();
            var regions = _data["regions"].AsArray().Select(r => new
            {
                regionId = (int)r["id"], name = (string)r["name"],
                score = _users.Where(x => x.Region == (int)r["id"]).Sum(x => x.Score),
                population = _users.Count(x => x.Region == (int)r["id"])
            }).OrderByDescending(r => r.score).ThenBy(r => r.regionId).ToList();
            var top = ranked.Take((int)board["top"]).Select((x, i) => Entry(x, i + 1)).ToList();
            var target = _users.FirstOrDefault(x => x.Id == ParseInt(f["userId"]));
            var index = ranked.IndexOf(target);
            var from = Math.Max(0, index - (int)board["window"]);
            var window = ranked.Skip(from).Take(index + (int)board["window"] + 1 - from).Select((x, i) => Entry(x, from + i + 1)).ToList();

            switch (call)
            {
                case "GET leader-board/top-players":
                    return (200, new { players = top });
                case "GET leader-board/top-regions":
                    return (200, new { regions = regions.Take((int)board["top"]).Select(r => new { r.regionId, r.name, r.score }) });
                case "GET leader-board/popular-regions":
                    return (200, new { regions = regions.OrderByDescending(r => r.population).ThenBy(r => r.regionId).Take((int)board["top"]).Select(r => new { r.regionId, r.name, r.population }) });
                case "GET leader-board/region-rank":
                {
                    var rank = regions.FindIndex(r => r.regionId == ParseInt(f["region"]));
                    return rank < 0 ? (404, "unknown region") : (200, rank + 1);
                }
                case "GET leader-board/player-rank":
                    return index < 0 ? (404, "unknown user") : (200, index + 1);
                case "GET leader-board/rank-window":
                    return index < 0 ? (404, "unknown user") : (200, new { ranking = window });
                case "GET leader-board/player-rank-info":
                    return index < 0 ? (404, "unknown user") : (200, new { ranking = window, topPlayers = top, rank = index + 1 });
                case "GET achievements/user-achievements":
                    return target == null ? (404, "unknown user") : (200, new { achievements = target.Achievements });
                case "GET asset/item-list":
                    return (200, new { items = _data["items"] });
                case "GET asset/set-list":
                    return (200, new { sets = _data["sets"] });
                case "GET asset/package-list":
                {
                    var version = ParseInt(f["version"]) ?? 0;
                    return (200, new
                    {
                        packages = _data["packages"].AsArray().Where(p => ((int?)p["version"] ?? 0) <= version).Select(p =>
                        {
                            var package = p.DeepClone().AsObject();
                            package.Remove("version");
                            package["info"] = p["info"]?.ToJsonString();
                            return package;
                        })
                    });
                }
                case "GET user/extra-info":
                    return (200, user.Extra);
                case "POST user/update-extra-info":
                {
                    if (f["sex"] != null && ParseInt(f["sex"]) is not (-1 or 0 or 1))
                        return (400, "sex is -1, 0 or 1");
                    foreach (var key in new[] { "name", "familyName", "mobile", "email" })
                        if (f[key] != null) user.Extra[key] = f[key];
                    if (f["sex"] != null) user.Extra["sex"] = ParseInt(f["sex"]);
                    return (200, user.Extra);
                }
                case "POST user/update-character-config":
                    if (f["characterConfig"] == null)
                        return (400, "characterConfig is needed");
                    user.CharacterConfig = f["characterConfig"];
                    return (200, UserData(user, bearer));
            }

            if (f["userId"] != null && ParseInt(f["userId"]) != user.Id)
                return (400, "userId is not the signed-in user");
            switch (call)
            {
                case "POST achievements/add-score":
                {
                    var score = ParseInt(f["score"]);
                    var coin = ParseInt(f["coin"] ?? "0");
                    if (score == null || coin == null)
                        return (400, "score and coin are numbers");
                    user.Score += score.Value;
                    user.Balance += coin.Value;
                    if (long.TryParse(f["achievementId"], out var achievement) && !user.Achievements.Contains(achievement))
                        user.Achievements.Add(achievement);
                    return (200, UserData(user, bearer));
                }
                case "POST purchase/package-sold":
                {
                    var package = _data["packages"].AsArray().FirstOrDefault(p => (string)p["id"] == f["packageId"]);
                    var token = f["purchaseToken"] ?? "";
                    if (package == null || !Regex.IsMatch(token, (string)_data["purchaseTokenPattern"]))
                        return (500, "invalid purchase token or package");
                    if (!_usedPurchaseTokens.Add(token))
                        return (403, "purchase token already used");
                    user.Balance += (int)package["value"];
                    return (200, UserData(user, bearer));
                }
            }
            return (404, "unknown address");
        }

        private string NewToken(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return token;
        }

        private static int? ParseInt(string s) => int.TryParse(s, out var n) ? n : null;

        private string RegionName(int? id) => (string)_data["regions"].AsArray().FirstOrDefault(r => (int)r["id"] == id)?["name"];

        private object UserData(User u, string token) =>
            new { access_token = token, userId = u.Id, username = u.Name, region = u.Region, balance = u.Balance, score = u.Score };

        private object Entry(User u, int rank) =>
            new { rank, username = u.Name, score = u.Score, regionName = RegionName(u.Region), characterConfig = u.CharacterConfig };
    }
}
