// Part of the backend stand-in (see Backend.cs).
// Grades from 1C: a student's marks (get1c), the marks of the student's group for the charts
// (get1grades), a group's control marks in one discipline (get1control), and the coins claimed for marks
// of the current semester (getprize, the m_prize table).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Grades
    {
        // Reward slots 1..7 as the app numbers them, with the coins a point of the mark gives (AllTypes.PRIZE_CNT).
        static readonly string[] slots = { "TK1", "TK2", "PK1", "TK3", "TK4", "PK2", "Exam" };
        static readonly string[] kinds = { "ТК1", "ТК2", "ПК1", "ТК3", "ТК4", "ПК2" };
        static readonly float[] weights = { 1, 1, 3, 1, 1, 3, 6 };

        public static void register()
        {
            Backend.on("get1c", get1c);
            Backend.on("get1grades", c => new JsonObject { ["1c_grades"] = new JsonObject { ["Оценки"] = marksOf(c.db, codesOf(c.db, (string)c.me["group"]), null) } });
            Backend.on("get1control", get1control);
            Backend.on("getprize", getPrize);
            Info.add((c, reply, since) => reply["m_prize"] = Db.keyed(c.db.rows("ritmprizes").Where(p => (int)p["uid"] == c.myId && Db.verOf(p) > since)));
        }

        static long num(JsonNode n) { return n == null ? 0 : long.TryParse(n.ToString(), out var v) ? v : 0; }

        /// <summary>Record-book numbers of a group's students ("1-ИС": course and group of the 1C directory).</summary>
        static HashSet<string> codesOf(Db db, string group)
        {
            var res = new HashSet<string>();
            foreach (var course in db.dir("groups")?["Курсы"]?.AsArray() ?? new JsonArray())
                foreach (var g in course["Группы"].AsArray())
                    if (course["Курс"] + "-" + g["Группа"] == group)
                        foreach (var sg in g["Подгруппы"].AsArray())
                            foreach (var s in sg["Студенты"].AsArray()) res.Add((string)s["НЗК"]);
            return res;
        }

        /// <summary>The 1C marks of these students, of one discipline or of all (disc null).</summary>
        static JsonArray marksOf(Db db, ICollection<string> codes, string disc)
        {
            var marks = (db.dir("marks") as JsonArray ?? new JsonArray()).Where(m => codes.Contains((string)m["НЗК"]) && (disc == null || (string)m["Дис"] == disc));
            return new JsonArray(marks.Select(m => m.DeepClone()).ToArray());
        }

        static JsonObject get1c(Call c)
        {
            var me = c.me;
            var person = Account.person1c(c.db, (string)me["code"]);
            if ((string)me["role"] != "stud" || person == null) return new JsonObject();
            var marks = marksOf(c.db, new[] { (string)me["code"] }, null);
            var group = person.Item2.Split('-', 2);
            return new JsonObject
            {
                ["1c_user"] = new JsonObject
                {
                    ["НЗК"] = (string)me["code"], ["ФИО"] = person.Item1, ["Курс"] = group[0], ["Группа"] = group[1],
                    ["Профиль"] = c.db.dir("profiles")?[person.Item2]?.DeepClone(), ["Оценки"] = marks
                },
                ["m_prize"] = Db.keyed(prizesOf(c, marks))
            };
        }

        /// <summary>The caller's reward rows of the current semester, one a discipline, their marks taken from 1C.</summary>
        static IEnumerable<JsonObject> prizesOf(Call c, JsonArray marks)
        {
            long sem = num(c.me["sem"]);
            foreach (var disc in marks.Where(m => (int)m["Сем"] == sem).Select(m => (string)m["Дис"]).Distinct().ToList())
            {
                var name = sem + "#" + disc;
                var row = c.db.rows("ritmprizes").FirstOrDefault(p => (int)p["uid"] == c.myId && (string)p["name"] == name)
                    ?? c.db.insert("ritmprizes", new JsonObject { ["uid"] = c.myId, ["name"] = name, ["prize"] = md5(name), ["tm"] = Db.now() });
                for (int n = 1; n <= 7; n++)
                {
                    if (row["cnt" + n] == null) row["cnt" + n] = 0;
                    row["m" + n] = markOf(marks.Where(m => (int)m["Сем"] == sem && (string)m["Дис"] == disc), n);
                }
                yield return row;
            }
        }

        /// <summary>The mark of reward slot n among one discipline's marks, as the app routes them (RITMDiscipline.setControl): 0 if none.</summary>
        static float markOf(IEnumerable<JsonNode> marks, int n)
        {
            float res = 0;
            foreach (var m in marks)
            {
                var kind = (string)m["Вид"] ?? "";
                int slot = Array.FindIndex(kinds, k => kind.Contains(k)) + 1;
                if (slot == 0) slot = 7;
                if (slot != n) continue;
                float.TryParse((string)m[n == 7 ? "Оч" : "О"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out res);
            }
            return res;
        }

        static string md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static JsonObject get1control(Call c)
        {
            if ((string)c.me["role"] != "prep" && (string)c.me["role"] != "admin") throw new Refusal("Ведомость 1С доступна только преподавателю");
            return new JsonObject { ["1c_control"] = new JsonObject { ["Оценки"] = marksOf(c.db, codesOf(c.db, c["group"]), c["disc"]) } };
        }

        static JsonObject getPrize(Call c)
        {
            var row = c.db.rows("ritmprizes").FirstOrDefault(p => (int)p["uid"] == c.myId && (string)p["prize"] == c["prize"]);
            int n = c.num("n");
            if (row == null || n < 1 || n > 7) return new JsonObject { ["warning"] = "Награда не найдена" };
            var opens = c.db.config["sett"]?["prize"]?[slots[n - 1]];
            if (num(opens) > Db.now()) return new JsonObject { ["warning"] = "Награду за эту оценку пока нельзя получить" };
            if ((int)row["cnt" + n] > 0) return new JsonObject { ["warning"] = "Награда уже получена" };
            float mark = (float)row["m" + n];
            int coins = mark >= 3 ? (int)Math.Round((mark + 0.001f) * weights[n - 1]) : 0;
            if (coins < 1) return new JsonObject { ["warning"] = "За эту оценку награда не положена" };
            row["cnt" + n] = coins;
            row["tm"] = Db.now();
            c.db.touch(row);
            c.me["coins"] = (int)num(c.me["coins"]) + coins;
            c.db.touch(c.me);
            return new JsonObject { ["m_prize"] = Db.keyed(new[] { row }), ["my_user"] = Account.myUser(c) };
        }
    }
}
