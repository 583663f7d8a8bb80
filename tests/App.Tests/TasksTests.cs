using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace App.Tests
{
    public class TasksTests
    {
        static void dump(AppRun app, string f) { File.WriteAllText("/tmp/art-E/" + f, app.show() + "\n----\n" + string.Join("\n", app.logs)); }

        /// <summary>The teacher's request from another device (password: name + "1").</summary>
        static JsonNode teacher(AppRun app, string action, params string[] form)
        {
            using (var http = new HttpClient())
            {
                string url = "http://localhost:" + app.server.port + "/api?action=";
                JsonNode post(string a, HttpContent f) { return JsonNode.Parse(http.PostAsync(url + a, f).Result.Content.ReadAsStringAsync().Result); }
                var who = post("login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "teacher@college.test", ["pass"] = "teacher1" }))["my_user"];
                var pars = new Dictionary<string, string>();
                for (int i = 0; i < form.Length; i += 2) pars[form[i]] = form[i + 1];
                return post(action + "&uid=" + who["id"] + "&auth=" + who["auth"], new FormUrlEncodedContent(pars));
            }
        }

        static string task(string name, string category) { return new JsonObject { ["chat"] = "1", ["name"] = name, ["desc"] = "", ["category"] = category, ["status"] = "1", ["num"] = "1" }.ToJsonString(); }

        static string row(AppRun app, string text)
        {
            var line = app.see(text).Split('\n').First(l => l.Contains(text));
            return line.Substring(0, line.LastIndexOf('/', line.IndexOf(' ')));
        }

        static string printed(AppRun app, string command)
        {
            var was = System.Console.Out;
            var text = new StringWriter();
            System.Console.SetOut(text);
            try { app.act(command); app.idle(); app.frames(5); } finally { System.Console.SetOut(was); }
            return text.ToString();
        }

        static JsonNode upload(AppRun app, string email, string query, byte[] bytes)
        {
            using (var http = new HttpClient())
            {
                string url = "http://localhost:" + app.server.port + "/api?action=";
                var who = JsonNode.Parse(http.PostAsync(url + "login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["pass"] = email.Split('@')[0] + "1" })).Result.Content.ReadAsStringAsync().Result)["my_user"];
                return JsonNode.Parse(http.PostAsync(url + query + "&uid=" + who["id"] + "&auth=" + who["auth"], new ByteArrayContent(bytes)).Result.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void Explore()
        {
            using (var app = new AppRun())
            {
                var v = teacher(app, "victedit", "params", new JsonObject { ["header"] = "Основы C#", ["text"] = "Тест", ["group"] = "1-ИС" }.ToJsonString());
                teacher(app, "addtask", "params", new JsonObject { ["chat"] = "1", ["name"] = "Тест", ["category"] = "tst", ["status"] = "1", ["num"] = "1", ["data"] = "{\"tst\":\"1\"}" }.ToJsonString());
                var f = teacher(app, "addtask", "params", new JsonObject { ["chat"] = "1", ["name"] = "Отчёт", ["category"] = "file", ["status"] = "1", ["num"] = "2" }.ToJsonString());
                var m = teacher(app, "addtask", "params", new JsonObject { ["chat"] = "1", ["name"] = "Лекция", ["category"] = "1", ["type"] = "content", ["status"] = "1", ["num"] = "1" }.ToJsonString());
                File.WriteAllText("/tmp/art-E/m.txt", upload(app, "teacher@college.test", "uploadtaskcontent&type=content&id=3&name=lecture.pdf&chatid=1&newuid=&first=0", System.Text.Encoding.UTF8.GetBytes("%PDF lecture")).ToJsonString()
                  + upload(app, "student@college.test", "uploadtaskcontent&type=task&id=2&name=report.pdf&chatid=1&newuid=&first=0", System.Text.Encoding.UTF8.GetBytes("%PDF report")).ToJsonString());
                app.login("student@college.test", "student1");
                app.act("click hud/btnShowDisc");
                app.act("click ChatsList/Chat/btnClick");
                var r = row(app, "TaskName \"Тест\"");
                app.act("click " + r + "/btnClickTask");
                app.idle(); app.frames(10);
                dump(app, "s1.txt");
                app.act("click WindowVictorina/btn_close");
                app.frames(20);
                app.act("click TaskPanel/chatMenu/btnContent");
                app.idle(); app.frames(10);
                dump(app, "s2.txt");
                app.act("click ContentChat/btnLoadFile");
                app.idle(); app.frames(10);
                dump(app, "s3.txt");
                app.act("click hud/btnLogIn"); app.act("click WindowUserSett/btnOut"); app.act("click WindowInfo/btn_ok");
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnShowDisc");
                app.act("click ChatsList/Chat/btnClick");
                app.idle();
                r = row(app, "TaskName \"Отчёт\"");
                app.act("click " + r + "/btnViewTaskUsers");
                app.act("click Task_ResUser/btnLoadFile");
                app.idle(); app.frames(10);
                dump(app, "s4.txt");
            }
        }
    }
}
