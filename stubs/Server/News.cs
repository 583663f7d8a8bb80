// Part of the backend stand-in (see Backend.cs).
// News and portals: the news table in the info reply and the poll (m_news), an admin's edits of
// news (editnews) and their pictures (uploadcontent of type news), and the sign-in to the Impulse portal (getimpulse).
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class News
    {
        // The news fields WindowEditNews sends (NewsData reads the same names).
        static readonly string[] fields = { "header", "text", "fulltext", "url", "pos", "status", "widget", "popup", "group" };

        public static void register()
        {
            Backend.on("editnews", editNews);
            Backend.on("getimpulse", impulse);
            Backend.on("uploadcontent", "news", picture);
            Info.add((c, reply, since) => reply["m_news"] = Db.keyed(c.db.rows("news").Where(n => Db.verOf(n) > since)));
        }

        // params: the form as JSON; with an id only the changed fields, without one a new news item.
        static JsonObject editNews(Call c)
        {
            if ((string)c.me["role"] != "admin") throw new Refusal("Новости меняет только администратор");
            JsonObject pars;
            try { pars = JsonNode.Parse(c["params"]) as JsonObject; }
            catch (System.Text.Json.JsonException) { pars = null; }
            if (pars == null) throw new Refusal("Нет данных новости");
            JsonObject news;
            if (pars["id"] != null)
            {
                news = c.db.row("news", pars["id"].ToString()) ?? throw new Refusal("Новость не найдена");
                c.db.touch(news);
            }
            else
            {
                news = new JsonObject { ["uid"] = c.myId, ["time"] = Db.now(), ["group"] = "", ["popup"] = "0" };
                c.db.insert("news", news);
            }
            foreach (var f in fields)
                if (pars[f] != null) news[f] = pars[f].ToString();
            return new JsonObject { ["m_news"] = Db.keyed(new[] { news }) };
        }

        // WindowEditNews uploads a news picture as content of type "news" (val: the news id); it is kept as a media
        // row, which getmedia (Chats.cs) serves to the news widgets.
        static JsonObject picture(Call c)
        {
            if ((string)c.me["role"] != "admin") throw new Refusal("Новости меняет только администратор");
            if (c.db.row("news", c["val"]) == null) throw new Refusal("Новость не найдена");
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            c.db.insert("media", new JsonObject { ["uid"] = c.myId, ["name"] = c["name"], ["type"] = "news", ["val"] = c["val"], ["file"] = c.db.saveFile(c["name"], c.body) });
            return new JsonObject();
        }

        // The Impulse portal signs a student in with the 1C account's login and password.
        static JsonObject impulse(Call c)
        {
            var acc = (c.db.dir("accounts") as JsonArray)?.FirstOrDefault(a => (string)a["code"] == (string)c.me["code"] && (string)c.me["code"] != "");
            if (acc == null) return new JsonObject();
            return new JsonObject
            {
                ["impulse"] = "Логин: " + acc["login"] + "\nПароль: " + acc["pass"],
                ["iname"] = acc["login"].DeepClone(),
                ["ipass"] = acc["pass"].DeepClone()
            };
        }
    }
}
