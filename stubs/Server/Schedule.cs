// Part of the backend stand-in (see Backend.cs).
// The 1C schedule, study plans and research works, and the calendar events.
// The seed's 1C directory holds a week of lessons by weekday ("День" 1 = Monday); a request gets them laid
// on the dates of the six weeks from the day it asks for, so the schedule always follows the current week.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Server
{
    public static class Schedule
    {
        const int days = 42;

        public static void register()
        {
            Backend.on("get1shedule", shedule);
            Backend.on("getcalendar", c => new JsonObject { ["m_calendar"] = Db.keyed(c.db.rows("calendar").Where(r => num(r["stime"]) >= c.num("caltm") && visible(r, c.me))) });
            Backend.on("editcalendar", editCalendar);
            Backend.on("get1plan", c => new JsonObject { ["1c_plan"] = new JsonObject { ["УчебныеПланы"] = new JsonArray(plans(c.db).Where(p => (string)p["Номер"] == c["plan"]).Select(p => p.DeepClone()).ToArray()) } });
            Backend.on("get1cniokr", niokr);
            Info.add((c, reply, since) =>
            {
                reply["m_calendar"] = Db.keyed(c.db.rows("calendar").Where(r => Db.verOf(r) > since && visible(r, c.me)));
            });
        }

        static long num(JsonNode n) { long.TryParse(n?.ToString(), out var v); return v; }

        static JsonArray plans(Db db) { return db.dir("plans")?["УчебныеПланы"]?.AsArray() ?? new JsonArray(); }

        /// <summary>A group's lessons ("course-group subgroup", whole-group lessons too) or a teacher's, by personnel number.</summary>
        static JsonObject shedule(Call c)
        {
            DateTime start;
            if (!DateTime.TryParseExact(c["date"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)) start = DateTime.Today;
            var group = c["group"].Trim();
            var sgr = "";
            if (group.Contains(' '))
            {
                sgr = group.Substring(group.LastIndexOf(' ') + 1);
                group = group.Substring(0, group.LastIndexOf(' '));
            }
            if (c["tutor"] == "" && group == "") return new JsonObject();
            var lessons = c.db.dir("shedule")?["Занятия"]?.AsArray().Select(l => l.AsObject())
                .Where(l => c["tutor"] != "" ? (string)l["Преподаватель"]?["Код"] == c["tutor"]
                    : l["Курс"] + "-" + l["Группа"] == group && ((string)l["Подгруппа"] == "0" || sgr == "" || (string)l["Подгруппа"] == sgr)).ToList();
            var data = new JsonArray();
            for (int i = 0; i < days; i++)
            {
                var date = start.AddDays(i);
                int weekday = ((int)date.DayOfWeek + 6) % 7 + 1;
                foreach (var l in lessons.Where(l => (int)l["День"] == weekday))
                {
                    var par = l.DeepClone().AsObject();
                    par.Remove("День");
                    par["Дата"] = date.ToString("dd.MM.yyyy");
                    data.Add(par);
                }
            }
            if (c["tutor"] != "") return new JsonObject { ["1c_prepshedule"] = new JsonObject { ["prep"] = c["tutor"], ["data"] = data } };
            return new JsonObject { ["1c_grhedule"] = new JsonObject { ["group"] = c["group"], ["data"] = data } };
        }

        /// <summary>
        /// An event is its author's, and, while active, of the groups it names: "*" everyone, "prep"/"stud" a role,
        /// "N>" a course, or a group.
        /// </summary>
        static bool visible(JsonObject ev, JsonObject user)
        {
            if (num(ev["uid"]) == num(user["id"])) return true;
            if ((string)ev["status"] != "1") return false;
            var group = (string)user["group"] ?? "";
            return ((string)ev["group"]).Split('#').Any(g => g != "" &&
                (g == "*" || g == (string)user["role"] || g == group || (g.EndsWith(">") && group.StartsWith(g.TrimEnd('>') + "-"))));
        }

        // WindowEditCalendar sends a JSON of the fields: all of them for a new event, the id and the changed ones for an edit.
        static JsonObject editCalendar(Call c)
        {
            var me = c.me;
            JsonObject pars;
            try { pars = JsonNode.Parse(c["params"]).AsObject(); }
            catch (Exception) { throw new Refusal("Неверные данные события"); }
            bool admin = (string)me["role"] == "admin";
            JsonObject ev;
            if (pars["id"] != null)
            {
                ev = c.db.row("calendar", (string)pars["id"]);
                if (ev == null) throw new Refusal("Событие не найдено");
                if (num(ev["uid"]) != c.myId && !admin) throw new Refusal("Нет прав на изменение события");
            }
            else
            {
                if (!admin) throw new Refusal("Нет прав на добавление события");
                ev = c.db.insert("calendar", new JsonObject { ["uid"] = c.myId, ["text"] = "", ["room"] = "", ["prep"] = "", ["type"] = "", ["status"] = "0", ["stime"] = 0L, ["dtime"] = "", ["group"] = "" });
            }
            foreach (var k in new[] { "text", "room", "prep", "type", "status", "dtime", "group" })
                if (pars[k] != null) ev[k] = (string)pars[k];
            if (pars["stime"] != null && long.TryParse((string)pars["stime"], out var stime)) ev["stime"] = stime;
            c.db.touch(ev);
            return new JsonObject { ["m_calendar"] = Db.keyed(new[] { ev }) };
        }

        /// <summary>The research works of a user's 1C person, as 1C's web service answers: a SOAP reply whose
        /// m:return holds the list as XML text (EL elements with FORM, TYPE, NAME, YEAR, POINTS, POINTS_PERIOD).</summary>
        static JsonObject niokr(Call c)
        {
            _ = c.me;
            var user = c.db.row("users", c["userid"]);
            var code = user == null ? "" : (string)user["code"] ?? "";
            var list = new XElement("LIST");
            foreach (var w in (c.db.dir("niokr") as JsonArray ?? new JsonArray()).Where(w => code != "" && (string)w["code"] == code))
                list.Add(new XElement("EL", new[] { "FORM", "TYPE", "NAME", "YEAR", "POINTS", "POINTS_PERIOD" }.Select(a => new XAttribute(a, (string)w[a] ?? ""))));
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", m = "urn:1c:niokr";
            var xml = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(m + "GetNIOKRResponse", new XAttribute(XNamespace.Xmlns + "m", m),
                    new XElement(m + "return", list.ToString(SaveOptions.DisableFormatting)))));
            return new JsonObject { ["xml"] = xml.ToString(SaveOptions.DisableFormatting) };
        }
    }
}
