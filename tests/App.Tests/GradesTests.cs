/*
 * Drives the app through the student's grades panel end to end. Each test builds an AppRun, often
 * edits its server-side db, logs in, clicks through the HUD and asserts on the text tree printed
 * by show and see. openRitm is the shared path into the panel, and cells waits for a wanted path
 * after stripping holder segments. Tests that change data before the app runs build AppRun with
 * start: false, seed db, then call start. Tests that change data while it runs take lock on app.db
 * first.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace App.Tests
{
    // Grades from 1C (the 1C control sheet is in JournalTests): a student's grades table,
    // the grade charts, rewards for marks.
    public class GradesTests
    {
        /// <summary>
        /// Each cell of the first table row is addressed by appending a cell name to this prefix,
        /// as in line1 + "TK1 \"5\""; the second row is written out as prefab_Line[2].
        /// </summary>
        const string line1 = "RitmPanel/content/prefab_Line[1]/";

        // What show prints, without the holders a placeholder may put around the cells the rows hide (TK1Holder/TK1).
        static string cells(AppRun app, string text)
        {
            string shown = "";
            // shown is assigned inside the lambda, so the text of the last poll is both the
            // failure message and the return value. Every run of word characters followed by
            // "Holder/" is removed first. For example prefab_Line[1]/TK1Holder/TK1 "5" becomes
            // prefab_Line[1]/TK1 "5", which the plain cell checks can match.
            Assert.True(app.until(() => (shown = Regex.Replace(app.show(), @"\w+Holder/", "")).Contains(text)), "not shown: " + text + "\n" + shown);
            return shown;
        }

        /// <summary>
        /// Seeing the first row's discipline is the sign that the table has loaded; idle is then
        /// called before the caller reads the screen.
        /// </summary>
        static void openRitm(AppRun app)
        {
            app.login("student@college.test", "student1");
            app.act("click hud/btnRitm");
            app.see(line1 + "Disciplina \"Программирование\"");
            app.idle();
        }

        [Fact]
        public void AStudentSeesTheGradesTableFrom1C()
        {
            using (var app = new AppRun())
            {
                openRitm(app);
                var shown = cells(app, "RitmPanel/specialization \"09.02.07, Информационные системы и программирование\"");
                Assert.Contains("RitmPanel/name \"Петров Пётр Петрович\"", shown);
                Assert.Contains("RitmPanel/group \"1-ИС\"", shown);
                Assert.Contains("RitmPanel/textsemestr \"Семестр 1\"", shown);
                // The first row carries one value for each column kind of a single discipline, so
                // one loop over the same prefix checks them all.
                foreach (var cell in new[] { "TK1 \"5\"", "TK2 \"4\"", "PK1 \"4\"", "SI \"82.5\"", "Exam \"Отл\"", "Mark \"5\"" })
                    Assert.Contains(line1 + cell, shown);
                // The second row belongs to another discipline and has its own TK2 value, 2
                // against the first row's 4.
                Assert.Contains("prefab_Line[2]/Disciplina \"Математика\"", shown);
                Assert.Contains("prefab_Line[2]/TK2 \"2\"", shown);
            }
            // A subject whose name holds another's has a row of its own.
            using (var app = new AppRun(start: false))
            {
                // A TK1 mark of 3 goes in at index 0 of marks before start, for a discipline whose
                // name begins with the first row's name. The asserts then find 3 in the new first
                // row and the existing 5 in the second row. This shows the two names are not
                // merged by a prefix match.
                app.db.dir("marks").AsArray().Insert(0, new JsonObject { ["НЗК"] = "1001", ["Сем"] = 1, ["Дис"] = "Программирование мобильных приложений", ["Вид"] = "ТК1", ["О"] = "3", ["Оч"] = "" });
                app.start();
                app.login("student@college.test", "student1");
                app.act("click hud/btnRitm");
                var shown = cells(app, "prefab_Line[2]/Disciplina \"Программирование\"");
                Assert.Contains(line1 + "TK1 \"3\"", shown);
                Assert.Contains("prefab_Line[2]/TK1 \"5\"", shown);
            }
        }

        [Fact]
        public void TheTableIsKeptForADayAndRefreshedOnRequest()
        {
            using (var app = new AppRun())
            {
                openRitm(app);
                // The second marks entry's О field changes under the lock while the app runs.
                // Leaving and reopening the panel still shows TK2 4, so the loaded table is
                // reused. Only btnRefresh brings the new 3.
                lock (app.db) app.db.dir("marks")[1]["О"] = "3";
                app.act("click hud/btnMain");
                app.act("click hud/btnRitm");
                app.idle();
                cells(app, line1 + "TK2 \"4\"");
                app.act("click RitmPanel/btnRefresh");
                cells(app, line1 + "TK2 \"3\"");
            }
        }

        [Fact]
        public void WithoutA1CRecordTheTableSaysThereIsNoData()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnRitm");
                app.idle();
                // The teacher account stands for a user with no grade record. The specialization
                // field carries the red message instead, and no row prefab is created at all.
                app.see("RitmPanel/specialization \"<color=red>Данные по системе РИТМ отсутствуют</color>\"");
                Assert.DoesNotContain("prefab_Line", app.show());
            }
        }

        [Fact]
        public void TheChartsShowTheStudentAgainstTheGroupOverallAndByDiscipline()
        {
            using (var app = new AppRun())
            {
                openRitm(app);
                app.act("click RitmPanel/btnGrades");
                // Series: the group's best, the group's worst, the student's own average.
                app.see("WindowGrades/graph/lineChart [chart \"Общая успеваемость за 1 курс\" x: 1 сем ТК1, 1 сем ПК1, 1 сем ТК2, 1 сем ПК2, 1 сем ИТОГ; "
                    + "serie0: 0/4.5, 1/5, 2/5, 3/0, 4/5; serie1: 0/3, 1/4, 2/3, 3/0, 4/3; serie2: 0/4, 1/4, 2/3, 3/0, 4/5]");
                app.act("click WindowGrades/btn_close");
                // The same window opens for one discipline from the first row's graph button. Its
                // x axis has no ПК2 point, so each series has four points instead of five.
                app.act("click " + line1 + "btnShowGraph");
                // serie2 repeats the first row's own marks: TK1 5, ПК1 4, TK2 4 and ИТОГ 5. In the
                // overall chart above, ПК2 has no marks and is plotted as 0. The student's TK2
                // point there is 3, the mean of the two rows' TK2 values, (4 + 2) / 2.
                app.see("WindowGrades/graph/lineChart [chart \"Успеваемость по \\nПрограммирование\" x: 1 сем ТК1, 1 сем ПК1, 1 сем ТК2, 1 сем ИТОГ; "
                    + "serie0: 0/5, 1/5, 2/5, 3/5; serie1: 0/3, 1/4, 2/4, 3/3; serie2: 0/5, 1/4, 2/4, 3/5]");
            }
            // In the third semester the chart is of the second course, up to the current semester.
            using (var app = new AppRun(start: false))
            {
                // Row 3 of users is the logged-in student, the same row whose coins the reward
                // test reads. Setting sem to 3 before start changes the title's course and the
                // semester in every x label.
                app.db.row("users", 3)["sem"] = 3;
                app.start();
                app.login("student@college.test", "student1");
                app.acts("click hud/btnRitm", "click RitmPanel/btnGrades");
                app.see("lineChart [chart \"Общая успеваемость за 2 курс\" x: 3 сем ТК1, 3 сем ПК1, 3 сем ТК2, 3 сем ПК2, 3 сем ИТОГ;");
            }
        }

        [Fact]
        public void ARewardForAMarkIsClaimedOnceForItsCoins()
        {
            using (var app = new AppRun())
            {
                openRitm(app);
                var shown = app.show();
                // Only some cells carry a claim button. The first row's Mark and the second row's
                // TK1 have one, while the second row's TK2, a 2, has none.
                Assert.Contains(line1 + "prMark/onGet [button]", shown);
                Assert.Contains("prefab_Line[2]/prTK1/onGet [button]", shown);
                Assert.DoesNotContain("prefab_Line[2]/prTK2/onGet", shown);
                app.act("click " + line1 + "prMark/onGet");
                // The claim raises the HUD total to 150, and the claimed button is gone from the
                // screen afterwards.
                app.see("hud/userCoins \"150\"");
                Assert.DoesNotContain(line1 + "prMark/onGet", app.show());
                // Claimed meanwhile on another device: the server refuses the second claim.
                lock (app.db) foreach (var p in app.db.rows("ritmprizes")) p["cnt1"] = 5;
                // The cnt1 change just above is made while the button is still on screen. This
                // claim therefore reaches the server, which answers with the alert, and users row
                // 3 stays at 150 coins.
                app.act("click " + line1 + "prTK1/onGet");
                app.see("WindowInfoAlert");
                Assert.Contains("Награда уже получена", app.show());
                Assert.Equal(150, (int)app.db.row("users", 3)["coins"]);
            }
        }

        [Fact]
        public void ARewardOpensOnlyFromItsTime()
        {
            using (var app = new AppRun(start: false))
            {
                // The Exam prize time is pushed a day past now before start. This hides every
                // prMark button, while the TK1 reward, governed by its own setting, still shows.
                app.db.config["sett"]["prize"]["Exam"] = Server.Db.now() + 86400;
                app.start();
                openRitm(app);
                var shown = app.show();
                Assert.Contains(line1 + "prTK1/onGet [button]", shown);
                Assert.DoesNotContain("prMark", shown);
            }
        }
    }
}
