/*
 * UI tests of the news strips on the main panel, admin news editing and the portal buttons.
 * Several tests build AppRun with start: false, so rows can be inserted or users changed in app.db
 * before the client starts. news builds a full news row, and editNews posts one to the server as a
 * given account. The pop-up test runs twice over one data folder to check what the first run
 * leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    // News and portals.
    public class NewsTests
    {
        /// <summary>
        /// One client shared by the tests, used to fetch stored media straight from the local
        /// server.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Builds a news row with uid and time 1. text and fulltext come from the header, so
        /// Каникулы gives "Каникулы: полностью", which the pop-up shows. pos is a string, compared
        /// as a number by the app.
        /// </summary>
        static JsonObject news(string header, string group, string status, string popup = "0", string url = "", string pos = "1")
        {
            return new JsonObject
            {
                ["uid"] = 1, ["time"] = 1, ["header"] = header, ["text"] = header + ": коротко", ["fulltext"] = header + ": полностью",
                ["url"] = url, ["group"] = group, ["status"] = status, ["pos"] = pos, ["widget"] = "1", ["popup"] = popup
            };
        }

        /// <summary>
        /// Posts pars as editnews for the given account and returns the answer, which holds either
        /// error or the changed m_news.
        /// </summary>
        static JsonNode editNews(AppRun app, string email, JsonObject pars) { return app.request(email, "editnews", "params", pars.ToJsonString()); }

        [Fact]
        public void TheMainPanelShowsTheUsersNewsAndAPopUpNewsOpensOnce()
        {
            // Both runs use this folder, so whatever the first run stores there is present in the
            // second.
            var data = AppRun.tempFolder();
            for (int run = 0; run < 2; run++)
                using (var app = new AppRun(start: false, dataFolder: data))
                {
                    // Of these rows the student sees only two: Каникулы, for all with status 1,
                    // and Портал, with status 2, shown in the bottom strip. Для ПР is for another
                    // group, and Снята has status 0.
                    app.db.insert("news", news("Каникулы", "*", "1", "2"));
                    app.db.insert("news", news("Для ПР", "2-ПР", "1"));
                    app.db.insert("news", news("Снята", "*", "0"));
                    app.db.insert("news", news("Портал", "stud", "2", "0", "http://portal.example/"));
                    app.start();
                    app.login("student@college.test", "student1");
                    var shown = app.see("NewsTop/News1/Header \"Каникулы\"");
                    Assert.Contains("NewsBottom/News1/Header \"Портал\"", shown);
                    Assert.DoesNotContain("Для ПР", shown);
                    Assert.DoesNotContain("Снята", shown);
                    // The second run only checks that the pop-up stays closed, then leaves the
                    // loop.
                    if (run == 1)
                    {
                        Assert.DoesNotContain("WindowShowNews", shown);
                        break;
                    }
                    app.see("WindowShowNews/fulltext \"Каникулы: полностью\"");
                    // The pop-up is recorded in PlayerPrefs under news, with a value starting
                    // "1=".
                    Assert.StartsWith("1=", PlayerPrefs.GetString("news"));
                    app.act("click WindowShowNews/btn_close");
                    // Two frames pass so the closed window is gone before the news is clicked
                    // again.
                    app.frames(2);
                    app.act("click NewsTop/News1/clickNews");
                    app.see("WindowShowNews/newsHeader \"Каникулы\"");
                    // A news with a url opens it in the browser rather than in the pop-up.
                    Assert.Contains("OpenURL http://portal.example/", app.printed("click NewsBottom/News1/clickNews"));
                }
            Directory.Delete(data, true);
        }

        [Fact]
        public void AnAdminAddsNewsWithAPictureThenTakesItOff()
        {
            // A unique name keeps repeated runs from sharing the picture file.
            var picture = Path.Combine(Path.GetTempPath(), "news-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                app.act("click MainPanel/btnAddNews");
                app.see("WindowAllNews/btnAdd");
                app.act("click WindowAllNews/btnAdd");
                app.see("WindowEditNews/listGroup \"группы не выбраны\"");
                app.act("type WindowEditNews/newsHeader Олимпиада");
                app.act("type WindowEditNews/text Запись открыта");
                app.act("select WindowEditNews/newsStatus 1");
                app.act("click WindowEditNews/btnAddGroup");
                app.see("ShowGroup[1]/Name \"Для всех\"");
                app.act("click ShowGroup[1]/onSelect");
                app.act("click WindowChatGroups/btn_ok");
                app.see("WindowEditNews/listGroup \"Для всех\"");
                app.act("click WindowEditNews/btn_ok");
                app.see("MainPanel/NewsTop/News1/Header \"Олимпиада\"");
                var row = app.db.row("news", 1);
                // The saved row has the typed text, group * from Для всех, status 1, widget 1 and
                // uid 1.
                Assert.Equal("Запись открыта|*|1|1|1", string.Join("|", row["text"], row["group"], row["status"], row["widget"], row["uid"]));

                app.act("click WindowAllNews/btnUpdate");
                app.act("click WindowAllNews/NewsList/News1/editNews");
                app.see("WindowEditNews/newsHeader [input] \"Олимпиада\"");
                app.act("file " + picture);
                app.act("click WindowEditNews/btnAddImage");
                // The picture is uploaded in the background, so the test polls for a media row of
                // type news and reports the shown tree if none appears.
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("media").Any(m => (string)m["type"] == "news"); }), app.show());
                // The picture is fetched through getmedia with type news and val 1 and must match
                // the file's bytes exactly.
                var media = http.GetByteArrayAsync("http://localhost:" + app.server.port + "/api?action=getmedia&id=&table=content&type=news&val=1").Result;
                Assert.Equal(File.ReadAllBytes(picture), media);

                // Status 0 takes the news off the main panel.
                app.act("select WindowEditNews/newsStatus 0");
                app.act("click WindowEditNews/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("NewsTop/News1")), app.show());
                Assert.Equal("0", (string)app.db.row("news", 1)["status"]);
            }
            File.Delete(picture);
        }

        [Fact]
        public void NewsAreOrderedByTheirPositionsAsNumbers()
        {
            using (var app = new AppRun(start: false))
            {
                // Positions 10 and 5 are inserted in that order. As strings "10" would sort first,
                // so 5 coming first shows numeric ordering.
                foreach (var pos in new[] { "10", "5" }) app.db.insert("news", news("Позиция " + pos, "*", "1", "0", "", pos));
                app.start();
                app.login("admin@college.test", "admin1");
                Assert.Contains("NewsTop/News1[1]/Header \"Позиция 5\"", app.see("NewsTop/News1[2]/Header"));
                app.act("click MainPanel/btnAddNews");
                // The admin's list keeps the same order.
                app.see("WindowAllNews/NewsList/News1[1]/Header \"Позиция 5\"");
            }
        }

        [Fact]
        public void OtherUsersSeeNewsChangesOnTheirNextPollAndOnlyAnAdminMakesThem()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                // A teacher's edit is refused with this error, and only the admin's is applied.
                Assert.Equal("Новости меняет только администратор", (string)editNews(app, "teacher@college.test", news("От преподавателя", "*", "1"))["error"]);
                Assert.Equal("Собрание", (string)editNews(app, "admin@college.test", news("Собрание", "1-ИС", "1"))["m_news"]["1"]["header"]);
                // wait(6) lets the student's client poll again, and the change shows only after
                // that.
                app.wait(6);
                app.see("NewsTop/News1/Header \"Собрание\"");
                // Only the header is sent, so text stays as it was, as checked below.
                editNews(app, "admin@college.test", new JsonObject { ["id"] = "1", ["header"] = "Собрание в 15:00" });
                app.wait(6);
                app.see("NewsTop/News1/Header \"Собрание в 15:00\"");
                Assert.Equal("Собрание: коротко", (string)app.db.row("news", 1)["text"]);
                editNews(app, "admin@college.test", new JsonObject { ["id"] = "1", ["status"] = "0" });
                app.wait(6);
                Assert.True(app.until(() => !app.show().Contains("NewsTop/News1")), app.show());
            }
        }

        [Fact]
        public void ThePortalButtonsShowTheSignInAndOpenThePortals()
        {
            using (var app = new AppRun(start: false))
            {
                // Users row 3 is the student who logs in. The portal tokens and faculty are set
                // before start so the buttons use them.
                app.db.row("users", 3)["bumerang"] = "b-token";
                app.db.row("users", 3)["fakult"] = "ФЗВО";
                app.db.row("users", 3)["fzvo"] = "f-token";
                app.start();
                app.login("student@college.test", "student1");
                app.act("click MainPanel/btnImpulse");
                // The shown sign-in is login petrov with password 1c-petrov, and the same pair
                // goes into the OpenURL query.
                app.see("WindowInfoGoUrl/text \"Логин: petrov\\nПароль: 1c-petrov\"");
                Assert.Contains("OpenURL https://ur.university.example/user/login?login=petrov&pass=1c-petrov", app.printed("click WindowInfoGoUrl/btn_ok"));
                Assert.True(app.until(() => !app.show().Contains("WindowInfoGoUrl")), app.show());
                app.act("click MainPanel/btnBumerang");
                app.see("WindowInfoGoUrl/header \"Бумеранг\"");
                Assert.Contains("OpenURL https://bumerang.university.example/index.cfm?pulse=b-token", app.printed("click WindowInfoGoUrl/btn_ok"));
                Assert.True(app.until(() => !app.show().Contains("WindowInfoGoUrl")), app.show());
                app.act("click MainPanel/btnFzvo");
                app.see("WindowInfoGoUrl/header \"Сайт ФЗВО\"");
                // The code parameter is matched by any non-empty value.
                Assert.Matches("OpenURL https://fzvo.university.example/user\\?pulse=1&code=.+&uauth=f-token", app.printed("click WindowInfoGoUrl/btn_ok"));

                // After code is changed to ЗК-9999, the same button shows the error alert instead
                // of the sign-in.
                lock (app.db) app.db.row("users", 3)["code"] = "ЗК-9999";
                app.act("click MainPanel/btnImpulse");
                app.see("WindowInfoAlert/text \"Ошибка получения данных\"");
            }
        }
    }
}
