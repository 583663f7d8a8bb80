/*
 * Account scenarios run end to end through AppRun: each test starts an app, types into and clicks
 * UI elements named by slash-separated paths, and then checks the elements it sees, the mails it
 * captured, the rows of its database and Main.User. Passwords and codes sent by mail are read out
 * of the newest captured mail with regular expressions, so that a later step can use them. The
 * saved-login test runs several AppRun instances in order on one data folder. It writes the stored
 * auth key into the database before a delayed start, and it deletes the folder at the end.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Logic;
using Xunit;

namespace App.Tests
{
    // Accounts: register, log in, restore, recover, settings, 1C, tutorial, device, poll.
    public class AccountTests
    {
        /// <summary>
        /// Takes the run of non-whitespace after "password is" in the newest mail. If nothing
        /// matches, the result is an empty string rather than an exception, but Last() throws when
        /// no mail was captured.
        /// </summary>
        static string mailedPassword(AppRun app) { return Regex.Match(app.mails.Last(), "password is (\\S+)").Groups[1].Value; }

        [Fact]
        public void AWrongPasswordShowsTheServersMessageAndTheRightOneOpensTheMainPanel()
        {
            using (var app = new AppRun())
            {
                app.see("WindowLogin/email");
                app.act("type WindowLogin/email student@college.test");
                app.act("type WindowLogin/pass wrong");
                app.act("click WindowLogin/btn_ok");
                app.see("WindowLogin/mess \"Неверный email или пароль\"");
                // The rejected attempt must leave the user logged out before the right password is
                // tried.
                Assert.False(Main.User.isLogined);
                app.login("student@college.test", "student1");
                var shown = app.see("hud/userName \"Петров Пётр Петрович\"");
                // The text returned by see must include the main panel's path, so a successful
                // login is expected to land there.
                Assert.Contains("MainPanel/", shown);
            }
        }

        [Fact]
        public void RegisteringMailsAPasswordThatLogsIn()
        {
            using (var app = new AppRun())
            {
                app.see("WindowLogin/btnReg");
                app.act("click WindowLogin/btnReg");
                app.act("type WindowAddUser/email student@college.test");
                app.act("type WindowAddUser/name Новый");
                app.act("click WindowAddUser/btn_ok");
                // An email already in the users table is refused first. The same form is then
                // retyped with a new email and succeeds.
                app.see("WindowAddUser/mess \"Пользователь с таким email уже зарегистрирован\"");
                app.act("type WindowAddUser/email new@college.test");
                app.act("type WindowAddUser/name Новый Студент");
                app.act("click WindowAddUser/btn_ok");
                app.see("WindowAddUser/mess \"Пароль отправлен на new@college.test\"");
                app.act("click WindowAddUser/btnLogin");
                // The password comes from the mail that the registration produced, not from a
                // fixed value.
                app.login("new@college.test", mailedPassword(app));
                app.see("hud/userName \"Новый Студент\"");
            }
        }

        [Fact]
        public void ForgottenPasswordIsMailedOnlyForAKnownEmail()
        {
            using (var app = new AppRun())
            {
                app.see("WindowLogin/btnForgot");
                app.act("click WindowLogin/btnForgot");
                app.act("type WindowForgotUser/email nobody@college.test");
                app.act("click WindowForgotUser/btn_ok");
                app.see("WindowForgotUser/mess \"Пользователь с таким email не найден\"");
                app.act("type WindowForgotUser/email guest@college.test");
                app.act("click WindowForgotUser/btn_ok");
                // Waits until exactly one mail has arrived and prints the screen if it never does.
                // Ten more frames then run before the login.
                Assert.True(app.until(() => app.mails.Count == 1), app.show());
                app.frames(10);
                app.login("guest@college.test", mailedPassword(app));
            }
        }

        [Fact]
        public void ASavedLoginIsRestoredAtStartAndAStaleKeyAsksToLogInAgain()
        {
            // A fresh temp folder keeps this test's stored settings apart from other runs and
            // other tests.
            var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "apptest-saved-" + System.Guid.NewGuid().ToString("N"));
            string auth;
            using (var app = new AppRun(dataFolder: data))
            {
                app.see("WindowLogin/saveLogin [toggle off]");
                app.act("toggle WindowLogin/saveLogin on");
                app.login("student@college.test", "student1");
                // The auth key kept on users row 3 after a login with saveLogin on is copied, so
                // that later runs can write it back.
                auth = (string)app.db.row("users", 3)["auth"];
            }
            // With start: false, the key can be put back in the database before the app starts and
            // reads the saved login.
            using (var app = new AppRun(start: false, dataFolder: data))
            {
                app.db.row("users", 3)["auth"] = auth;
                app.start();
                app.see("hud/userName \"Петров Пётр Петрович\"");
                Assert.DoesNotContain("WindowLogin", app.show());
            }
            // The lists' refresh is due (a list is missing); the start goes on when a part of it fails.
            foreach (var action in new[] { "getusers", "get1group" })
                using (var app = new AppRun(start: false, dataFolder: data))
                {
                    app.db.row("users", 3)["auth"] = auth;
                    app.server.failing.Add(action);
                    // Deleting the global users file makes the list refresh due, and the failing
                    // action makes one part of that refresh fail. The user must still be restored,
                    // and the loading window must disappear.
                    BaseUtils.DeleteFile(Settings.globalusersFile);
                    app.start();
                    app.see("hud/userName \"Петров Пётр Петрович\"");
                    Assert.True(app.until(() => !app.show().Contains("WindowLoading")), action + "\n" + app.show());
                }
            // Here the key is not written back first. The test expects the email input and no
            // logged-in user.
            using (var app = new AppRun(dataFolder: data))
            {
                app.see("/email [input]");
                Assert.False(Main.User.isLogined);
            }
            System.IO.Directory.Delete(data, true);
        }

        [Fact]
        public void FromTheProfileTheUserChangesThePasswordLogsOutAndDeletesTheAccount()
        {
            using (var app = new AppRun())
            {
                app.login("guest@college.test", "guest1");
                // Confirming the info dialog returns to the login form. The stored pass must then
                // differ from the original, and the new one is taken from the mail.
                app.act("click WindowUserSett/btnChangePass");
                app.act("click WindowInfo/btn_ok");
                app.see("WindowLogin/email");
                Assert.NotEqual("guest1", (string)app.db.row("users", 4)["pass"]);
                app.login("guest@college.test", mailedPassword(app));
                app.act("click WindowUserSett/btnOut");
                app.act("click WindowInfo/btn_ok");
                app.see("WindowLogin/email");
                Assert.False(Main.User.isLogined);
                // The last mailed password still logs in after logging out.
                app.login("guest@college.test", mailedPassword(app));
                app.act("click WindowUserSett/btnDelUser");
                app.act("click WindowInfo/btn_ok");
                app.see("WindowLogin/email");
                // Deleting the account removes users row 4, so row gives null.
                Assert.Null(app.db.row("users", 4));
            }
        }

        [Fact]
        public void AGuestSeesTheTutorialAndLinksTheAccountTo1C()
        {
            using (var app = new AppRun())
            {
                app.login("guest@college.test", "guest1");
                app.see("WindowTutor1/btnLink1C");
                app.act("click WindowTutor1/btnLink1C");
                app.act("click WindowLink1C/btnStudent");
                app.act("click WindowLink1C/btnSt1Login");
                app.act("type WindowLink1C/login morozova");
                app.act("click WindowLink1C/btn_ok");
                app.act("type WindowLink1C/pass wrong");
                app.act("click WindowLink1C/btn_ok");
                // A wrong 1C password is rejected before the right one is typed. After linking,
                // Main.User must be a student of group 2-ПР, and the header must show the linked
                // name.
                app.see("WindowLink1C/mess \"Неверный логин или пароль 1С\"");
                app.act("type WindowLink1C/pass 1c-morozova");
                app.act("click WindowLink1C/btn_ok");
                app.see("WindowLink1C/mess \"Учётная запись связана с 1С\"");
                Assert.True(Main.User.isStudent && Main.User.group == "2-ПР");
                app.see("hud/userName \"Морозова Елена Андреевна\"");
            }
        }

        [Fact]
        public void A1CEmailLinkMailsThe1CLogin()
        {
            using (var app = new AppRun())
            {
                app.login("guest@college.test", "guest1");
                app.see("WindowTutor1/btnLink1C");
                app.act("click WindowTutor1/btnLink1C");
                app.act("click WindowLink1C/btnPrepod");
                app.act("click WindowLink1C/btnPr1Email");
                app.act("type WindowLink1C/name Смирнова Ольга Викторовна");
                app.act("type WindowLink1C/code П-002");
                app.act("click WindowLink1C/btn_ok");
                app.act("type WindowLink1C/email smirnova@college.test");
                app.act("click WindowLink1C/btn_ok");
                app.see("WindowLink1C/mess \"Логин и пароль 1С отправлены на smirnova@college.test\"");
                // The newest mail must carry the 1C login and password of the teacher who was
                // found by name and code.
                Assert.Contains("1C login is smirnova, password 1c-smirnova", app.mails.Last());
            }
        }

        [Fact]
        public void ATeacherAuthorisesThisDeviceWithAMailedCodeAndClearsIt()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnLogIn");
                app.act("click WindowUserSett/btnLinkDevice");
                app.act("click WindowRegDevice/sendInit");
                // sendInit must mail a code. 000000 is tried first and rejected, then the digits
                // after "is" in the newest mail are typed.
                Assert.True(app.until(() => app.mails.Count == 1), app.show());
                app.act("type WindowRegDevice/code 000000");
                app.act("click WindowRegDevice/sendReg");
                app.see("WindowRegDevice/mess \"Неверный код\"");
                app.act("type WindowRegDevice/code " + Regex.Match(app.mails.Last(), "is (\\d+)").Groups[1].Value);
                app.act("click WindowRegDevice/sendReg");
                app.see("WindowRegDevice/mess \"Устройство привязано\"");
                Assert.True(Main.User.isAuthDevice);
                app.act("click WindowRegDevice/sendClear");
                app.see("WindowRegDevice/mess \"Привязка устройства снята\"");
                // Clearing the link must turn isAuthDevice back off.
                Assert.False(Main.User.isAuthDevice);
            }
        }

        [Fact]
        public void ThePollMergesWhatChangedOnTheServer()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                // The row is changed under a lock on app.db, on the row that touch returns, with
                // no action in the app. Only the poll can bring the new coins into the header,
                // which see then waits for.
                lock (app.db) app.db.touch(app.db.row("users", 3))["coins"] = 777;
                app.see("hud/userCoins \"777\"", 20);
            }
        }
    }
}
