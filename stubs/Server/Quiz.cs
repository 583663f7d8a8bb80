// Part of the backend stand-in (see Backend.cs).
// Quizzes (also the quiz of a test task): the quizzes a user may see and their sessions on the
// calendar, taking a quiz one question at a time (with the session's code, or from a task), the result,
// the leaderboard, and editing quizzes, sessions, the pictures of quizzes and questions (uploadcontent, kept in
// "media" for getmedia) and uploading questions from xlsx.
// Tables: "victorina" {id, uid1, uid2, uid3, header, text, group ("#"-joined), params (JSON text:
// key -> {key, ktxt, val, mess}), time (the quiz's total time limit)}; "vict_question" {id, vict, num,
// type, question, img, etime, cntansw, answers [..], right}; "vict_calendar" {id, uid, vict, code, icode,
// stime, etime}; "vict_answer" {id, uid, vict, num, time, answer, score, calendar | task}, where num 0
// marks when the session's first question was given. A test task (its data {"tst": quiz id}, table "tasks")
// gets its result in "taskres" {task, uid, time, status "tst", val quiz id, result} with the last answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Server
{
    public static class Quiz
    {
        public static void register()
        {
            Backend.on("victget", victGet);
            Backend.on("victquestion", c => next(c, session(c, c["code"])));
            Backend.on("victsend", victSend);
            Backend.on("victresult", victResult);
            Backend.on("victtop", victTop);
            Backend.on("victedit", victEdit);
            Backend.on("victeditcalendar", victEditCalendar);
            Backend.on("victupload", victUpload);
            Backend.on("uploadcontent", "victorina", c => picture(c, quiz(c, c.num("val"))));
            Backend.on("uploadcontent", "questions", c => picture(c, quiz(c, num((c.db.row("vict_question", c.num("val")) ?? throw new Refusal("Вопрос не найден"))["vict"]))));
        }

        static string str(JsonNode n) { return n?.ToString() ?? ""; }
        static int num(JsonNode n) { int.TryParse(str(n), out var v); return v; }

        static bool canEdit(Call c, JsonObject v)
        {
            return (string)c.me["role"] == "admin" || new[] { "uid1", "uid2", "uid3" }.Any(k => num(v[k]) == c.myId);
        }

        static bool visible(Call c, JsonObject v)
        {
            return canEdit(c, v) || str(v["group"]) == "" || str(v["group"]).Split('#').Contains(str(c.me["group"]));
        }

        static JsonObject quiz(Call c, int id)
        {
            var v = c.db.row("victorina", id);
            if (v == null || !visible(c, v)) throw new Refusal("Викторина не найдена");
            return v;
        }

        /// <summary>A session: only its editors see its code, the others whether it needs one (icode).</summary>
        static JsonObject calendarView(Call c, JsonObject cal)
        {
            var res = cal.DeepClone().AsObject();
            if (!canEdit(c, c.db.row("victorina", num(cal["vict"])))) res.Remove("code");
            return res;
        }

        static JsonObject questionView(JsonObject q)
        {
            var res = q.DeepClone().AsObject();
            res.Remove("right");
            return res;
        }

        static JsonObject victGet(Call c)
        {
            var quizzes = c.db.rows("victorina").Where(v => visible(c, v)).ToList();
            return new JsonObject
            {
                ["m_victorina"] = Db.keyed(quizzes),
                ["m_vict_calendar"] = Db.keyed(c.db.rows("vict_calendar").Where(cal => quizzes.Any(v => num(v["id"]) == num(cal["vict"]))), cal => calendarView(c, cal))
            };
        }

        class Session
        {
            public JsonObject quiz;
            public string key;      // "calendar" or "task"
            public int id;
            public string warning;
        }

        /// <summary>The quiz session of the request: a calendar session that is on now and whose code
        /// (if it has one) was given, or a test task; a warning tells why the quiz can't be taken.</summary>
        static Session session(Call c, string code)
        {
            if (c.has("taskid"))
            {
                var task = c.db.row("tasks", c.num("taskid")) ?? throw new Refusal("Задание не найдено");
                var data = str(task["data"]).StartsWith("{") ? JsonNode.Parse(str(task["data"])) : null;
                return new Session { quiz = quiz(c, num(data?["tst"])), key = "task", id = c.num("taskid") };
            }
            var cal = c.db.row("vict_calendar", c.has("clndr") ? c.num("clndr") : c.num("calendar"));
            if (cal == null) throw new Refusal("Викторина не найдена");
            var s = new Session { quiz = quiz(c, num(cal["vict"])), key = "calendar", id = num(cal["id"]) };
            long now = Db.now();
            if (now < num(cal["stime"]) || now > num(cal["etime"])) s.warning = "Викторина сейчас не проводится";
            else if (num(cal["icode"]) > 0 && code != str(cal["code"])) s.warning = "Неверный код";
            return s;
        }

        static List<JsonObject> answers(Call c, Session s, int uid)
        {
            return c.db.rows("vict_answer").Where(a => num(a["uid"]) == uid && num(a["vict"]) == num(s.quiz["id"]) && num(a[s.key]) == s.id)
                .OrderBy(a => num(a["num"])).ToList();
        }

        static List<JsonObject> questions(Call c, int vict)
        {
            return c.db.rows("vict_question").Where(q => num(q["vict"]) == vict).OrderBy(q => num(q["num"])).ToList();
        }

        /// <summary>The caller's answers in the session and the question after the last answered one.</summary>
        static JsonObject next(Call c, Session s)
        {
            if (s.warning != null) return new JsonObject { ["warning"] = s.warning };
            var given = answers(c, s, c.myId);
            if (given.Count == 0)
                given.Add(c.db.insert("vict_answer", new JsonObject { ["uid"] = c.myId, ["vict"] = s.quiz["id"].DeepClone(), ["num"] = 0, ["time"] = Db.now(), [s.key] = s.id }));
            var reply = new JsonObject { ["m_vict_answer"] = Db.keyed(given, a => new JsonObject { ["id"] = a["id"].DeepClone(), ["uid"] = a["uid"].DeepClone(), ["vict"] = a["vict"].DeepClone(), ["num"] = a["num"].DeepClone(), ["time"] = a["time"].DeepClone() }) };
            var q = questions(c, num(s.quiz["id"])).FirstOrDefault(x => num(x["num"]) == num(given.Last()["num"]) + 1);
            if (q != null) reply["m_vict_question"] = Db.keyed(new[] { q }, questionView);
            return reply;
        }

        /// <summary>Records the answer to the next question: late answers (past the question's etime since
        /// the previous answer, as the app counts the time down) score nothing; a repeated one is ignored.</summary>
        static JsonObject victSend(Call c)
        {
            var s = session(c, c["code"]);
            if (s.warning != null) throw new Refusal(s.warning);
            var given = answers(c, s, c.myId);
            var last = given.LastOrDefault();
            var q = questions(c, num(s.quiz["id"])).FirstOrDefault(x => num(x["num"]) == c.num("num"));
            if (last == null || q == null || c.num("num") != num(last["num"]) + 1) return next(c, s);
            long now = Db.now();
            bool late = num(q["etime"]) > 0 && now - num(last["time"]) > num(q["etime"]);
            c.db.insert("vict_answer", new JsonObject
            {
                ["uid"] = c.myId, ["vict"] = s.quiz["id"].DeepClone(), ["num"] = q["num"].DeepClone(), ["time"] = now, [s.key] = s.id,
                ["answer"] = c["answer"], ["score"] = late ? "" : score(s.quiz, q, c["answer"])
            });
            if (s.key == "task" && !questions(c, num(s.quiz["id"])).Any(x => num(x["num"]) > num(q["num"])))
            {
                // A test task is done with its last answer: its result goes to the task's results (what the teacher reviews).
                var res = c.db.rows("taskres").FirstOrDefault(r => num(r["task"]) == s.id && num(r["uid"]) == c.myId)
                    ?? c.db.insert("taskres", new JsonObject { ["task"] = s.id, ["uid"] = c.myId, ["status"] = "tst", ["ball"] = "", ["comment"] = "", ["commtime"] = 0 });
                res["time"] = now;
                res["val"] = str(s.quiz["id"]);
                res["result"] = result(s.quiz, answers(c, s, c.myId)).ToJsonString();
                c.db.touch(res);
            }
            return next(c, s);
        }

        static bool keyed(JsonObject v) { return str(v["params"]).StartsWith("{") && JsonNode.Parse(str(v["params"])).AsObject().Count > 0; }

        /// <summary>What an answer scores: for a quiz with result keys (params) the keys of the chosen
        /// choices, whose keys "right" lists one a choice ("A,B,A"); otherwise "1" when right, "0" if not.</summary>
        static string score(JsonObject v, JsonObject q, string answer)
        {
            var right = str(q["right"]);
            var picked = answer.Split(',').Select(a => a.Trim()).Where(a => a != "").ToList();
            if (keyed(v))
            {
                var keys = right.Split(',').Select(k => k.Trim()).ToList();
                return string.Join(",", picked.Select(p => int.TryParse(p, out var i) && i >= 1 && i <= keys.Count ? keys[i - 1] : "").Where(k => k != ""));
            }
            string type = str(q["type"]);
            bool ok;
            if (type == "ввод") ok = right.Split('|').Any(r => string.Equals(r.Trim(), answer.Trim(), StringComparison.OrdinalIgnoreCase));
            else if (type == "соответствие") ok = picked.Count > 0 && picked.All(p => p == "1");
            else if (type == "последовательность") ok = string.Join(",", picked) == right.Replace(" ", "");
            else ok = picked.OrderBy(p => p).SequenceEqual(right.Split(',').Select(r => r.Trim()).OrderBy(r => r));
            return ok ? "1" : "0";
        }

        /// <summary>A session's result: the score of each result key, or the count of right answers.</summary>
        static JsonObject result(JsonObject v, List<JsonObject> given)
        {
            var res = new JsonObject();
            if (!keyed(v))
            {
                res["result_cnt"] = given.Count(a => str(a["score"]) == "1");
                return res;
            }
            foreach (var k in JsonNode.Parse(str(v["params"])).AsObject()) res[k.Key] = 0;
            foreach (var key in given.SelectMany(a => str(a["score"]).Split(',')).Where(k => k != ""))
                res[key] = (res[key] == null ? 0 : (int)res[key]) + 1;
            return res;
        }

        /// <summary>The result of the caller's (or, for its editor, vuid's) last session of the quiz, or of the task's.</summary>
        static JsonObject victResult(Call c)
        {
            var v = quiz(c, c.num("victid"));
            int uid = c.num("vuid") > 0 && canEdit(c, v) ? c.num("vuid") : c.myId;
            var mine = c.db.rows("vict_answer").Where(a => num(a["uid"]) == uid && num(a["vict"]) == num(v["id"]));
            mine = c.has("tid") ? mine.Where(a => num(a["task"]) == c.num("tid")) : mine.Where(a => a["calendar"] != null);
            var last = mine.OrderBy(a => num(a["id"])).LastOrDefault();
            var given = last == null ? new List<JsonObject>() : mine.Where(a => num(a["calendar"]) == num(last["calendar"]) && num(a["task"]) == num(last["task"])).ToList();
            return new JsonObject { ["vict_result"] = result(v, given) };
        }

        /// <summary>Every session taken of the quiz's calendar: who, the score, how long from the first
        /// question to the last answer; best first, the quicker first among equals.</summary>
        static JsonObject victTop(Call c)
        {
            var v = quiz(c, c.num("victid"));
            var rows = c.db.rows("vict_answer").Where(a => num(a["vict"]) == num(v["id"]) && a["calendar"] != null)
                .GroupBy(a => Tuple.Create(num(a["uid"]), num(a["calendar"])))
                .Select(g =>
                {
                    var given = g.ToList();
                    var r = result(v, given);
                    return new JsonObject
                    {
                        ["uid"] = g.Key.Item1, ["calendar"] = g.Key.Item2, ["stime"] = num(c.db.row("vict_calendar", g.Key.Item2)?["stime"]),
                        ["res"] = r["result_cnt"] != null ? (int)r["result_cnt"] : r.Sum(k => (int)k.Value),
                        ["dtime"] = given.Max(a => num(a["time"])) - given.Min(a => num(a["time"]))
                    };
                })
                .OrderByDescending(r => (int)r["res"]).ThenBy(r => (int)r["dtime"]).ToList();
            var top = new JsonObject();
            for (int i = 0; i < rows.Count; i++) top[(i + 1).ToString()] = rows[i];
            return new JsonObject { ["m_victorina_top"] = top };
        }

        static JsonObject pars(Call c)
        {
            try { return JsonNode.Parse(c["params"]) as JsonObject ?? throw new Refusal("Нет параметров"); }
            catch (System.Text.Json.JsonException) { throw new Refusal("Нет параметров"); }
        }

        /// <summary>A question's picture (vict, num, img), or a quiz: new (admins and teachers) or changed (its editors).</summary>
        static JsonObject victEdit(Call c)
        {
            var p = pars(c);
            if (p["num"] != null)
            {
                var v = quiz(c, num(p["vict"]));
                if (!canEdit(c, v)) throw new Refusal("Нет прав на изменение викторины");
                var q = questions(c, num(v["id"])).FirstOrDefault(x => num(x["num"]) == num(p["num"])) ?? throw new Refusal("Вопрос не найден");
                q["img"] = str(p["img"]);
                c.db.touch(q);
                return new JsonObject { ["m_vict_question"] = Db.keyed(new[] { q }, questionView) };
            }
            JsonObject row;
            if (p["id"] != null)
            {
                row = quiz(c, num(p["id"]));
                if (!canEdit(c, row)) throw new Refusal("Нет прав на изменение викторины");
            }
            else
            {
                if (!new[] { "admin", "prep" }.Contains((string)c.me["role"])) throw new Refusal("Нет прав на создание викторины");
                row = c.db.insert("victorina", new JsonObject { ["uid1"] = c.myId, ["uid2"] = 0, ["uid3"] = 0, ["header"] = "", ["text"] = "", ["group"] = "", ["params"] = "{}", ["time"] = 0 });
            }
            foreach (var k in new[] { "header", "text", "group", "params" })
                if (p[k] != null) row[k] = str(p[k]);
            foreach (var k in new[] { "uid1", "uid2", "uid3" })
                if (p[k] != null && (num(p[k]) > 0 || k != "uid1")) row[k] = num(p[k]);
            c.db.touch(row);
            return new JsonObject { ["m_victorina"] = Db.keyed(new[] { row }) };
        }

        /// <summary>A picture of a quiz or of a question (uploadcontent of type victorina or questions, val its id), kept
        /// as media of that type and val, which getmedia serves; m_contentid is what the question's img then holds.</summary>
        static JsonObject picture(Call c, JsonObject v)
        {
            if (!canEdit(c, v)) throw new Refusal("Нет прав на изменение викторины");
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            var media = c.db.insert("media", new JsonObject { ["uid"] = c.myId, ["name"] = c["name"], ["type"] = c["type"], ["val"] = c["val"], ["file"] = c.db.saveFile(c["name"], c.body) });
            return new JsonObject { ["m_contentid"] = media["id"].DeepClone() };
        }

        /// <summary>A session of a quiz (new, or the one of id): its start, end and code.</summary>
        static JsonObject victEditCalendar(Call c)
        {
            var p = pars(c);
            var v = quiz(c, num(p["vict"]));
            if (!canEdit(c, v)) throw new Refusal("Нет прав на изменение викторины");
            if (num(p["etime"]) <= num(p["stime"])) throw new Refusal("Окончание раньше начала");
            var row = p["id"] != null ? c.db.rows("vict_calendar").FirstOrDefault(r => num(r["id"]) == num(p["id"]) && num(r["vict"]) == num(v["id"])) ?? throw new Refusal("Сеанс не найден")
                : c.db.insert("vict_calendar", new JsonObject { ["uid"] = c.myId, ["vict"] = num(v["id"]) });
            row["code"] = str(p["code"]).Trim();
            row["icode"] = str(row["code"]) == "" ? 0 : 1;
            row["stime"] = num(p["stime"]);
            row["etime"] = num(p["etime"]);
            c.db.touch(row);
            return new JsonObject { ["m_vict_calendar"] = Db.keyed(new[] { row }, cal => calendarView(c, cal)) };
        }

        /// <summary>The quiz's questions from an xlsx sheet (or the xlsx in a zip), replacing the old ones.
        /// From the second row: A number, B type, C question, D seconds to answer (0: no limit), E how many
        /// choices may be picked, F the right answer (for a quiz with result keys: the key of each choice),
        /// G and on the choices ("left|right" for a match).</summary>
        static JsonObject victUpload(Call c)
        {
            var v = quiz(c, c.num("id"));
            if (!canEdit(c, v)) throw new Refusal("Нет прав на изменение викторины");
            List<List<string>> sheet;
            try { sheet = readSheet(c.body); }
            catch (Exception e) when (e is InvalidDataException || e is System.Xml.XmlException) { sheet = null; }
            if (sheet == null) return new JsonObject { ["warning"] = "Не удалось прочитать файл: нужна таблица xlsx" };
            var rows = sheet.Skip(1).Where(r => r.Count > 2 && int.TryParse(r[0], out var n) && n > 0 && r[2].Trim() != "").ToList();
            if (rows.Count == 0) return new JsonObject { ["warning"] = "В таблице нет вопросов" };
            foreach (var q in questions(c, num(v["id"]))) c.db.delete("vict_question", q["id"]);
            string cell(List<string> r, int i) { return i < r.Count ? r[i].Trim() : ""; }
            foreach (var r in rows)
                c.db.insert("vict_question", new JsonObject
                {
                    ["vict"] = num(v["id"]), ["num"] = int.Parse(r[0]), ["type"] = cell(r, 1) == "" ? "выбор" : cell(r, 1), ["question"] = cell(r, 2),
                    ["img"] = "", ["etime"] = int.TryParse(cell(r, 3), out var t) ? t : 0, ["cntansw"] = int.TryParse(cell(r, 4), out var k) && k > 0 ? k : 1,
                    ["right"] = cell(r, 5), ["answers"] = new JsonArray(r.Skip(6).Select(a => a.Trim()).Where(a => a != "").Select(a => (JsonNode)a).ToArray())
                });
            v["time"] = questions(c, num(v["id"])).Sum(q => num(q["etime"]));
            c.db.touch(v);
            var reply = new JsonObject { ["m_victorina"] = Db.keyed(new[] { v }) };
            if (rows.Count < sheet.Count - 1) reply["warning"] = "Загружено вопросов: " + rows.Count + ", пропущено строк: " + (sheet.Count - 1 - rows.Count);
            return reply;
        }

        /// <summary>The first sheet's rows of an xlsx file, cells by column (A = 0); null when it is none.</summary>
        static List<List<string>> readSheet(byte[] bytes)
        {
            using (var zip = new ZipArchive(new MemoryStream(bytes)))
            {
                var inner = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase));
                if (zip.GetEntry("xl/workbook.xml") == null)
                {
                    if (inner == null) return null;
                    using (var s = inner.Open()) using (var ms = new MemoryStream()) { s.CopyTo(ms); return readSheet(ms.ToArray()); }
                }
                // Elements by their local name: the transitional and the strict format differ in namespace only.
                IEnumerable<XElement> all(XContainer x, string name) { return x.Descendants().Where(e => e.Name.LocalName == name); }
                var shared = new List<string>();
                var sst = zip.GetEntry("xl/sharedStrings.xml");
                if (sst != null)
                    using (var s = sst.Open())
                        shared = all(XDocument.Load(s), "si").Select(si => string.Concat(all(si, "t").Select(t => t.Value))).ToList();
                var sheet = zip.GetEntry("xl/worksheets/sheet1.xml") ?? zip.Entries.FirstOrDefault(e => e.FullName.StartsWith("xl/worksheets/"));
                if (sheet == null) return null;
                var rows = new List<List<string>>();
                using (var s = sheet.Open())
                    foreach (var row in all(XDocument.Load(s), "row"))
                    {
                        var cells = new List<string>();
                        foreach (var cell in all(row, "c"))
                        {
                            int col = 0;
                            foreach (var ch in ((string)cell.Attribute("r") ?? "").TakeWhile(char.IsLetter)) col = col * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
                            col = col == 0 ? cells.Count : col - 1;
                            while (cells.Count <= col) cells.Add("");
                            string type = (string)cell.Attribute("t"), value = all(cell, "v").FirstOrDefault()?.Value ?? "";
                            cells[col] = type == "s" && int.TryParse(value, out var i) && i < shared.Count ? shared[i]
                                : type == "inlineStr" ? string.Concat(all(cell, "t").Select(t => t.Value)) : value;
                        }
                        rows.Add(cells);
                    }
                return rows;
            }
        }
    }
}
