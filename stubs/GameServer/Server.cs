// Stand-in for the game's servers (OAuth token endpoint, msgpack API batch endpoint, S3 asset downloads): HttpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MessagePack;
using Newtonsoft.Json;

namespace QuavoTo.GameServer
{
    /// <summary>
    /// Serves HTTP on a loopback port from one background thread, reading each request body in full
    /// before routing it. A POST to /oauth/token parses a url-encoded or multipart form and answers
    /// JSON from Api.Authorize. A POST to /api decodes exactly one msgpack array of call maps, runs
    /// each through Api.Call for the bearer token's user, then calls Api.Settle. A path under
    /// /files/ that names a known file returns it with its md5 in x-amz-meta-customhash, and other
    /// paths get 404. Outcomes travel in an X-Status header on a 200 reply (1 success, 2 bad body
    /// or ApiError, 4 unknown user or refused login), and an ApiError discards the whole batch's
    /// answer. Start must follow construction, and Dispose stops the listener and waits up to two
    /// seconds for the loop.
    /// </summary>
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        Thread thread;

        public string BaseAddress { get; private set; }
        // The operator's analytics switch: when off, a call carrying analytics is answered X-analytics: 0.
        public bool Analytics { get; set; } = true;
        internal Api Api { get; private set; }

        // port 0 picks a free loopback port; dataFolder defaults to the data folder beside the program.
        public Server(int port = 5080, string dataFolder = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = "http://127.0.0.1:" + port;
            Api = new Api(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data"), BaseAddress);
            listener.Prefixes.Add(BaseAddress + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var server = new Server(port, args.Length > 1 ? args[1] : null))
            {
                server.Start();
                Console.WriteLine("Game server stand-in on " + server.BaseAddress + " (data: " + server.Api.DataFolder + "). Ctrl+C to stop.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
            thread?.Join(2000);
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  failed: " + e.Message);
                    try
                    {
                        Reply(ctx.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message), null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = "/" + req.Url.AbsolutePath.Trim('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            if (path == "/oauth/token" && req.HttpMethod == "POST")
            {
                OAuth(ctx, body);
            }
            else if (path == "/api" && req.HttpMethod == "POST")
            {
                Batch(ctx, body);
            }
            else if (path.StartsWith("/files/") && Api.Files.TryGetValue(Uri.UnescapeDataString(path.Substring(7)), out var file))
            {
                string hash = Api.Md5(file);
                Console.WriteLine(req.HttpMethod + " " + path + " (" + file.Length + " bytes, md5 " + hash + ")");
                Reply(ctx.Response, 200, "application/octet-stream", file, new Dictionary<string, string> { { "x-amz-meta-customhash", hash } });
            }
            else
            {
                Console.WriteLine(req.HttpMethod + " " + path + " -> 404");
                Reply(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"), null);
            }
        }

        void OAuth(HttpListenerContext ctx, byte[] body)
        {
            var form = ParseForm(ctx.Request.ContentType, Encoding.UTF8.GetString(body));
            form.TryGetValue("username", out var username);
            form.TryGetValue("password", out var password);
            form.TryGetValue("package_name", out var package);
            var answer = Api.Authorize(username, password);
            Console.WriteLine("POST /oauth/token username=" + username + " package_name=" + package + " grant_type=" + (form.TryGetValue("grant_type", out var g) ? g : "")
                + (answer == null ? " -> refused (X-Status 4)" : " -> is_init " + answer["is_init"]));
            var status = new Dictionary<string, string> { { "X-Status", answer == null ? "4" : "1" } };
            object json = answer ?? (object)new Dictionary<string, object> { { "error", "invalid_grant" } };
            Reply(ctx.Response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(json)), status);
        }

        static Dictionary<string, string> ParseForm(string contentType, string text)
        {
            var form = new Dictionary<string, string>();
            if (contentType != null && contentType.StartsWith("multipart/form-data"))
            {
                foreach (Match m in Regex.Matches(text, "name=\"([^\"]+)\"[^\\r\\n]*\\r\\n(?:[^\\r\\n]+\\r\\n)*\\r\\n(.*?)\\r\\n--", RegexOptions.Singleline))
                {
                    form[m.Groups[1].Value] = m.Groups[2].Value;
                }
                return form;
            }
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                form[Uri.UnescapeDataString(key.Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }

        void Batch(HttpListenerContext ctx, byte[] body)
        {
            var req = ctx.Request;
            string auth = req.Headers["Authorization"] ?? "";
            var user = auth.StartsWith("Bearer ") ? Api.UserByToken(auth.Substring(7).Trim()) : null;
            object[] items = null;
            try
            {
                // one value and nothing after it (no trailing bytes of a stream's unused buffer)
                var reader = new MessagePackReader(new ReadOnlyMemory<byte>(body));
                items = MessagePackSerializer.Deserialize<object>(ref reader) as object[];
                if (!reader.End)
                {
                    items = null;
                }
            }
            catch (Exception)
            {
            }
            var calls = (items ?? new object[0]).OfType<Dictionary<object, object>>().ToList();
            string ids = string.Join(" ", calls.Select(c => c.TryGetValue("id", out var id) ? id : "?"));
            string who = user == null ? "unauthorized" : "user " + user.Identifier;
            var headers = new Dictionary<string, string>();
            if (req.Headers["X-analytics"] != null)
            {
                headers["X-analytics"] = Analytics ? "1" : "0";
            }
            if (user == null || items == null)
            {
                headers["X-Status"] = user == null ? "4" : "2";
                Console.WriteLine("POST /api [" + ids + "] " + who + " -> X-Status " + headers["X-Status"]);
                Reply(ctx.Response, 200, "text/plain", Encoding.UTF8.GetBytes(user == null ? "invalid or expired token" : "body is not a msgpack array"), headers);
                return;
            }
            var answer = new Dictionary<string, object>();
            try
            {
                foreach (var call in calls)
                {
                    var p = call.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value);
                    string id = Api.Str(p, "id");
                    answer[id] = Api.Call(user, id, p, req.Headers);
                }
                Api.Settle(user);
            }
            catch (ApiError e)
            {
                headers["X-Status"] = "2";
                Console.WriteLine("POST /api [" + ids + "] " + who + " -> X-Status 2: " + e.Message);
                Reply(ctx.Response, 200, "text/plain", Encoding.UTF8.GetBytes(e.Message), headers);
                return;
            }
            headers["X-Status"] = "1";
            Console.WriteLine("POST /api [" + ids + "] " + who + " -> X-Status 1");
            Reply(ctx.Response, 200, "application/x-msgpack", MessagePackSerializer.Serialize<object>(answer), headers);
        }

        static void Reply(HttpListenerResponse res, int code, string type, byte[] data, Dictionary<string, string> headers)
        {
            res.StatusCode = code;
            res.ContentType = type;
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    res.AddHeader(h.Key, h.Value);
                }
            }
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.OutputStream.Close();
        }
    }
}
