using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Player;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// The app as the Player runs it, against the server stand-in started in-process on a free port:
    /// build the scene, drive frames, run the Player's commands, read what `show` prints.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public readonly Backend server;
        public readonly Commands player = new Commands("Logic.Main");
        public readonly List<string> mails = new List<string>();
        public readonly List<string> logs = new List<string>();
        readonly string folder;
        readonly bool ownFolder;
        // A port is not taken twice, so no connection kept from an earlier test reaches a new server.
        static readonly HashSet<int> usedPorts = new HashSet<int>();

        public AppRun(bool start = true, string dataFolder = null)
        {
            Statics.reset();
            while (server == null)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                if (!usedPorts.Add(port)) continue;
                // Another program may take the port meanwhile: then another one is tried.
                try { server = new Backend(port, null) { print = mails.Add }.start(); }
                catch (HttpListenerException) { }
            }
            Settings.setServerUrl("http://localhost:" + server.port + "/");
            ownFolder = dataFolder == null;
            folder = dataFolder ?? tempFolder();
            Application.dataFolder = folder;
            Application.logMessageReceived += onLog;
            if (start) this.start();
        }

        /// <summary>A new folder name under the system's temp folder (not created), for the app's data.</summary>
        public static string tempFolder() { return Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N")); }

        void onLog(string text, string stack, LogType type) { if (type == LogType.Exception) logs.Add(text + "\n" + stack); }

        public void start()
        {
            player.build();
            frames(2);
        }

        public Db db { get { return server.db; } }

        public void frames(int n = 1) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

        /// <summary>Runs frames (replies arrive in real time) until the condition holds or the time is up.</summary>
        public bool until(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                EngineLoop.Frame();
                Thread.Sleep(3);
            }
            return true;
        }

        /// <summary>Game time passing (timers, polls), with real time for the replies.</summary>
        public void wait(float seconds)
        {
            var until = Time.time + seconds;
            while (Time.time < until) { EngineLoop.Frame(); Thread.Sleep(1); }
        }

        public string show() { return player.show(); }

        /// <summary>Waits until `show` prints the text; fails with what it printed.</summary>
        public string see(string text, double seconds = 10)
        {
            string shown = "";
            Assert.True(until(() => (shown = show()).Contains(text), seconds), "not shown: " + text + "\n" + shown);
            // A window that has just opened slides in for a few frames, as a person sees it do.
            frames(8);
            return shown;
        }

        /// <summary>A command that must succeed (the Player prints nothing for it).</summary>
        public void act(string command)
        {
            // As a person does, it waits (up to a few seconds) for the object to appear before acting on it.
            var said = "";
            until(() => !(said = player.run(command)).StartsWith("no active object"), 5);
            Assert.True(said == "", command + ": " + said);
            frames();
        }

        /// <summary>Commands that must succeed, one after another.</summary>
        public void acts(params string[] commands) { foreach (var c in commands) act(c); }

        /// <summary>What the Player prints on stdout (Application.OpenURL) while the command runs, and while `after` runs if given.</summary>
        public string printed(string command, Action after = null)
        {
            var was = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try { act(command); after?.Invoke(); } finally { Console.SetOut(was); }
            return text.ToString();
        }

        /// <summary>The path of the (list row) object whose child shows the text, on a line that also has within; waits until shown.</summary>
        public string row(string text, string within = "")
        {
            var line = see(text).Split('\n').First(l => l.Contains(text) && l.Contains(within));
            return line.Substring(0, line.LastIndexOf('/', line.IndexOf(' ')));
        }

        public void login(string email, string pass)
        {
            see("WindowLogin/email");
            act("type WindowLogin/email " + email);
            act("type WindowLogin/pass " + pass);
            act("click WindowLogin/btn_ok");
            Assert.True(until(() => Logic.Main.User.isLogined && !CommonWindow.isWindowOpen("WindowLoading") && !show().Contains("WindowLogin/")), show());
            idle();
        }

        /// <summary>Logs out from the user's settings window, confirming it.</summary>
        public void logOut() { acts("click hud/btnLogIn", "click WindowUserSett/btnOut", "click WindowInfo/btn_ok"); }

        /// <summary>A request of another device of the user (the seed's password: the name before @ and "1"): it logs in,
        /// then posts the action with uid and auth and the form's fields, given as name, value, name, value...</summary>
        public JsonNode request(string email, string action, params string[] form)
        {
            var fields = new Dictionary<string, string>();
            for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
            return request(email, action, new FormUrlEncodedContent(fields));
        }

        /// <summary>The same request with the bytes as its body (an upload).</summary>
        public JsonNode request(string email, string action, byte[] body) { return request(email, action, new ByteArrayContent(body)); }

        JsonNode request(string email, string action, HttpContent body)
        {
            using (var http = new HttpClient())
            {
                string url = "http://localhost:" + server.port + "/api?action=";
                JsonNode post(string a, HttpContent b) { return JsonNode.Parse(http.PostAsync(url + a, b).Result.Content.ReadAsStringAsync().Result); }
                var who = post("login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["pass"] = email.Split('@')[0] + "1" }))["my_user"];
                return post(action + "&uid=" + who["id"] + "&auth=" + who["auth"], body);
            }
        }

        /// <summary>A copy of the server's row of the chat.</summary>
        public JsonObject chat(int id) { lock (db) return db.row("chats", id).DeepClone().AsObject(); }

        /// <summary>Runs frames until the app has no request in flight (they run as coroutines of Main) for a few frames.</summary>
        public void idle()
        {
            int quiet = 0;
            Assert.True(until(() => (quiet = EngineLoop.coroutinesOf(Logic.Main.Instance) == 0 ? quiet + 1 : 0) > 5), "requests still running");
        }

        public void Dispose()
        {
            Application.logMessageReceived -= onLog;
            EngineLoop.clear();
            server.Dispose();
            Db.shift = 0;
            if (ownFolder) try { Directory.Delete(folder, true); } catch (Exception) { }
        }
    }

    /// <summary>The app's static state, put back as it was before the first run, so each test starts anew.</summary>
    static class Statics
    {
        static List<Tuple<FieldInfo, object>> saved;

        static IEnumerable<FieldInfo> fields()
        {
            var types = typeof(Logic.Main).Assembly.GetTypes().Where(t => !t.Name.Contains("<") && !t.ContainsGenericParameters)
                .Concat(new[] { typeof(SFB.StandaloneFileBrowser), typeof(Camera) });
            foreach (var t in types)
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) yield return f;
        }

        static object copy(object v)
        {
            if (v is IDictionary d && v.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                var c = (IDictionary)Activator.CreateInstance(v.GetType());
                foreach (DictionaryEntry e in d) c[e.Key] = e.Value;
                return c;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                var c = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) c.Add(e);
                return c;
            }
            if (v is SimpleJSON.JSONNode n) return SimpleJSON.JSON.Parse(n.ToString());
            return v;
        }

        public static void reset()
        {
            EngineLoop.clear();
            if (saved == null)
            {
                saved = new List<Tuple<FieldInfo, object>>();
                foreach (var f in fields())
                {
                    try { saved.Add(Tuple.Create(f, copy(f.GetValue(null)))); }
                    catch (Exception) { }
                }
                return;
            }
            foreach (var s in saved)
            {
                var now = s.Item1.GetValue(null);
                if (s.Item1.IsInitOnly)
                {
                    if (now is IDictionary d) { d.Clear(); foreach (DictionaryEntry e in (IDictionary)s.Item2) d[e.Key] = e.Value; }
                    else if (now is IList l && !(now is Array)) { l.Clear(); foreach (var e in (IList)s.Item2) l.Add(e); }
                    else if (now is Queue<string> q) q.Clear();
                }
                else s.Item1.SetValue(null, copy(s.Item2));
            }
        }
    }
}
