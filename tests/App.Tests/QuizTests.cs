/*
 * Seeds quizzes straight into app.db, then plays them through the client. quiz() writes a quiz,
 * its session and three questions under the app.db lock, and python() is the common case. list,
 * enter and answerAll are the steps most tests share, in that order: open the list, send a code,
 * answer the three questions. xlsx and png write files into the data folder for the file act that
 * comes before an upload click. Each test checks the dump from app.see or app.show together with
 * the rows the server wrote, polling with app.until where a write follows a click.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using Logic;
using Server;
using Xunit;

namespace App.Tests
{
    // Quizzes: the list, taking a quiz with its code, the result and the leaderboard, administering.
    public class QuizTests
    {
        // A quiz of the admin's (and uid2's) with a session and three questions, the second with 30 seconds to answer.
        static void quiz(AppRun app, string header, string group, string code, long stime, long etime, int uid2 = 0)
        {
            lock (app.db)
            {
                // The new row's id is copied into the session and question rows with DeepClone,
                // because a JsonNode that already has a parent cannot be added to another object.
                var v = app.db.insert("victorina", new JsonObject { ["uid1"] = 1, ["uid2"] = uid2, ["header"] = header, ["text"] = "Три вопроса", ["group"] = group, ["params"] = "{}" });
                // icode is 0 for a session with an empty code and 1 otherwise; stime and etime are
                // the session's window in the same seconds as Db.now().
                app.db.insert("vict_calendar", new JsonObject { ["vict"] = v["id"].DeepClone(), ["code"] = code, ["icode"] = code == "" ? 0 : 1, ["stime"] = stime, ["etime"] = etime });
                // q adds one question: etime2 is its answer time in seconds, right the expected
                // answer and answers the options in the order given.
                void q(int num, string type, string text, int etime2, string right, params string[] answers) =>
                    app.db.insert("vict_question", new JsonObject { ["vict"] = v["id"].DeepClone(), ["num"] = num, ["type"] = type, ["question"] = text, ["img"] = "", ["etime"] = etime2, ["right"] = right, ["answers"] = new JsonArray(answers.Select(a => (JsonNode)a).ToArray()) });
                q(1, "выбор", "2+2?", 0, "2", "3", "4", "5");
                q(2, "ввод", "Столица Франции", 30, "Париж");
                q(3, "последовательность", "По порядку", 0, "1,2,3", "один", "два", "три");
            }
        }

        /// <summary>
        /// The standard session: group 1-ИС, code 777, started a minute ago and ending an hour from
        /// now, so it is on for the whole test.
        /// </summary>
        static void python(AppRun app) { quiz(app, "Python", "1-ИС", "777", Db.now() - 60, Db.now() + 3600); }

        /// <summary>
        /// Test files go in the app's data folder, which is created first if it is missing.
        /// </summary>
        static string file(string name) { return Path.Combine(Directory.CreateDirectory(UnityEngine.Application.dataFolder).FullName, name); }

        /// <summary>
        /// Builds a minimal workbook for the upload: a zip with a workbook entry and one sheet
        /// whose cells are inline strings, one row per array. ZipArchiveMode.Create fails if
        /// quiz.xlsx already exists, so this can be called only once per data folder.
        /// </summary>
        static string xlsx(params string[][] rows)
        {
            var path = file("quiz.xlsx");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void put(string name, string xml) { using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(xml); }
                put("xl/workbook.xml", "<workbook><sheets><sheet name=\"1\" sheetId=\"1\"/></sheets></workbook>");
                put("xl/worksheets/sheet1.xml", "<worksheet><sheetData>" + string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(c => "<c t=\"inlineStr\"><is><t>" + c + "</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
            }
            return path;
        }

        /// <summary>
        /// Logs in as the seed user who, opens the quiz list from the main panel and returns the
        /// dump app.see gives for the first quiz's enter button.
        /// </summary>
        static string list(AppRun app, string who)
        {
            app.login(who + "@college.test", who + "1");
            app.act("click hud/contentPanel/MainPanel/btnVictorina");
            return app.see("WindowVictorina/victListContent/VictorinaItem/btnEnter");
        }

        /// <summary>
        /// Writes a four-byte file under name and returns its path, for use with a file act.
        /// </summary>
        static string png(string name) { File.WriteAllBytes(file(name), new byte[] { 137, 80, 78, 71 }); return file(name); }

        static void enter(AppRun app, string code)
        {
            app.act("click VictorinaItem/btnEnter");
            app.act("type WindowEnterCode/code " + code);
            app.act("click WindowEnterCode/btn_ok");
        }

        /// <summary>
        /// Answers quiz()'s three questions in order. It picks option 1 of the first and types
        /// capital into the second after the optional thinking step. It then picks options 0, 1 and
        /// 2 of the sequence in that order.
        /// </summary>
        static void answerAll(AppRun app, string capital, System.Action thinking = null)
        {
            app.see("Question \"2+2?\"");
            app.act("click Answer 1/btn");
            // Next pressed twice before the reply: the repeated answer's reply brings the next question again.
            lock (app.db) app.acts("click VictorinaQuestion/btnNext", "click VictorinaQuestion/btnNext");
            app.see("Question \"Столица Франции\"");
            thinking?.Invoke();
            app.act("type answerInput " + capital);
            app.act("click VictorinaQuestion/btnNext");
            app.see("Question \"По порядку\"");
            foreach (var i in new[] { 0, 1, 2 }) app.act("click Answer " + i + "/btn");
            app.act("click VictorinaQuestion/btnNext");
        }

        [Fact]
        public void AStudentSeesTheQuizzesOnNowForHisGroupButNotTheirCodes()
        {
            using (var app = new AppRun())
            {
                python(app);
                quiz(app, "Java", "2-ИС", "", Db.now() - 60, Db.now() + 3600);
                // Java belongs to another group and Завтра starts in a day (86400 s), so Python is
                // the only quiz that is both on now and for the student's group.
                quiz(app, "Завтра", "", "", Db.now() + 86400, Db.now() + 90000);
                var shown = list(app, "student");
                Assert.Contains("VictorinaItem/Header \"Python\"", shown);
                Assert.DoesNotContain("Java", shown);
                Assert.DoesNotContain("Завтра", shown);
                Assert.DoesNotContain("btnVictorinaEdit", shown);
                // The client's copy of session 1 carries an empty code for a student.
                Assert.Equal("", Main.User.victorins.calendar[1].code);
            }
        }

        [Fact]
        public void AStudentTakesAQuizWithItsCodeOneQuestionAtATime()
        {
            using (var app = new AppRun())
            {
                python(app);
                // Two matching questions follow, the second with a picture.
                lock (app.db)
                    foreach (var (num, text, img, answers) in new[] { (4, "Пары", "", new[] { "кот|мяу", "пёс|гав" }), (5, "Ещё пары", "1", new[] { "утка|кря", "коза|мэ" }) })
                        app.db.insert("vict_question", new JsonObject { ["vict"] = 1, ["num"] = num, ["type"] = "соответствие", ["question"] = text, ["img"] = img, ["etime"] = 0, ["right"] = "", ["answers"] = new JsonArray(answers.Select(a => (JsonNode)a).ToArray()) });
                list(app, "student");
                enter(app, "123");
                app.see("WindowInfoAlert/text \"Неверный код\"");
                app.act("click WindowInfoAlert/btn_ok");
                // The server is closed for a moment when the right code is sent: the code is kept for the next try.
                app.server.technicalWorks = true;
                enter(app, "777");
                app.see("WindowTechnicalWork/btn_ok");
                app.server.technicalWorks = false;
                app.acts("click WindowTechnicalWork/btn_ok", "click VictorinaItem/btnEnter");
                answerAll(app, "Лондон");
                // btn finds the dump line for the text and turns its path into a click on the
                // sibling btn. A line .../Answer 2/text "мяу" gives click .../Answer 2/btn.
                string btn(string text) { var l = app.see("/text \"" + text + "\"").Split('\n').First(x => x.Contains("/text \"" + text + "\"")); return "click " + l.Substring(0, l.IndexOf("/text ")) + "/btn"; }
                void pair(string left, string right) { app.acts(btn(left), btn(right)); }
                app.see("Question \"Пары\"");
                pair("кот", "мяу");
                pair("пёс", "гав");
                app.act("click VictorinaQuestion/btnNext");
                var shown = app.see("Question \"Ещё пары\"");
                // The second matching question must not still list the first one's items, and it
                // offers a picture button because its img is set.
                Assert.DoesNotContain("кот", shown);
                Assert.Contains("VictorinaQuestion/image/btnClick", shown);
                pair("утка", "кря");
                pair("коза", "мэ");
                app.act("click VictorinaQuestion/btnNext");
                app.see("WindowVictorinaResult/victorinaChart/textResult \"Вы ответили на все вопросы\\n Правильных ответов 4\"");
                // Rows with num 0 are left out. The rest are the stored answers of questions 1 to
                // 5 in order, with each matching question saved as 1,1.
                Assert.Equal(new[] { "2", "Лондон", "1,2,3", "1,1", "1,1" }, app.db.rows("vict_answer").Where(a => (int)a["num"] > 0).Select(a => (string)a["answer"]));
                Assert.Empty(app.logs);
            }
        }

        [Fact]
        public void TheResultChartShowsTheScoreOfEachKeyAndTheLeaderboardTheBestFirst()
        {
            using (var app = new AppRun())
            {
                python(app);
                lock (app.db)
                {
                    // Two keys, A and B, each with a label, a val and a message. Questions 1 and 3
                    // then map their option positions to keys through right = A,A,B.
                    app.db.row("victorina", 1)["params"] = "{\"A\":{\"key\":\"A\",\"ktxt\":\"Логика\",\"val\":\"2\",\"mess\":\"Вам в аналитики\"},\"B\":{\"key\":\"B\",\"ktxt\":\"Творчество\",\"val\":\"3\",\"mess\":\"Вам в дизайнеры\"}}";
                    app.db.row("vict_question", 1)["right"] = "A,A,B";
                    app.db.row("vict_question", 3)["right"] = "A,A,B";
                    long t = Db.now() - 100;
                    // User 2 gets answers 20 seconds apart. Because t grows before each insert,
                    // the times run from now-80 to now-20, 60 seconds from first to last. Keys B
                    // and A are stored on questions 1 and 3, and the test expects 2 points and
                    // 01:00 in the leaderboard's second row.
                    foreach (var (uid, num, score) in new[] { (2, 0, ""), (2, 1, "B"), (2, 2, ""), (2, 3, "A") })
                        app.db.insert("vict_answer", new JsonObject { ["uid"] = uid, ["vict"] = 1, ["num"] = num, ["time"] = t += 20, ["calendar"] = 1, ["answer"] = "", ["score"] = score });
                }
                list(app, "student");
                enter(app, "777");
                answerAll(app, "Париж");
                // From option 1 of question 1 and options 0 to 2 of question 3 the test expects A
                // three times and B once, so only A's message is shown.
                var shown = app.see("VictorinaPieChart [chart \"\"; serie0: A - Логика=3, B - Творчество=1]");
                Assert.Contains("resultPanel/VictorinaResult/Mess \"A - 3\\nВам в аналитики\"", shown);
                Assert.DoesNotContain("Вам в дизайнеры", shown);
                app.act("click WindowVictorinaResult/btn_close");
                app.act("click btnVictorina");
                app.see("VictorinaItem/btnTop");
                app.act("click VictorinaItem/btnTop");
                shown = app.see("VictorinaTop[2]/dopPole \"01:00\"");
                Assert.Contains("VictorinaTop[1]/UserName \"Петров Пётр Петрович\"", shown);
                Assert.Contains("VictorinaTop[1]/UserCoins \"4\"", shown);
                Assert.Contains("VictorinaTop[2]/UserCoins \"2\"", shown);
            }
        }

        [Fact]
        public void AnAdminCreatesAQuizSchedulesASessionUploadsQuestionsAndRenamesIt()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                app.act("click btnVictorina");
                app.act("click WindowVictorina/btnVictorinaEdit");
                app.act("click WindowVictorinaAdmin/btnAddVictorina");
                app.act("type WindowVictorinaAdd/VictorinaHeader Знаешь ли ты Python");
                app.act("type WindowVictorinaAdd/VictorinaText Три вопроса");
                app.act("click WindowVictorinaAdd/btn_ok");
                app.see("VictorinaAdminItem/Header \"Знаешь ли ты Python\"");
                app.act("click VictorinaAdminItem/btnEnter");
                app.act("click WindowVictorinaAdmin/btnAddCalendar");
                app.act("type WindowVictorinaCalendarAdd/code 777");
                app.act("click WindowVictorinaCalendarAdd/btn_ok");
                app.see("calendarScroll/content/VictorinaCalendarAdmin/calendarHeader \"Окончание через:\"");
                Assert.Equal("777", (string)app.db.row("vict_calendar", 1)["code"]);
                File.WriteAllText(file("quiz.txt"), "2+2?");
                app.act("file " + file("quiz.txt"));
                app.act("click VictorinaAdminItem/btnUpload");
                app.see("WindowInfoAlert/text \"Не удалось прочитать файл: нужна таблица xlsx\"");
                app.act("click WindowInfoAlert/btn_ok");
                // Header row first; each question row gives number, type, text, seconds, a выбрать
                // value and the right answer, then the options.
                app.act("file " + xlsx(new[] { "№", "тип", "вопрос", "время", "выбрать", "ответ", "варианты" },
                    new[] { "1", "выбор", "2+2?", "0", "1", "2", "3", "4", "5" },
                    new[] { "2", "ввод", "Столица Франции", "30", "1", "Париж" }));
                app.act("click VictorinaAdminItem/btnUpload");
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("vict_question").Count() == 2; }), app.show());
                // Cells after the ответ column become the options, so question 1 keeps 3, 4 and 5
                // while its answer 2 is stored apart; the quiz's time takes the 30 of the second
                // row.
                Assert.Equal(new[] { "3", "4", "5" }, app.db.row("vict_question", 1)["answers"].AsArray().Select(a => (string)a));
                Assert.Equal(30, (int)app.db.row("victorina", 1)["time"]);
                app.act("click VictorinaAdminItem/btnEdit");
                app.see("WindowVictorinaAdd/VictorinaHeader [input] \"Знаешь ли ты Python\"");
                app.act("file " + png("logo.png"));
                app.act("click WindowVictorinaAdd/btnAddImage");
                // The picture arrives as a media row of type victorina whose val is the quiz's id,
                // 1.
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("media").Any(m => (string)m["type"] == "victorina" && (string)m["val"] == "1"); }), app.show());
                app.act("type WindowVictorinaAdd/VictorinaHeader Python за 30 секунд");
                app.act("click WindowVictorinaAdd/btn_ok");
                app.see("VictorinaAdminItem/Header \"Python за 30 секунд\"");
            }
        }

        [Fact]
        public void AnEditorTakingTheQuizGivesAQuestionAPicture()
        {
            using (var app = new AppRun())
            {
                python(app);
                list(app, "admin");
                enter(app, "777");
                app.see("Question \"2+2?\"");
                app.act("file " + png("four.png"));
                // Taking the quiz as admin, the question offers btnImg. The picked file becomes a
                // media row of type questions for question 1, and that row's id goes into the
                // question's img.
                app.act("click VictorinaQuestion/btnImg");
                Assert.True(app.until(() => { lock (app.db) return (string)app.db.row("vict_question", 1)["img"] != ""; }), app.show());
                var media = app.db.row("media", (string)app.db.row("vict_question", 1)["img"]);
                Assert.Equal(new[] { "questions", "1", "four.png" }, new[] { (string)media["type"], (string)media["val"], (string)media["name"] });
            }
        }

        [Fact]
        public void ATeacherAdministersOnlyTheQuizzesHeHosts()
        {
            using (var app = new AppRun())
            {
                // Both quizzes have uid1 1; only Своя also names uid2 2, the teacher's id, as the
                // session check at the end shows.
                quiz(app, "Чужая", "", "", Db.now() - 60, Db.now() + 3600);
                quiz(app, "Своя", "", "", Db.now() - 60, Db.now() + 3600, uid2: 2);
                app.login("teacher@college.test", "teacher1");
                app.act("click btnVictorina");
                app.act("click WindowVictorina/btnVictorinaEdit");
                var shown = app.see("VictorinaAdminItem/Header \"Своя\"");
                Assert.DoesNotContain("VictorinaAdminItem/Header \"Чужая\"", shown);
                Assert.DoesNotContain("btnUpload", shown);
                app.act("click VictorinaAdminItem/btnEnter");
                app.act("click WindowVictorinaAdmin/btnAddCalendar");
                app.act("type WindowVictorinaCalendarAdd/code 555");
                app.act("click WindowVictorinaCalendarAdd/btn_ok");
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("vict_calendar").Count() == 3; }), app.show());
                // Rows 1 and 2 come from the two quiz() calls, so the teacher's new session is row
                // 3, stored with uid 2.
                Assert.Equal(2, (int)app.db.row("vict_calendar", 3)["uid"]);
            }
        }
    }
}
