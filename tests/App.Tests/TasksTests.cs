/*
 * Tests tasks in the seeded discipline chat 1. State is set up with backend requests through ask,
 * as the teacher or the student, and then the UI is driven after open. ask sends either raw file
 * text or a "params" form field. addTask builds the task form and returns the new id from the
 * reply's m_tasks table. row turns a visible name into the UI path of its row, so clicks can
 * target buttons inside that row. result and other direct reads of app.db are locked, because the
 * backend works on the same object.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Logic;
using Xunit;

namespace App.Tests
{
    // Tasks in the seed's discipline chat 1 "Программирование": the teacher (user 2) runs it, the
    // student (user 3) is a member. What a test starts from is set up by their requests from another device.
    public class TasksTests
    {
        /// <summary>
        /// Login names of the teacher and the student; open derives each password from the part
        /// before '@'.
        /// </summary>
        const string T = "teacher@college.test", S = "student@college.test";

        /// <summary>A request as the user: body is the form's params (JSON), a file's text, or nothing.</summary>
        static JsonNode ask(AppRun app, string email, string query, object body = null)
        {
            // A string body is sent as UTF-8 bytes, as a file's contents. Any other body goes as
            // the "params" field, and a null body becomes an empty string.
            return body is string text ? app.request(email, query, Encoding.UTF8.GetBytes(text)) : app.request(email, query, "params", body?.ToString() ?? "");
        }

        /// <summary>
        /// Returns the value of the first property of the named table. For addtask this is the
        /// created row, which carries the new id.
        /// </summary>
        static JsonNode first(JsonNode reply, string table) { return reply[table].AsObject().First().Value; }

        static int addTask(AppRun app, string name, string category, int num, string link = "", string data = "")
        {
            // Every value is a string. Status "1" makes the task active; link and data are
            // optional.
            var t = new JsonObject { ["chat"] = "1", ["name"] = name, ["category"] = category, ["status"] = "1", ["num"] = num.ToString(), ["link"] = link, ["data"] = data };
            // Materials are sent with type "content" and category "1" instead of the category
            // word.
            if (category == "content") { t["type"] = "content"; t["category"] = "1"; }
            return (int)first(ask(app, T, "addtask", t), "m_tasks")["id"];
        }

        static JsonNode upload(AppRun app, string email, int task, string name, string text, string type = "task")
        {
            // type is "task" for a submission and "content" for a material. newuid is left empty
            // and first is 0.
            return ask(app, email, "uploadtaskcontent&type=" + type + "&id=" + task + "&name=" + name + "&chatid=1&newuid=&first=0", text);
        }

        // A quiz for the group with a question (the app uploads questions from xlsx).
        static int quiz(AppRun app)
        {
            int id = (int)first(ask(app, T, "victedit", new JsonObject { ["header"] = "Основы C#", ["group"] = "1-ИС" }), "m_victorina")["id"];
            // The question is inserted straight into the backend, with two answers and right "1".
            // A later victsend with answer=1 therefore counts as one correct answer.
            lock (app.db) app.db.insert("vict_question", new JsonObject { ["vict"] = id, ["num"] = 1, ["type"] = "выбор", ["question"] = "Тип целого числа?", ["img"] = "", ["etime"] = 0, ["cntansw"] = 2, ["answers"] = new JsonArray("int", "string"), ["right"] = "1" });
            return id;
        }

        static string file(string name, string text)
        {
            // Files go into a shared temp subfolder, and writing the same name again overwrites
            // the earlier file.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "apptest-tasks")).FullName, name);
            File.WriteAllText(path, text);
            return path;
        }

        static void open(AppRun app, string email)
        {
            // The password is the login name plus "1"; for example "student" becomes "student1".
            app.login(email, email.Split('@')[0] + "1");
            app.act("click hud/btnShowDisc");
            app.act("click ChatsList/Chat/btnClick");
            app.see("TaskPanel/chatMenu/chatName \"Задачи: Программирование\"");
            // idle lets pending loads finish, so the task rows exist before the test looks for
            // them.
            app.idle();
        }

        static void relogin(AppRun app, string email)
        {
            app.logOut();
            open(app, email);
        }

        /// <summary>The path of the row (a task's, a material's) whose field shows the name.</summary>
        static string row(AppRun app, string name, string field = "TaskName")
        {
            // see returns the shown tree as text. The first line holding the field with that name
            // is cut before "/field"; for example "X/TaskName \"Отчёт\"" gives "X".
            var line = app.see(field + " \"" + name + "\"").Split('\n').First(l => l.Contains(field + " \"" + name + "\""));
            return line.Substring(0, line.IndexOf("/" + field));
        }

        static JsonObject result(AppRun app, int task, int uid)
        {
            // Returns null when no row exists. uid -1 holds the teacher's QR target file.
            lock (app.db) return app.db.rows("taskres").FirstOrDefault(r => (int)r["task"] == task && (int)r["uid"] == uid);
        }

        /// <summary>
        /// This is a blocking GET, because .Result waits for the task.
        /// </summary>
        static string served(string url) { using (var http = new HttpClient()) return http.GetStringAsync(url).Result; }

        static WindowViewPdf pdf(AppRun app) { return app.player.find("WindowViewPdf").GetComponent<WindowViewPdf>(); }

        [Fact]
        public void AStudentSeesTheChatsTasksEachWithItsStateForHim()
        {
            using (var app = new AppRun())
            {
                addTask(app, "Отчёт", "file", 1);
                addTask(app, "Столица?", "qst", 2);
                addTask(app, "Отметка", "entr", 3);
                // Status "-1" hides the task, so it must be missing from the student's list.
                ask(app, T, "edittask", new JsonObject { ["id"] = addTask(app, "Старое", "file", 4).ToString(), ["status"] = "-1" });
                open(app, S);
                var shown = app.see(row(app, "Отчёт") + "/TaskBall \"нет\"");
                Assert.Contains(row(app, "Отчёт") + "/TaskStatus \"Активен\"", shown);
                Assert.Contains(row(app, "Столица?") + "/inpText [input] \"\"", shown);
                Assert.Contains(row(app, "Отметка") + "/sendText [button]", shown);
                // The students button is shown but not interactable for a student, and the edit
                // and add buttons are absent.
                Assert.Contains("btnViewTaskUsers [button, not interactable]", shown);
                foreach (var hidden in new[] { "Старое", "btnEditTask", "btnAddTask" }) Assert.DoesNotContain(hidden, shown);
            }
        }

        [Fact]
        public void ChainedTasksAreShownOneAfterAnother()
        {
            using (var app = new AppRun())
            {
                // Both tasks carry use "2" in their data; the second one appears only after the
                // first is done.
                addTask(app, "Шаг 1", "qst", 1, "", "{\"use\":\"2\"}");
                addTask(app, "Шаг 2", "qst", 2, "", "{\"use\":\"2\"}");
                open(app, S);
                var r = row(app, "Шаг 1");
                Assert.DoesNotContain("Шаг 2", app.show());
                app.act("type " + r + "/inpText готово");
                app.act("click " + r + "/sendText");
                app.see(r + "/TaskBall \"ВЫПОЛНЕНО\"");
                // btnTask reloads the list, and row then waits for the second step to show.
                app.act("click TaskPanel/chatMenu/btnTask");
                row(app, "Шаг 2");
            }
        }

        [Fact]
        public void ATeacherCreatesATaskOfEachCategoryAndEditsOne()
        {
            using (var app = new AppRun())
            {
                // The quiz exists before the editor opens, so the test-link picker can find it.
                int vict = quiz(app);
                open(app, T);
                var names = new[] { "Отчёт", "Стенд", "Столица?", "Отметка", "Тест" };
                for (int i = 0; i < names.Length; i++)
                {
                    app.act("click TaskPanel/btnAddTask");
                    app.act("type WindowEditTask/name " + names[i]);
                    // The type index follows the order asserted below: 0 file, 1 qr, 2 qst, 3
                    // entr, 4 tst.
                    app.act("select WindowEditTask/TaskType " + i);
                    // Picks image 7 from the list; this is checked below as the task's img.
                    if (i == 0) app.acts("click WindowEditTask/btnImage", "click WindowGetImage/imgList/7/btnClick");
                    if (i == 2) app.act("type WindowEditTask/resultHolder/result Париж");
                    if (i == 4)
                    {
                        app.act("click WindowEditTask/linkTest");
                        app.see("VictorinaItemFind/Header \"Основы C#\"");
                        app.act("click VictorinaItemFind/btnEnter");
                        app.see("WindowEditTask/linkTestName \"Выбран тест :\\nОсновы C#\"");
                    }
                    app.act("click WindowEditTask/btn_ok");
                    app.see(row(app, names[i]) + "/TaskStatus \"Активен\"");
                }
                lock (app.db)
                {
                    var tasks = app.db.rows("tasks").ToList();
                    Assert.Equal(new[] { "file", "qr", "qst", "entr", "tst" }, tasks.Select(t => (string)t["category"]));
                    Assert.Equal(7, (int)tasks[0]["img"]);
                    Assert.Equal("Париж", (string)tasks[2]["result"]);
                    // The quiz id is stored as a string in the tst field of the data JSON.
                    Assert.Equal(vict.ToString(), (string)JsonNode.Parse((string)tasks[4]["data"])["tst"]);
                }
                app.act("click " + row(app, "Отчёт") + "/btnEditTask");
                app.see("WindowEditTask/name [input] \"Отчёт\"");
                app.act("type WindowEditTask/name Отчёт №1");
                // Status index 1 shows as "Не активен".
                app.act("select WindowEditTask/TaskStatus 1");
                app.act("click WindowEditTask/btn_ok");
                app.see(row(app, "Отчёт №1") + "/TaskStatus \"Не активен\"");
            }
        }

        [Fact]
        public void AStudentSubmitsAFileThroughTheFileDialog()
        {
            using (var app = new AppRun())
            {
                int task = addTask(app, "Отчёт", "file", 1);
                open(app, S);
                var r = row(app, "Отчёт");
                // The first click comes before any file is chosen, so no result row is created.
                app.act("click " + r + "/btnUploadFile");
                app.idle();
                Assert.Null(result(app, task, 3));
                // The "file" act gives the answer for the next file dialog, which the second click
                // opens.
                app.act("file " + file("report.pdf", "%PDF-1.4 отчёт"));
                app.act("click " + r + "/btnUploadFile");
                app.see(r + "/ballText \"Оценка\"");
                var res = result(app, task, 3);
                Assert.Equal("report.pdf", (string)res["file"]);
                // Dropping the first 6 characters of the stored path gives the key in db.files,
                // and the bytes there must equal what was chosen.
                Assert.Equal("%PDF-1.4 отчёт", Encoding.UTF8.GetString(app.db.files[((string)res["path"]).Substring(6)]));
            }
        }

        [Fact]
        public void AStudentAnswersAQuestionAndPressesTheAttendanceButton()
        {
            using (var app = new AppRun())
            {
                int qst = addTask(app, "Столица?", "qst", 1), entr = addTask(app, "Отметка", "entr", 2);
                ask(app, T, "edittask", new JsonObject { ["id"] = qst.ToString(), ["result"] = "Париж" });
                open(app, S);
                var r = row(app, "Столица?");
                app.act("type " + r + "/inpText Лондон");
                app.act("click " + r + "/sendText");
                app.idle();
                // A wrong answer still creates a result, with an empty ball.
                Assert.Equal("", (string)result(app, qst, 3)["ball"]);
                // The answer " париж " with spaces and lower case is accepted, and the input field
                // goes away.
                app.act("type " + r + "/inpText  париж ");
                app.act("click " + r + "/sendText");
                Assert.DoesNotContain(r + "/inpText", app.see(r + "/TaskBall \"ВЫПОЛНЕНО\""));
                r = row(app, "Отметка");
                app.act("click " + r + "/sendText");
                Assert.True(app.until(() => !app.show().Contains(r + "/sendText")), app.show());
                // Pressing the attendance button stores val "1" and removes the button.
                Assert.Equal("1", (string)result(app, entr, 3)["val"]);
            }
        }

        [Fact]
        public void AStudentScansTheQrTasksTargetWithTheCamera()
        {
            using (var app = new AppRun())
            {
                int task = addTask(app, "Стенд", "qr", 1);
                // The two image files differ only in content, and only the first is saved as the
                // task's target.
                string target = file("target.png", "стенд 305"), other = file("other.png", "стенд 306");
                open(app, T);
                app.act("click " + row(app, "Стенд") + "/btnEditTask");
                app.see("WindowEditTask/name [input] \"Стенд\"");
                app.act("file " + target);
                app.act("click WindowEditTask/btnSaveFile");
                // The saved target shows up as a taskres row under uid -1.
                Assert.True(app.until(() => result(app, task, -1) != null));
                app.act("click WindowEditTask/btn_close");
                relogin(app, S);
                var camera = Main.Instance.ArCamera.gameObject;
                var r = row(app, "Стенд");
                app.act("click " + r + "/btnQrCheck");
                app.act("camera " + other);
                // until with a limit of 1 returns false because the camera stays open for the
                // wrong image.
                Assert.False(app.until(() => !camera.activeSelf, 1));
                app.act("click Main/btnArReturn");
                Assert.False(camera.activeSelf);
                app.act("click " + r + "/btnQrCheck");
                Assert.False(app.until(() => !camera.activeSelf, 1));
                // Neither the wrong scan nor returning from the camera created a result.
                Assert.Null(result(app, task, 3));
                app.act("camera " + target);
                // The matching image closes the camera and stores a result with status "qr".
                Assert.True(app.until(() => !camera.activeSelf && result(app, task, 3) != null));
                Assert.Equal("qr", (string)result(app, task, 3)["status"]);
            }
        }

        [Fact]
        public void ATestTaskOpensItsQuiz()
        {
            using (var app = new AppRun())
            {
                addTask(app, "Тест", "tst", 1, "", "{\"tst\":\"" + quiz(app) + "\"}");
                open(app, S);
                app.act("click " + row(app, "Тест") + "/btnClickTask");
                app.see("WindowVictorina/");
                app.see("\"Тип целого числа?\"");
            }
        }

        [Fact]
        public void ATasksLinkOpensInTheBrowserAndItsMediaInTheViewer()
        {
            using (var app = new AppRun())
            {
                addTask(app, "Методичка", "file", 1, "http://docs.example/lab1.html");
                addTask(app, "Схема", "file", 2, "http://docs.example/scheme.png");
                open(app, S);
                // printed captures output while the click runs and idle passes. The page link is
                // opened in the browser and no media window appears.
                Assert.Contains("OpenURL http://docs.example/lab1.html", app.printed("click " + row(app, "Методичка") + "/btnLink", app.idle));
                Assert.DoesNotContain("WindowViewMedia", app.show());
                // A png link opens in the media viewer instead.
                app.act("click " + row(app, "Схема") + "/btnLink");
                app.see("SystemCanvas/WindowViewMedia/btn_close");
            }
        }

        [Fact]
        public void ATeacherGradesASubmissionAndTheStudentSeesTheGrade()
        {
            using (var app = new AppRun())
            {
                // The student submits before the teacher opens the chat, so the count shows 1.
                upload(app, S, addTask(app, "Отчёт", "file", 1), "report.pdf", "%PDF-1.4 отчёт");
                open(app, T);
                app.see(row(app, "Отчёт") + "/TaskCnt \"1\"");
                app.act("click " + row(app, "Отчёт") + "/btnViewTaskUsers");
                app.see("Task_ResUser/ballTaskRes \"нет оценки\"");
                app.act("click Task_ResUser/btnEdit");
                app.see("WindowEditTaskRes/statusTaskRes \"Файл : report.pdf\"");
                app.act("type WindowEditTaskRes/ballTaskRes 5");
                app.act("type WindowEditTaskRes/txtComment Мало");
                app.act("click WindowEditTaskRes/btn_ok");
                // After saving, the row shows the grade 5 and the comment, and the student sees
                // both below.
                Assert.Contains("Task_ResUser/comment \"Мало\"", app.see("Task_ResUser/ballTaskRes \"5\""));
                app.act("click WindowEditTaskUsers/btn_close");
                relogin(app, S);
                var r = row(app, "Отчёт");
                Assert.Contains(r + "/TaskComment \"Мало\"", app.see(r + "/TaskBall \"5\""));
            }
        }

        [Fact]
        public void ATeacherUploadsForAStudentGivesAPrizeAndResetsATest()
        {
            using (var app = new AppRun())
            {
                int task = addTask(app, "Отчёт", "file", 1), tst = addTask(app, "Тест", "tst", 2, "", "{\"tst\":\"" + quiz(app) + "\"}");
                upload(app, S, task, "draft.pdf", "черновик");
                // The student fetches the question and answers 1; that answer is right, so the
                // chart later reports one correct answer.
                ask(app, S, "victquestion&taskid=" + tst);
                ask(app, S, "victsend&taskid=" + tst + "&num=1&answer=1");
                open(app, T);
                app.act("click " + row(app, "Отчёт") + "/btnViewTaskUsers");
                app.act("click Task_ResUser/btnEdit");
                app.act("file " + file("checked.pdf", "проверено"));
                app.act("click WindowEditTaskRes/btnSavedFile");
                // The teacher's upload replaces the file name in the student's result.
                Assert.True(app.until(() => (string)result(app, task, 3)["file"] == "checked.pdf"));
                app.act("click WindowEditTaskRes/btnPrizeUser");
                app.see("WindowSendPrize/");
                app.act("click WindowSendPrize/btn_ok");
                // (the app sends a prize's text with '_' for spaces)
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("prizedrop").Any(p => (int)p["uid"] == 3 && (string)p["text"] == "Задача_Программирование:_Отчёт"); }));
                foreach (var c in new[] { "click WindowEditTaskRes/btn_close", "click WindowEditTaskUsers/btn_close" }) app.act(c);
                // Lets the closed windows finish before the next row is clicked.
                app.frames(20);
                app.act("click " + row(app, "Тест") + "/btnViewTaskUsers");
                app.act("click Task_ResUser/btnEdit");
                app.see("WindowEditTaskRes/victorinaChart/textResult \"Вы ответили на все вопросы\\n Правильных ответов 1\"");
                app.act("click WindowEditTaskRes/btnDelTest");
                // Resetting the test empties the result and deletes the student's quiz answers.
                Assert.True(app.until(() => (string)result(app, tst, 3)["result"] == ""));
                lock (app.db) Assert.DoesNotContain(app.db.rows("vict_answer"), a => (int)a["uid"] == 3);
            }
        }

        [Fact]
        public void ASubmissionOpensInThePdfViewerOrTheBrowser()
        {
            using (var app = new AppRun())
            {
                upload(app, S, addTask(app, "Отчёт", "file", 1), "report.pdf", "%PDF-1.4 отчёт");
                open(app, T);
                app.act("click " + row(app, "Отчёт") + "/btnViewTaskUsers");
                app.act("click Task_ResUser/btnLoadFile");
                // The viewer's header starts with the task-file request, and the URL it holds
                // serves the original bytes.
                app.see("WindowViewPdf/header \"api_action=gettaskfile");
                Assert.Equal("%PDF-1.4 отчёт", served(pdf(app).viewer.FileURL));
                // Takes the text after "OpenURL " (8 characters) on the printed line as the URL.
                var url = app.printed("click Task_ResUser/btnUploadFile", app.idle).Split('\n').First(l => l.StartsWith("OpenURL ")).Substring(8).Trim();
                Assert.Contains("action=getmedia", url);
                Assert.Equal("%PDF-1.4 отчёт", served(url));
            }
        }

        [Fact]
        public void AMaterialOpensInThePdfViewerOrIsSavedThroughTheDialog()
        {
            using (var app = new AppRun())
            {
                // Materials are uploaded with type "content"; one is a pdf and one a docx.
                upload(app, T, addTask(app, "Лекция", "content", 1), "lecture.pdf", "%PDF-1.4 лекция", "content");
                upload(app, T, addTask(app, "Шаблон", "content", 2), "template.docx", "шаблон", "content");
                open(app, S);
                app.act("click TaskPanel/chatMenu/btnContent");
                app.act("click " + row(app, "Лекция", "ContentName") + "/btnLoadFile");
                // The pdf material opens in the viewer from a local file whose contents are
                // checked.
                app.see("WindowViewPdf/header \"content_");
                Assert.Equal("%PDF-1.4 лекция", File.ReadAllText(pdf(app).viewer.FilePath));
                // A unique name keeps runs apart; the file starts empty and the app fills it
                // through the save dialog.
                var saved = file("saved-" + Guid.NewGuid().ToString("N") + ".docx", "");
                app.act("file " + saved);
                Assert.Contains("OpenURL " + saved, app.printed("click " + row(app, "Шаблон", "ContentName") + "/btnLoadFile", app.idle));
                Assert.Equal("шаблон", File.ReadAllText(saved));
                // A failed download saves nothing and opens nothing.
                lock (app.db) app.db.files.Clear();
                app.act("file " + saved);
                Assert.DoesNotContain("OpenURL", app.printed("click " + row(app, "Шаблон", "ContentName") + "/btnLoadFile", app.idle));
                Assert.Equal("шаблон", File.ReadAllText(saved));
            }
        }
    }
}
