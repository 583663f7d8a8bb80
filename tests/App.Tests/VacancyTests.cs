/*
 * End-to-end tests for vacancy chats that drive a running app through scripted clicks, typing and
 * file picks. Each test starts its own AppRun, and the using block disposes it at the end. A
 * vacancy is either posted straight through a server request or created in the UI. The tests then
 * switch between the employer and student accounts by logging out and back in, and check what the
 * screens show, what URLs get opened and which database rows are written. Database reads take a
 * lock on app.db first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    // Vacancies: chats of the category "vacn" that the employer (user 6) posts.
    public class VacancyTests
    {
        /// <summary>
        /// Passwords are derived from these addresses as the local part plus "1", so this one logs
        /// in with "student1".
        /// </summary>
        const string E = "employer@college.test", S = "student@college.test";

        /// <summary>The employer's vacancy, open to everyone (status 2), as WindowEditVacancy sends it.</summary>
        static void post(AppRun app, string name)
        {
            // The extra vacancy fields travel as one serialized JSON string inside the chat's data
            // field, not as nested JSON.
            var data = new JsonObject { ["cnd"] = "Удалённо", ["treb"] = "Знание C#", ["obaz"] = "Писать код", ["org"] = "ООО Работа", ["link"] = "https://rabota.test/1", ["cont"] = "hr@rabota.test" };
            // The params value is itself a JSON string, so data ends up encoded twice and reading
            // it back needs a second parse.
            app.request(E, "addchat", "params", new JsonObject { ["category"] = "vacn", ["name"] = name, ["desc"] = "Разработка на C#", ["status"] = "2", ["data"] = data.ToJsonString() }.ToJsonString());
        }

        [Fact]
        public void AStudentReadsAVacancyFromTheVacancyList()
        {
            using (var app = new AppRun())
            {
                post(app, "Стажёр-программист");
                app.login(S, "student1");
                // The list card shows the organization taken from the data field, so a wrong data
                // encoding would fail here first.
                app.act("click MainPanel/btnVacancy");
                app.see("VacancyPanel/ChatsList/ChatVacancy/orgName \"ООО Работа\"");
                app.acts("click ChatVacancy/btnClick", "click MessPanel/chatMenu/btnTask");
                var shown = app.see("TaskVacancyPanel/trebovan \"Знание C#\"");
                foreach (var line in new[] { "name \"Стажёр-программист\"", "desc \"Разработка на C#\"", "condition \"Удалённо\"", "obazan \"Писать код\"", "contact \"hr@rabota.test\"" })
                    Assert.Contains("TaskVacancyPanel/" + line, shown);
                // The link button prints an OpenURL line instead of opening a browser, so the test
                // can match the printed URL.
                Assert.Contains("OpenURL https://rabota.test/1", app.printed("click TaskVacancyPanel/btnLink"));
                // Another's vacancy opens read-only, with nothing to save.
                app.act("click TaskVacancyPanel/chatMenu/btnSett");
                // The student is not an administrator of this chat, so every field is rendered as
                // a read-only input.
                shown = app.see("WindowEditVacancy/trebovan [input, read-only] \"Знание C#\"");
                Assert.Contains("WindowEditVacancy/txtChatStatus \"Статус : Активен без регистрации\"", shown);
                // A missing save button is how the read-only state is confirmed.
                Assert.DoesNotContain("WindowEditVacancy/btn_ok", shown);
            }
        }

        [Fact]
        public void AnEmployerPostsAVacancyThenEditsItAndGivesItALogo()
        {
            // A GUID in the file name keeps concurrent test runs from writing to the same temp
            // file.
            var logo = Path.Combine(Path.GetTempPath(), "logo-" + Guid.NewGuid().ToString("N") + ".png");
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 7, 7 };
            File.WriteAllBytes(logo, bytes);
            using (var app = new AppRun())
            {
                app.login(E, "employer1");
                // The profile's organization, link and contact are saved first because the new
                // vacancy form pre-fills from them, as the next check shows.
                app.acts("type WindowUserSett/organization ООО Работа", "type WindowUserSett/orgLink https://rabota.test", "type WindowUserSett/orgContact hr@rabota.test", "click WindowUserSett/btn_ok");
                app.idle();
                app.acts("click MainPanel/btnVacancy", "click VacancyPanel/btnAddChat");
                app.see("WindowEditVacancy/organization [input] \"ООО Работа\"");
                app.acts("type WindowEditVacancy/name Стажёр-программист", "type WindowEditVacancy/desc Разработка на C#", "type WindowEditVacancy/trebovan Знание C#",
                    "type WindowEditVacancy/condition Удалённо", "type WindowEditVacancy/obazan Писать код", "select WindowEditVacancy/chatStatus 3", "click WindowEditVacancy/btn_ok");
                app.see("ChatVacancy/chatName \"Стажёр-программист\"");
                app.acts("click ChatVacancy/btnClick", "click MessPanel/chatMenu/btnSett");
                app.see("WindowEditVacancy/txtStatus \"в этой беседе (#3) ваш статус Администратор\"");
                // The logo's upload is let finish first, as its reply carries the chat as it was before the edit.
                app.acts("file " + logo, "click WindowEditVacancy/btnImage");
                app.idle();
                app.acts("type WindowEditVacancy/condition Удалённо, 20 часов в неделю", "click WindowEditVacancy/btn_ok");
                app.act("click MessPanel/chatMenu/btnTask");
                app.see("TaskVacancyPanel/condition \"Удалённо, 20 часов в неделю\"");
                // The chat image loads asynchronously, so the sprite is polled until it re-encodes
                // to exactly the bytes written to disk. app.show() supplies the screen dump used
                // as the failure message.
                var image = app.player.find("ChatVacancy/chatImage").GetComponent<Image>();
                Assert.True(app.until(() => image.sprite != null && image.sprite.texture.EncodeToPNG().SequenceEqual(bytes)), app.show());
                // Chat 3 is fetched as the server stores it, which confirms that the edited
                // condition and the profile fields were all saved into data.
                var vacancy = app.chat(3);
                Assert.Equal(new[] { "vacn", "2", "ООО Работа", "https://rabota.test", "hr@rabota.test", "Удалённо, 20 часов в неделю" },
                    new[] { (string)vacancy["category"], vacancy["status"].ToString() }.Concat(new[] { "org", "link", "cont", "cnd" }.Select(k => (string)JsonNode.Parse((string)vacancy["data"])[k])));
            }
            File.Delete(logo);
        }

        static void openVacancy(AppRun app, string email)
        {
            app.login(email, email.Split('@')[0] + "1");
            // Logging in as the employer opens the profile settings window, which has to be closed
            // before the main panel can be used.
            if (email == E) app.act("click WindowUserSett/btn_close");
            app.acts("click MainPanel/btnVacancy", "click ChatVacancy/btnClick", "click MessPanel/chatMenu/btnTask");
            app.see("TaskVacancyPanel/name \"Стажёр-программист\"");
            // Waiting here lets the panel finish loading before a caller clicks buttons on it.
            app.idle();
        }

        [Fact]
        public void AStudentSendsAResumeAndTheEmployerReviewsTheApplicants()
        {
            var cv = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cv-" + Guid.NewGuid().ToString("N"))).FullName, "cv.pdf");
            var bytes = new byte[] { 0x25, 0x50, 0x44, 0x46, 1 };
            File.WriteAllBytes(cv, bytes);
            using (var app = new AppRun())
            {
                post(app, "Стажёр-программист");
                openVacancy(app, E);
                app.act("click TaskVacancyPanel/btnAddResumeTask");
                // The task is created by an asynchronous reply, so the test polls until the add
                // button disappears.
                Assert.True(app.until(() => !app.show().Contains("btnAddResumeTask")), app.show());
                app.logOut();
                openVacancy(app, S);
                app.act("file " + cv);
                app.act("click TaskVacancyPanel/btnAddResume");
                // The quoted text is left open after "[", so only the prefix before the variable
                // part is matched.
                var shown = app.see("Task_ResUserVacancy/statusTaskRes \"Файл : cv.pdf [");
                Assert.DoesNotContain("btnAddResume", shown);
                app.logOut();
                openVacancy(app, E);
                shown = app.see("Task_ResUserVacancy/UserName[1] \"Петров Пётр Петрович\"");
                Assert.Contains("Task_ResUserVacancy/UserGroup \"1-ИС", shown);
                Assert.Contains("Task_ResUserVacancy/statusTaskRes \"Файл : cv.pdf [", shown);
                Assert.DoesNotContain("btnSavedFile", shown);
                // The printed line is "OpenURL <url>". Stripping the prefix leaves the download
                // URL, and the file fetched from it must match the uploaded bytes.
                var url = app.printed("click Task_ResUserVacancy/btnUploadFile").Trim().Substring("OpenURL ".Length);
                using (var http = new HttpClient()) Assert.Equal(bytes, http.GetByteArrayAsync(url).Result);
                // The resume task is created under the name shown, and its first result row must
                // belong to user 3, the student.
                lock (app.db) Assert.Equal(new[] { "Резюме", "3" }, new[] { (string)app.db.row("tasks", 1)["name"], app.db.row("taskres", 1)["uid"].ToString() });
            }
            File.Delete(cv);
        }

        [Fact]
        public void AMemberOfAVacancyChangesOnlyTheirNotifications()
        {
            using (var app = new AppRun())
            {
                post(app, "Стажёр-программист");
                // User 3 is added to chat 3 directly, so the student opens the settings window as
                // a plain member.
                app.request(E, "addchatuser", "chat", "3", "user", "3");
                app.login(S, "student1");
                app.acts("click MainPanel/btnVacancy", "click ChatVacancy/btnClick", "click MessPanel/chatMenu/btnSett");
                app.see("WindowEditVacancy/txtStatus \"в этой беседе (#3) ваш статус Студент\"");
                app.acts("click WindowEditVacancy/toggleMess/btnToggle", "click WindowEditVacancy/toggleMessTask/btnToggle", "click WindowEditVacancy/btn_ok");
                // The settings save is asynchronous, so the test polls the newest membership row,
                // which is the one just added, until its mess flag reads 0.
                Assert.True(app.until(() => { lock (app.db) return (int)app.db.rows("chatusers").Last()["mess"] == 0; }), app.show());
                lock (app.db) Assert.Equal(0, (int)app.db.rows("chatusers").Last()["mtask"]);
                // A member's save must leave the chat itself unchanged, so its name is checked
                // against the posted value.
                Assert.Equal("Стажёр-программист", (string)app.chat(3)["name"]);
            }
        }
    }
}
