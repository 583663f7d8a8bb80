/*
 * Tests that settings survive a restart and that the socket client signs in and logs what it
 * receives, using the AppRun harness, which drives the app through text UI paths. The first test
 * runs two AppRun sessions on one data folder, so whatever the first session saves must be read
 * back by the second. The folder is deleted only after both sessions are disposed. The second test
 * starts a ChatSocket on port 9000, builds the client through Commands and EngineLoop, and watches
 * two queues: the lines the socket prints and the messages Unity logs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Logic;
using Player;
using Server;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    // Settings and the socket test client.
    public class SettingsTests
    {
        // A personal message from the teacher to the student.
        static void message(AppRun app, string text) { app.request("teacher@college.test", "sendpers&uid2=3", "mess", "{\"name\":\"Иванов\",\"mess\":\"" + text + "\"}"); }

        [Fact]
        public void SettingsAreKeptAcrossARestartAndClearingTheCacheRemovesTheSavedFiles()
        {
            // Both AppRun sessions below get this folder, so the second one starts from what the
            // first one saved.
            var data = AppRun.tempFolder();
            using (var app = new AppRun(dataFolder: data))
            {
                app.login("student@college.test", "student1");
                message(app, "Звук");
                // Waits for the message to arrive. The assertion after it shows that a sound
                // played, so sound is on before it is toggled off further down.
                app.wait(6);
                Assert.True(app.until(() => SoundController.Instance.audioSource.lastPlayed != null), app.show());
                app.act("click hud/btnSett");
                app.see("WindowSettings/allSize/valText [input] \"1\"");
                // The cache folder exists after login; checking it here is what gives the
                // assertion after clearing its meaning.
                var local = Application.persistentDataPath + Settings.localFiles;
                Assert.True(Directory.Exists(local));
                app.act("click WindowSettings/btnClearCahce");
                app.see("WindowSettings/btnClearCahce [button, not interactable]");
                Assert.False(Directory.Exists(local));
                // The values are compared as displayed text, so 2.6 and 400.1 must match the input
                // fields exactly.
                app.act("click WindowSettings/maxSize");
                app.see("WindowSettings/allSize/valText [input] \"2.6\"");
                app.act("click WindowSettings/chatSize/btnPlus");
                app.see("WindowSettings/chatSize/valText [input] \"400.1\"");
                app.act("click WindowSettings/toggleTheme/btnToggle");
                app.act("click WindowSettings/toggleSound/btnToggle");
                // OK applies the choices; the next two lines check the applied scale factor and
                // theme, not just the inputs.
                app.act("click WindowSettings/btn_ok");
                Assert.Equal(2.6f, Main.Hud.HudCanvasScaler.scaleFactor);
                Assert.Equal("dark", Settings.theme);
            }
            // A second session on the same data folder stands for restarting the app.
            using (var app = new AppRun(dataFolder: data))
            {
                app.login("student@college.test", "student1");
                Assert.True(Main.Hud.HudCanvasScaler.scaleFactor == 2.6f && Main.Instance.WinCanvasScaler.scaleFactor == 2.4f);
                app.act("click hud/btnSett");
                var shown = app.see("WindowSettings/winSize/valText [input] \"2.4\"");
                Assert.Contains("WindowSettings/chatSize/valText [input] \"400.1\"", shown);
                // The ON image under the theme toggle and the OFF image under the sound toggle
                // reflect the values saved in the first session.
                app.player.find("WindowSettings/toggleTheme/imgToggleON");
                app.player.find("WindowSettings/toggleSound/imgToggleOFF");
                message(app, "Тихо");
                app.wait(6);
                app.see("messText \"Тихо\"");
                // The message text is shown but no sound is recorded, so the saved sound setting
                // took effect.
                Assert.Null(SoundController.Instance.audioSource.lastPlayed);
            }
            // Runs after both using blocks, so neither session still holds files in the folder.
            Directory.Delete(data, true);
        }

        /// <summary>
        /// SpinWait.SpinUntil returns false if the condition is still false after 10000 ms, and the
        /// callers assert on that result.
        /// </summary>
        static bool soon(Func<bool> condition) { return System.Threading.SpinWait.SpinUntil(condition, 10000); }

        // The socket client as the Player builds it (root type Client.Client), with the stand-in on the client's own port.
        [Fact]
        public void TheSocketClientSignsInAndLogsEachLineTheServerSends()
        {
            // These are concurrent queues because they can be filled from the socket's thread and
            // the engine's thread.
            var told = new ConcurrentQueue<string>();
            var logged = new ConcurrentQueue<string>();
            Application.LogCallback onLog = (text, stack, type) => logged.Enqueue(text);
            Application.logMessageReceived += onLog;
            // start() returns the socket itself, so the using block disposes it even if an
            // assertion fails.
            using (var socket = new ChatSocket(9000) { print = told.Enqueue }.start())
                try
                {
                    // Clears leftover engine objects before building; the finally block clears
                    // again so later tests start empty.
                    EngineLoop.clear();
                    var client = new Commands("Client.Client").build().GetComponent<Client.Client>();
                    EngineLoop.Frame();
                    Assert.True(soon(() => told.Contains("Socket: Unity signed in")));
                    // Single proves that the sign-in line is the only thing the socket has printed
                    // so far.
                    Assert.Single(told);
                    // The client has read the server's answer (it logs none) before a line is sent.
                    var connected = typeof(Client.Client).GetField("connected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // The reflection reads a private field by name. GetValue reads it on each spin
                    // until the client reports it is connected.
                    Assert.True(soon(() => (bool)connected.GetValue(client)));
                    socket.send("Пара перенесена в 305");
                    // On failure the assertion message lists every logged line.
                    Assert.True(soon(() => logged.Contains("Пара перенесена в 305")), string.Join("\n", logged));
                }
                finally
                {
                    // Unsubscribes so that this queue does not keep collecting Unity logs after
                    // the test.
                    Application.logMessageReceived -= onLog;
                    EngineLoop.clear();
                }
        }
    }
}
