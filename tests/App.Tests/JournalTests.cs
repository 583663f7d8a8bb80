/*
 * Exercises the discipline chat's attendance journal and gradebook. Tests seed lesson and sheet
 * rows (pars) and mark rows (parsdata), open a window and then check two things: the printed
 * screen and the server tables read back through rows. run applies the device authorisation and
 * the seed before start. Any change made while a test runs is taken under lock(app.db). Screen
 * paths come from Head and cell, so a screen check and a table check can describe the same lesson
 * column from both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using Xunit;

namespace App.Tests
{
    // The attendance journal and the gradebook of the discipline chat "Программирование".
    // Group 1-ИС: Кузнецов (subgroup 2), Петров (the student account, 1), Сидорова (1); the teacher is the chat's admin.
    public class JournalTests
    {
        /// <summary>
        /// T and S are the two logins used. Head is the header row of lesson columns, indexed as
        /// Head + "[n]" for the n-th column, or used bare to add a column when none exists yet.
        /// </summary>
        const string T = "teacher@college.test", S = "student@college.test", Head = "headerScroll/content/ParDayHeader";
        /// <summary>
        /// pars times are Unix seconds, so now - day is one day back.
        /// </summary>
        const long day = 86400;
        /// <summary>
        /// A property rather than a field, so each use reads Db.now() again instead of keeping the
        /// value from class load.
        /// </summary>
        static long now { get { return Db.now(); } }

        /// <summary>The app; with device, the teacher has authorised this one.</summary>
        static AppRun run(bool device, Action<Db> seed = null)
        {
            // start: false leaves room to change the db before the app runs; the device and the
            // seed are both written before start is called.
            var app = new AppRun(start: false);
            // Users row 2 is the teacher, the default uid of par. Its devices object gets key "1"
            // holding this machine's UnityEngine.SystemInfo.deviceUniqueIdentifier. Tests that
            // pass false instead get the authorise-device prompt.
            if (device) app.db.row("users", 2)["devices"] = new JsonObject { ["1"] = UnityEngine.SystemInfo.deviceUniqueIdentifier };
            seed?.Invoke(app.db);
            app.start();
            return app;
        }

        /// <summary>
        /// Inserts one row for chat 1, owned by uid 2, in group 1-ИС and discipline
        /// Программирование, with status "1", the state the journal lists. The inserted object is
        /// returned so callers can read its id or change fields afterwards, as the subgroup test
        /// does by setting group to "1-ИС 1". chk is the attendance deadline that the student test
        /// relies on.
        /// </summary>
        static JsonObject par(Db db, string type, long time, long chk = 0, string mess = "", int chat = 1, int uid = 2)
        {
            return db.insert("pars", new JsonObject { ["chat"] = chat, ["uid"] = uid, ["time"] = time, ["chktime"] = chk, ["balltime"] = 0, ["group"] = "1-ИС",
                ["type"] = type, ["exam"] = "", ["disc"] = "Программирование", ["mess"] = mess, ["status"] = "1", ["data"] = "" });
        }

        static void mark(Db db, JsonObject p, string ucode, string ball, string comment)
        {
            // The lesson's id node is DeepClone'd because a System.Text.Json node can have only
            // one parent. Putting p["id"] itself into the new object would throw.
            db.insert("parsdata", new JsonObject { ["par"] = p["id"].DeepClone(), ["chat"] = 1, ["ucode"] = ucode, ["ball"] = ball, ["comment"] = comment, ["time"] = 1 });
        }

        static void open(AppRun app, string email, string menu, int group = 0)
        {
            // The password is the login's part before '@' plus "1", so T logs in as teacher1.
            app.login(email, email.Split('@')[0] + "1");
            app.acts("click hud/btnShowDisc", "click ChatsList/Chat/btnClick", "click chatMenu/" + menu);
            app.idle();
            // A group of 0 clicks no group button at all; a positive group clicks SimpleGroup with
            // that index.
            if (group > 0) app.act("click groupScroll/content/SimpleGroup[" + group + "]/btnClick");
        }

        /// <summary>
        /// ParLine[line] is a student row and the prefab with [col] is a lesson column. col 0
        /// leaves out the index, for a journal with one column. The prefab argument lets the
        /// gradebook use ParDayPrep. Example: cell(1, 2) gives
        /// parsScroll/content/ParLine[1]/parDayContainer/ParDay[2]/.
        /// </summary>
        static string cell(int line, int col, string prefab = "ParDay") { return "parsScroll/content/ParLine[" + line + "]/parDayContainer/" + prefab + (col > 0 ? "[" + col + "]" : "") + "/"; }

        /// <summary>A server table's rows, each as its values joined by '|'.</summary>
        static List<string> rows(AppRun app, string table, params string[] keys)
        {
            // The same lock is taken as for mid-test edits. A missing key gives null through ?.,
            // and string.Join writes null as an empty part between the bars.
            lock (app.db) return app.db.rows(table).Select(r => string.Join("|", keys.Select(k => r[k]?.ToString()))).ToList();
        }

        [Fact]
        public void TheTeacherAddsALessonColumnWithItsDateAndEditsIt()
        {
            using (var app = run(true))
            {
                open(app, T, "btnPars", 1);
                var shown = app.see("WindowPars/header \"Журнал: Программирование\"");
                Assert.Contains("userScroll/content/ParLineUser[3]/UserName \"Сидорова Анна Сергеевна\"", shown);
                // The bare header adds a column: a message, type 1, day 5 of the shown month, and
                // btnAddChecktime. The InRange check later requires the stored chktime to fall
                // within 0 to 60 seconds of now.
                app.acts("click " + Head + "/btnClick", "type WindowEditPar/mess Циклы", "select WindowEditPar/type 1", "click WindowEditPar/btnCalendartime",
                    "click WindowSelectDay/calendar/DOMContainer/Day 5", "click WindowSelectDay/btn_ok", "click WindowEditPar/btnAddChecktime");
                app.see("WindowEditPar/Calendartime \"05." + DateTime.Now.ToString("MM.yyyy"));
                app.act("click WindowEditPar/btn_ok");
                app.see(Head + "[1]/textTime \"05." + DateTime.Now.ToString("MM") + "\\n");
                // Type choice 1 is stored as "labs", group and exam as empty parts, and status as
                // "1".
                Assert.Equal("labs|||1", rows(app, "pars", "type", "group", "exam", "status").Single());
                Assert.InRange(long.Parse(rows(app, "pars", "chktime").Single()) - now, 0, 60);
                app.act("click " + Head + "[1]/btnClick");
                app.see("WindowEditPar/mess [input] \"Циклы\"");
                app.acts("type WindowEditPar/mess Циклы и ветвления", "click WindowEditPar/btn_ok");
                app.see(Head + "[1]/text \"Циклы и ветвления\"");
                // Archived, the column leaves the journal.
                app.act("click " + Head + "[1]/btnClick");
                app.see("WindowEditPar/mess [input] \"Циклы и ветвления\"");
                // Status choice 3 archives the column. The pars row stays with status "99", while
                // the column leaves the screen.
                app.acts("select WindowEditPar/parStatus 3", "click WindowEditPar/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("Циклы")), app.show());
                Assert.Equal("99", rows(app, "pars", "status").Single());
            }
            // The first subgroup's lab is a column of that subgroup only.
            using (var app = run(false, db => par(db, "labs", now, 0, "Циклы")["group"] = "1-ИС 1"))
            {
                // The seeded row's group is "1-ИС 1". It appears under group button 2 and
                // disappears under button 3.
                open(app, T, "btnPars", 2);
                app.see(Head + "[1]/text \"Циклы\"");
                app.act("click groupScroll/content/SimpleGroup[3]/btnClick");
                Assert.DoesNotContain("Циклы", app.show());
            }
        }

        [Fact]
        public void WithoutAnAuthorisedDeviceTheTeacherIsSentToAuthoriseIt()
        {
            using (var app = run(false, db => par(db, "lect", now - day, 0, "Введение")))
            {
                open(app, T, "btnPars", 2);
                // The mark goes through the whole entry path. Without an authorised device the app
                // shows the prompt, leads to btnLinkDevice in the settings, and no parsdata row is
                // written.
                app.acts("click " + cell(1, 0) + "btnClick", "type WindowParString/inputMarker 5", "click WindowParString/onSendMarker");
                app.see("WindowInfoFull/text \"В целях безопасности необходимо авторизировать данное устройство\"");
                app.act("click WindowInfoFull/btn_ok");
                app.see("WindowUserSett/btnLinkDevice");
                Assert.Empty(rows(app, "parsdata"));
            }
        }

        [Fact]
        public void TheTeacherEntersAMarkAndAComment()
        {
            using (var app = run(true, db => par(db, "lect", now - day, 0, "Введение")))
            {
                open(app, T, "btnPars", 2);
                app.act("click " + cell(1, 0) + "btnClick");
                app.see("WindowParString/selectedUserText \"Петров Пётр Петрович\"");
                app.acts("type WindowParString/inputMarker 5", "type WindowParString/inputComment опоздал", "click WindowParString/onSendMarker");
                var shown = app.see(cell(1, 0) + "comment \"опоздал\"");
                Assert.Contains(cell(1, 0) + "text \"5\"", shown);
                // The row stores the student code s_1001 with uid 2, the teacher who entered it,
                // not the student.
                Assert.Equal("s_1001|5|опоздал|2", rows(app, "parsdata", "ucode", "ball", "comment", "uid").Single());
                // The poll keeps the device authorised: the next mark opens the window again.
                app.wait(6);
                app.act("click " + cell(2, 0) + "btnClick");
                app.see("WindowParString/selectedUserText \"Сидорова Анна Сергеевна\"");
                // Deleted meanwhile on another device: the mark is refused and the teacher told so.
                lock (app.db) app.db.rows("pars").Single()["status"] = "-1";
                // The lesson's status is set to "-1" while the window is open. The save then fails
                // with the not-found text, and the second row's cell stays without text.
                app.acts("type WindowParString/inputMarker 4", "click WindowParString/onSendMarker");
                app.see("WindowInfo/text \"Оценка не сохранена\\nЗанятие не найдено\"");
                Assert.DoesNotContain(cell(2, 0) + "text", app.show());
            }
        }

        [Fact]
        public void AStudentMarksTheirOwnAttendanceUntilTheLessonsCheckTime()
        {
            // The lecture is two days back and its check time passed a day ago. The lab began ten
            // minutes ago and its check time is ten minutes ahead, so only the lab's column
            // accepts a student's click.
            using (var app = run(false, db => { par(db, "lect", now - 2 * day, now - day, "Введение"); par(db, "labs", now - 600, now + 600, "Циклы"); }))
            {
                open(app, S, "btnPars", 1);
                app.act("click " + cell(1, 2) + "btnClick");
                app.see(cell(1, 2) + "text \"+\"");
                // A closed lesson, another student's cell.
                app.acts("click " + cell(1, 1) + "btnClick", "click " + cell(2, 2) + "btnClick");
                app.idle();
                Assert.DoesNotContain(cell(1, 1) + "text", app.show());
                Assert.DoesNotContain(cell(2, 2) + "text", app.show());
                // Only one row is written. It is for par 2 (the lab) under the code s_1001, with
                // "+", and uid 3 is the student's own account, unlike teacher-entered marks with
                // uid 2. The closed lecture and the other row's cell add nothing.
                Assert.Equal("2|s_1001|+|3", rows(app, "parsdata", "par", "ucode", "ball", "uid").Single());
            }
        }

        /// <summary>Three lessons and a TK1 sheet: Петров missed the first (Н) and half of the second (1/2).</summary>
        static void lessons(Db db, long t0)
        {
            // The columns are ordered by time: a lecture at t0, a lab a day later, a lecture two
            // days later and the TK1 sheet three days later, so the sheet is the fourth header.
            var a = par(db, "lect", t0); var b = par(db, "labs", t0 + day); var c = par(db, "lect", t0 + 2 * day); var k = par(db, "TK1", t0 + 3 * day);
            mark(db, a, "s_1001", "", "Н"); mark(db, b, "s_1001", "5", "1/2"); mark(db, k, "s_1001", "3", "");
            mark(db, a, "s_1002", "4", ""); mark(db, c, "s_1003", "+", "");
        }

        [Fact]
        public void TheControlMarkIsSetFromAttendance()
        {
            long t0 = now - 10 * day;
            using (var app = run(true, db => lessons(db, t0)))
            {
                open(app, T, "btnPars", 2);
                // btnSet on the fourth header, the TK1 sheet, offers to fill the sheet from
                // attendance between semester start and the sheet's own date, t0 + 3 days.
                app.act("click " + Head + "[4]/btnSet");
                app.see("WindowInfo/text \"Оценки будут выставлены \\n в соответсвии с посещаемостью\\n занятий за период\\n c начала семестра по "
                    + DateTimeOffset.FromUnixTimeSeconds(t0 + 3 * day).LocalDateTime.ToString("dd.MM.yyyy") + "\"");
                app.act("click WindowInfo/btn_ok");
                // 5 × (3 − 1.5) / 3 lessons.
                var shown = app.see(cell(1, 4) + "text \"2.5\"");
                // Three lessons lie before the sheet. s_1001 has Н on the first, a full absence,
                // and 1/2 on the second, half of one, so 1.5 are missed and 5 × 1.5 / 3 = 2.5.
                // s_1002 has no absence comment, so 5 × 3 / 3 = 5.0.
                Assert.Contains(cell(2, 4) + "text \"5.0\"", shown);
                // Exactly two rows remain for par 4, so s_1001's seeded 3 on the sheet is replaced
                // by 2.5 rather than kept beside it.
                Assert.Equal(new[] { "4|s_1001|2.5", "4|s_1002|5.0" }, rows(app, "parsdata", "par", "ucode", "ball").Where(r => r.StartsWith("4|")).OrderBy(r => r));
            }
            // No lesson in the period: no mark to set.
            using (var app = run(true, db => par(db, "TK1", now)))
            {
                open(app, T, "btnPars", 2);
                // With the sheet as the only column, there is no lesson to divide by. The test
                // requires that no parsdata row appears and no NaN reaches the screen.
                app.acts("click " + Head + "[1]/btnSet", "click WindowInfo/btn_ok");
                app.idle();
                Assert.Empty(rows(app, "parsdata"));
                Assert.DoesNotContain("NaN", app.show());
            }
        }

        [Fact]
        public void TheStatisticsListEachStudentsMarksCommentsAndAverage()
        {
            using (var app = run(false, db => lessons(db, now - 10 * day)))
            {
                open(app, T, "btnPars");
                app.act("click WindowPars/btnStats");
                const string line = "WindowParsStats/parsScroll/content/ParLineUserStats";
                // Row 2 joins its comments in lesson order. Its ballText and averText take only
                // the 5: the Н entry has an empty ball, and the sheet's 3 is not counted. Row 1
                // has no numeric mark and averages 0.0.
                var shown = app.see(line + "[2]/statsText \"Н, 1/2\"");
                foreach (var s in new[] { "[2]/showUser/UserName \"Петров Пётр Петрович\"", "[2]/ballText \"5\"", "[2]/averText \"5.0\"",
                    "[3]/ballText \"4\"", "[3]/averText \"4.0\"", "[1]/averText \"0.0\"" }) Assert.Contains(line + s, shown);
            }
        }

        [Fact]
        public void TheTeacherKeepsTheGradebookAndClosesTheSheet()
        {
            using (var app = run(true))
            {
                open(app, T, "btnBalls");
                app.see("WindowBalls/BallsPanel/userScroll/content/ParLineUserBall[2]/user/UserName \"Петров Пётр Петрович\"");
                app.act("click " + Head + "/btnClick");
                // A new sheet's type dropdown lists seven kinds, with TK1 selected first.
                app.see("WindowEditBallPar/type [dropdown 0: \"TK1\" of \"TK1\", \"TK2\", \"ПK1\", \"TK3\", \"TK4\", \"ПK2\", \"Итоговая\"]");
                app.act("click WindowEditBallPar/btn_ok");
                app.see(Head + "[1]/text \"TK1\"");
                app.acts("click " + cell(2, 0, "ParDayPrep") + "btnClick", "type WindowParString/inputMarker 4", "click WindowParString/onSendMarker");
                // Entering 4 in row 2's ParDayPrep cell shows the 4 in the cell and sets that
                // row's rating to 10.
                var shown = app.see("ParLineUserBall[2]/rating \"10\"");
                Assert.Contains(cell(2, 0, "ParDayPrep") + "text \"4\"", shown);
                // The 1C sheet of the selected group: its students of this discipline, by name.
                app.act("click WindowBalls/btn1C");
                // The window lists three students, ordered by name. The second has SI 82.5 and the
                // third has Mark 4, and there is no fourth entry.
                shown = app.see("WindowBalls1C/userScroll/content/ParControlUser[2]/SI \"82.5\"");
                Assert.Contains("ParControlUser[1]/user/UserName \"Кузнецов Олег Игоревич\"", shown);
                Assert.Contains("ParControlUser[3]/Mark \"4\"", shown);
                Assert.DoesNotContain("ParControlUser[4]", shown);
                // Archiving goes through a confirm window. The sheet then leaves the header, while
                // the pars row stays with status "99" and keeps its single mark.
                app.acts("click WindowBalls1C/btn_close", "click WindowBalls/btnArchiv", "click WindowInfoFull/btn_ok");
                app.see("WindowInfo/text \"Ведомость закрыта: TK1 1-ИС\"");
                Assert.True(app.until(() => !app.show().Contains("text \"TK1\"")), app.show());
                Assert.Equal("TK1|99|Программирование", rows(app, "pars", "type", "status", "disc").Single());
                Assert.Equal("s_1001|4", rows(app, "parsdata", "ucode", "ball").Single());
            }
            // An open sheet edited keeps its date.
            long t = now - 10 * day;
            using (var app = run(true, db => par(db, "TK1", t)))
            {
                open(app, T, "btnBalls");
                app.act("click " + Head + "[1]/btnClick");
                // The edit window shows the seeded date t. Saving with no change leaves the stored
                // time equal to t.
                app.see("WindowEditBallPar/Calendartime \"" + DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime.ToString("dd.MM.yyyy"));
                app.act("click WindowEditBallPar/btn_ok");
                app.idle();
                Assert.Equal(t.ToString(), rows(app, "pars", "time").Single());
            }
        }

        [Fact]
        public void TheFinalSheetTakesTheKindOfExamFromThe1CPlanAndIsOneForTheDisciplinesGroup()
        {
            JsonObject other = null;
            using (var app = run(true, db =>
            {
                // Six seeded sheets take the earlier kinds, so the seventh header offers only
                // Итоговая. other is an Exam sheet in chat 2 by uid 1, the Администратор, for the
                // same group and discipline.
                foreach (var t in new[] { "TK1", "TK2", "PK1", "TK3", "TK4", "PK2" }) par(db, t, now);
                other = par(db, "Exam", now, chat: 2, uid: 1);
            }))
            {
                open(app, T, "btnBalls");
                app.act("click " + Head + "[7]/btnClick");
                app.see("WindowEditBallPar/type [dropdown 0: \"Итоговая\" of \"Итоговая\"]");
                app.idle();
                app.act("click WindowEditBallPar/btn_ok");
                app.see("WindowInfo/text \"Ведомость Итоговая группы 1-ИС по дисциплине Программирование уже ведёт Администратор\"");
                // The refused save adds no row, so the seven seeded rows remain.
                Assert.Equal(7, rows(app, "pars").Count);
                app.act("click WindowInfo/btn_ok");
                // Once other has status "99", the same save goes through. The new last row has
                // type Exam and exam field "exam".
                lock (app.db) other["status"] = "99";
                app.act("click " + Head + "[7]/btnClick");
                app.idle();
                app.act("click WindowEditBallPar/btn_ok");
                app.see(Head + "[7]/text \"Итоговая\"");
                Assert.Equal("Exam|exam", rows(app, "pars", "type", "exam").Last());
            }
        }
    }
}
