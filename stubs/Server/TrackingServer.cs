// Stands in for the tracking server that the app calls (login.ashx, s.ashx, registration.ashx, getImage.ashx):
// an HttpListener on 127.0.0.1 that answers every action from in-memory state seeded by data.json.
// Dates in data.json and track times are minutes from the server's start, so units are live.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Builds its state once in the constructor; Start then serves requests on a background task,
    /// one at a time under a lock on Data, which CommandsOf takes as well, and Stop closes the
    /// listener so the waiting GetContext throws and the loop returns. Sign-in stores the user
    /// object under a random cookie in _sessions, and every s.ashx action except getmodels answers
    /// 401 without that cookie. Each unit's Track is expanded once into points Step seconds apart,
    /// and Positions hands out only those whose SentOn lies at least ReceiveDelay seconds in the
    /// past, so tracks grow as time passes. JSON answers go out in an envelope holding Status, the
    /// server time in Unix milliseconds and, when not null, Result.
    /// </summary>
    public class TrackingServer
    {
        private static readonly string[] DateNames = { "Created", "Edited", "MessageTime", "LastUpdated" };
        private const int ReceiveDelay = 2;

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<int, List<(DateTime At, JObject Position)>> _tracks = new Dictionary<int, List<(DateTime, JObject)>>();
        private int _lastUnitId;

        /// <summary>
        /// The live state (Models, News, Defaults, Users with their Units, Contacts, PushMessages,
        /// Notifications and PushTokens). Lock it while reading from another thread.
        /// </summary>
        public JObject Data { get; }
        public DateTime StartTime { get; }
        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/";

        /// <summary>
        /// Port 0 picks a free loopback port. Without a data file, data.json beside the assembly is used.
        /// </summary>
        public TrackingServer(int port, string dataFile = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            dataFile = dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(TrackingServer).Assembly.Location), "data.json");
            _folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));

            var now = DateTime.UtcNow;
            StartTime = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

            Data = (JObject)Parse(File.ReadAllText(dataFile));

            foreach (var p in Data.Descendants().OfType<JProperty>().Where(p => DateNames.Contains(p.Name) && p.Value.Type == JTokenType.Integer).ToList())
                p.Value = Date(StartTime.AddMinutes((int)p.Value));

            foreach (var unit in AllUnits())
            {
                unit["Commands"] = new JArray();
                if (unit["Track"] != null)
                    _tracks[(int)unit["Id"]] = BuildTrack((JObject)unit["Track"]);
            }

            _lastUnitId = AllUnits().Max(u => (int)u["Id"]);

            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();

            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;

                    try
                    {
                        ctx = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    lock (Data)
                        Handle(ctx);
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>
        /// The command texts AddCommand recorded for a unit, oldest first.
        /// </summary>
        public List<string> CommandsOf(int unitId)
        {
            lock (Data)
                return AllUnits().First(u => (int)u["Id"] == unitId)["Commands"].Select(t => (string)t).ToList();
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                var raw = ctx.Request.RawUrl;
                var q = raw.IndexOf('?');
                var file = (q < 0 ? raw : raw.Substring(0, q)).Split('/').Last().ToLowerInvariant();
                var query = (q < 0 ? "" : raw.Substring(q + 1)).Split('&').Where(s => s.Length > 0).Select(s => s.Split('=', 2))
                    .GroupBy(kv => WebUtility.UrlDecode(kv[0]), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.First().ElementAtOrDefault(1) ?? ""), StringComparer.OrdinalIgnoreCase);
                string Q(string name) => query.TryGetValue(name, out var v) ? v : null;

                var action = (Q("action") ?? "").ToLowerInvariant();
                var cookie = ctx.Request.Cookies["session"]?.Value;
                var user = cookie != null && _sessions.TryGetValue(cookie, out var u) ? u : null;
                var unit = user == null ? null : Units(user).FirstOrDefault(x => (string)x["Id"] == (Q("ids") ?? Q("id") ?? Q("unitId")));
                var status = "OK";
                JToken result = null;

                if (file == "s.ashx" && action != "getmodels" && user == null)
                {
                    Reply(ctx, 401, "application/json", Envelope("NOT_SIGNED_IN", null));
                    return;
                }

                switch (file == "s.ashx" || file == "registration.ashx" ? action : file)
                {
                    case "login.ashx":
                        user = Users().FirstOrDefault(x => Same(x["Login"], Q("login")) && (string)x["Password"] == Q("password"));
                        if (user == null)
                        {
                            status = "ERROR";
                            break;
                        }
                        cookie = Guid.NewGuid().ToString("N");
                        _sessions[cookie] = user;
                        ctx.Response.Headers.Add("Set-Cookie", $"session={cookie}; Path=/");
                        result = PublicUser(user);
                        break;

                    case "getimage.ashx":
                        var id = Q("id");
                        if (!AllUnits().Any(x => Same(((string)x["Icon"]?["PublicId"])?.Replace('\\', '/'), id)))
                        {
                            Reply(ctx, 404, "text/plain", "no such image");
                            return;
                        }
                        Reply(ctx, 200, "image/png", File.ReadAllBytes(Path.Combine(_folder, id)));
                        return;

                    case "getmodels":
                        result = Data["Models"];
                        break;

                    case "addpushtoken":
                        ((JArray)user["PushTokens"]).Add(Parse(Q("PushToken")));
                        Console.WriteLine($"Push token of {user["Login"]}: {Q("PushToken")}");
                        result = true;
                        break;

                    case "getunits":
                        result = new JArray(Units(user).Select(UnitJson));
                        break;

                    case "getunit":
                        result = unit == null ? null : UnitJson(unit);
                        status = unit == null ? "ERROR" : status;
                        break;

                    case "getlastpositions":
                        // The client's since is its last SentOn + 100 ms with the ms part replaced: back off 1.1 s.
                        result = new JArray(Positions(unit, Ms(Q("since")).AddMilliseconds(-1100), DateTime.MaxValue));
                        break;

                    case "getpositions":
                        result = new JArray(Positions(unit, Ms(Q("from")).AddTicks(-1), Ms(Q("to"))));
                        break;

                    case "gettweets":
                        result = Data["News"];
                        break;

                    case "getcontacts":
                        result = user["Contacts"];
                        break;

                    case "getpushmessagelist":
                        result = user["PushMessages"];
                        break;

                    case "getnotifications":
                        result = user["Notifications"];
                        break;

                    case "setnotificationpush":
                        var rule = user["Notifications"].FirstOrDefault(n => (string)n["Id"] == Q("Id"));
                        var push = user["Contacts"].FirstOrDefault(c => (string)c["Type"] == "TE_PUSH");
                        if (rule != null && push != null)
                        {
                            var ids = (JArray)rule["Reaction"]["ContactIds"];
                            foreach (var t in ids.Where(t => (int)t == (int)push["Id"]).ToList())
                                t.Remove();
                            if (bool.Parse(Q("Enabled")))
                                ids.Add(push["Id"]);
                            rule["Edited"] = Date(DateTime.UtcNow);
                        }
                        result = rule != null && push != null;
                        break;

                    case "setpushmessagesreaded":
                        foreach (var m in user["PushMessages"])
                            m["Read"] = true;
                        result = true;
                        break;

                    case "addunit":
                        var added = NewUnit((JObject)Parse(Q("unit")));
                        ((JArray)user["Units"]).Add(added);
                        result = UnitJson(added);
                        break;

                    case "addcommand":
                        // The client encodes the command text twice: one more %XX pass gives the JSON.
                        var text = (string)Parse(Uri.UnescapeDataString(Q("command")))["Text"];
                        ((JArray)unit["Commands"]).Add(text);
                        Console.WriteLine($"Command to unit {unit["Id"]} ({unit["Name"]}): {text}");
                        break;

                    // registration.ashx: "true" means taken, as the client reads it.
                    case "isloginfree":
                        result = Users().Any(x => Same(x["Login"], Q("Login")));
                        break;

                    case "isemailfree":
                        result = Users().Any(x => Same(x["Email"], Q("Email")));
                        break;

                    case "isimeifree":
                        result = AllUnits().Any(x => Same(x["Imei"], Q("Imei")));
                        break;

                    case "check":
                        result = AllUnits().Any(x => Same(x["Code"], Q("Code")) || Same(x["Imei"], Q("Code"))) ? 1
                            : Data["Models"].Any(m => (string)m["Type"] == Q("Type")) ? 0 : 8;
                        break;

                    case "registration":
                        var given = (JObject)Parse(Q("user"));
                        if (Users().Any(x => Same(x["Login"], given["Login"])))
                        {
                            status = "LOGIN_TAKEN";
                            break;
                        }
                        var created = (JObject)Data["Defaults"]["User"].DeepClone();
                        created.Merge(given);
                        created["Id"] = Users().Max(x => (int)x["Id"]) + 1;
                        created["FullName"] = given["Login"];
                        created["Units"] = new JArray(((JArray)Parse(Q("units"))).Select(x => NewUnit((JObject)x)).ToList());
                        ((JArray)Data["Users"]).Add(created);
                        result = PublicUser(created);
                        break;

                    default:
                        Reply(ctx, 404, "text/plain", "unknown request");
                        return;
                }

                Reply(ctx, 200, "application/json; charset=utf-8", Envelope(status, result));
            }
            catch (Exception e)
            {
                Reply(ctx, 500, "text/plain", e.ToString());
            }
        }

        private List<(DateTime, JObject)> BuildTrack(JObject track)
        {
            var list = new List<(DateTime, JObject)>();
            var step = (int)track["Step"];
            var at = StartTime.AddMinutes((int)track["Start"]);
            var lat = (double)track["Latitude"];
            var lon = (double)track["Longitude"];
            var milage = (double)track["Milage"];
            var course = 0;
            var i = 0;

            foreach (var leg in track["Legs"])
            {
                var speed = (int)leg["Speed"];
                course = (int?)leg["Course"] ?? course;
                var ignition = (bool?)leg["Ignition"] ?? speed > 0;

                for (var n = 0; n < (int)leg["Minutes"] * 60 / step; n++, i++, at = at.AddSeconds(step))
                {
                    // Moving points wander a little around the leg's speed.
                    var v = speed > 0 ? speed + i % 5 - 2 : 0;
                    var p = new JObject
                    {
                        ["SentOn"] = Date(at),
                        ["ReceivedOn"] = Date(at.AddSeconds(ReceiveDelay)),
                        ["Latitude"] = Math.Round(lat, 6),
                        ["Longitude"] = Math.Round(lon, 6),
                        ["Speed"] = v,
                        ["Course"] = course,
                        ["Ignition"] = ignition,
                        ["Milage"] = (long)milage
                    };
                    p.Merge(track["Values"]);
                    list.Add((at, p));

                    var metres = v * step / 3.6;
                    lat += metres * Math.Cos(course * Math.PI / 180) / 111320;
                    lon += metres * Math.Sin(course * Math.PI / 180) / (111320 * Math.Cos(lat * Math.PI / 180));
                    milage += metres;
                }
            }

            return list;
        }

        /// <summary>
        /// Track points of the unit with after &lt; SentOn &lt;= until that were received by now, ascending.
        /// </summary>
        private IEnumerable<JObject> Positions(JToken unit, DateTime after, DateTime until)
        {
            var received = DateTime.UtcNow.AddSeconds(-ReceiveDelay);

            return unit != null && _tracks.TryGetValue((int)unit["Id"], out var track)
                ? track.Where(p => p.At > after && p.At <= until && p.At <= received).Select(p => p.Position)
                : Enumerable.Empty<JObject>();
        }

        private JObject UnitJson(JToken unit)
        {
            var json = (JObject)unit.DeepClone();
            json.Remove("Track");
            json.Remove("Commands");
            json["LastPosition"] = Positions(unit, DateTime.MinValue, DateTime.MaxValue).LastOrDefault()?.DeepClone() ?? JValue.CreateNull();
            return json;
        }

        private JObject NewUnit(JObject given)
        {
            var unit = (JObject)Data["Defaults"]["Unit"].DeepClone();
            unit.Merge(given);
            unit["Id"] = ++_lastUnitId;
            unit["UnitModel"] = Data["Models"].FirstOrDefault(m => (string)m["Type"] == (string)given["Type"])?["Model"];
            unit["Commands"] = new JArray();
            return unit;
        }

        private static JObject PublicUser(JToken user)
        {
            return new JObject
            {
                ["Id"] = user["Id"],
                ["Login"] = user["Login"],
                ["FullName"] = user["FullName"],
                ["Email"] = user["Email"],
                ["IsDemo"] = user["IsDemo"],
                ["Settings"] = user["Settings"]
            };
        }

        private IEnumerable<JObject> Users() => Data["Users"].Cast<JObject>();

        private static IEnumerable<JObject> Units(JToken user) => user["Units"].Cast<JObject>();

        private IEnumerable<JObject> AllUnits() => Users().SelectMany(Units);

        private static bool Same(JToken a, string b) => b != null && string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);

        private static bool Same(JToken a, JToken b) => Same(a, (string)b);

        private static JToken Parse(string json) =>
            JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        private static string Date(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        private static DateTime Ms(string ms) => DateTime.UnixEpoch.AddMilliseconds(long.Parse(ms));

        private static string Envelope(string status, JToken result)
        {
            var body = new JObject
            {
                ["Status"] = status,
                ["Time"] = (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds
            };
            if (result != null)
                body["Result"] = result;
            return body.ToString(Formatting.None);
        }

        private static void Reply(HttpListenerContext ctx, int code, string type, string text)
        {
            Reply(ctx, code, type, Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerContext ctx, int code, string type, byte[] body)
        {
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
