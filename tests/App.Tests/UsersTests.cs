/*
 * Tests user lookup, profiles, ratings, role changes, prizes, the daily bonus, the top lists and
 * one's own profile. openProfile searches from the HUD, opens the first result and waits for the
 * expected full name. Tests that need other seed data build AppRun with start: false, edit rows or
 * directories in app.db, and then call start. Assertions check both UI text and backend rows by
 * uid: 2 is the teacher, 3 the student, 4 the guest and 6 the employer.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace App.Tests
{
    // Users, prizes and profile: find a user, the profile, rating and roles, prizes and the daily
    // bonus, the top and its monthly prizes, one's own profile.
    public class UsersTests
    {
        static void openProfile(AppRun app, string search, string name)
        {
            app.act("click hud/btnFindUser");
            app.act("type WindowFindUser/searchField " + search);
            // Opens the first search result, so the search must put the wanted user first.
            app.act("click GlobalUserFind/onSelect");
            app.see("WindowUserInfo/username \"" + name + "\"");
        }

        [Fact]
        public void AUserIsFoundByNameAndHisProfileOpens()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnFindUser");
                app.act("type WindowFindUser/searchField Пе");
                // Typing alone does not search: after 5 frames there are no results, until the
                // search button is pressed.
                app.frames(5);
                Assert.DoesNotContain("GlobalUserFind", app.show());
                app.act("click WindowFindUser/search");
                app.see("GlobalUserFind/UserName \"Петров Пётр Петрович\"");
                app.act("click GlobalUserFind/onSelect");
                var shown = app.see("WindowUserInfo/username \"Петров Пётр Петрович\"");
                Assert.Contains("WindowUserInfo/role \"Студент\"", shown);
                // A teacher sees the role as text; only an admin gets the userRole dropdown.
                Assert.DoesNotContain("WindowUserInfo/userRole", shown);
            }
        }

        [Fact]
        public void ATeacherBrowsesTheStudentsOfAGroupWithThoseNotRegistered()
        {
            using (var app = new AppRun(start: false))
            {
                // A student and a teacher each listed twice.
                app.db.dir("groups")["Курсы"][0]["Группы"][0]["Подгруппы"][0]["Студенты"].AsArray().Add(new JsonObject { ["НЗК"] = "1001", ["ФИО"] = "Петров Пётр Петрович" });
                app.db.dir("preps")["Преподаватели"].AsArray().Insert(0, new JsonObject { ["Код"] = "П-002", ["Наименование"] = "Смирнова Ольга Викторовна" });
                app.start();
                app.login("teacher@college.test", "teacher1");
                app.act("click MainPanel/btnStudents");
                var shown = app.see("GlobalUserFind/UserName \"Петров Пётр Петрович\"");
                Assert.Contains("hud/btnCalendar [button]", shown);
                // The teacher's list of students contains no one with the teacher status.
                Assert.DoesNotContain("UserStatus \"Преподаватель\"", shown);
                app.act("click WindowFindUser/btnSelectGroup");
                app.see("WindowChatGroups/groupScroll/ShowGroup[2]/Name \"1-ИС\"");
                app.act("click WindowChatGroups/groupScroll/ShowGroup[2]/onSelect");
                app.act("click WindowChatGroups/btn_ok");
                app.see("WindowFindUser/groupField \"1-ИС\"");
                // The toggle adds students who are not registered, which makes the list at least
                // three entries long. One seeded surname is still absent.
                app.act("click WindowFindUser/toggleAll/btnToggle");
                shown = app.see("GlobalUserFind[3]/UserName \"Кузнецов Олег Игоревич\"");
                Assert.Contains("GlobalUserFind[2]/UserName \"Сидорова Анна Сергеевна\"", shown);
                Assert.DoesNotContain("Морозова", shown);
            }
        }

        [Fact]
        public void AnAdminMakesAGuestAStudent()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                openProfile(app, "Гость", "Гость Гостевой");
                // For an admin the role is a dropdown: index 0 is guest, and selecting 1 makes the
                // user a student.
                app.see("WindowUserInfo/userRole [dropdown 0: \"Гость\"");
                app.act("select WindowUserInfo/userRole 1");
                app.act("click WindowUserInfo/btnAdminEdit");
                Assert.True(app.until(() => !app.show().Contains("WindowUserInfo")), app.show());
                Assert.Equal("stud", (string)app.db.row("users", 4)["role"]);
                // The search results stay open, so the same result reopens the profile with the
                // new role.
                app.act("click GlobalUserFind/onSelect");
                app.see("WindowUserInfo/role \"Студент\"");
            }
        }

        [Fact]
        public void AStudentRatesATeacherWithStarsAndNoStarIsRefused()
        {
            using (var app = new AppRun(start: false))
            {
                // A rating of 5 from uid 1 for the teacher gives rateVal 5, while the student has
                // not rated yet.
                app.db.insert("rating", new JsonObject { ["uid"] = 1, ["user"] = 2, ["type"] = "rate", ["val"] = 5 });
                app.start();
                app.login("student@college.test", "student1");
                openProfile(app, "Иванов", "Иванов Иван Иванович");
                var shown = app.see("WindowUserInfo/myRate \"без оценки\"");
                Assert.Contains("WindowUserInfo/rateVal \"5\"", shown);
                app.act("click WindowUserInfo/btnRate");
                app.see("WindowUserRate/btnStar[5] [button]");
                // Sending with no star chosen is refused: a message appears and the rating table
                // keeps its one row.
                app.act("click WindowUserRate/btnSend");
                app.idle();
                Assert.Contains("WindowUserRate/mess \"Пользователя Иванов Иван Иванович\"", app.show());
                Assert.Single(app.db.table("rating"));
                app.act("click WindowUserRate/btnStar[4]");
                app.act("click WindowUserRate/btnSend");
                app.see("WindowUserInfo/myRate \"вы оценили на 4\"");
                Assert.DoesNotContain("WindowUserRate", app.show());
                // Row 2 is the student's new rating, with value 4.
                Assert.Equal(4, (int)app.db.row("rating", 2)["val"]);
            }
        }

        [Fact]
        public void ATeachersPrizeReachesTheStudentWhoClaimsIt()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                openProfile(app, "Петр", "Петров Пётр Петрович");
                app.act("click WindowUserInfo/btnPrizeUser");
                // The prize form starts at 100 coins.
                app.see("WindowSendPrizeSelect/coins [input] \"100\"");
                app.act("select WindowSendPrizeSelect/PrizeType 1");
                app.act("click WindowSendPrizeSelect/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("WindowSendPrizeSelect")), app.show());
                app.act("click WindowUserInfo/btn_close");
                app.act("click WindowFindUser/btn_close");
                app.act("click hud/btnLogIn");
                // The teacher's free prize coins show 200 after the 100 were sent.
                app.see("WindowUserSett/prizeCoins \"200\"");
                app.act("click WindowUserSett/btnOut");
                app.act("click WindowInfo/btn_ok");
                app.login("student@college.test", "student1");
                var shown = app.see("WindowGetPrize/txtMess \"Работа на лабораторной\"");
                Assert.Contains("WindowGetPrize/txtHeader \"Награда от Иванов Иван Иванович\"", shown);
                Assert.Contains("WindowGetPrize/txtNewCoins \"100\"", shown);
                app.act("click WindowGetPrize/btn_ok");
                app.see("WindowDrop/txtNewCoins \"100\"");
                // The student had 120 coins, so claiming 100 gives 220; the prize row's status
                // becomes 1.
                app.see("hud/userCoins \"220\"");
                Assert.Equal(1, (int)app.db.row("prizedrop", 1)["status"]);
            }
        }

        [Fact]
        public void APrizeBeyondTheFreeStarsIsRefused()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                app.act("click WindowUserSett/btn_close");
                openProfile(app, "Петр", "Петров Пётр Петрович");
                app.act("click WindowUserInfo/btnPrizeUser");
                app.act("type WindowSendPrizeSelect/coins 5000");
                app.act("click WindowSendPrizeSelect/btn_ok");
                app.see("WindowInfo/text \"Недостаточно свободных Звезд и Пульсиков\"");
                // Asking for 5000 is refused: the admin's c_prize stays at 1000 and no prize row
                // is created.
                Assert.Equal(1000, (int)app.db.row("users", 1)["c_prize"]);
                Assert.Empty(app.db.table("prizedrop"));
            }
        }

        [Fact]
        public void TheDailyBonusComesOnANewDay()
        {
            using (var app = new AppRun(start: false))
            {
                var student = app.db.row("users", 3);
                // lastday is yesterday and day is 2, so login gives a bonus of 5, coins go from
                // 120 to 125, and day becomes 3.
                student["lastday"] = DateTime.Now.Date.AddDays(-1).ToString("yyyy-MM-dd");
                student["day"] = 2;
                app.start();
                app.login("student@college.test", "student1");
                app.see("WindowDay/txtNewCoins \"5\"");
                app.see("hud/userCoins \"125\"");
                Assert.Equal(3, (int)app.db.row("users", 3)["day"]);
            }
        }

        [Fact]
        public void TheTopListsStudentsByCoinsOfAllOrOfAFaculty()
        {
            using (var app = new AppRun(start: false))
            {
                var guest = app.db.row("users", 4);
                // The guest becomes a student with 300 coins in one faculty, so the guest ranks
                // above the student and the top has only two entries.
                guest["role"] = "stud"; guest["coins"] = 300; guest["fakult"] = "ИВТФ";
                // Two top prizes are stored as already claimed (status 1), so they appear only in
                // the history.
                foreach (var (uid, prize) in new[] { (4, "1 место (OBTARO)"), (3, "1 место (ИВТФ)") })
                    app.db.insert("prizedrop", new JsonObject { ["uid"] = uid, ["from"] = 0, ["prize"] = prize, ["text"] = "", ["coins"] = 0, ["money"] = 0, ["status"] = 1, ["tm"] = 0, ["type"] = "top", ["img"] = "top1" });
                app.start();
                app.login("student@college.test", "student1");
                app.act("click hud/btnTop");
                var shown = app.see("UserTop[2]/UserName \"Петров Пётр Петрович\"");
                Assert.Contains("UserTop[1]/UserName \"Гость Гостевой\"", shown);
                Assert.DoesNotContain("UserTop[3]", shown);
                // The faculty filter leaves only the guest, whose faculty was set above.
                app.act("click WindowTopUser/fakultContent/MarketGroup[2]/btnClick");
                Assert.True(app.until(() => !app.show().Contains("UserName \"Петров")), app.show());
                Assert.Contains("UserTop/UserName \"Гость Гостевой\"", app.show());
                app.act("click WindowTopUser/btn_close");
                Assert.True(app.until(() => !app.show().Contains("WindowTopUser")), app.show());
                app.act("click hud/btnTop");
                app.see("UserTop/UserName");
                // Escape closes the top window just as the close button does.
                app.act("key Escape");
                Assert.True(app.until(() => !app.show().Contains("WindowTopUser")), app.show());
                // The prize history opens under the top's window name, each time with the overall contest chosen.
                for (int i = 0; i < 2; i++)
                {
                    app.act("click MainPanel/btnTop");
                    Assert.DoesNotContain("UserTopHistory/UserName \"Петров", app.see("UserTopHistory/UserName \"Гость Гостевой\""));
                    app.act("click WindowTopUser/btn_close");
                    Assert.True(app.until(() => !app.show().Contains("WindowTopUser")), app.show());
                }
            }
        }

        [Fact]
        public void TheMonthsTopPrizesComeWithAPollAndStayInTheHistory()
        {
            using (var app = new AppRun(start: false))
            {
                app.db.row("users", 3)["fakult"] = "ИВТФ";
                app.start();
                app.login("student@college.test", "student1");
                // topmonth is set to an old month after login, so the next poll delivers the
                // month's top prizes as stacked windows.
                lock (app.db) app.db.data["topmonth"] = "01.2000";
                var shown = app.see("WindowGetPrizeTop[2]/txtHeader \"1 место (ИВТФ)\"", 20);
                Assert.Contains("WindowGetPrizeTop[1]/txtHeader \"1 место (OBTARO)\"", shown);
                Assert.Contains("WindowGetPrizeTop[1]/txtMess \"Поздравляем!\\n1 место в топе за 01.2000\\n120 звёзд\"", shown);
                app.act("click WindowGetPrizeTop[1]/btn_ok");
                // Claiming the first prize shows 30 money, and the HUD ends at 70 once both are
                // closed.
                app.see("WindowDrop/txtNewMoney \"30\"");
                app.act("click WindowDrop/btn_ok");
                app.act("click WindowGetPrizeTop/btn_ok");
                app.see("hud/userMoney \"70\"");
                app.act("click MainPanel/btnTop");
                shown = app.see("UserTopHistory/UserName \"Петров Пётр Петрович\"");
                Assert.Contains("/header \"1 место (OBTARO)\"", shown);
                app.act("click UserTopHistory/onSelect");
                // Both claimed top prizes are listed as rewards in the student's profile.
                app.see("WindowUserInfo/rewardScroll/content/UserReward[2]/header \"1 место (ИВТФ)\"");
                app.act("click WindowUserInfo/btn_close");
                // Choosing the fifth group hides the history entries.
                app.act("click WindowTopUser/fakultContent/MarketGroup[5]/btnClick");
                Assert.True(app.until(() => !app.show().Contains("UserTopHistory")), app.show());
            }
        }

        [Fact]
        public void AnEmployerEditsHisNameAndCompany()
        {
            using (var app = new AppRun())
            {
                app.login("employer@college.test", "employer1");
                var shown = app.see("WindowUserSett/organization [input] \"\"");
                // An employer's settings have an empty organization and no avatar button.
                Assert.DoesNotContain("btnSelectIcon", shown);
                app.act("type WindowUserSett/username ООО Новая Работа");
                app.act("type WindowUserSett/organization ООО Новая Работа");
                app.act("type WindowUserSett/orgLink https://job.college.test");
                app.act("click WindowUserSett/btn_ok");
                app.see("hud/userName \"ООО Новая Работа\"");
                // The company link is stored inside the user's data JSON rather than as its own
                // column.
                var data = JsonNode.Parse((string)app.db.row("users", 6)["data"]);
                Assert.Equal("https://job.college.test", (string)data["link"]);
            }
        }

        [Fact]
        public void APremiumUserSetsAnAvatar()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnLogIn");
                Assert.DoesNotContain("btnSelectIcon", app.see("WindowUserSett/prizeCoins"));
                // The seed's first offer is the premium one.
                app.acts("click WindowUserSett/btn_close", "click hud/btnMarket", "click MarketItem[1]/btnBuy", "click WindowBuyMarket/btnBuy");
                // Buying the premium offer takes the teacher's coins to 400 and makes the avatar
                // button appear.
                app.see("hud/userCoins \"400\"");
                app.act("click hud/btnLogIn");
                var shown = app.see("WindowUserSett/btnSelectIcon [button]");
                Assert.Contains("WindowUserSett/prizeCoins \"300\"", shown);
                var png = Path.Combine(Path.GetTempPath(), "avatar-" + Guid.NewGuid().ToString("N") + ".png");
                File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
                // The temp file with a .png name is given as the answer to the avatar file dialog.
                app.act("file " + png);
                app.act("click WindowUserSett/btnSelectIcon");
                // Waits for the teacher's photo field to be set; the lock keeps the read apart
                // from the backend's writes.
                Assert.True(app.until(() => { lock (app.db) return app.db.row("users", 2)["photo"] != null; }), app.show());
                // The photo value is the key of a media row of type "photo" whose val is the
                // teacher's uid.
                var media = app.db.row("media", (string)app.db.row("users", 2)["photo"]);
                Assert.Equal("photo", (string)media["type"]);
                Assert.Equal("2", (string)media["val"]);
                File.Delete(png);
            }
        }
    }
}
