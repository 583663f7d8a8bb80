// Part of the backend stand-in (see Backend.cs).
// Users, prizes and profile: a user's profile (infouser) and rating (ratinguser, ratingget), the
// changes of one's profile and an admin's change of a role (upduser), the prizes a teacher sends to a student from
// his free stars and pulsiki (addprizedrop, table "prizedrop", sent as m_prize_drop) and the student's claim of
// them (getprizedrop), the daily bonus, the top by coins (top) and the monthly top prizes (tophistory).
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Users
    {
        public static void register()
        {
            Backend.on("infouser", infoUser);
            Backend.on("ratingget", c => new JsonObject { ["m_rating"] = Db.keyed(c.db.rows("rating").Where(r => (int)r["uid"] == c.myId && (int)r["user"] == c.num("user") && (string)r["type"] == c["type"])) });
            Backend.on("ratinguser", rateUser);
            Backend.on("upduser", updUser);
            Backend.on("addprizedrop", addPrizeDrop);
            Backend.on("getprizedrop", getPrizeDrop);
            Backend.on("top", topUsers);
            Backend.on("tophistory", topHistory);
            Info.add((c, reply, since) =>
            {
                var me = c.me;
                me["tm"] = Db.now();
                award(c.db);
                dailyBonus(c, reply);
                reply["m_prize_drop"] = Db.keyed(c.db.rows("prizedrop").Where(p => (int)p["uid"] == (int)me["id"] && Db.verOf(p) > since));
                reply["m_rating"] = Db.keyed(c.db.rows("rating").Where(r => (int)r["uid"] == (int)me["id"] && Db.verOf(r) > since));
            });
        }

        static int num(JsonNode n) { return n == null ? 0 : int.TryParse(n.ToString(), out var v) ? v : 0; }

        static bool isAdmin(JsonObject u) { return (string)u["role"] == "admin"; }

        /// <summary>A table as the app reads a packed one: its JSON, gzip-compressed, as base64.</summary>
        static string zip(JsonObject table)
        {
            var bytes = Encoding.UTF8.GetBytes(table.ToJsonString());
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>The mean of the rates a user was given, e.g. "4.5"; "0" when none.</summary>
        static string rating(Db db, int uid)
        {
            var vals = db.rows("rating").Where(r => (int)r["user"] == uid && (string)r["type"] == "rate").Select(r => num(r["val"])).ToList();
            return vals.Count == 0 ? "0" : Math.Round(vals.Average(), 1).ToString(CultureInfo.InvariantCulture);
        }

        static JsonObject infoUser(Call c)
        {
            _ = c.me;
            var u = c.db.row("users", c.num("id")) ?? throw new Refusal("Пользователь не найден");
            var view = Account.globalUser(u);
            foreach (var k in new[] { "status", "plan", "tm" }) if (u[k] != null) view[k] = u[k].DeepClone();
            view["kaf"] = (u["kafedra"] ?? u["fakult"])?.DeepClone();
            view["rating"] = rating(c.db, (int)u["id"]);
            var rewards = c.db.rows("prizedrop").Where(p => (int)p["uid"] == (int)u["id"] && (string)p["type"] == "top");
            return new JsonObject { ["m_users"] = new JsonObject { [u["id"].ToString()] = view }, ["m_prize_user"] = Db.keyed(rewards) };
        }

        // One rate of a kind from one user to another, from 1 to 5 stars; rating again changes it.
        static JsonObject rateUser(Call c)
        {
            var me = c.me;
            if (c.db.row("users", c.num("user")) == null) throw new Refusal("Пользователь не найден");
            if (c.num("user") == (int)me["id"]) throw new Refusal("Нельзя оценить себя");
            if (c.num("val") < 1 || c.num("val") > 5) throw new Refusal("Выберите оценку от 1 до 5");
            var row = c.db.rows("rating").FirstOrDefault(r => (int)r["uid"] == (int)me["id"] && (int)r["user"] == c.num("user") && (string)r["type"] == c["type"]);
            if (row == null) row = c.db.insert("rating", new JsonObject { ["uid"] = (int)me["id"], ["user"] = c.num("user"), ["type"] = c["type"] });
            row["val"] = c.num("val");
            c.db.touch(row);
            return new JsonObject { ["m_rating"] = Db.keyed(new[] { row }) };
        }

        // One's own name, employer details (data), avatar (photo: a media id) and push token; an admin's change
        // of anyone's role. The changed user goes to everyone's next poll.
        static JsonObject updUser(Call c)
        {
            var me = c.me;
            var u = c.has("id") ? c.db.row("users", c.num("id")) ?? throw new Refusal("Пользователь не найден") : me;
            if (u != me && !isAdmin(me)) throw new Refusal("Нет прав на изменение пользователя");
            if (c.has("role"))
            {
                if (!isAdmin(me)) throw new Refusal("Нет прав на изменение роли");
                if (c.db.config["roles"]?[c["role"]] == null) throw new Refusal("Неизвестная роль");
                u["role"] = c["role"];
            }
            if (c["name"].Trim() != "") u["name"] = c["name"].Trim();
            foreach (var k in new[] { "data", "photo", "token" }) if (c.has(k)) u[k] = c[k];
            c.db.touch(u);
            var reply = new JsonObject { ["m_users"] = new JsonObject { [u["id"].ToString()] = Account.globalUser(u) } };
            if (u == me) reply["my_user"] = Account.myUser(c);
            return reply;
        }

        static JsonObject warning(string text) { return new JsonObject { ["warning"] = text }; }

        // A teacher gives stars (coins) and pulsiki (money) from his free ones (c_prize, m_prize); the student
        // gets the prize with the next poll and claims it.
        static JsonObject addPrizeDrop(Call c)
        {
            var me = c.me;
            var to = c.db.row("users", c.num("touid"));
            int coins = c.num("c"), money = c.num("m");
            if (to == null || to == me) return warning("Получатель не найден");
            if (coins < 0 || money < 0 || coins + money == 0) return warning("Укажите Звезды или Пульсики");
            if (coins > num(me["c_prize"]) || money > num(me["m_prize"])) return warning("Недостаточно свободных Звезд и Пульсиков");
            me["c_prize"] = num(me["c_prize"]) - coins;
            me["m_prize"] = num(me["m_prize"]) - money;
            c.db.touch(me);
            c.db.insert("prizedrop", new JsonObject
            {
                ["uid"] = (int)to["id"], ["from"] = (int)me["id"], ["prize"] = "Награда от " + me["name"], ["text"] = c["mess"],
                ["coins"] = coins, ["money"] = money, ["status"] = 0, ["tm"] = Db.now(), ["type"] = "", ["img"] = ""
            });
            return new JsonObject { ["my_user"] = new JsonObject { ["c_prize"] = me["c_prize"].DeepClone(), ["m_prize"] = me["m_prize"].DeepClone() } };
        }

        // The claim adds the prize to the balances (status 1: received); the reply shows it dropping in.
        static JsonObject getPrizeDrop(Call c)
        {
            var me = c.me;
            var p = c.db.row("prizedrop", c.num("pid"));
            if (p == null || (int)p["uid"] != (int)me["id"]) return warning("Приз не найден");
            if (num(p["status"]) == 1) return warning("Приз уже получен");
            p["status"] = 1;
            c.db.touch(p);
            me["coins"] = num(me["coins"]) + num(p["coins"]);
            me["money"] = num(me["money"]) + num(p["money"]);
            c.db.touch(me);
            return new JsonObject
            {
                ["my_user"] = new JsonObject { ["coins"] = me["coins"].DeepClone(), ["money"] = me["money"].DeepClone() },
                ["m_prize_drop"] = Db.keyed(new[] { p }), ["dropcoins"] = num(p["coins"]), ["dropmoney"] = num(p["money"])
            };
        }

        // The first info or poll of a new day gives the daily coins (sett.daycoins) to a user seen on an earlier
        // day; day counts the days in a row.
        static void dailyBonus(Call c, JsonObject reply)
        {
            var me = c.me;
            var today = DateTime.Now.Date;
            var last = (string)me["lastday"];
            me["lastday"] = today.ToString("yyyy-MM-dd");
            if (last == null || last == (string)me["lastday"]) return;
            int day = last == today.AddDays(-1).ToString("yyyy-MM-dd") ? num(me["day"]) + 1 : 1;
            int coins = num(c.db.config["sett"]?["daycoins"]);
            me["day"] = day;
            me["coins"] = num(me["coins"]) + coins;
            c.db.touch(me);
            reply["newday"] = day;
            reply["newcoins"] = coins;
            if (reply["my_user"] is JsonObject mine) { mine["day"] = day; mine["coins"] = me["coins"].DeepClone(); }
        }

        // A page of the top (each student's id and coins, in order) and of the top prizes, the newest first: both
        // packed as the app reads them.
        static JsonObject topUsers(Call c)
        {
            award(c.db);
            var page = top(c.db, c["fakult"]).Skip(c.num("page") * c.num("count")).Take(c.num("count"));
            return new JsonObject { ["m_top"] = zip(Db.keyed(page, u => new JsonObject { ["id"] = u["id"].DeepClone(), ["coins"] = num(u["coins"]) })) };
        }

        static JsonObject topHistory(Call c)
        {
            award(c.db);
            var prizes = c.db.rows("prizedrop").Where(p => (string)p["type"] == "top" && (c["fakult"] == "" || ((string)p["prize"]).Contains("(" + c["fakult"] + ")")));
            return new JsonObject { ["m_tophistory"] = zip(Db.keyed(prizes.Reverse().Skip(c.num("page") * c.num("count")).Take(c.num("count")))) };
        }

        /// <summary>Students by coins, the most first: all (the contest OBTARO), or of one faculty.</summary>
        static System.Collections.Generic.IEnumerable<JsonObject> top(Db db, string fakult)
        {
            return db.rows("users").Where(u => (string)u["role"] == "stud" && (fakult == "" || fakult == "OBTARO" || (string)u["fakult"] == fakult)).OrderByDescending(u => num(u["coins"]));
        }

        // The month's top prizes are given at the first request of the next month: the three students with the
        // most coins of the whole college (contest OBTARO) and of each faculty get a prize to claim.
        static void award(Db db)
        {
            var month = DateTime.Now.ToString("MM.yyyy");
            var last = (string)db.data["topmonth"];
            db.data["topmonth"] = month;
            if (last == null || last == month) return;
            var contests = new[] { "OBTARO" }.Concat(top(db, "").Select(u => (string)u["fakult"]).Where(f => !string.IsNullOrEmpty(f)).Distinct());
            foreach (var contest in contests.ToList())
            {
                int place = 0;
                foreach (var u in top(db, contest).Where(u => num(u["coins"]) > 0).Take(3).ToList())
                {
                    place++;
                    db.insert("prizedrop", new JsonObject
                    {
                        ["uid"] = (int)u["id"], ["from"] = 0, ["prize"] = place + " место (" + contest + ")",
                        ["text"] = "Поздравляем!#" + place + " место в топе за " + last + "#" + num(u["coins"]) + " звёзд",
                        ["coins"] = 0, ["money"] = (4 - place) * 10, ["status"] = 0, ["tm"] = Db.now(), ["type"] = "top", ["img"] = "top" + place
                    });
                }
            }
        }
    }
}
