// Part of the backend stand-in (see Backend.cs).
// The attendance journal and the gradebook of a discipline chat: lesson columns and
// control sheets (getpars, editpar, which with a chat and no params closes the chat's open sheets), the marks
// and comments a teacher enters from an authorised device (editpardata, editparlist), a student's own
// attendance mark (editparuser), and the 1C plan's kind of exam for a group's discipline (get1coursedata).
//
// Tables: "pars" {id, chat, uid (who made it), time, chktime (a lesson: students may mark themselves until
// then; a sheet: when it was checked), balltime (last mark of a sheet), group ("1-ИС", "" all groups), type
// (lesson "lect"/"labs"/...; sheet "TK1".."TK4", "PK1", "PK2", "Exam"), exam, disc, mess, status ("1" open,
// "0" off, "99" archive, "-1" deleted), data (JSON: psz, the column's width)}; "parsdata" {id, par, chat,
// ucode ("s_" + record-book number for a student), ball, comment, time, uid (who set it)}.
// The app reads m_pars keyed by id and m_pars_data keyed by chat, then by id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Journal
    {
        // Sheet types (AllTypes.TYPE_PAR) and their names as the app shows them.
        static readonly Dictionary<string, string> sheets = new Dictionary<string, string>
        {
            { "TK1", "TK1" }, { "TK2", "TK2" }, { "TK3", "TK3" }, { "TK4", "TK4" }, { "PK1", "ПK1" }, { "PK2", "ПK2" }, { "Exam", "Итоговая" }
        };
        static readonly string[] texts = { "group", "type", "exam", "disc", "mess", "status", "data" };
        static readonly string[] times = { "time", "chktime" };

        public static void register()
        {
            Backend.on("getpars", c => reply(parsOf(c.db, chatOf(c, c.num("chat"), false)), c.db.rows("parsdata").Where(d => num(d["chat"]) == c.num("chat"))));
            Backend.on("editpar", editPar);
            Backend.on("editpardata", c => setMarks(c, new[] { paramsOf(c) }));
            Backend.on("editparlist", c => setMarks(c, paramsOf(c).Select(p => new JsonObject { ["ucode"] = p.Key, ["ball"] = p.Value?.ToString() ?? "" })));
            Backend.on("editparuser", editParUser);
            Backend.on("get1coursedata", courseData);
        }

        static long num(JsonNode n) { long.TryParse(n?.ToString(), out var v); return v; }

        static bool isSheet(JsonObject par) { return sheets.ContainsKey((string)par["type"] ?? ""); }

        /// <summary>A chat whose member the caller is (with admin, its chat admin).</summary>
        static int chatOf(Call c, int id, bool admin)
        {
            var chat = c.db.row("chats", id);
            if (chat == null || num(chat["status"]) == Chats.DELETED) throw new Refusal("Беседа не найдена");
            var my = Chats.member(c.db, id, c.myId) ?? throw new Refusal("Вы не участник беседы");
            if (admin && num(my["status"]) != Chats.ADMIN) throw new Refusal("Журнал ведёт только преподаватель дисциплины");
            return id;
        }

        /// <summary>Marks and sheets are written only from a device the user authorised.</summary>
        static void authorisedDevice(Call c)
        {
            if (c["dv"] == "" || !(c.me["devices"] is JsonObject devices) || !devices.Any(d => (string)d.Value == c["dv"]))
                throw new Refusal("Устройство не авторизовано");
        }

        static JsonObject paramsOf(Call c)
        {
            try { return JsonNode.Parse(c["params"]) as JsonObject ?? throw new Refusal("Нет данных"); }
            catch (System.Text.Json.JsonException) { throw new Refusal("Нет данных"); }
        }

        static IEnumerable<JsonObject> parsOf(Db db, int chat) { return db.rows("pars").Where(p => num(p["chat"]) == chat); }

        static JsonObject reply(IEnumerable<JsonObject> pars, IEnumerable<JsonObject> data)
        {
            var byChat = new JsonObject();
            foreach (var g in data.GroupBy(d => num(d["chat"]).ToString())) byChat[g.Key] = Db.keyed(g);
            return new JsonObject { ["m_pars"] = Db.keyed(pars), ["m_pars_data"] = byChat };
        }

        /// <summary>A lesson column or a control sheet, new or edited; without params, the chat's open sheets closed.</summary>
        static JsonObject editPar(Call c)
        {
            if (!c.has("params"))
            {
                var open = parsOf(c.db, chatOf(c, c.num("chat"), true)).Where(p => isSheet(p) && (string)p["status"] == "1").ToList();
                foreach (var p in open) c.db.touch(p)["status"] = "99";
                var res = reply(open, new JsonObject[0]);
                res["mess"] = open.Count > 0 ? "Ведомость закрыта: " + string.Join(", ", open.Select(p => sheets[(string)p["type"]] + " " + p["group"])) : "Открытых ведомостей нет";
                return res;
            }
            var pars = paramsOf(c);
            int chat = chatOf(c, (int)num(pars["chat"]), true);
            authorisedDevice(c);
            JsonObject row;
            if (pars["id"] != null)
            {
                row = c.db.row("pars", num(pars["id"]));
                if (row == null || num(row["chat"]) != chat) throw new Refusal("Занятие не найдено");
            }
            else row = new JsonObject { ["chat"] = chat, ["uid"] = c.myId, ["time"] = 0, ["chktime"] = 0, ["balltime"] = 0, ["group"] = "", ["type"] = "", ["exam"] = "", ["disc"] = "", ["mess"] = "", ["status"] = "1", ["data"] = "" };
            foreach (var k in texts) if (pars[k] != null) row[k] = pars[k].ToString();
            foreach (var k in times) if (pars[k] != null) row[k] = num(pars[k]);
            // One open sheet of a type for a discipline's group: another teacher's is named to the caller.
            var other = isSheet(row) && (string)row["status"] == "1" ? c.db.rows("pars").FirstOrDefault(p => p != row && (string)p["status"] == "1"
                && (string)p["type"] == (string)row["type"] && (string)p["group"] == (string)row["group"] && (string)p["disc"] == (string)row["disc"]) : null;
            if (other != null)
                return new JsonObject { ["mess"] = "Ведомость " + sheets[(string)row["type"]] + " группы " + row["group"] + " по дисциплине " + row["disc"] + " уже ведёт ", ["prep"] = num(other["uid"]) };
            if (row["id"] == null) c.db.insert("pars", row); else c.db.touch(row);
            return reply(new[] { row }, new JsonObject[0]);
        }

        /// <summary>The request's column of its chat.</summary>
        static JsonObject parOf(Call c, int chat)
        {
            var par = c.db.row("pars", c.num("parid"));
            if (par == null || num(par["chat"]) != chat || (string)par["status"] == "-1") throw new Refusal("Занятие не найдено");
            return par;
        }

        static JsonObject markOf(Call c, JsonObject par, string ucode)
        {
            return c.db.rows("parsdata").FirstOrDefault(d => num(d["par"]) == num(par["id"]) && (string)d["ucode"] == ucode)
                ?? c.db.insert("parsdata", new JsonObject { ["par"] = num(par["id"]), ["chat"] = num(par["chat"]), ["ucode"] = ucode, ["ball"] = "", ["comment"] = "", ["time"] = 0 });
        }

        /// <summary>Marks (ucode, ball, comment if sent) of one column, set by the chat's teacher; a closed sheet takes none.</summary>
        static JsonObject setMarks(Call c, IEnumerable<JsonObject> marks)
        {
            var par = parOf(c, chatOf(c, c.num("chat"), true));
            authorisedDevice(c);
            if (isSheet(par) && (string)par["status"] != "1") throw new Refusal("Данная ведомость закрыта");
            var changed = new List<JsonObject>();
            foreach (var m in marks.ToList())
            {
                var ucode = (string)m["ucode"] ?? "";
                if (ucode == "") throw new Refusal("Не указан студент");
                var row = markOf(c, par, ucode);
                row["ball"] = (string)m["ball"] ?? "";
                if (m["comment"] != null) row["comment"] = (string)m["comment"];
                row["time"] = Db.now();
                row["uid"] = c.myId;
                changed.Add(c.db.touch(row));
            }
            if (isSheet(par)) c.db.touch(par)["balltime"] = Db.now();
            return reply(new[] { par }, changed);
        }

        /// <summary>A student marks their own attendance ("+") at a lesson until its check time; a teacher's mark stays.</summary>
        static JsonObject editParUser(Call c)
        {
            var par = parOf(c, chatOf(c, c.num("chat"), false));
            if (isSheet(par)) throw new Refusal("Оценки выставляет преподаватель");
            if (num(par["chktime"]) < Db.now()) throw new Refusal("Отметка на занятии закрыта");
            var me = c.me;
            var prefix = (string)me["role"] == "stud" ? "s_" : (string)me["role"] == "prep" ? "p_" : "";
            var row = markOf(c, par, prefix + me["code"]);
            if ((string)row["ball"] == "")
            {
                row["ball"] = "+";
                row["time"] = Db.now();
                row["uid"] = c.myId;
                c.db.touch(row);
            }
            return reply(new JsonObject[0], new[] { row });
        }

        /// <summary>The disciplines of a group's current semester in its 1C plan, with the kind of their exam.</summary>
        static JsonObject courseData(Call c)
        {
            var course = c.db.dir("courses")?[c["group"]];
            var plan = (c.db.dir("plans")?["УчебныеПланы"]?.AsArray() ?? new JsonArray()).FirstOrDefault(p => (string)p["Номер"] == (string)course?["План"]);
            var list = new JsonArray();
            foreach (var d in plan?["ПланУчебногоПроцесса"]?.AsArray() ?? new JsonArray())
            {
                if (num(d["СеместрСквозной"]) != num(course["Семестр"]) || c["disc"] != "" && (string)d["Дисциплина"] != c["disc"]) continue;
                var kind = (string)d["ВидКонтроля"] ?? "";
                list.Add(new JsonObject
                {
                    ["Дисциплина"] = (string)d["Дисциплина"],
                    ["Экзамен"] = kind.StartsWith("Экзамен"),
                    ["ЗачетСОценкой"] = kind.Contains("оценк") || kind.StartsWith("Дифф"),
                    ["Зачет"] = kind.StartsWith("Зачет") && !kind.Contains("оценк")
                });
            }
            return new JsonObject { ["1c_disc"] = new JsonObject { ["Группа"] = c["group"], ["Дисциплины"] = list } };
        }
    }
}
