/*
 * Tests start-up: loading the configuration, retrying over https, offering and downloading an
 * update, offline cache mode, technical works, and reporting script errors. Tests built with
 * start: false change Settings or the backend's config first and only then start the app through
 * start() or player.build(). Outages are simulated by disposing the server or by setting its
 * technicalWorks flag.
 */
using System;
using System.IO;
using System.Linq;
using Logic;
using Server;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    // Start, update, offline and error reporting.
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheConfigurationThenShowsTheLoginWindow()
        {
            using (var app = new AppRun(start: false))
            {
                // Builds the player directly instead of calling start, so the first frame's
                // loading text can be seen before the configuration arrives.
                app.player.build();
                app.frames(1);
                Assert.Contains("WindowLoading/textload \"загрузка конфигурации\"", app.show());
                var shown = app.see("WindowLogin/email [input]");
                Assert.Contains("WindowLogin/pass [input]", shown);
                Assert.Contains("WindowLogin/btn_ok [button]", shown);
                Assert.DoesNotContain("WindowLoading", shown);
                // Before any login roleAction reports false for chat_add, while the loaded role
                // table grants it to "prep". This shows the roles came from the configuration.
                Assert.True(Settings.roleAction("chat_add") == false && (bool)Settings.role_settings["prep"]["chat_add"]);
            }
        }
    
        [Fact]
        public void AFailedSecureConfigRequestIsRetriedWithoutDroppingToPlainHttp()
        {
            using (var app = new AppRun(start: false))
            {
                // Points the app at https on the test server's port. The test expects the retry
                // text, and asserts that the asset URL still starts with https.
                Settings.setServerUrl("https://localhost:" + app.server.port + "/");
                app.start();
                app.see("WindowLoading/textload \"повторная загрузка конфигурации\"");
                Assert.StartsWith("https://", Settings.asseturl);
            }
        }

        [Fact]
        public void ANewerServerVersionOffersTheUpdateAndDownloadsThePackage()
        {
            var unpacked = Path.Combine(Directory.GetCurrentDirectory(), "tmp", "update.bat");
            using (var app = new AppRun(start: false))
            {
                // A verwin one above the app's version makes the server announce a newer build.
                app.db.config["verwin"] = Settings.version + 1;
                app.start();
                app.see("WindowLoadApp/btn_ok [button]");
                // Setting technicalWorks during the first download makes it fail with the error
                // text; clearing it lets the second click succeed.
                app.server.technicalWorks = true;
                app.act("click WindowLoadApp/btn_ok");
                app.see("WindowLoadApp/InputDebug [input] \"Ошибка загрузки файла\"");
                app.server.technicalWorks = false;
                app.act("click WindowLoadApp/btn_ok");
                // The package is unpacked into a tmp folder under the working directory, where
                // update.bat appears.
                Assert.True(app.until(() => File.Exists(unpacked)), app.show());
                app.see("WindowLoadApp/InputDebug [input] \"Распаковка файла\"");
            }
            // Cleanup runs after the app is disposed: it removes downloaded *_win.zip packages and
            // the tmp folder.
            foreach (var package in Directory.GetFiles(Directory.GetCurrentDirectory(), "*_win.zip")) File.Delete(package);
            Directory.Delete(Path.GetDirectoryName(unpacked), true);
        }

        [Fact]
        public void WithoutTheServerTheAppOffersCacheModeAndRetriesWhenLeavingIt()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                // The port is kept so that a new Backend can take the place of the disposed one at
                // the same address.
                int port = app.server.port;
                app.server.Dispose();
                app.see("WindowNoInternet/btnText \"Автономный режим\"", 20);
                app.act("click WindowNoInternet/btnCache");
                Assert.True(Main.useCache);
                app.see("WindowNoInternet/btnText \"Подключиться\\n к серверу\"");
                using (var again = new Backend(port, null).start())
                {
                    // Copies user 3's auth into the new backend so the existing session is
                    // accepted. DeepClone is needed because a JsonNode cannot belong to two
                    // parents.
                    again.db.row("users", 3)["auth"] = app.db.row("users", 3)["auth"].DeepClone();
                    app.act("click WindowNoInternet/btnCache");
                    // Clicking the cache button a second time leaves cache mode and reconnects.
                    Assert.False(Main.useCache);
                    Assert.DoesNotContain("WindowNoInternet", app.show());
                    // A poll from user 3 on the new backend shows the app resumed normal work.
                    Assert.True(app.until(() => again.db.polled.ContainsKey(3)));
                }
            }
        }

        [Fact]
        public void TechnicalWorksAreShown()
        {
            using (var app = new AppRun())
            {
                app.login("student@college.test", "student1");
                app.server.technicalWorks = true;
                app.see("WindowTechnicalWork/btnCache [button]", 20);
            }
        }

        [Fact]
        public void AScriptErrorIsSentToTheServerAndShownToAnAdmin()
        {
            using (var app = new AppRun())
            {
                app.login("admin@college.test", "admin1");
                // The action throws inside EngineLoop.guard, and the test expects the app to catch
                // the error, show it and report it.
                EngineLoop.guard(() => throw new InvalidOperationException("broken on purpose"));
                app.see("WindowInfoError/text \"***** ERROR *****");
                // Passes once the backend holds a logs row of type "error" whose text contains the
                // thrown message.
                Assert.True(app.until(() => app.db.rows("logs").Any(l => ((string)l["text"]).Contains("broken on purpose") && (string)l["type"] == "error")));
            }
        }
    }
}
