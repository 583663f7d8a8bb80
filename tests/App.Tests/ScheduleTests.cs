/*
 * Checks the home strip, the schedule panel, lesson chats, calendar events, the study plan and
 * research works against values worked out from the seed. lessons reads the shedule directory in
 * app.db and picks a day's disciplines through a filter such as ofPetrov or ofPrep, and around
 * widens that to the days the panel lists. names and rowWith pull sorted names and row paths out
 * of the UI dump, so both sides compare as arrays. openSchedule is the shared route: log in, open
 * the calendar, wait for this month's title and click today.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace App.Tests
{
    // The home dashboard, the 1C schedule and calendar, lessons' chats, calendar events, the study plan and
    // research works.
    public class ScheduleTests
    {
        /// <summary>
        /// Path part that each row of the schedule panel's list has in the dump.
        /// </summary>
        const string list = "ShedulePanel/ParsContainer/";

        // The seed's lessons of a day (its week is laid on every week), as the schedule should show them.
        static string[] lessons(AppRun app, DateTime day, Func<JsonObject, bool> whose)
        {
            // DayOfWeek counts from Sunday as 0, and this turns it into 1 for Monday up to 7 for
            // Sunday. Sunday gives (0 + 6) % 7 + 1 = 7 and Monday (1 + 6) % 7 + 1 = 1.
            int weekday = ((int)day.DayOfWeek + 6) % 7 + 1;
            return app.db.dir("shedule")["Занятия"].AsArray().Select(l => l.AsObject())
                .Where(l => (int)l["День"] == weekday && whose(l)).Select(l => (string)l["Дисциплина"]).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// The course and group nodes join as text, so course 1 and group ИС make 1-ИС. Lessons of
        /// subgroup 2 are left out.
        /// </summary>
        static bool ofPetrov(JsonObject l) { return l["Курс"] + "-" + l["Группа"] == "1-ИС" && (string)l["Подгруппа"] != "2"; }
        static Func<JsonObject, bool> ofPrep(string code) { return l => (string)l["Преподаватель"]["Код"] == code; }

        // The schedule panel lists the five days before and after the chosen one that are in the month shown.
        static string[] around(AppRun app, Func<JsonObject, bool> whose)
        {
            // Range(-5, 11) yields offsets -5 to 5, eleven days centred on today. The Where keeps
            // only days in today's month, so on the 3rd only the 1st to the 8th remain.
            return Enumerable.Range(-5, 11).Select(i => DateTime.Today.AddDays(i)).Where(d => d.Month == DateTime.Today.Month)
                .SelectMany(d => lessons(app, d, whose)).OrderBy(x => x).ToArray();
        }

        static string[] names(string shown, string under, string what = "parName")
        {
            // For a line such as .../parName "Базы данных", the start is the index of /parName "
            // plus the name's length plus 3 for the slash, space and quote: 7 + 3 = 10 for
            // parName. TrimEnd then drops the closing quote.
            return shown.Split('\n').Where(l => l.Contains(under) && l.Contains("/" + what + " \""))
                .Select(l => l.Substring(l.IndexOf("/" + what + " \"") + what.Length + 3).TrimEnd('"')).OrderBy(x => x).ToArray();
        }

        // The path of the first row of the schedule's list that shows the button.
        static string rowWith(string shown, string button)
        {
            // Button lines in the dump end in [button], so the row is found by its line's ending
            // and cut just before the button's name.
            var line = shown.Split('\n').First(l => l.Contains(list) && l.EndsWith("/" + button + " [button]"));
            return line.Substring(0, line.LastIndexOf("/" + button + " [button]"));
        }

        /// <summary>
        /// The month title is checked with a capital first letter, so a month name that ToString
        /// writes in lower case, such as март, becomes Март.
        /// </summary>
        static string month(DateTime d) { var m = d.ToString("MMMM yyyy"); return "calendar/monthText \"" + char.ToUpper(m[0]) + m.Substring(1) + "\""; }

        static string openSchedule(AppRun app, string email, string pass)
        {
            app.login(email, pass);
            app.act("click hud/btnCalendar");
            app.idle();
            app.see(month(DateTime.Today));
            app.act("click DOMContainer/Day " + DateTime.Today.Day);
            return app.see(list);
        }

        [Fact]
        public void HomeShowsTheUserAndTheLessonsOfTheNextThreeDaysAndEscapeComesBackToIt()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                var shown = app.see("ShowSheduleMainDay[3]/dateText");
                // Consecutive dump lines are joined by \n, so this checks four hud lines in order:
                // name, status, coins and money.
                Assert.Contains("hud/userName \"Петров Пётр Петрович\"\nMain/hud/userStatus \"Личный кабинет [Студент]\"\nMain/hud/userCoins \"120\"\nMain/hud/userMoney \"10\"", shown);
                for (int i = 0; i < 3; i++)
                {
                    var day = DateTime.Today.AddDays(i);
                    // Each of the three home days shows dd.MM and the weekday's name on two lines,
                    // and the dump writes the line break as \n.
                    Assert.Contains("ShowSheduleMainDay[" + (i + 1) + "]/dateText \"" + day.ToString("dd.MM") + "\\n" + day.ToString("dddd") + "\"", shown);
                    Assert.Equal(lessons(app, day, ofPetrov), names(shown, "ShowSheduleMainDay[" + (i + 1) + "]/"));
                }

                app.act("click MainPanel/btnCalendar");
                app.see("ShedulePanel/btnGetShedule");
                app.act("key Escape");
                Assert.DoesNotContain("ShedulePanel/", app.see("MainPanel/btnCalendar"));
                app.act("click hud/btnCalendar");
                app.see("ShedulePanel/btnGetShedule");
                app.act("click hud/btnMain");
                Assert.DoesNotContain("ShedulePanel/", app.see("ShowSheduleMainDay[3]/dateText"));
            }
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                var shown = app.see("ShowSheduleMainDay[3]/dateText");
                Assert.Contains("hud/userStatus \"Личный кабинет [Преподаватель]\"", shown);
                for (int i = 0; i < 3; i++)
                    Assert.Equal(lessons(app, DateTime.Today.AddDays(i), ofPrep("П-001")), names(shown, "ShowSheduleMainDay[" + (i + 1) + "]/"));
            }
        }

        [Fact]
        public void TheScheduleShowsTheMonthAndTheDaysAroundTheChosenOneForAGroupOrATeacher()
        {
            using (var app = new AppRun())
            {
                var shown = openSchedule(app, "student@college.test", "student1");
                Assert.Contains("selectGroup/inputField [input] \"1-ИС x\"", shown);
                Assert.Equal(around(app, ofPetrov), names(shown, list));

                // Typing a teacher's surname and picking the suggestion switches the panel to that
                // teacher. The list is then compared with the lessons of code П-002, and every row
                // must name the same teacher.
                app.act("type selectGroup/inputField Смирнова");
                app.act("click itemsPrefab/btn");
                app.act("click ShedulePanel/btnGetShedule");
                app.idle();
                app.frames(5);
                app.act("click DOMContainer/Day " + DateTime.Today.Day);
                shown = app.see(list);
                Assert.Equal(around(app, ofPrep("П-002")), names(shown, list));
                Assert.All(names(shown, list, "prepName"), n => Assert.Equal("Смирнова Ольга Викторовна", n));

                app.act("click calendar/btnNext");
                app.see(month(DateTime.Today.AddMonths(1)));
            }
        }

        [Fact]
        public void AStudentOpensALessonsChatAndATeacherCreatesAMissingOneFromTheSchedule()
        {
            using (var app = new AppRun())
            {
                var shown = openSchedule(app, "student@college.test", "student1");
                // The student's first row with btnClick is expected to be Программирование, whose
                // chat is then opened; no row offers btnAdd to a student.
                var row = rowWith(shown, "btnClick");
                Assert.Contains(row + "/parName \"Программирование\"", shown);
                Assert.DoesNotContain("/btnAdd [button]", shown);
                app.act("click " + row + "/btnClick");
                app.see("ContentChatPanel/chatMenu/chatName \"Материалы : Программирование\"");
            }
            using (var app = new AppRun())
            {
                var shown = openSchedule(app, "teacher@college.test", "teacher1");
                // For the teacher, the first row with btnAdd is Базы данных. btnAdd opens
                // WindowEditChat with the name read-only and the lesson's group filled in, and
                // after saving the row shows btnClick instead.
                var row = rowWith(shown, "btnAdd");
                Assert.Contains(row + "/parName \"Базы данных\"", shown);
                app.act("click " + row + "/btnAdd");
                Assert.Contains("WindowEditChat/listGroup \"1-ИС\"", app.see("WindowEditChat/name [input, read-only] \"Базы данных\""));
                app.act("click WindowEditChat/btn_ok");
                Assert.DoesNotContain(row + "/btnAdd", app.see(row + "/btnClick [button]"));
                var chat = app.db.rows("chats").Single(c => (string)c["name"] == "Базы данных");
                // The new chat belongs to group 1-ИС, has category disc and is owned by uid 2, the
                // teacher.
                Assert.Equal("1-ИС disc 2", chat["group"] + " " + chat["category"] + " " + chat["uid"]);

                // A teacher sees the add-event button, but the event editor is the admins' only.
                app.act("click ShedulePanel/btnAddCalendar");
                // Ten frames give a window time to appear before its absence is asserted.
                app.frames(10);
                Assert.DoesNotContain("WindowEditCalendar", app.show());
            }
        }

        [Fact]
        public void AnAdminAddsAnEventForAGroupAndEditsItFromTheHomeStrip()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                // The admin's login leaves WindowUserSett open, as the last test's check of its
                // btnShowNiokr also shows, so it is closed before the hud is used.
                app.act("click WindowUserSett/btn_close");
                app.act("click hud/btnCalendar");
                app.idle();
                app.act("click ShedulePanel/btnAddCalendar");
                // With no day chosen, the button brings up this notice instead of the editor.
                app.see("WindowInfo/text \"Для добавления события в календарь - выберите дату\"");
                app.act("click WindowInfo/btn_ok");
                app.act("click DOMContainer/Day " + DateTime.Today.Day);
                app.act("click ShedulePanel/btnAddCalendar");
                app.see("WindowEditCalendar/prep [input] \"Администратор\"");
                foreach (var f in new[] { "text Собрание группы", "room Актовый зал", "type Собрание", "dTime 15:00" }) app.act("type WindowEditCalendar/" + f);
                app.act("select WindowEditCalendar/calStatus 1");
                app.act("click WindowEditCalendar/btnAddGroup");
                app.see("WindowChatGroups/groupScroll/ShowGroup");
                app.act("type WindowChatGroups/Search 1-ИС");
                app.see("WindowChatGroups/groupScroll/ShowGroup[10]/Name \"1-ИС\"");
                app.act("click WindowChatGroups/groupScroll/ShowGroup[10]/onSelect");
                app.act("click WindowChatGroups/btn_ok");
                app.see("WindowEditCalendar/listGroup \"1-ИС\"");
                app.act("click WindowEditCalendar/btn_ok");
                app.idle();
                var ev = app.db.rows("calendar").Single();
                // Field values are joined with |: uid 1 is the admin who saved the event and
                // status 1 the value selected in calStatus.
                Assert.Equal("Собрание группы|Актовый зал|Собрание|15:00|1|1-ИС|1", string.Join("|", new[] { "text", "room", "type", "dtime", "status", "group", "uid" }.Select(k => ev[k].ToString())));
                // stime holds Unix seconds, and read back as local time it must be midnight of
                // today, the day clicked.
                Assert.Equal(DateTime.Today, DateTimeOffset.FromUnixTimeSeconds((long)ev["stime"]).LocalDateTime);

                const string par = "ShowSheduleMainDay[1]/ParsContainer/ShowShedulePar/";
                app.act("click hud/btnMain");
                Assert.Contains(par + "parRoom \"Актовый зал\"", app.see(par + "parName \"Собрание группы\""));
                // btnEdit on the home strip reopens the event with its fields filled in. Saving
                // changes that same row, as the single calendar row checked below shows.
                app.act("click " + par + "btnEdit");
                app.see("WindowEditCalendar/text [input] \"Собрание группы\"");
                app.act("type WindowEditCalendar/text Собрание перенесено");
                app.act("type WindowEditCalendar/room 101");
                app.act("click WindowEditCalendar/btn_ok");
                var shown = app.see(par + "parName \"Собрание перенесено\"");
                Assert.Contains(par + "parRoom \"101\"", shown);
                Assert.DoesNotContain("Собрание группы", shown);
                Assert.Equal("Собрание перенесено", (string)app.db.rows("calendar").Single()["text"]);
            }
        }

        [Fact]
        public void AStudentSeesTheActiveEventsOfTheirGroupCourseAndRoleOnlyOnHomeAndInTheSchedule()
        {
            using (var app = new AppRun(start: false))
            {
                // Each entry is text:group:status. The rows go in before app.start, which is why
                // AppRun is built with start: false.
                foreach (var e in new[] { "Собрание группы:1-ИС:1", "Черновик:1-ИС:0", "Встреча 2-ПР:2-ПР:1", "День студента:prep#stud:1", "Первый курс:1>:1", "Второй курс:2>:1" })
                {
                    var p = e.Split(':');
                    app.db.insert("calendar", new JsonObject { ["uid"] = 1, ["text"] = p[0], ["room"] = "", ["prep"] = "Администратор", ["type"] = "Событие",
                        ["status"] = p[2], ["stime"] = BaseUtils.DateToTimestamp(DateTime.Today), ["dtime"] = "15:00", ["group"] = p[1] });
                }
                app.start();
                app.login("student@college.test", "student1");
                var shown = app.see("ShowSheduleMainDay[3]/dateText");
                // Kept: the 1-ИС event with status 1, the prep#stud event and the 1> event. Left
                // out: the status 0 draft, the 2-ПР meeting and the 2> event. The array is sorted
                // because names sorts and Except keeps the order of its first sequence.
                var events = new[] { "День студента", "Первый курс", "Собрание группы" };
                Assert.Equal(events, names(shown, "ShowSheduleMainDay[1]/").Except(lessons(app, DateTime.Today, ofPetrov)));
                Assert.DoesNotContain("btnEdit", shown);
                // The schedule asks for the calendar again (getcalendar): the events are listed once, among the lessons.
                app.act("click hud/btnCalendar");
                app.idle();
                app.act("click DOMContainer/Day " + DateTime.Today.Day);
                // Each event must appear once among the sorted lesson names of the days around
                // today.
                Assert.Equal(around(app, ofPetrov).Concat(events).OrderBy(x => x), names(app.see(list), list));
            }
        }

        [Fact]
        public void TheStudyPlanOpensFromTheMainPanelAndFromAStudentsProfileBySemester()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                app.act("click MainPanel/btnPlan");
                var shown = app.see("WindowPlan/planContent/PlanSemestr[2]/name \"2 семестр\"");
                Assert.Equal(new[] { "История", "Математика", "Программирование" }, names(shown, "PlanSemestr[1]/scrollContent/", "name"));
                // Two consecutive dump lines: the first subject of semester 2 with 4 зет and a
                // trailing line break, then its control form.
                Assert.Contains("PlanSemestr[2]/scrollContent/PlanSubject[1]/zet \"4 зет\\n\"\nMain/WinCanvas/WindowPlan/planContent/PlanSemestr[2]/scrollContent/PlanSubject[1]/control \"Экзамен\"", shown);
                // A subject with a chat of its name offers to open it.
                Assert.Contains("PlanSemestr[1]/scrollContent/PlanSubject[1]/btnGoChat [button]", shown);
                Assert.DoesNotContain("PlanSubject[2]/btnGoChat", shown);
            }
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnFindUser");
                app.act("type WindowFindUser/searchField Петр");
                app.act("click GlobalUserFind/onSelect");
                // The teacher finds the student by part of his name and opens his profile, which
                // lists two research works; btnShowPlan there opens the student's plan.
                var shown = app.see("WindowUserInfo/niokrContent/content/Niokr[2]");
                Assert.Contains("WindowUserInfo/niokrContent/content/Niokr[1]/niokrName \"Нейросети в расписании колледжа\"", shown);
                app.act("click WindowUserInfo/btnShowPlan");
                app.see("WindowPlan/planContent/PlanSemestr[2]/scrollContent/PlanSubject[1]/name \"Базы данных\"");
            }
        }

        [Fact]
        public void ResearchWorksOfThe1CPersonShowInTheOwnProfileAndNoneWithout1C()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                app.act("click hud/btnLogIn");
                // The student's own profile lists two works, the second worth 5 points, and Основы
                // программирования is not among them.
                var shown = app.see("WindowUserSett/niokrContent/content/Niokr[2]/points \"баллы : 5\"");
                Assert.Contains("Niokr[1]/niokrName \"Нейросети в расписании колледжа\"\nMain/WinCanvas/WindowUserSett/niokrContent/content/Niokr[1]/type \"Научная статья\"", shown);
                Assert.DoesNotContain("Основы программирования", shown);
            }
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                app.see("WindowUserSett/btnShowNiokr");
                app.idle();
                // With the button's name removed, any Niokr left in the dump would be a work, and
                // the admin must have none.
                Assert.DoesNotContain("Niokr", app.show().Replace("btnShowNiokr", ""));
            }
        }
    }
}
