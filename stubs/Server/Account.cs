// Part of the backend stand-in (see Backend.cs).
// Accounts: register, log in, info and the poll, password recovery, deleting an
// account, linking to 1C, device authorisation, the app's error logs, the user lists.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Account
    {
        public static void register()
        {
            Backend.on("login", login);
            Backend.on("newuser", newUser);
            Backend.on("forgotuser", forgotUser);
            Backend.on("deluser", c => { c.db.delete("users", c.myId); return new JsonObject { ["ok"] = "1" }; });
            Backend.on("info", c => Info.reply(c, true));
            Backend.on("getnewchat", c => Info.reply(c, false));
            Backend.on("link1clogin", link1cLogin);
            Backend.on("link1cemail", link1cEmail);
            Backend.on("checkdevice", checkDevice);
            Backend.on("logs", c => { c.db.insert("logs", new JsonObject { ["type"] = c["type"], ["text"] = c["text"], ["uid"] = c.user == null ? 0 : c.myId }); return new JsonObject(); });
            Backend.on("stslogs", c => { c.db.insert("stslogs", new JsonObject { ["log"] = c["log"], ["par"] = c["par"], ["val"] = c["val"], ["uid"] = c.user == null ? 0 : c.myId }); return new JsonObject(); });
            Backend.on("get1group", c => new JsonObject { ["1c_group"] = c.db.dir("groups")?.DeepClone(), ["1c_prep"] = c.db.dir("preps")?.DeepClone() });
            Backend.on("getusers", c => new JsonObject { ["m_users"] = Db.keyed(c.db.rows("users").Skip(c.num("page") * c.num("count")).Take(c.num("count")), globalUser) });
            Info.add((c, reply, since) =>
            {
                reply["my_user"] = myUser(c);
                reply["m_users"] = Db.keyed(c.db.rows("users").Where(u => Db.verOf(u) > since), globalUser);
            });
        }

        /// <summary>What every user may see of another (the app's global users).</summary>
        public static JsonObject globalUser(JsonObject u)
        {
            var res = new JsonObject();
            foreach (var k in new[] { "id", "login", "name", "code", "group", "sgr", "role", "profil", "gender", "photo", "email" })
                if (u[k] != null) res[k] = u[k].DeepClone();
            return res;
        }

        /// <summary>The caller's own record; dv_id is the slot this device is authorised as (0: none), told only to a
        /// request that names its device (dv: info, not the poll).</summary>
        public static JsonObject myUser(Call c)
        {
            var u = c.me.DeepClone().AsObject();
            u.Remove("pass");
            u.Remove("devices");
            var devices = c.me["devices"] as JsonObject;
            var slot = devices?.FirstOrDefault(d => (string)d.Value == c["dv"] && c["dv"] != "");
            if (c.has("dv")) u["dv_id"] = slot?.Key == null ? 0 : int.Parse(slot.Value.Key);
            return u;
        }

        static JsonObject byEmail(Db db, string email)
        {
            return db.rows("users").FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
        }

        static string newPassword() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        static JsonObject login(Call c)
        {
            var u = byEmail(c.db, c["email"]);
            if (u == null || (string)u["pass"] != c["pass"]) return new JsonObject { ["result"] = "Неверный email или пароль" };
            u["auth"] = Guid.NewGuid().ToString("N");
            c.db.polled.Remove((int)u["id"]);
            return new JsonObject { ["my_user"] = u.DeepClone().AsObject().also(x => { x.Remove("pass"); x.Remove("devices"); }) };
        }

        static JsonObject newUser(Call c)
        {
            if (c["email"] == "" || !c["email"].Contains("@")) return new JsonObject { ["result"] = "Укажите email" };
            if (byEmail(c.db, c["email"]) != null) return new JsonObject { ["result"] = "Пользователь с таким email уже зарегистрирован" };
            var pass = newPassword();
            c.db.insert("users", new JsonObject
            {
                ["email"] = c["email"], ["pass"] = pass, ["name"] = c["name"], ["role"] = "guest", ["login"] = c["email"],
                ["log1c"] = "", ["code"] = "", ["group"] = "", ["sgr"] = "", ["plan"] = "", ["coins"] = 0, ["money"] = 0
            });
            // No mail is sent here: the password only goes into a "Mail to" line passed to print,
            // though the reply says it was sent to the address; forgotUser, link1cEmail and
            // checkDevice pass their new password, 1C login and device code the same way.
            c.db.print("Mail to " + c["email"] + ": your password is " + pass);
            return new JsonObject { ["ok"] = "1", ["result"] = "Пароль отправлен на " + c["email"] };
        }

        static JsonObject forgotUser(Call c)
        {
            var u = byEmail(c.db, c["email"]);
            if (u == null) return new JsonObject { ["result"] = "Пользователь с таким email не найден" };
            var pass = newPassword();
            u["pass"] = pass;
            u.Remove("auth");
            c.db.print("Mail to " + u["email"] + ": your new password is " + pass);
            return new JsonObject { ["ok"] = "1", ["result"] = "Новый пароль отправлен на " + u["email"] };
        }

        // Types of WindowLink1C: 2 and 3 a student (by 1C login, by email and record-book number), 4 and 5 a teacher.
        static string typeOf(Call c) { return c.num("type") <= 3 ? "stud" : "prep"; }

        static JsonObject link1cLogin(Call c)
        {
            var acc = (c.db.dir("accounts") as JsonArray)?.FirstOrDefault(a => (string)a["type"] == typeOf(c) && (string)a["login"] == c["login"] && (string)a["pass"] == c["pass"]);
            if (acc == null) return new JsonObject { ["err1c"] = "Неверный логин или пароль 1С" };
            var me = c.me;
            me["log1c"] = c["login"];
            me["code"] = acc["code"].DeepClone();
            me["role"] = typeOf(c);
            var person = person1c(c.db, (string)acc["code"]);
            if (person != null)
            {
                me["name"] = person.Item1;
                me["group"] = person.Item2;
                me["sgr"] = person.Item3;
            }
            c.db.touch(me);
            return new JsonObject { ["result"] = "Учётная запись связана с 1С", ["my_user"] = myUser(c) };
        }

        static JsonObject link1cEmail(Call c)
        {
            var person = person1c(c.db, c["code"]);
            var acc = (c.db.dir("accounts") as JsonArray)?.FirstOrDefault(a => (string)a["type"] == typeOf(c) && (string)a["code"] == c["code"]);
            if (acc == null || person == null || !string.Equals(person.Item1, c["name"].Trim(), StringComparison.OrdinalIgnoreCase))
                return new JsonObject { ["err1c"] = "Не найдено: проверьте ФИО и номер" };
            c.db.print("Mail to " + c["email"] + ": your 1C login is " + acc["login"] + ", password " + acc["pass"]);
            return new JsonObject { ["result"] = "Логин и пароль 1С отправлены на " + c["email"] };
        }

        /// <summary>A person of the 1C directory by record-book or personnel number: name, group, subgroup.</summary>
        public static Tuple<string, string, string> person1c(Db db, string code)
        {
            foreach (var course in db.dir("groups")?["Курсы"]?.AsArray() ?? new JsonArray())
                foreach (var g in course["Группы"].AsArray())
                    foreach (var sg in g["Подгруппы"].AsArray())
                        foreach (var s in sg["Студенты"].AsArray())
                            if ((string)s["НЗК"] == code) return Tuple.Create((string)s["ФИО"], course["Курс"] + "-" + g["Группа"], (string)sg["Подгруппа"]);
            var p = db.dir("preps")?["Преподаватели"]?.AsArray().FirstOrDefault(x => (string)x["Код"] == code);
            return p == null ? null : Tuple.Create((string)p["Наименование"], "", "");
        }

        // Three device slots a user: init mails a code for a slot, the code binds this device to it, clear frees it.
        static JsonObject checkDevice(Call c)
        {
            var me = c.me;
            if (!(me["devices"] is JsonObject devices)) me["devices"] = devices = new JsonObject();
            if (c["clear"] == "1")
            {
                foreach (var d in devices.Where(d => (string)d.Value == c["device"] || c["device"] == "").ToList()) devices.Remove(d.Key);
                return new JsonObject { ["result"] = "Привязка устройства снята" };
            }
            if (c["init"] == "1")
            {
                var code = new Random().Next(100000, 999999).ToString();
                me["devcode"] = c["num"] + ":" + code;
                c.db.print("Mail to " + me["email"] + ": the code for device " + c["num"] + " is " + code);
                return new JsonObject { ["result"] = "Код отправлен на " + me["email"] };
            }
            if ((string)me["devcode"] != c["num"] + ":" + c["code"] || c["code"] == "")
                return new JsonObject { ["result"] = "Неверный код" };
            me.Remove("devcode");
            devices[c["num"]] = c["device"];
            return new JsonObject { ["result"] = "Устройство привязано", ["my_user"] = new JsonObject { ["dv_id"] = c.num("num") } };
        }

        static T also<T>(this T x, Action<T> a) { a(x); return x; }
    }
}
