/*
 * Drives the three picker windows end to end through AppRun. Each test logs in and clicks through
 * to the window that opens a picker. It makes a choice there, then checks both the UI dump from
 * app.see or app.show and the rows that reached app.db. The logo test builds AppRun with start:
 * false because its settings must be in place before app.start.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    // The pickers: a stock picture (WindowGetImage), a date (WindowSelectDay) and groups (WindowChatGroups),
    // each opened by the window that asks for it.
    public class PickersTests
    {
        [Fact]
        public void AStockLogoIsPickedFromTheServersPicturesAsManyAsTheSettingsGive()
        {
            using (var app = new AppRun(start: false))
            {
                // The count goes into the settings before the client starts. With 5 the picker
                // should hold items 0 to 4, hence the check for imgList/4 and for no imgList/5.
                app.db.config["sett"]["logochat"] = 5;
                app.start();
                app.login("teacher@college.test", "teacher1");
                app.acts("click MainPanel/btnChats", "click ChatsList/Chat/btnClick", "click MessPanel/chatMenu/btnSett", "click WindowEditChat/btnImage");
                var shown = app.see("WindowGetImage/imgList/4/btnClick [button]");
                Assert.DoesNotContain("imgList/5", shown);
                var image = app.player.find("WindowGetImage/imgList/2").GetComponent<Image>();
                // The sprite is filled in after the list is shown, so app.until polls for it, and
                // app.show() gives the screen at that moment as the failure message.
                Assert.True(app.until(() => image.sprite != null), app.show());
                // Comparing the PNG encoding of the loaded texture with Server.Vacancies.blank
                // checks that the picture came from the server's bytes.
                Assert.Equal(Server.Vacancies.blank, image.sprite.texture.EncodeToPNG());
                app.act("click WindowGetImage/imgList/2/btnClick");
                Assert.DoesNotContain("WindowGetImage", app.show());
                app.act("click WindowEditChat/btn_ok");
                Assert.True(app.until(() => (int)app.chat(2)["img"] == 2), app.show());
            }
        }

        [Fact]
        public void ADayIsPickedOnTheCalendarAtTheTimeItHadOrNow()
        {
            using (var app = new AppRun())
            {
                lock (app.db) app.db.insert("victorina", new JsonObject { ["uid1"] = 1, ["uid2"] = 0, ["header"] = "Python", ["text"] = "", ["group"] = "", ["params"] = "{}" });
                app.login("admin@college.test", "admin1");
                app.acts("click btnVictorina", "click WindowVictorina/btnVictorinaEdit");
                app.see("VictorinaAdminItem/btnEnter");
                app.acts("click VictorinaAdminItem/btnEnter", "click WindowVictorinaAdmin/btnAddCalendar");
                // The dump line reads like .../CalendarEtime "dd.MM.yyyy HH:mm", so the text
                // between the first pair of double quotes is the session's current end.
                var line = app.see("WindowVictorinaCalendarAdd/CalendarEtime").Split('\n').First(l => l.Contains("/CalendarEtime \""));
                var end = DateTime.ParseExact(line.Split('"')[1], "dd.MM.yyyy HH:mm", null);
                // The expected pick is day 1 of the month after the end, at the end's time of day.
                // An end on day 15 of month 3 at 18:30 gives day 1 of month 4 at 18:30, and
                // AddMonths carries month 12 into month 1 of the next year.
                var first = new DateTime(end.Year, end.Month, 1).AddMonths(1) + end.TimeOfDay;
                app.acts("click WindowVictorinaCalendarAdd/btnCalendarEtime", "click WindowSelectDay/calendar/btnNext");
                app.see("WindowSelectDay/calendar/monthText \"" + first.ToString("MMMM yyyy") + "\"");
                app.acts("click WindowSelectDay/calendar/DOMContainer/Day 1", "click WindowSelectDay/btn_ok");
                app.see("CalendarEtime \"" + first.ToString("dd.MM.yyyy HH:mm") + "\"");
                app.acts("click WindowVictorinaCalendarAdd/btnCalendarStime", "click WindowSelectDay/calendar/DOMContainer/Day 1", "click WindowSelectDay/btn_cancel");
                app.acts("click WindowVictorinaCalendarAdd/btnCalendarStime", "click WindowSelectDay/btnNow", "click WindowSelectDay/btn_ok");
                line = app.show().Split('\n').First(l => l.Contains("/CalendarStime \""));
                // The shown time drops seconds, so it trails DateTime.Now by under a minute plus
                // the test's own running time; the two-minute range allows for both.
                Assert.InRange(DateTime.Now - DateTime.ParseExact(line.Split('"')[1], "dd.MM.yyyy HH:mm", null), TimeSpan.Zero, TimeSpan.FromMinutes(2));
                app.acts("type WindowVictorinaCalendarAdd/code 777", "click WindowVictorinaCalendarAdd/btn_ok");
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("vict_calendar").Any(); }), app.show());
                lock (app.db) Assert.Equal(BaseUtils.DateToTimestamp(first), (int)app.db.rows("vict_calendar").Single()["etime"]);
            }
        }

        [Fact]
        public void GroupsArePickedAndTakenBackAndACancelKeepsTheList()
        {
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                app.acts("click MainPanel/btnChats", "click ChatsPanel/btnAddChat", "type WindowEditChat/name Проектная группа", "click WindowEditChat/btnAddGroup");
                app.see("groupScroll/ShowGroup[3]/Name \"2-ПР\"");
                // The first click moves 2-ПР into activeScroll, after which [2] in groupScroll is
                // 1-ИС. The check below expects the active list in the order the groups were
                // picked.
                app.acts("click groupScroll/ShowGroup[3]/onSelect", "click groupScroll/ShowGroup[2]/onSelect");
                app.see("activeScroll/ShowGroup[2]/Name \"1-ИС\"");
                app.act("click activeScroll/ShowGroup[2]/onSelect");
                app.see("groupScroll/ShowGroup[2]/Name \"1-ИС\"");
                app.act("click WindowChatGroups/btn_ok");
                app.see("WindowEditChat/listGroup \"2-ПР\"");
                app.act("click WindowEditChat/btnAddGroup");
                app.see("WindowChatGroups/activeScroll/ShowGroup/Name \"2-ПР\"");
                app.act("type WindowChatGroups/Search ИС");
                app.see("groupScroll/ShowGroup/Name \"1-ИС\"");
                // The search narrows the list to 1-ИС, which is picked and then dropped by
                // btn_cancel, so listGroup keeps only 2-ПР.
                app.acts("click groupScroll/ShowGroup/onSelect", "click WindowChatGroups/btn_cancel");
                app.see("WindowEditChat/listGroup \"2-ПР\"");
                app.act("click WindowEditChat/btn_ok");
                Assert.True(app.until(() => { lock (app.db) return app.db.rows("chats").Count() == 3; }), app.show());
                Assert.Equal("2-ПР", (string)app.chat(3)["group"]);
            }
        }
    }
}
