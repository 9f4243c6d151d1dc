// Stand-in for the game's server: HTTP on 127.0.0.1 (API requests routed by m/ac, resource files,
// blank pictures, text pages), the command line, and the test hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        private readonly object _lock = new object();
        private readonly string _dataDir = Path.Combine(AppContext.BaseDirectory, "GameServerData");
        private readonly string _resDir;
        private HttpListener _listener;
        private JsonObject _cat;
        private byte[] _blankPng;

        private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Base of the API requests, as the settings file wants it.</summary>
        public string ApiUrl { get { return BaseUrl + "/xsxApp/?"; } }
        /// <summary>Download head of the resource files (serves the --res folder).</summary>
        public string ResUrlHead { get { return BaseUrl + "/res/"; } }
        public string ResDir { get { return _resDir; } }
        public ServerState State { get; } = new ServerState();

        /// <param name="resDir">folder served under /res/; default GameServerData/res beside the program</param>
        public GameServer(string resDir = null)
        {
            _resDir = Path.GetFullPath(resDir ?? Path.Combine(_dataDir, "res"));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.WriteLine("usage: GameServer <port> [--res DIR] [--apk-version X.Y.Z] [--apk-force] [--start-exp N] [--start-coins N]");
                return;
            }
            string res = null;
            string apkVersion = null;
            bool force = false;
            int startExp = 0, startCoins = 0;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--res" && i + 1 < args.Length) res = args[++i];
                else if (args[i] == "--apk-version" && i + 1 < args.Length) apkVersion = args[++i];
                else if (args[i] == "--apk-force") force = true;
                else if (args[i] == "--start-exp" && i + 1 < args.Length) startExp = int.Parse(args[++i]);
                else if (args[i] == "--start-coins" && i + 1 < args.Length) startCoins = int.Parse(args[++i]);
            }
            GameServer server = new GameServer(res);
            server.State.StartExp = startExp;
            server.State.StartCoins = startCoins;
            if (apkVersion != null || force)
            {
                server.SetApkVersion(apkVersion, force);
            }
            server.Start(port);
            Console.WriteLine("[server] api " + server.ApiUrl + "  res " + server.ResUrlHead + " -> " + server.ResDir);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Listens on http://127.0.0.1:port/; port 0 picks a free one (see Port).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            string text = File.ReadAllText(Path.Combine(_dataDir, "catalogue.json")).Replace("{base}", BaseUrl);
            _cat = JsonNode.Parse(text).AsObject();
            _blankPng = File.ReadAllBytes(Path.Combine(_dataDir, "blank.png"));
            Directory.CreateDirectory(_resDir);
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            HttpListener l = _listener;
            _listener = null;
            if (l != null)
            {
                l.Close();
            }
        }

        // ---- test hooks (in-process calls only; no request or command line reaches these) ----

        /// <summary>Gives the account lifetime access: purchase checks then answer paid.</summary>
        public void MarkUserPaid(string uid)
        {
            lock (_lock)
            {
                State.Users[uid].DueDate = "0";
                Note("user " + uid + " marked paid (lifetime)");
            }
        }

        /// <summary>Gives the account a trial until the given time (unix seconds): purchase checks then answer "in trial".</summary>
        public void MarkUserTrial(string uid, long dueUnixSeconds)
        {
            lock (_lock)
            {
                State.Users[uid].TrialDue = dueUnixSeconds;
                Note("user " + uid + " in trial until " + dueUnixSeconds);
            }
        }

        /// <summary>Marks an order paid and grants its product; false for an unknown order.</summary>
        public bool MarkOrderPaid(string orderId)
        {
            lock (_lock)
            {
                if (!State.Orders.TryGetValue(orderId, out Order order))
                {
                    return false;
                }
                PayOrder(order);
                return true;
            }
        }

        /// <summary>Version offered by page/versionUpdate; null version = the client's own.</summary>
        public void SetApkVersion(string version, bool force)
        {
            lock (_lock)
            {
                State.ApkVersion = version;
                State.ApkForce = force;
            }
        }

        /// <summary>Last code SMS/SendBindCode sent to this number, or null.</summary>
        public string GetSmsCode(string mobile)
        {
            lock (_lock)
            {
                return State.SmsCodes.TryGetValue(mobile, out string code) ? code : null;
            }
        }

        /// <summary>The logged-in account holding this pauth, or null.</summary>
        public User FindUserByPauth(string pauth)
        {
            lock (_lock)
            {
                foreach (User u in State.Users.Values)
                {
                    if (u.Pauth == pauth) return u;
                }
                return null;
            }
        }

        // ---- plumbing ----

        private async Task Loop()
        {
            HttpListener l = _listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await l.GetContextAsync();
                }
                catch (Exception)
                {
                    break;
                }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse resp = ctx.Response;
            try
            {
                Dictionary<string, string> query = ParseForm(req.Url.Query.TrimStart('?'));
                string path = req.Url.AbsolutePath;
                if (query.ContainsKey("m") && query.ContainsKey("ac"))
                {
                    string body = "";
                    if (req.HttpMethod == "POST")
                    {
                        using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
                        {
                            body = r.ReadToEnd();
                        }
                    }
                    string json = Api(req.HttpMethod, query, body, req.Headers["App-Version"]);
                    Write(resp, req, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
                }
                else if (path.StartsWith("/res/"))
                {
                    string file = Path.GetFullPath(Path.Combine(_resDir, Uri.UnescapeDataString(path.Substring(5))));
                    bool ok = file.StartsWith(_resDir + Path.DirectorySeparatorChar) && File.Exists(file);
                    Console.WriteLine("[server] " + req.HttpMethod + " " + path + " -> " + (ok ? "200" : "404"));
                    Write(resp, req, ok ? 200 : 404, "application/octet-stream", ok ? File.ReadAllBytes(file) : new byte[0]);
                }
                else if (path.StartsWith("/pic/"))
                {
                    Write(resp, req, 200, "image/png", _blankPng);
                }
                else if (path.StartsWith("/page/") && _cat["pages"][path.Substring(6)] != null)
                {
                    Write(resp, req, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes((string)_cat["pages"][path.Substring(6)]));
                }
                else
                {
                    Console.WriteLine("[server] " + req.HttpMethod + " " + path + " -> 404");
                    Write(resp, req, 404, "text/plain", new byte[0]);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[server] error: " + e);
                try
                {
                    resp.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                resp.Close();
            }
        }

        private static void Write(HttpListenerResponse resp, HttpListenerRequest req, int status, string type, byte[] body)
        {
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = body.Length;
            if (req.HttpMethod != "HEAD")
            {
                resp.OutputStream.Write(body, 0, body.Length);
            }
        }

        /// <summary>"k=v&amp;k=v", each key and value percent-decoded once.</summary>
        private static Dictionary<string, string> ParseForm(string s)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string part in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part.Substring(0, eq);
                string v = eq < 0 ? "" : part.Substring(eq + 1);
                d[Uri.UnescapeDataString(k)] = Uri.UnescapeDataString(v);
            }
            return d;
        }

        /// <summary>One API request: reads the fields, runs the handler under the state lock, answers JSON.</summary>
        private string Api(string method, Dictionary<string, string> query, string body, string appVersion)
        {
            string m = query["m"];
            string ac = query["ac"];
            Dictionary<string, string> f = method == "POST" ? ParseForm(body) : query;
            Reply reply = null;
            // Every POST field is AES-encrypted except those of user/Login (percent-encoding only).
            if (method == "POST" && !(m == "user" && ac == "Login"))
            {
                foreach (string k in new List<string>(f.Keys))
                {
                    try
                    {
                        f[k] = f[k].Length == 0 ? "" : CustomEncryption.AESEncryptor.AESDecrypt_net(f[k]);
                    }
                    catch (Exception)
                    {
                        reply = Fail("请求参数错误");
                    }
                }
            }
            lock (_lock)
            {
                _who = "-";
                _appVersion = appVersion;
                if (reply == null)
                {
                    reply = Dispatch(m + "/" + ac, new Fields(f));
                }
                Console.WriteLine("[server] " + method + " " + m + "/" + ac + " user=" + _who + " -> " + reply.Status + (reply.Status == Success ? "" : " " + reply.Msg));
            }
            JsonObject o = new JsonObject { ["status"] = reply.Status, ["msg"] = reply.Msg, ["data"] = reply.Data };
            return o.ToJsonString(JsonOut);
        }

        private string _who;
        private string _appVersion;

        private static void Note(string line)
        {
            Console.WriteLine("[server]   " + line);
        }

        private class Fields
        {
            private readonly Dictionary<string, string> _d;
            public Fields(Dictionary<string, string> d) { _d = d; }
            public string this[string key] { get { return _d.TryGetValue(key, out string v) ? v : ""; } }
            public bool Has(string key) { return _d.ContainsKey(key); }
        }

        private class Reply
        {
            public int Status;
            public string Msg;
            public JsonNode Data;
        }

        // Status values of the protocol (the game's EERRORCODE).
        private const int RequestFail = 0, Success = 1, NoLogin = 101, PauthError = 102, AlreadyPayed = 201;

        private static Reply Ok(JsonNode data, string msg = "ok")
        {
            return new Reply { Status = Success, Msg = msg, Data = data };
        }

        private static Reply Fail(string msg, int status = RequestFail)
        {
            return new Reply { Status = status, Msg = msg, Data = new JsonObject() };
        }

        private JsonNode Cat(string key)
        {
            return _cat[key].DeepClone();
        }
    }
}
