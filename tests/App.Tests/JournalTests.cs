using System;
using System.Linq;
using System.Text.Json.Nodes;
using Logic;
using Xunit;
using Xunit.Abstractions;

namespace App.Tests
{
    public class JournalTests
    {
        readonly ITestOutputHelper output;
        public JournalTests(ITestOutputHelper output) { this.output = output; }
        void dump(AppRun app, string filter) { output.WriteLine("====="); output.WriteLine(string.Join("\n", app.show().Split('\n').Where(l => l.Contains(filter)))); }

        [Fact]
        public void Explore()
        {
            using (var app = new AppRun(start: false))
            {
                app.db.row("users", 2)["devices"] = new JsonObject { ["1"] = UnityEngine.SystemInfo.deviceUniqueIdentifier };
                app.start();
                app.login("teacher@college.test", "teacher1");
                app.act("click hud/btnShowDisc");
                app.act("click ChatsList/Chat/btnClick");
                app.act("click TaskPanel/chatMenu/btnPars");
                app.idle();
                app.act("click WindowPars/parsPanel/groupScroll/content/SimpleGroup[1]/btnClick");
                app.act("click WindowPars/parsPanel/headerScroll/content/ParDayHeader/btnClick");
                app.act("type WindowEditPar/mess Циклы");
                app.act("select WindowEditPar/type 1");
                app.act("click WindowEditPar/btnCalendartime");
                app.frames(5);
                dump(app, "WindowSelectDay");
                app.act("click WindowSelectDay/calendar/DOMContainer/Day 5");
                app.act("click WindowSelectDay/btn_ok");
                app.frames(5);
                dump(app, "WindowEditPar");
                app.act("click WindowEditPar/btn_ok");
                app.idle(); app.frames(5);
                dump(app, "Window");
                output.WriteLine(app.db.table("pars").ToJsonString());
                output.WriteLine(string.Join("\n", app.logs));
            }
        }
    }
}
