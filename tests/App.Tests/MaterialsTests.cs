using System.IO;
using System.Linq;
using Xunit;

namespace App.Tests
{
    public class MaterialsTests
    {
        static void dump(AppRun app, string f) { File.WriteAllText("/tmp/art-F/" + f, string.Join("\n", app.show().Split('\n').Where(l => !l.Contains("/hud/btn") && !l.Contains("log_text") && !l.Contains("LeftPanel") && !l.Contains("chatMenu/btn") && !l.Contains("hud/user") && !l.Contains("btnArReturn") && !l.Contains("imgUser"))) + "\n----\n" + string.Join("\n", app.logs)); }
        static void step(AppRun app, string cmd, string f) { app.act(cmd); app.idle(); app.frames(10); dump(app, f); }
        [Fact]
        public void Explore2()
        {
            var pdf = Path.Combine(Path.GetTempPath(), "lecture1.pdf");
            File.WriteAllBytes(pdf, File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "data/docs/plan.pdf")));
            using (var app = new AppRun())
            {
                app.login("teacher@college.test", "teacher1");
                step(app, "click MainPanel/btnLibrary", "e1.txt");
                step(app, "click WindowLibraryBook/curContentPanel/btnAddContent", "e2.txt");
                app.act("type WindowLibrary/searchField базы");
                step(app, "click WindowLibrary/search", "e3.txt");
                step(app, "click BookLan/btnSelect", "e4.txt");
                step(app, "click WindowEditBookContent/btn_ok", "e5.txt");
                step(app, "click WindowLibraryBook/btn_close", "e6.txt");
                step(app, "click MainPanel/btnLibrary", "e7.txt");
                lock (app.db) File.WriteAllText("/tmp/art-F/db3.txt", app.db.table("tasks").ToJsonString() + "\n" + app.db.table("taskres").ToJsonString());
            }
        }
    }
}
