// Part of the backend stand-in (see Backend.cs).
// Materials, library and documents: a material is a task of type "content" (Tasks.cs keeps the
// tasks and sends them in the info reply and the poll) whose result holds what it gives: an uploaded file,
// a file uploaded before (a content), a link or an e-library book. Here: the uploaded files (uploadcontent;
// a material's file through uploadtaskcontent of type "content", which comes before the tasks' own handler),
// linking them to materials, deleting, copying materials between chats, a teacher's uploaded files and where
// they are used, and the e-library's stand-in (bookget). The programme documents are files under data/docs.
//
// Tables: "content" {id, uid (who uploaded it), time, name (the file's name), type ("content"), status ("1",
// "-1" deleted), view (times opened), path (its file: a db.saveFile address, never sent)}; "books" (the
// e-library's catalogue, from the seed) {id, title, author, year, pages, description, biblioRecord, cover,
// reader (the address of its reader)}. A material's result in a chat is the task's own (uid -1, seen by every
// member); on the bookshelf (chat -1, each author's own) it is its author's, whose book cover the shelf shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Materials
    {
        public static void register()
        {
            Backend.on("uploadcontent", c => c["type"] == "market" ? Market.picture(c) : picture(c));
            Backend.on("uploadtaskcontent", "content", uploadMaterial);
            Backend.on("getmedia", "", contentFile);
            Backend.on("linktaskcontent", linkContent);
            Backend.on("linktaskurl", linkUrl);
            Backend.on("deltaskcontent", delTaskContent);
            Backend.on("delcontent", delContent);
            Backend.on("copytask", copyTask);
            Backend.on("getcontents", getContents);
            Backend.on("getconttask", getContTask);
            Backend.on("bookget", bookGet);
        }

        static int num(JsonNode n) { return n == null ? 0 : int.TryParse(n.ToString(), out var v) ? v : 0; }
        static string str(JsonNode n) { return n?.ToString() ?? ""; }

        static bool isAdmin(Call c) { return (string)c.me["role"] == "admin"; }

        /// <summary>Whether the caller sees a task: a member of its chat, or on the bookshelf its author.</summary>
        static bool sees(Call c, JsonObject task)
        {
            int chat = num(task["chat"]);
            return chat == Tasks.LIBRARY ? num(task["uid"]) == c.myId : Chats.member(c.db, chat, c.myId) != null;
        }

        /// <summary>Whether the caller manages a chat's materials: its chat admin; on the bookshelf anyone (their own shelf).</summary>
        static bool runs(Call c, int chat)
        {
            return chat == Tasks.LIBRARY || num(Chats.member(c.db, chat, c.myId)?["status"]) == Chats.ADMIN;
        }

        /// <summary>A material of a chat the caller manages (on the bookshelf, one of the caller's own).</summary>
        static JsonObject material(Call c, int id)
        {
            var task = c.db.row("tasks", id);
            if (task == null || str(task["type"]) != "content" || !sees(c, task) || str(task["status"]) == "-1") throw new Refusal("Материал не найден");
            if (!runs(c, num(task["chat"]))) throw new Refusal("Нет прав на изменение материалов");
            return task;
        }

        static int owner(Call c, int chat) { return chat == Tasks.LIBRARY ? c.myId : Tasks.TASK_OWN; }

        /// <summary>The result that gives the material: the one named (resid), else a new one.</summary>
        static JsonObject resultFor(Call c, JsonObject task)
        {
            var res = c.has("resid") ? c.db.row("taskres", c.num("resid")) : null;
            if (res != null && num(res["task"]) == num(task["id"])) return res;
            return c.db.insert("taskres", new JsonObject { ["task"] = num(task["id"]), ["uid"] = owner(c, num(task["chat"])) });
        }

        /// <summary>A row as sent: without its file's path.</summary>
        static JsonObject view(JsonObject r)
        {
            var v = r.DeepClone().AsObject();
            v.Remove("path");
            return v;
        }

        static JsonObject results(IEnumerable<JsonObject> res) { return new JsonObject { ["m_taskres"] = Db.keyed(res, view) }; }

        /// <summary>A result now giving a content: its name, its id and its file's address key.</summary>
        static JsonObject give(Db db, JsonObject res, JsonObject content)
        {
            res["time"] = Db.now();
            res["status"] = "content";
            res["file"] = str(content["name"]);
            res["val"] = str(content["id"]);
            res["code"] = Guid.NewGuid().ToString("N").Substring(0, 8);
            res["path"] = str(content["path"]);
            res["mess"] = "";
            return db.touch(res);
        }

        // A file of another area that has no handler of its own (an event's picture: type and val, as getmedia
        // then finds it); the market's pictures go to the market.
        static JsonObject picture(Call c)
        {
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            if (c["type"] == "" || c["val"] == "") throw new Refusal("Не указано, к чему относится файл");
            var media = c.db.insert("media", new JsonObject { ["uid"] = c.myId, ["name"] = c["name"], ["type"] = c["type"], ["val"] = c["val"], ["file"] = c.db.saveFile(c["name"], c.body) });
            return new JsonObject { ["m_contentid"] = media["id"].DeepClone() };
        }

        // A material's file (WindowEditContent: uploadtaskcontent of type "content", id = the material): kept as
        // the uploader's content, which the material's result then gives.
        static JsonObject uploadMaterial(Call c)
        {
            var task = material(c, c.num("id"));
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            var content = c.db.insert("content", new JsonObject
            {
                ["uid"] = c.myId, ["time"] = Db.now(), ["name"] = c["name"], ["type"] = "content", ["status"] = "1", ["view"] = 0,
                ["path"] = c.db.saveFile(c["name"], c.body)
            });
            var res = c.db.rows("taskres").FirstOrDefault(r => num(r["task"]) == num(task["id"])) ?? resultFor(c, task);
            var reply = results(new[] { give(c.db, res, content) });
            reply["m_contentid"] = content["id"].DeepClone();
            return reply;
        }

        static JsonObject liveContent(Call c, int id)
        {
            var content = c.db.row("content", id);
            if (content == null || str(content["status"]) == "-1") throw new Refusal("Материал не найден");
            return content;
        }

        // A content's file (ShowContent opens it by id: getmedia of table "content" with no type); each opening counts.
        static JsonObject contentFile(Call c)
        {
            var content = liveContent(c, c.num("id"));
            _ = c.me;
            if (!c.db.files.TryGetValue(Uri.UnescapeDataString(str(content["path"]).Substring(6)), out var bytes)) throw new Missing();
            content["view"] = num(content["view"]) + 1;
            c.db.touch(content);
            c.file = bytes;
            return null;
        }

        static JsonObject linkContent(Call c)
        {
            var task = material(c, c.num("taskid"));
            var content = liveContent(c, c.num("contid"));
            return results(new[] { give(c.db, resultFor(c, task), content) });
        }

        // A link (status "book": val the book's id in the e-library, url its record, mess its cover).
        static JsonObject linkUrl(Call c)
        {
            var task = material(c, c.num("taskid"));
            if (c["status"] == "" || c["val"] == "") throw new Refusal("Не указана ссылка");
            var res = resultFor(c, task);
            res["time"] = Db.now();
            res["status"] = c["status"];
            res["val"] = c["val"];
            res["file"] = c["url"];
            res["mess"] = c["mess"];
            res["code"] = "";
            res.Remove("path");
            return results(new[] { c.db.touch(res) });
        }

        // A material leaves its chat (delcont 0), or goes with the files it gives (delcont 1).
        static JsonObject delTaskContent(Call c)
        {
            var task = material(c, c.num("task"));
            task["status"] = "-1";
            task["updtime"] = Db.now();
            if (c["delcont"] == "1")
                foreach (var r in c.db.rows("taskres").Where(r => num(r["task"]) == num(task["id"]) && str(r["status"]) == "content").ToList())
                {
                    var content = c.db.row("content", num(r["val"]));
                    if (content != null && (num(content["uid"]) == c.myId || isAdmin(c))) drop(c.db, content);
                }
            return new JsonObject { ["m_tasks"] = Db.keyed(new[] { c.db.touch(task) }) };
        }

        static void drop(Db db, JsonObject content)
        {
            content["status"] = "-1";
            db.files.Remove(Uri.UnescapeDataString(str(content["path"]).Substring(6)));
            db.touch(content);
        }

        // An uploaded file deleted by its uploader (or an admin).
        static JsonObject delContent(Call c)
        {
            var content = liveContent(c, c.num("id"));
            if (num(content["uid"]) != c.myId && !isAdmin(c)) throw new Refusal("Нет прав на удаление материала");
            drop(c.db, content);
            return new JsonObject { ["m_content"] = Db.keyed(new[] { content }, view) };
        }

        // The chosen materials of another chat (one the caller sees) become materials of this one, with what they give.
        static JsonObject copyTask(Call c)
        {
            int from = c.num("fromchat"), to = c.num("tochat");
            if (to != Tasks.LIBRARY && c.db.row("chats", to) == null || !runs(c, to)) throw new Refusal("Нет прав на изменение материалов");
            var ids = c["tasks"].Split(',').Select(s => int.TryParse(s, out var n) ? n : 0).ToHashSet();
            var tasks = new List<JsonObject>();
            var res = new List<JsonObject>();
            foreach (var t in c.db.rows("tasks").Where(t => ids.Contains(num(t["id"])) && num(t["chat"]) == from && str(t["type"]) == "content" && str(t["status"]) != "-1" && sees(c, t)).ToList())
            {
                var copy = t.DeepClone().AsObject();
                copy["chat"] = to;
                copy["uid"] = c.myId;
                copy["time"] = Db.now();
                copy["updtime"] = Db.now();
                tasks.Add(c.db.insert("tasks", copy));
                foreach (var r in c.db.rows("taskres").Where(r => num(r["task"]) == num(t["id"])).ToList())
                {
                    var rc = r.DeepClone().AsObject();
                    rc["task"] = copy["id"].DeepClone();
                    rc["uid"] = owner(c, to);
                    res.Add(c.db.insert("taskres", rc));
                }
            }
            if (tasks.Count == 0) throw new Refusal("Материалы не найдены");
            var reply = results(res);
            reply["m_tasks"] = Db.keyed(tasks);
            return reply;
        }

        // The caller's uploaded files (an admin's: everyone's).
        static JsonObject getContents(Call c)
        {
            bool all = isAdmin(c);
            var rows = c.db.rows("content").Where(r => str(r["type"]) == "content" && str(r["status"]) != "-1" && (all || num(r["uid"]) == c.myId));
            return new JsonObject { ["m_content"] = Db.keyed(rows, view) };
        }

        // Where a file is used: the results giving it, in the materials the caller sees.
        static JsonObject getContTask(Call c)
        {
            var content = liveContent(c, c.num("id"));
            var used = c.db.rows("taskres").Where(r => str(r["status"]) == "content" && num(r["val"]) == num(content["id"])).Where(r =>
            {
                var task = c.db.row("tasks", num(r["task"]));
                return task != null && str(task["status"]) != "-1" && sees(c, task);
            });
            return new JsonObject { ["m_conttasks"] = Db.keyed(used, view) };
        }

        // The e-library's stand-in: a search (query: every word in the title, author or description) gives the
        // books found, best first; a book (bookid) gives the address of its reader.
        static JsonObject bookGet(Call c)
        {
            _ = c.me;
            if (c.has("bookid"))
            {
                var book = c.db.row("books", c.num("bookid")) ?? throw new Refusal("Книга не найдена");
                return new JsonObject { ["bookread"] = new JsonObject { ["data"] = new JsonObject { ["reader_url"] = str(book["reader"]) } } };
            }
            var words = c["query"].ToLower().Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);
            var found = new JsonObject();
            foreach (var b in c.db.rows("books").Select(b => new { b, text = (str(b["title"]) + " " + str(b["author"]) + " " + str(b["description"])).ToLower() })
                .Where(x => words.All(w => x.text.Contains(w))).OrderByDescending(x => words.Count(w => str(x.b["title"]).ToLower().Contains(w))))
            {
                var v = b.b.DeepClone().AsObject();
                v.Remove("reader");
                v["score"] = words.Count(w => str(b.b["title"]).ToLower().Contains(w));
                found[str(b.b["id"])] = v;
            }
            return new JsonObject { ["book"] = new JsonObject { ["data"] = new JsonObject { ["book"] = new JsonObject { ["toc"] = found } } } };
        }
    }
}
