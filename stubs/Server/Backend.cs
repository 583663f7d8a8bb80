// Stand-in for the app's backend: an HttpListener on 127.0.0.1 that answers the app's requests
// (POST /api?action=...&uid=..&auth=.. with form fields, or with the file's bytes as the body) from tables
// kept in memory (Db), serves data/data.json (the app's configuration) and the uploaded files.
// Every reply is computed from the tables and the request, and carries "tm" (the server time).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace Server
{
    public delegate JsonObject Handler(Call call);

    /// <summary>A refusal: the reply is {"error": message}, which the app hands to its error callback.</summary>
    public class Refusal : Exception
    {
        public Refusal(string message) : base(message) { }
    }

    /// <summary>A file the server does not hold: answered 404, as a web server does.</summary>
    public class Missing : Refusal
    {
        public Missing() : base("Файл не найден") { }
    }

    public class Backend : IDisposable
    {
        static readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();

        /// <summary>Registers an action of src/Logic/Queries.cs.</summary>
        public static void on(string action, Handler handler) { handlers[action] = handler; }
        /// <summary>Registers an action for the requests of one "type" only (uploadcontent carries the files of several
        /// areas: market, news...); it comes before the action's general handler.</summary>
        public static void on(string action, string type, Handler handler) { handlers[action + ":" + type] = handler; }

        // Each area's class registers its actions in a static register().
        static Backend()
        {
            foreach (var t in typeof(Backend).Assembly.GetTypes())
                t.GetMethod("register", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
        }

        public readonly Db db;
        public readonly int port;
        readonly HttpListener listener = new HttpListener();
        readonly string dataDir;
        /// <summary>Where the Server prints what the real service would mail or send (its console).</summary>
        public Action<string> print = Console.WriteLine;
        /// <summary>Technical works: every request is answered 503.</summary>
        public bool technicalWorks;
        /// <summary>Actions answered with an error, as when the service behind them is down.</summary>
        public readonly HashSet<string> failing = new HashSet<string>();

        public Backend(int port, string seedFile)
        {
            this.port = port;
            dataDir = Path.Combine(AppContext.BaseDirectory, "data");
            db = new Db(seedFile ?? Path.Combine(dataDir, "seed.json"), this);
            db.config = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "data.json"))).AsObject();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public Backend start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { break; }
                    ThreadPool.QueueUserWorkItem(_ => serve(ctx));
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            try { listener.Abort(); } catch (Exception) { }
        }

        void serve(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                var path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/'));
                if (technicalWorks) { res.StatusCode = 503; send(res, Encoding.UTF8.GetBytes("technical works")); return; }
                if (path == "api") { var reply = api(ctx.Request, res); if (reply != null) answer(res, reply); }
                else if (path.StartsWith("files/") && db.files.TryGetValue(path.Substring(6), out var bytes)) send(res, bytes);
                else if (path == "data/data.json") send(res, Encoding.UTF8.GetBytes(db.config.ToJsonString()));
                else if (path.StartsWith("data/") && File.Exists(Path.Combine(dataDir, path.Substring(5)))) send(res, File.ReadAllBytes(Path.Combine(dataDir, path.Substring(5))));
                else if (path.StartsWith("assets/") && File.Exists(Path.Combine(dataDir, path))) send(res, File.ReadAllBytes(Path.Combine(dataDir, path)));
                // The update package, under whichever name the app asks for it (src/WindowLoadApp.cs).
                else if (path.StartsWith("assets/") && new[] { "_win.zip", "_win7.zip", "_win32.zip" }.Any(path.EndsWith)) send(res, File.ReadAllBytes(Path.Combine(dataDir, "assets/update.zip")));
                // A stock picture (chat or task logo...) with no art here: a blank one.
                else if (path.StartsWith("assets/") && path.EndsWith(".png")) send(res, Vacancies.blank);
                else { res.StatusCode = 404; send(res, Encoding.UTF8.GetBytes("not found")); }
            }
            catch (Exception e)
            {
                if (!listener.IsListening) return;
                Console.Error.WriteLine(e);
                try
                {
                    res.StatusCode = 500;
                    send(res, Encoding.UTF8.GetBytes(e.Message));
                }
                catch (Exception) { }
            }
        }

        static void send(HttpListenerResponse res, byte[] bytes)
        {
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            res.Close();
        }

        static void answer(HttpListenerResponse res, JsonNode reply)
        {
            if (reply is JsonObject o && o["tm"] == null) o["tm"] = Db.now();
            res.ContentType = "application/json; charset=utf-8";
            send(res, Encoding.UTF8.GetBytes(reply.ToJsonString()));
        }

        JsonNode api(HttpListenerRequest req, HttpListenerResponse res)
        {
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            var call = new Call(this, HttpUtility.ParseQueryString(req.Url.Query), body, req.ContentType);
            if (failing.Contains(call.action)) return new JsonObject { ["error"] = "Сервис недоступен" };
            if (!handlers.TryGetValue(call.action + ":" + call["type"], out var handler) && !handlers.TryGetValue(call.action, out handler)) return new JsonObject { ["error"] = "Unknown action " + call.action };
            try
            {
                JsonObject reply;
                lock (db) reply = handler(call) ?? new JsonObject();
                // A handler that serves a file (a GET address the app loads, e.g. getmedia) answers with its bytes.
                if (call.file == null) return reply;
                send(res, call.file);
                return null;
            }
            catch (Missing) { res.StatusCode = 404; send(res, Encoding.UTF8.GetBytes("not found")); return null; }
            catch (Refusal r) { return new JsonObject { ["error"] = r.Message }; }
        }
    }

    /// <summary>One request: its query, its form fields or uploaded bytes, and the caller.</summary>
    public class Call
    {
        public readonly Backend backend;
        public readonly Db db;
        readonly Dictionary<string, string> pars = new Dictionary<string, string>();
        public readonly byte[] body;
        /// <summary>Set by a handler whose reply is a file's bytes rather than JSON.</summary>
        public byte[] file;
        JsonObject _user;
        bool userRead;

        public Call(Backend backend, System.Collections.Specialized.NameValueCollection query, byte[] body, string contentType)
        {
            this.backend = backend;
            db = backend.db;
            this.body = body;
            foreach (string k in query.AllKeys) if (k != null) pars[k] = query[k];
            if (contentType != null && contentType.StartsWith("application/x-www-form-urlencoded"))
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                foreach (string k in form.AllKeys) if (k != null) pars[k] = form[k];
            }
        }

        public string action { get { return this["action"]; } }

        /// <summary>A query or form value; "" when the request doesn't carry it.</summary>
        public string this[string key] { get { return pars.TryGetValue(key, out var v) ? v ?? "" : ""; } }
        public bool has(string key) { return pars.ContainsKey(key); }
        public int num(string key) { int.TryParse(this[key], out var n); return n; }

        /// <summary>The signed-in caller, or null; a uid with a wrong auth key is refused.</summary>
        public JsonObject user
        {
            get
            {
                if (userRead) return _user;
                userRead = true;
                if (!has("uid")) return null;
                var u = db.row("users", this["uid"]);
                if (u == null || (string)u["auth"] != this["auth"] || this["auth"] == "") throw new Refusal("Auth key error");
                return _user = u;
            }
        }

        /// <summary>The caller, who must be signed in.</summary>
        public JsonObject me { get { return user ?? throw new Refusal("Auth key error"); } }
        public int myId { get { return (int)me["id"]; } }
    }
}
