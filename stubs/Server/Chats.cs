// Part of the backend stand-in (see Backend.cs).
// Chats and messages: the chat tables of the info reply and the poll, reading and sending
// messages (group and personal), pictures (sendmedia/getmedia, also used by other areas), creating and
// editing chats, members and their roles.
//
// Tables: "chats" {id, uid (creator), name, desc, category ("" chat, "disc", "evnt", "vacn"), group
// ("1-ИС#2-ПР"), status (1 active, 2 active without registration, 0 off, 99 archive, -1 deleted), img,
// time (last message), name_pars, profiles, year, data}; "chatusers" {id, chat, user, status (100 chat
// admin, 30 student, 50 guest, -1 removed), tm (read up to), tmtask, mess/mtask (notify of messages/tasks:
// 1 or 0)}; "chatstext" {id, chat, uid, time, upd, mess (JSON: name, mess, media), status} and, for
// personal messages, {id, uid1 (sender), uid2 (receiver), time, upd, mess, status ("s" sent, "r" read)};
// "media" {id, uid, name, type, val, file}.
// Who sees what: a chat's members (and, for an open chat, status 2, the users of its groups) get it in the info
// reply; a chat admin edits the chat and its members; creating a chat takes chat_add (data.json "roles"),
// an event the admin role, a vacancy the employer role; the creator becomes the chat's admin.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Chats
    {
        public const int ADMIN = 100, STUDENT = 30, GUEST = 50, REMOVED = -1, DELETED = -1;

        public static void register()
        {
            Backend.on("getchat", getChat);
            Backend.on("sendchat", sendChat);
            Backend.on("sendpers", sendPers);
            Backend.on("sendmedia", sendMedia);
            Backend.on("getmedia", getMedia);
            Backend.on("addchat", addChat);
            Backend.on("editchat", editChat);
            Backend.on("updchatuser", updChatUser);
            Backend.on("addchatuser", c => addMember(c, chatOf(c, true), c.num("user")));
            Backend.on("addeventuser", c => addMember(c, chatOf(c, false), c.myId));
            Backend.on("addchatusers", addChatUsers);
            Backend.on("delchatuser", delChatUser);
            Backend.on("delchat", delChat);
            Backend.on("clearchat", clearChat);
            Backend.on("delallchatstudents", delAllStudents);
            Info.add(info);
        }

        static int num(JsonNode n) { return n == null ? 0 : int.TryParse(n.ToString(), out var v) ? v : 0; }

        /// <summary>The user's membership of a chat (a removed one too, with all = true).</summary>
        public static JsonObject member(Db db, int chat, int user, bool all = false)
        {
            return db.rows("chatusers").FirstOrDefault(u => num(u["chat"]) == chat && num(u["user"]) == user && (all || num(u["status"]) != REMOVED));
        }

        public static IEnumerable<JsonObject> members(Db db, int chat)
        {
            return db.rows("chatusers").Where(u => num(u["chat"]) == chat && num(u["status"]) != REMOVED);
        }

        /// <summary>The chat of the request's "chat"; with admin, the caller must be its chat admin.</summary>
        static JsonObject chatOf(Call c, bool admin)
        {
            var chat = c.db.row("chats", c.num("chat"));
            if (chat == null || num(chat["status"]) == DELETED) throw new Refusal("Беседа не найдена");
            if (admin && num(member(c.db, c.num("chat"), c.myId)?["status"]) != ADMIN) throw new Refusal("Нет прав на изменение беседы");
            return chat;
        }

        static JsonObject keyed(IEnumerable<JsonObject> rows) { return Db.keyed(rows); }

        /// <summary>A message as the caller reads it: a personal message the caller sent counts as read by them.</summary>
        static JsonObject messView(JsonObject m, int me)
        {
            var v = m.DeepClone().AsObject();
            if (m["uid1"] != null && num(m["uid1"]) == me) v["status"] = "r";
            return v;
        }

        static IEnumerable<JsonObject> persMess(Db db, int me, int other = 0)
        {
            return db.rows("chatstext").Where(m => m["uid1"] != null && (num(m["uid1"]) == me && (other == 0 || num(m["uid2"]) == other) || num(m["uid2"]) == me && (other == 0 || num(m["uid1"]) == other)));
        }

        static int partner(JsonObject m, int me) { return num(m["uid1"]) == me ? num(m["uid2"]) : num(m["uid1"]); }

        /// <summary>An open chat (status 2, "active without registration") is seen without joining by the users of
        /// its groups: "*" or no group (everyone), the user's group, role ("stud", "prep") or course ("1>").
        /// With anyStatus, whether it would be if it were open.</summary>
        public static bool open(JsonObject chat, JsonObject user, bool anyStatus = false)
        {
            if (!anyStatus && num(chat["status"]) != 2) return false;
            var group = (string)user["group"] ?? "";
            var groups = ((string)chat["group"] ?? "").Split('#').Where(g => g != "").ToList();
            return groups.Count == 0 || groups.Any(g => g == "*" || g == group || g == (string)user["role"] || group != "" && g == group.Split('-')[0] + ">");
        }

        // At login everything of the caller's chats (the member ones and the open ones) with the last message of
        // each, for the list; in the poll what changed since: chats, members, and the new or edited messages of the
        // member chats and personal chats (new_mess).
        static void info(Call c, JsonObject reply, long since)
        {
            var db = c.db;
            int me = c.myId;
            var mine = db.rows("chatusers").Where(u => num(u["user"]) == me).ToList();
            var active = mine.Where(u => num(u["status"]) != REMOVED).Select(u => num(u["chat"])).ToHashSet();
            // (A poll may come with since 0 too, when nothing changed on the server before it.)
            bool full = c.action != "getnewchat";
            // (A deleted open chat reaches the poll of those who saw it, so that they drop it.)
            var seen = db.rows("chats").Where(ch => active.Contains(num(ch["id"])) || open(ch, c.me) || !full && num(ch["status"]) == DELETED && open(ch, c.me, true)).ToList();
            if (full)
            {
                var chats = seen.Where(ch => num(ch["status"]) != DELETED).ToList();
                var ids = chats.Select(ch => num(ch["id"])).ToHashSet();
                reply["m_chats"] = keyed(chats);
                reply["m_chatusers"] = keyed(db.rows("chatusers").Where(u => ids.Contains(num(u["chat"])) && num(u["status"]) != REMOVED));
                var pers = persMess(db, me).GroupBy(m => partner(m, me)).ToList();
                reply["m_pers"] = Db.keyed(pers.Select(g => new JsonObject { ["id"] = g.Key, ["uid2"] = g.Key, ["time"] = g.Max(m => num(m["time"])) }));
                var last = db.rows("chatstext").Where(m => ids.Contains(num(m["chat"]))).GroupBy(m => num(m["chat"]))
                    .Concat(pers).Select(g => g.OrderBy(m => num(m["time"])).ThenBy(m => num(m["id"])).Last());
                reply["m_chatstext"] = Db.keyed(last, m => messView(m, me));
                return;
            }
            // Chats joined since the last poll come whole, with all their members.
            var joined = mine.Where(u => Db.verOf(u) > since && num(u["status"]) != REMOVED).Select(u => num(u["chat"])).ToHashSet();
            var seenIds = seen.Select(ch => num(ch["id"])).ToHashSet();
            reply["m_chats"] = keyed(seen.Where(ch => Db.verOf(ch) > since || joined.Contains(num(ch["id"]))));
            reply["m_chatusers"] = keyed(db.rows("chatusers").Where(u => (seenIds.Contains(num(u["chat"])) && (Db.verOf(u) > since || joined.Contains(num(u["chat"]))))
                || num(u["user"]) == me && Db.verOf(u) > since));
            reply["new_mess"] = Db.keyed(db.rows("chatstext").Where(m => Db.verOf(m) > since && (active.Contains(num(m["chat"])) && m["chat"] != null || m["uid1"] != null && (num(m["uid1"]) == me || num(m["uid2"]) == me))), m => messView(m, me));
        }

        // The messages of a chat changed since the caller's last read of it (chattm: the server time of that
        // reply); a group chat's are for its members (and, when open, its groups). Reading moves the caller's
        // read mark (personal: marks the messages to the caller read).
        static JsonObject getChat(Call c)
        {
            int me = c.myId;
            long from = c.num("chattm");
            IEnumerable<JsonObject> list;
            var reply = new JsonObject();
            if (c["pers"] == "1")
            {
                list = persMess(c.db, me, c.num("chat")).ToList();
                foreach (var m in list.Where(m => num(m["uid2"]) == me)) m["status"] = "r";
            }
            else
            {
                var chat = chatOf(c, false);
                var my = member(c.db, c.num("chat"), me);
                if (my == null && !open(chat, c.me)) throw new Refusal("Вы не участник беседы");
                if (my != null) my["tm"] = Db.now();
                list = c.db.rows("chatstext").Where(m => num(m["chat"]) == c.num("chat")).ToList();
                reply["m_chats"] = keyed(new[] { chat });
                reply["m_chatusers"] = keyed(members(c.db, c.num("chat")));
            }
            reply["m_chatstext"] = Db.keyed(list.Where(m => Math.Max(num(m["time"]), num(m["upd"])) >= from), m => messView(m, me));
            return reply;
        }

        /// <summary>A new message, or with idmess the caller's own message edited.</summary>
        static JsonObject send(Call c, JsonObject row)
        {
            if (c["mess"] == "" || !c["mess"].StartsWith("{")) throw new Refusal("Пустое сообщение");
            if (c.has("idmess"))
            {
                var old = c.db.row("chatstext", c.num("idmess"));
                if (old == null || num(old["uid"] ?? old["uid1"]) != c.myId) throw new Refusal("Можно изменить только своё сообщение");
                old["mess"] = c["mess"];
                old["upd"] = Db.now();
                return c.db.touch(old);
            }
            row["time"] = Db.now();
            row["mess"] = c["mess"];
            row["status"] = "s";
            return c.db.insert("chatstext", row);
        }

        static JsonObject sendChat(Call c)
        {
            var chat = chatOf(c, false);
            var my = member(c.db, c.num("chat"), c.myId) ?? throw new Refusal("Вы не участник беседы");
            var m = send(c, new JsonObject { ["chat"] = c.num("chat"), ["uid"] = c.myId });
            if (!c.has("idmess"))
            {
                chat["time"] = m["time"].DeepClone();
                c.db.touch(chat);
                my["tm"] = m["time"].DeepClone();
            }
            return new JsonObject { ["m_chatstext"] = keyed(new[] { m }), ["m_chats"] = keyed(new[] { chat }) };
        }

        static JsonObject sendPers(Call c)
        {
            if (c.db.row("users", c.num("uid2")) == null || c.num("uid2") == c.myId) throw new Refusal("Пользователь не найден");
            var m = send(c, new JsonObject { ["uid1"] = c.myId, ["uid2"] = c.num("uid2") });
            return new JsonObject { ["m_chatstext"] = Db.keyed(new[] { m }, x => messView(x, c.myId)) };
        }

        // A picture (a chat message's, a news picture, an avatar...): kept with its type and val (what it
        // belongs to); mediaid replaces an existing one.
        static JsonObject sendMedia(Call c)
        {
            int me = c.myId;
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            var row = c.has("mediaid") ? c.db.row("media", c.num("mediaid")) ?? throw new Refusal("Файл не найден") : new JsonObject();
            row["uid"] = me;
            row["name"] = c["name"];
            row["type"] = c["type"];
            row["val"] = c["val"];
            row["file"] = c.db.saveFile(c["name"], c.body);
            if (row["id"] == null) c.db.insert("media", row);
            else c.db.touch(row);
            return new JsonObject { ["m_media"] = new JsonObject { ["id"] = row["id"].ToString(), ["name"] = c["name"], ["type"] = c["type"], ["val"] = c["val"] } };
        }

        // The stored bytes of a "media" row: by id (of that type, for other tables than "media"), else the
        // newest kept for the type and val (e.g. an event's picture: table "content", type "event", val = chat id).
        // Other areas keep their pictures as such rows: {uid, name, type, val, file = db.saveFile(...)}.
        static JsonObject getMedia(Call c)
        {
            var row = c["id"] != "" ? c.db.row("media", c.num("id")) : null;
            if (row == null || c["table"] != "media" && (string)row["type"] != c["type"])
                row = c.db.rows("media").LastOrDefault(m => (string)m["type"] == c["type"] && (string)m["val"] == c["val"]);
            if (row == null || !c.db.files.TryGetValue(Uri.UnescapeDataString(((string)row["file"]).Substring(6)), out var bytes)) throw new Missing();
            c.file = bytes;
            return null;
        }

        static readonly string[] chatFields = { "name", "name_pars", "desc", "category", "group", "profiles", "data" };
        static readonly string[] chatNums = { "img", "status", "year" };

        static JsonObject setChat(JsonObject chat, JsonObject pars)
        {
            foreach (var k in chatFields) if (pars[k] != null) chat[k] = (string)pars[k];
            foreach (var k in chatNums) if (pars[k] != null) chat[k] = num(pars[k]);
            return chat;
        }

        static JsonObject settings(Call c)
        {
            try { return JsonNode.Parse(c["params"]) as JsonObject ?? throw new Refusal("Нет данных беседы"); }
            catch (System.Text.Json.JsonException) { throw new Refusal("Нет данных беседы"); }
        }

        // Who may create a chat of a category: events the admins, vacancies the employers, the rest the
        // roles with chat_add (data.json "roles").
        static bool mayAdd(Call c, string category)
        {
            var role = (string)c.me["role"];
            if (category == "evnt") return role == "admin";
            if (category == "vacn") return role == "emplr";
            return c.db.config["roles"]?[role]?["chat_add"] != null;
        }

        static JsonObject addChat(Call c)
        {
            var pars = settings(c);
            var category = (string)pars["category"] ?? "";
            if (!mayAdd(c, category)) throw new Refusal("Нет прав на создание беседы");
            if (((string)pars["name"] ?? "").Trim() == "") throw new Refusal("Укажите название беседы");
            var chat = setChat(new JsonObject { ["uid"] = c.myId, ["time"] = Db.now(), ["group"] = "", ["category"] = category, ["status"] = 1, ["img"] = 0 }, pars);
            c.db.insert("chats", chat);
            var my = c.db.insert("chatusers", new JsonObject { ["chat"] = chat["id"].DeepClone(), ["user"] = c.myId, ["status"] = ADMIN, ["tm"] = Db.now(), ["tmtask"] = Db.now(), ["mess"] = c.num("mess"), ["mtask"] = c.num("mtask") });
            return new JsonObject { ["m_chats"] = keyed(new[] { chat }), ["m_chatusers"] = keyed(new[] { my }) };
        }

        static JsonObject editChat(Call c)
        {
            var pars = settings(c);
            var chat = c.db.row("chats", num(pars["id"]));
            if (chat == null || num(member(c.db, num(chat["id"]), c.myId)?["status"]) != ADMIN) throw new Refusal("Нет прав на изменение беседы");
            pars.Remove("category");
            c.db.touch(setChat(chat, pars));
            var my = c.db.row("chatusers", c.num("cuid"));
            if (my != null && num(my["user"]) == c.myId)
            {
                my["mess"] = c.num("mess");
                my["mtask"] = c.num("mtask");
                c.db.touch(my);
            }
            return new JsonObject { ["m_chats"] = keyed(new[] { chat }), ["m_chatusers"] = keyed(my == null ? new JsonObject[0] : new[] { my }) };
        }

        // A member's role (chat admins only), or one's own notification settings (mess, mtask).
        static JsonObject updChatUser(Call c)
        {
            var row = c.db.row("chatusers", c.num("id"));
            if (row == null || num(row["status"]) == REMOVED) throw new Refusal("Участник не найден");
            int chat = num(row["chat"]);
            bool admin = num(member(c.db, chat, c.myId)?["status"]) == ADMIN;
            if (c.has("status"))
            {
                if (!admin) throw new Refusal("Нет прав на изменение беседы");
                if (c.num("status") != ADMIN && num(row["status"]) == ADMIN && members(c.db, chat).Count(u => num(u["status"]) == ADMIN) == 1)
                    throw new Refusal("В беседе должен остаться администратор");
                row["status"] = c.num("status");
            }
            if (c.has("mess"))
            {
                if (num(row["user"]) != c.myId) throw new Refusal("Нет прав на изменение беседы");
                row["mess"] = c.num("mess");
                if (c.has("mtask")) row["mtask"] = c.num("mtask");
            }
            return new JsonObject { ["m_chatusers"] = keyed(new[] { c.db.touch(row) }) };
        }

        /// <summary>Adds a user (again, if once removed) as a student member; a member stays as they are.</summary>
        static JsonObject join(Db db, JsonObject chat, int user)
        {
            var row = member(db, num(chat["id"]), user, true);
            if (row == null) return db.insert("chatusers", new JsonObject { ["chat"] = num(chat["id"]), ["user"] = user, ["status"] = STUDENT, ["tm"] = 0, ["tmtask"] = 0, ["mess"] = 1, ["mtask"] = 1 });
            if (num(row["status"]) == REMOVED) row["status"] = STUDENT;
            return db.touch(row);
        }

        static JsonObject addMember(Call c, JsonObject chat, int user)
        {
            if (c.db.row("users", user) == null) throw new Refusal("Пользователь не найден");
            return new JsonObject { ["m_chatusers"] = keyed(new[] { join(c.db, chat, user) }) };
        }

        // Every user of the given groups ('#'-joined) joins the chat.
        static JsonObject addChatUsers(Call c)
        {
            var chat = chatOf(c, true);
            var groups = c["groups"].Split('#').Where(g => g != "").ToHashSet();
            var users = c.db.rows("users").Where(u => groups.Contains((string)u["group"] ?? "")).Select(u => num(u["id"])).ToList();
            return new JsonObject { ["m_chatusers"] = keyed(users.Select(u => join(c.db, chat, u)).ToList()) };
        }

        // A chat admin removes a member; anyone may leave (remove themselves).
        static JsonObject delChatUser(Call c)
        {
            var row = c.db.row("chatusers", c.num("id"));
            if (row == null || num(row["status"]) == REMOVED) throw new Refusal("Участник не найден");
            if (num(row["user"]) != c.myId && num(member(c.db, num(row["chat"]), c.myId)?["status"]) != ADMIN) throw new Refusal("Нет прав на изменение беседы");
            row["status"] = REMOVED;
            return new JsonObject { ["m_chatusers"] = keyed(new[] { c.db.touch(row) }) };
        }

        // A chat admin deletes the chat for everyone; another member only leaves it.
        static JsonObject delChat(Call c)
        {
            var chat = chatOf(c, false);
            var my = member(c.db, num(chat["id"]), c.myId) ?? throw new Refusal("Вы не участник беседы");
            if (num(my["status"]) != ADMIN)
            {
                my["status"] = REMOVED;
                return new JsonObject { ["m_chatusers"] = keyed(new[] { c.db.touch(my) }) };
            }
            chat["status"] = DELETED;
            return new JsonObject { ["m_chats"] = keyed(new[] { c.db.touch(chat) }) };
        }

        static JsonObject clearChat(Call c)
        {
            var chat = chatOf(c, true);
            foreach (var m in c.db.rows("chatstext").Where(m => num(m["chat"]) == num(chat["id"])).ToList()) c.db.delete("chatstext", m["id"]);
            return new JsonObject { ["ok"] = "1" };
        }

        // Students and guests leave the chat; its admins stay.
        static JsonObject delAllStudents(Call c)
        {
            var chat = chatOf(c, true);
            var gone = members(c.db, num(chat["id"])).Where(u => num(u["status"]) != ADMIN).ToList();
            foreach (var u in gone) c.db.touch(u)["status"] = REMOVED;
            return new JsonObject { ["m_chatusers"] = keyed(gone) };
        }
    }
}
