// Part of the backend stand-in (see Backend.cs).
// Tasks: the tasks of a user's chats and their results in the info reply and the poll, creating
// and editing tasks (materials too: tasks of type "content"), a task with its results (gettask),
// a member's result (addtaskres: an answer, a press, a scan), the files of results (uploadtaskcontent, served
// by gettaskfile and by getmedia of type "task"), grading (edittaskres) and resetting a test task (victdelanswer).
//
// Tables: "tasks" {id, chat, uid (author), time, updtime, name, desc, category (how it is done: "file", "qr",
// "qst", "entr", "tst"; a material's folder), type ("content" for a material), num, img, status ("1" active,
// "0" off, "-1" deleted), data (JSON text: view, use, tst = the quiz of a test), result (a question's answer:
// an answer that matches it is done; with none, any answer is), link}; the bookshelf's
// tasks (chat -1) are each their author's own. "taskres" {id, task, uid, time, status (what it holds: "file",
// "content", "book", "qr", "qst", "entr", "tst"), file (its file's name), val, code (the key of its file's
// address), result, ball, comment, commtime, mess, path (its file: a db.saveFile address, never sent)}.
// A result of uid -1 is the task's own: a QR task's target picture, the open mark of an attendance task.
// getmedia of type "task" (val "resid:code") serves the path of any result: a material's result that links a
// content needs only that content's path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Tasks
    {
        public const int LIBRARY = -1, TASK_OWN = -1;

        public static void register()
        {
            Backend.on("addtask", addTask);
            Backend.on("edittask", editTask);
            Backend.on("gettask", getTask);
            Backend.on("addtaskres", addTaskRes);
            Backend.on("uploadtaskcontent", uploadTaskContent);
            Backend.on("gettaskfile", getTaskFile);
            Backend.on("getmedia", "task", getMedia);
            Backend.on("edittaskres", editTaskRes);
            Backend.on("victdelanswer", victDelAnswer);
            Info.add(info);
        }

        static int num(JsonNode n) { return n == null ? 0 : int.TryParse(n.ToString(), out var v) ? v : 0; }
        static string str(JsonNode n) { return n?.ToString() ?? ""; }

        static JsonObject pars(Call c)
        {
            try { return JsonNode.Parse(c["params"]) as JsonObject ?? throw new Refusal("Нет данных задания"); }
            catch (System.Text.Json.JsonException) { throw new Refusal("Нет данных задания"); }
        }

        static JsonObject taskOf(Call c, int id)
        {
            var t = c.db.row("tasks", id);
            if (t == null || !sees(c, t)) throw new Refusal("Задание не найдено");
            return t;
        }

        /// <summary>Whether the caller runs the chat (its chat admin) or, on the bookshelf, the task (its author).</summary>
        static bool runs(Call c, int chat, JsonObject task = null)
        {
            if (chat == LIBRARY) return task == null || num(task["uid"]) == c.myId;
            return num(Chats.member(c.db, chat, c.myId)?["status"]) == Chats.ADMIN;
        }

        /// <summary>Whether the caller sees the task: a member of its chat, or one whom its open chat shows to (an open
        /// vacancy's applicants send their résumé to its task without joining).</summary>
        static bool sees(Call c, JsonObject task)
        {
            int chat = num(task["chat"]);
            return chat == LIBRARY ? num(task["uid"]) == c.myId : Chats.member(c.db, chat, c.myId) != null || c.db.row("chats", chat) is JsonObject ch && Chats.open(ch, c.me);
        }

        static JsonObject resultOf(Db db, JsonObject task, int uid)
        {
            return db.rows("taskres").FirstOrDefault(r => num(r["task"]) == num(task["id"]) && num(r["uid"]) == uid);
        }

        /// <summary>The results of a task the caller may see: all of them for the one who runs it, else one's own and the task's own.</summary>
        static IEnumerable<JsonObject> results(Call c, JsonObject task)
        {
            bool all = runs(c, num(task["chat"]), task);
            return c.db.rows("taskres").Where(r => num(r["task"]) == num(task["id"]) && (all || num(r["uid"]) == c.myId || num(r["uid"]) == TASK_OWN));
        }

        static JsonObject newResult(Call c, JsonObject task, int uid)
        {
            return c.db.insert("taskres", new JsonObject { ["task"] = num(task["id"]), ["uid"] = uid, ["time"] = Db.now(), ["ball"] = "", ["comment"] = "", ["commtime"] = 0 });
        }

        static JsonObject resView(JsonObject r)
        {
            var v = r.DeepClone().AsObject();
            v.Remove("path");
            return v;
        }

        static JsonObject reply(Call c, IEnumerable<JsonObject> tasks, IEnumerable<JsonObject> res)
        {
            return new JsonObject { ["m_tasks"] = Db.keyed(tasks), ["m_taskres"] = Db.keyed(res, resView) };
        }

        // At login the tasks of the caller's chats (a deleted one only to those who run it) with the results
        // they may see; in the poll what changed since, and all of a chat joined since.
        static void info(Call c, JsonObject reply, long since)
        {
            var joined = c.db.rows("chatusers").Where(u => num(u["user"]) == c.myId && Db.verOf(u) > since).Select(u => num(u["chat"])).ToHashSet();
            bool full = c.action != "getnewchat";
            var tasks = c.db.rows("tasks").Where(t => sees(c, t) && (!full || str(t["status"]) != "-1" || runs(c, num(t["chat"]), t))).ToList();
            bool whole(JsonObject t) { return full || joined.Contains(num(t["chat"])); }
            reply["m_tasks"] = Db.keyed(tasks.Where(t => whole(t) || Db.verOf(t) > since));
            reply["m_taskres"] = Db.keyed(tasks.SelectMany(t => results(c, t).Where(r => whole(t) || Db.verOf(r) > since)), resView);
        }

        static readonly string[] fields = { "name", "desc", "link", "category", "type", "status", "data", "result" };

        static JsonObject set(JsonObject task, JsonObject p)
        {
            foreach (var k in fields) if (p[k] != null) task[k] = str(p[k]);
            if (p["num"] != null) task["num"] = num(p["num"]);
            if (p["img"] != null) task["img"] = num(p["img"]);
            return task;
        }

        /// <summary>An active attendance task is open for the members' presses: it gets its own result, the open mark.</summary>
        static IEnumerable<JsonObject> open(Call c, JsonObject task)
        {
            if (str(task["category"]) != "entr" || str(task["status"]) != "1" || resultOf(c.db, task, TASK_OWN) != null) return new JsonObject[0];
            var mark = newResult(c, task, TASK_OWN);
            mark["status"] = "entr";
            mark["val"] = "1";
            return new[] { mark };
        }

        static JsonObject addTask(Call c)
        {
            var p = pars(c);
            int chat = num(p["chat"]);
            if (chat != LIBRARY && (c.db.row("chats", chat) == null || num(c.db.row("chats", chat)["status"]) == Chats.DELETED)) throw new Refusal("Беседа не найдена");
            if (!runs(c, chat)) throw new Refusal("Нет прав на добавление задания");
            long now = Db.now();
            var task = set(new JsonObject
            {
                ["chat"] = chat, ["uid"] = c.myId, ["time"] = now, ["updtime"] = now, ["name"] = "", ["desc"] = "", ["link"] = "",
                ["category"] = "", ["type"] = "", ["num"] = 0, ["img"] = 0, ["status"] = "1", ["data"] = "", ["result"] = ""
            }, p);
            c.db.insert("tasks", task);
            var added = reply(c, new[] { task }, open(c, task));
            // The new task's id: WindowEditContent saves a new material's file, link or book to it (Materials.cs).
            added["new_task"] = task["id"].DeepClone();
            return added;
        }

        static JsonObject editTask(Call c)
        {
            var p = pars(c);
            var task = taskOf(c, num(p["id"]));
            if (!runs(c, num(task["chat"]), task)) throw new Refusal("Нет прав на изменение задания");
            p.Remove("chat");
            set(task, p)["updtime"] = Db.now();
            c.db.touch(task);
            return reply(c, new[] { task }, open(c, task));
        }

        static JsonObject getTask(Call c)
        {
            var task = taskOf(c, c.num("task"));
            return reply(c, new[] { task }, results(c, task));
        }

        /// <summary>A member's result of an active task: the answer of a question (until it is done), or the press of
        /// an attendance task or the scan of a QR task, which count once the task has its own result.</summary>
        static JsonObject addTaskRes(Call c)
        {
            var task = taskOf(c, c.num("tid"));
            if (str(task["status"]) != "1") throw new Refusal("Задание не активно");
            if (c["val"].Trim() == "") throw new Refusal("Пустой ответ");
            var status = c["status"];
            if ((status == "qr" || status == "entr") && resultOf(c.db, task, TASK_OWN) == null) throw new Refusal("Задание ещё не открыто");
            var res = resultOf(c.db, task, c.myId);
            if (res != null && str(res["ball"]) != "") throw new Refusal("Задание уже выполнено");
            res = res ?? newResult(c, task, c.myId);
            res["time"] = Db.now();
            res["status"] = status;
            res["val"] = c["val"];
            // A question's answer is done when it is the task's answer (any answer, if the task has none).
            if (status == "qst" && (str(task["result"]).Trim() == "" || string.Equals(str(task["result"]).Trim(), c["val"].Trim(), StringComparison.OrdinalIgnoreCase)))
                res["ball"] = "1";
            return new JsonObject { ["m_taskres"] = Db.keyed(new[] { c.db.touch(res) }, resView) };
        }

        /// <summary>A file for a result: a member's own for an active task; the one who runs the task's chat also
        /// stores one for a member (newuid) or the task's own (first = -1, a QR task's target picture).</summary>
        static JsonObject uploadTaskContent(Call c)
        {
            var task = taskOf(c, c.num("id"));
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            int uid = c.myId;
            if (c.num("first") == TASK_OWN || c["newuid"] != "")
            {
                if (!runs(c, num(task["chat"]), task)) throw new Refusal("Нет прав на изменение задания");
                uid = c.num("first") == TASK_OWN ? TASK_OWN : c.num("newuid");
                if (uid != TASK_OWN && c.db.row("users", uid) == null) throw new Refusal("Пользователь не найден");
            }
            else if (str(task["status"]) != "1") throw new Refusal("Задание не активно");
            var res = resultOf(c.db, task, uid) ?? newResult(c, task, uid);
            res["time"] = Db.now();
            res["status"] = uid == TASK_OWN ? str(task["category"]) : "file";
            res["file"] = c["name"];
            res["val"] = res["id"].ToString();
            res["code"] = Guid.NewGuid().ToString("N").Substring(0, 8);
            res["path"] = c.db.saveFile(c["name"], c.body);
            return new JsonObject { ["m_taskres"] = Db.keyed(new[] { c.db.touch(res) }, resView) };
        }

        static byte[] bytesOf(Call c, JsonObject res)
        {
            var path = str(res?["path"]);
            if (path == "" || !c.db.files.TryGetValue(Uri.UnescapeDataString(path.Substring(6)), out var bytes)) throw new Missing();
            return bytes;
        }

        /// <summary>A result's file, for its member or the one who runs the task's chat.</summary>
        static JsonObject getTaskFile(Call c)
        {
            var res = c.db.row("taskres", c.num("id"));
            var task = res == null ? null : c.db.row("tasks", num(res["task"]));
            if (task == null || num(res["uid"]) != c.myId && !runs(c, num(task["chat"]), task)) throw new Refusal("Файл не найден");
            c.file = bytesOf(c, res);
            return null;
        }

        /// <summary>A result's file by its address key ("resid:code"), as pictures and downloads load it.</summary>
        static JsonObject getMedia(Call c)
        {
            var key = c["val"].Split(':');
            var res = c.db.row("taskres", key[0]);
            if (res == null || key.Length != 2 || str(res["code"]) != key[1]) throw new Missing();
            c.file = bytesOf(c, res);
            return null;
        }

        static JsonObject editTaskRes(Call c)
        {
            var res = c.db.row("taskres", c.num("tresid")) ?? throw new Refusal("Результат не найден");
            var task = taskOf(c, num(res["task"]));
            if (!runs(c, num(task["chat"]), task)) throw new Refusal("Нет прав на изменение задания");
            var p = pars(c);
            if (p["ball"] != null) res["ball"] = str(p["ball"]);
            if (p["comment"] != null) res["comment"] = str(p["comment"]);
            res["commtime"] = Db.now();
            return new JsonObject { ["m_taskres"] = Db.keyed(new[] { c.db.touch(res) }, resView) };
        }

        /// <summary>A test taken again: the member's answers to the task's quiz go, and so does the result they gave.</summary>
        static JsonObject victDelAnswer(Call c)
        {
            var task = taskOf(c, c.num("tid"));
            if (!runs(c, num(task["chat"]), task)) throw new Refusal("Нет прав на изменение задания");
            foreach (var a in c.db.rows("vict_answer").Where(a => num(a["uid"]) == c.num("user") && num(a["vict"]) == c.num("victid") && num(a["task"]) == num(task["id"])).ToList())
                c.db.delete("vict_answer", a["id"]);
            var res = resultOf(c.db, task, c.num("user")) ?? throw new Refusal("Результат не найден");
            res["result"] = "";
            return new JsonObject { ["m_taskres"] = Db.keyed(new[] { c.db.touch(res) }, resView) };
        }
    }
}
