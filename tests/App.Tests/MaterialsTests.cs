/*
 * UI tests of discipline materials, the teacher's uploaded files, the e-library bookshelf and the
 * programme documents. Each test drives its own AppRun through clicks and checks both what the
 * client shows and the rows in its database. Setup goes through server requests made as the
 * teacher (material, addchat), and the scenario is then played in the client, with openMaterials
 * logging in and opening the chat's materials panel. fields reads database columns under a lock on
 * app.db. Some tests hold that same lock while queueing clicks, so those actions are all in before
 * the server can answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace App.Tests
{
    // Materials, library and documents in the seed's discipline chat 1 "Программирование" (run by the
    // teacher); the teacher's requests from another device set up what a test starts from; the e-library is the seed's "books".
    public class MaterialsTests
    {
        const string T = "teacher@college.test", S = "student@college.test", A = "admin@college.test";
        /// <summary>
        /// One PDF is read once from the test output folder and used as the content of every
        /// upload, both in material and in the tests that copy it to a path for the file chooser.
        /// </summary>
        static readonly byte[] pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data/docs/plan.pdf"));

        /// <summary>A material the teacher adds to a chat (with a file, if named): its task's id.</summary>
        static int material(AppRun app, int chat, string name, string category, string file = null, string link = "")
        {
            // Every field goes as a string, chat included, with type "content" and status "1". A
            // material with no file but a link, like the first test's lecture, is one whose button
            // opens that link.
            var pars = new JsonObject { ["chat"] = chat.ToString(), ["name"] = name, ["category"] = category, ["type"] = "content", ["status"] = "1", ["link"] = link };
            // The server's answer gives the new task's id in new_task. Tests use it for the tasks
            // table, whose ids follow the order materials are added.
            int id = (int)app.request(T, "addtask", "params", pars.ToJsonString())["new_task"];
            // The PDF bytes are posted to uploadtaskcontent, with the task id and the file name
            // carried in the query string.
            if (file != null) app.request(T, "uploadtaskcontent&type=content&id=" + id + "&name=" + file + "&first=0", pdf);
            return id;
        }

        /// <summary>
        /// Reads the named columns of one row under a lock on app.db and joins them with spaces, so
        /// a check compares one string. For example, keys task, status, file, val give "2 content
        /// apptest-lecture2.pdf 2".
        /// </summary>
        static string fields(AppRun app, string table, int id, params string[] keys) { lock (app.db) return string.Join(" ", keys.Select(k => app.db.row(table, id)[k])); }

        /// <summary>
        /// Logs in with the derived password and opens the materials of the chat Программирование
        /// from the discipline list. app.row finds that chat's row so its own button is clicked,
        /// and the idle calls let loading finish before the test looks.
        /// </summary>
        static void openMaterials(AppRun app, string email)
        {
            app.login(email, email.Split('@')[0] + "1");
            app.act("click hud/btnShowDisc");
            app.act("click " + app.row("chatName \"Программирование\"") + "/btnClick");
            app.idle();
            app.act("click hud/btnContent");
            app.see("ContentChatPanel/chatMenu/chatName \"Материалы : Программирование\"");
            app.idle();
        }

        [Fact]
        public void AStudentSeesTheMaterialsInTheirFoldersAndOpensThem()
        {
            using (var app = new AppRun())
            {
                // Two materials in different categories: labs with a file, and lect with only a
                // link. They land in separate groups, with lectures first as groupList[1].
                material(app, 1, "Лабораторная работа 1", "labs", "lab1.pdf");
                material(app, 1, "Лекция 1", "lect", null, "https://video.college.test/lecture1");
                openMaterials(app, S);
                // see returns the shown tree once the given line appears, and the following
                // asserts search that same text.
                var shown = app.see("groupList[2]/content/ContentChat/ContentName \"Лабораторная работа 1\"");
                Assert.Contains("groupList[1]/title \"Лекции\"\n", shown);
                Assert.Contains("groupList[1]/content/ContentChat/ContentName \"Лекция 1\"", shown);
                Assert.Contains("groupList[2]/title \"Лабораторные\"", shown);
                // A student gets no add button in the panel.
                Assert.DoesNotContain("btnAddContent", shown);
                app.act("click groupList[2]/content/ContentChat/btnLoadFile");
                // Only the prefix of the viewer's header is checked, since the stored file's name
                // continues after content_1_.
                app.see("WindowViewPdf/header \"content_1_");
                // A link opens in the browser (the Player prints it).
                Assert.Contains("OpenURL https://video.college.test/lecture1", app.printed("click groupList[1]/content/ContentChat/btnLoadFile", app.idle));
            }
        }

        [Fact]
        public void ATeacherAddsAMaterialWithAFileThenGivesItAnUploadedFileAndABook()
        {
            // The file chooser takes a path, so the PDF is written to a temp file whose name
            // becomes the stored file name checked below.
            var file = Path.Combine(Path.GetTempPath(), "apptest-lecture2.pdf");
            File.WriteAllBytes(file, pdf);
            using (var app = new AppRun())
            {
                // old.pdf is uploaded first so that the second step has an earlier upload to pick.
                material(app, 1, "Старая лекция", "lect", "old.pdf");
                openMaterials(app, T);
                // The material saved with this dropdown choice is shown under the Разное group, as
                // checked next.
                app.acts("click ContentChatPanel/btnAddContent", "type WindowEditContent/name Лекция 2", "select WindowEditContent/category 4", "file " + file, "click WindowEditContent/btnSaveFile");
                app.see("WindowEditContent/statusTaskRes \"Выбран файл для загрузки \\n" + file + "\"");
                app.act("click WindowEditContent/btn_ok");
                Assert.Contains("groupList[2]/title \"Разное\"", app.see("groupList[2]/content/ContentChat/ContentName \"Лекция 2\""));
                // Task 2 is the new material, since task 1 is Старая лекция. Its val is 2 here and
                // becomes 1 below once old.pdf, uploaded first, is linked instead.
                Assert.Equal("2 content apptest-lecture2.pdf 2", fields(app, "taskres", 2, "task", "status", "file", "val"));

                // A file uploaded before instead, and a new name.
                app.act("click groupList[2]/content/ContentChat/btnSett");
                // The edit window reports the current file before anything is changed.
                app.see("WindowEditContent/statusTaskRes \"Файл : apptest-lecture2.pdf");
                app.acts("type WindowEditContent/name Лекция 2 (новая)", "click WindowEditContent/btnLinkContent");
                app.act("click " + app.row("name \"old.pdf\"") + "/onSelect");
                app.see("WindowEditContent/statusTaskRes \"Выбран загруженный материал \\nold.pdf\"");
                app.act("click WindowEditContent/btn_ok");
                app.see("ContentName \"Лекция 2 (новая)\"");
                app.idle();
                // Only the link and the name change: status stays content, while file and val now
                // point at old.pdf.
                Assert.Equal("content old.pdf 1", fields(app, "taskres", 2, "status", "file", "val"));

                // A book of the e-library instead, which the material then opens.
                app.act("click groupList[2]/content/ContentChat/btnSett");
                app.see("WindowEditContent/statusTaskRes \"Файл : old.pdf");
                app.acts("click WindowEditContent/btnLibrary", "type WindowLibrary/searchField алгоритмы", "click WindowLibrary/search");
                app.act("click " + app.row("titleText \"Алгоритмы и структуры данных\"") + "/btnSelect");
                app.see("WindowEditContent/statusTaskRes \"Выбрана книга из библиотеки \\nКузьмина Е. П. Алгоритмы");
                app.act("click WindowEditContent/btn_ok");
                app.idle();
                // For a book the status becomes book and val holds the book's number, 102. That
                // number is also the last part of the reader URL opened next.
                Assert.Equal("2 book 102", fields(app, "taskres", 2, "task", "status", "val"));
                app.act("click groupList[2]/content/ContentChat/btnLoadFile");
                app.see("WindowViewUrl/urlText \"https://library.college.test/reader/book/102\"");
            }
        }

        [Fact]
        public void ATeacherRemovesAMaterialFromTheChatThenDeletesOneWithItsFile()
        {
            using (var app = new AppRun())
            {
                // Two materials, each with its own file. first and second are their task ids, and
                // their content rows are 1 and 2 in upload order.
                int first = material(app, 1, "Лекция 1", "lect", "l1.pdf"), second = material(app, 1, "Лекция 2", "lect", "l2.pdf");
                openMaterials(app, T);
                app.act("click ContentChat[1]/btnSett");
                app.see("WindowEditContent/name [input] \"Лекция 1\"");
                // btnDelTask only takes the material out of the chat, as the row check below
                // shows.
                app.act("click WindowEditContent/btnDelTask");
                app.see("WindowInfo/text \"Вы точно хотите удалить эти материалы из Программирование ? \"");
                app.act("click WindowInfo/btn_ok");
                // until returns false if the condition never holds, which fails the Assert.
                Assert.True(app.until(() => !app.show().Contains("Лекция 1")));
                app.see("ContentChat/ContentName \"Лекция 2\"");
                // The task is marked -1 while its file's content row keeps status 1.
                Assert.Equal("-1 1", fields(app, "tasks", first, "status") + " " + fields(app, "content", 1, "status"));
                app.act("click ContentChat/btnSett");
                app.see("WindowEditContent/name [input] \"Лекция 2\"");
                // btnDelTaskContent removes the material together with its file, so both the task
                // and content 2 go to -1.
                app.acts("click WindowEditContent/btnDelTaskContent", "click WindowInfo/btn_ok");
                Assert.True(app.until(() => !app.show().Contains("ContentName")));
                Assert.Equal("-1 -1", fields(app, "tasks", second, "status") + " " + fields(app, "content", 2, "status"));
                lock (app.db) Assert.Single(app.db.files);
                // Materials added afterwards in the same open panel show at once.
                foreach (var name in new[] { "Лекция 3", "Лекция 4" })
                    app.acts("click ContentChatPanel/btnAddContent", "type WindowEditContent/name " + name, "file " + Path.Combine(AppContext.BaseDirectory, "data/docs/plan.pdf"),
                        "click WindowEditContent/btnSaveFile", "click WindowEditContent/btn_ok");
                // Both new materials appear without reopening the panel. The test waits for the
                // second one and checks the first in the same shown tree.
                Assert.Contains("ContentName \"Лекция 3\"", app.see("ContentName \"Лекция 4\""));
                // Nothing may have reached app.logs anywhere in the scenario.
                Assert.Empty(app.logs);
            }
        }

        [Fact]
        public void ATeacherCopiesMaterialsFromAnotherDiscipline()
        {
            using (var app = new AppRun())
            {
                // A second discipline is created through addchat, and its id is read from the
                // first entry of m_chats in the answer.
                int db = (int)app.request(T, "addchat", "params", "{\"name\":\"Базы данных\",\"category\":\"disc\",\"group\":\"1-ИС\"}")["m_chats"].AsObject().First().Value["id"];
                material(app, db, "SQL: запросы", "labs", "sql.pdf");
                // This material has no file and is left unselected, so only SQL: запросы is
                // copied.
                material(app, db, "Нормальные формы", "lect");
                openMaterials(app, T);
                app.act("click ContentChatPanel/btnCopyContent");
                // The row is looked up inside WindowFindChat, where the source discipline is
                // picked.
                app.act("click " + app.row("chatName \"Базы данных\"", "WindowFindChat") + "/btnClick");
                // Index 2 of the selectable list is Нормальные формы, so index 1, toggled next, is
                // SQL: запросы.
                app.see("ContentChatSelect[2]/ContentName \"Нормальные формы\"");
                app.acts("toggle ContentChatSelect[1]/btnSelect on", "click WindowFindChat/btnSelectChat");
                var shown = app.see("groupList/content/ContentChat/ContentName \"SQL: запросы\"");
                Assert.Contains("groupList/title \"Лабораторные\"", shown);
                Assert.DoesNotContain("Нормальные формы", shown);
                // The copy is a new task 3 in chat 1. Its taskres row 2 points at sql.pdf with val
                // 1, the same content row the source material uses.
                Assert.Equal("1 SQL: запросы / 3 content sql.pdf 1", fields(app, "tasks", 3, "chat", "name") + " / " + fields(app, "taskres", 2, "task", "status", "file", "val"));
                app.act("click ContentChat/btnLoadFile");
                app.see("WindowViewPdf/header \"content_1_");
            }
        }

        [Fact]
        public void ATeacherOpensAnUploadedFileSeesWhereItIsUsedAndDeletesIt()
        {
            using (var app = new AppRun())
            {
                material(app, 1, "Лекция 1", "lect", "lecture.pdf");
                // Uploaded files are reached from the main panel, so no discipline is opened
                // first.
                app.login(T, "teacher1");
                // A search before the list's answer comes shows nothing until it comes.
                lock (app.db) app.acts("click MainPanel/btnContent", "click WindowFindContent/search");
                var shown = app.see("WindowFindContent/contScroll/Content/name \"lecture.pdf\"");
                Assert.Empty(app.logs);
                // view starts at 0, and opening the file below raises it to 1 in the database.
                Assert.Contains("Content/view \"0\"", shown);
                // This list offers no onSelect, unlike the list inside the edit window where an
                // upload is picked.
                Assert.DoesNotContain("Content/onSelect", shown);
                app.act("click Content/btnLoadFile");
                app.see("WindowViewPdf/header \"content_1_1.pdf\"");
                Assert.Equal("1", fields(app, "content", 1, "view"));
                app.acts("click WindowViewPdf/btn_close", "click Content/btnInfo");
                // btnInfo lists where the file is used: each entry gives the chat, the material
                // and the file name.
                shown = app.see("WindowFindTaskContent/contScroll/ContentTask/chat_name \"Программирование\"");
                Assert.Contains("ContentTask/task_name \"Лекция 1\"\nMain/WinCanvas/WindowFindTaskContent/contScroll/ContentTask/cont_name \"lecture.pdf\"", shown);
                app.acts("click WindowFindTaskContent/btn_close", "click Content/btnDelete");
                Assert.True(app.until(() => !app.show().Contains("Content/name")));
                // Deleting from this list marks the content row -1.
                Assert.Equal("-1", fields(app, "content", 1, "status"));
            }
        }

        [Fact]
        public void TheBookshelfFindsAnEBookReadsItAndPutsItOnTheShelf()
        {
            using (var app = new AppRun())
            {
                app.login(T, "teacher1");
                // Adding to the teacher's bookshelf opens the library search.
                app.acts("click MainPanel/btnLibrary", "click WindowLibraryBook/curContentPanel/btnAddContent");
                // A second search before the first one's answer comes shows only its own books.
                lock (app.db) app.acts("type WindowLibrary/searchField алгоритмы", "click WindowLibrary/search", "type WindowLibrary/searchField базы", "click WindowLibrary/search");
                app.see("BookLan/titleText \"Базы данных\"");
                // idle lets any late answer to the first search arrive before the full tree is
                // checked.
                app.idle();
                var shown = app.show();
                Assert.Contains("BookLan/descText \"Орлов Д. С. Базы данных: учебник. — М.: Юрайт, 2020. — 198 с.\"", shown);
                Assert.DoesNotContain("Алгоритмы", shown);
                // Clicking the book opens its reader URL for book 103. Selecting it instead opens
                // an edit window filled from the book's description.
                app.act("click BookLan/btnClick");
                app.see("WindowViewUrl/urlText \"https://library.college.test/reader/book/103\"");
                app.acts("click WindowViewUrl/btn_close", "click BookLan/btnSelect");
                app.see("WindowEditBookContent/desc [input] \"Проектирование баз данных и язык SQL\"");
                app.act("click WindowEditBookContent/btn_ok");
                app.see("WindowLibraryBook/curContentPanel/groupList/content/ContentBookChat/ContentName \"Базы данных\"");
                // A shelf item is a task with chat -1. Its taskres row holds uid 2, status book
                // and val 103.
                Assert.Equal("-1 / 2 book 103", fields(app, "tasks", 1, "chat") + " / " + fields(app, "taskres", 1, "uid", "status", "val"));
                app.act("click ContentBookChat/btnLoadFile");
                app.see("WindowViewUrl/urlText \"https://library.college.test/reader/book/103\"");
                // Taken off the shelf, then another book put on it shows at once.
                app.acts("click WindowViewUrl/btn_close", "click ContentBookChat/btnSett");
                app.see("WindowEditBookContent/name [input] \"Базы данных\"");
                app.acts("click WindowEditBookContent/btnDelTask", "click WindowInfo/btn_ok");
                // Taking the book off the shelf removes its item from the panel before the next
                // one is added.
                Assert.True(app.until(() => !app.show().Contains("ContentBookChat")));
                app.acts("click WindowLibraryBook/curContentPanel/btnAddContent", "type WindowLibrary/searchField алгоритмы", "click WindowLibrary/search");
                app.acts("click " + app.row("titleText \"Алгоритмы и структуры данных\"") + "/btnSelect", "click WindowEditBookContent/btn_ok");
                app.see("ContentBookChat/ContentName \"Алгоритмы и структуры данных\"");
                Assert.Empty(app.logs);
            }
        }

        [Fact]
        public void AStudentOpensTheProgrammeDocuments()
        {
            using (var app = new AppRun())
            {
                app.login(S, "student1");
                app.act("click hud/btnPlan");
                // The list is waited on by its sixth entry, and the first entry is checked in the
                // same tree.
                Assert.Contains("WindowDranovioPdf/plans[1]/name \"Учебный план\"", app.see("WindowDranovioPdf/plans[6]/name \"Методические материалы\""));
                app.act("click plans[3]/btnLoad");
                app.see("WindowViewPdf/header \"programs.pdf\"");
                // The viewer's FileURL is fetched from the server directly, to check it serves PDF
                // bytes, which begin with %PDF.
                using (var http = new HttpClient())
                    Assert.StartsWith("%PDF", http.GetStringAsync(Settings.serverurl + UnityEngine.Object.FindObjectOfType<Paroxe.PdfRenderer.PDFViewer>().FileURL).Result);
            }
        }
    }
}
