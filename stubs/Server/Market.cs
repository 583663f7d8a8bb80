// Part of the backend stand-in (see Backend.cs).
// The market: the offers (table "market", sent as m_market), the items users bought with
// coins (table "items", sent as m_items: each with the code the customer shows), the seller's figures,
// the editor of offers and their pictures, and the seller's redeeming of a code.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Market
    {
        static readonly Random random = new Random();

        public static void register()
        {
            Backend.on("getmarket", c => new JsonObject { ["m_market"] = offers(c, 0), ["m_items"] = myItems(c, 0) });
            Backend.on("buyitem", buyItem);
            Backend.on("infoseller", infoSeller);
            Backend.on("editmarket", editMarket);
            Backend.on("codeitem", codeItem);
            Info.add((c, reply, since) =>
            {
                reply["m_market"] = offers(c, since);
                reply["m_items"] = myItems(c, since);
            });
        }

        static JsonObject offers(Call c, long since) { return Db.keyed(c.db.rows("market").Where(r => Db.verOf(r) > since)); }

        static JsonObject myItems(Call c, long since)
        {
            var me = c.myId;
            return Db.keyed(c.db.rows("items").Where(r => (int)r["uid"] == me && Db.verOf(r) > since));
        }

        static int num(JsonNode n) { return n == null ? 0 : int.TryParse(n.ToString(), out var v) ? v : 0; }

        static bool isAdmin(JsonObject u) { return (string)u["role"] == "admin"; }

        /// <summary>An offer the caller may manage: an admin any, a seller the ones he sells.</summary>
        static bool mine(JsonObject me, JsonObject offer) { return isAdmin(me) || num(offer["seller"]) == (int)me["id"]; }

        // The caller's items of an offer that are still held (not redeemed) and those redeemed.
        static int held(Call c, int itid, bool redeemed)
        {
            var me = c.myId;
            return c.db.rows("items").Count(r => (int)r["uid"] == me && (int)r["itid"] == itid && (num(r["selled"]) > 0) == redeemed);
        }

        static JsonObject warning(Call c, string text) { return new JsonObject { ["warning"] = text, ["my_user"] = Account.myUser(c) }; }

        static JsonObject buyItem(Call c)
        {
            var me = c.me;
            var offer = c.db.row("market", c.num("itid"));
            if (offer == null || (string)offer["status"] != "1" || num(offer["cnt"]) <= 0) return warning(c, "Товар закончился");
            int id = (int)offer["id"];
            // The same limits the market shows: bought (held) copies up to uniq, redeemed ones up to uniqsaled.
            int h = held(c, id, false), s = held(c, id, true);
            if (h > 0 && h >= num(offer["uniq"])) return warning(c, "Товар уже куплен");
            if (s > 0 && s >= num(offer["uniqsaled"])) return warning(c, "Товар уже использован");
            int price = num(offer["coins"]);
            if (num(me["coins"]) < price) return warning(c, "Не хватает монет: нужно " + price + ", у вас " + num(me["coins"]));
            me["coins"] = num(me["coins"]) - price;
            offer["cnt"] = num(offer["cnt"]) - 1;
            c.db.touch(me);
            c.db.touch(offer);
            string code;
            do code = random.Next(10000000, 99999999).ToString(); while (c.db.rows("items").Any(r => (string)r["code"] == code));
            int time = num(offer["time"]);
            var item = c.db.insert("items", new JsonObject
            {
                ["uid"] = c.myId, ["itid"] = id, ["cnt"] = 1, ["tm"] = time > 0 ? Db.now() + time : 0, ["selled"] = 0, ["code"] = code
            });
            return new JsonObject
            {
                ["my_user"] = Account.myUser(c), ["m_market"] = Db.keyed(new[] { offer }), ["m_items"] = Db.keyed(new[] { item })
            };
        }

        // The seller's offers (an admin's: all) with the bought copies summed by state: still to redeem
        // (m_seller), redeemed (m_selled), run out of time before redeeming (m_seltime).
        static JsonObject infoSeller(Call c)
        {
            var me = c.me;
            var reply = new JsonObject { ["m_seller"] = new JsonObject(), ["m_selled"] = new JsonObject(), ["m_seltime"] = new JsonObject() };
            foreach (var item in c.db.rows("items"))
            {
                var offer = c.db.row("market", item["itid"]);
                if (offer == null || !mine(me, offer)) continue;
                long tm = num(item["tm"]);
                var part = (JsonObject)reply[num(item["selled"]) > 0 ? "m_selled" : tm > 0 && tm < Db.now() ? "m_seltime" : "m_seller"];
                var key = item["itid"].ToString();
                part[key] = new JsonObject { ["sum"] = num(part[key]?["sum"]) + num(item["cnt"]) };
            }
            return reply;
        }

        static readonly string[] numbers = { "coins", "rub", "cnt", "order", "uniq", "uniqsaled" };
        static readonly string[] texts = { "header", "text", "adress", "url", "rub_id", "type", "group", "status" };

        // A new offer or changes to one (the editor's "params"). Only an admin adds offers and changes all
        // of one; a seller changes the stock and the status of his own, as the editor lets him.
        static JsonObject editMarket(Call c)
        {
            var me = c.me;
            JsonObject p;
            try { p = JsonNode.Parse(c["params"]) as JsonObject ?? throw new Refusal("Нет данных товара"); }
            catch (System.Text.Json.JsonException) { throw new Refusal("Нет данных товара"); }
            var offer = p["id"] == null ? null : c.db.row("market", (string)p["id"]);
            if (p["id"] != null && offer == null) throw new Refusal("Товар не найден");
            if (offer == null ? !isAdmin(me) : !mine(me, offer)) throw new Refusal("Нет прав на изменение товара");
            if (offer == null) offer = c.db.insert("market", new JsonObject
            {
                ["coins"] = 0, ["rub"] = 0, ["rub_id"] = "", ["type"] = "", ["group"] = "", ["status"] = "0", ["uniq"] = 0, ["uniqsaled"] = 0,
                ["cnt"] = 0, ["order"] = 0, ["header"] = "", ["text"] = "", ["adress"] = "", ["url"] = "", ["time"] = 0, ["stime"] = 0, ["etime"] = 0, ["seller"] = 0
            });
            foreach (var k in numbers) if (p[k] != null && (isAdmin(me) || k == "cnt")) offer[k] = num(p[k]);
            foreach (var k in texts) if (p[k] != null && (isAdmin(me) || k == "status")) offer[k] = (string)p[k];
            if (p["seller"] != null && isAdmin(me)) offer["seller"] = Math.Max(0, num(p["seller"]));
            c.db.touch(offer);
            return new JsonObject { ["m_market"] = Db.keyed(new[] { offer }) };
        }

        // The editor uploads an offer's picture as content of type "market" (val: the offer's id; uploadcontent,
        // Materials.cs, hands that type on here); it is kept as a media row, which getmedia (Chats.cs) serves.
        public static JsonObject picture(Call c)
        {
            var offer = c.db.row("market", c.num("val"));
            if (offer == null || !mine(c.me, offer)) throw new Refusal("Нет прав на изменение товара");
            if (c.body == null || c.body.Length == 0) throw new Refusal("Пустой файл");
            c.db.insert("media", new JsonObject { ["uid"] = c.myId, ["name"] = c["name"], ["type"] = "market", ["val"] = c["val"], ["file"] = c.db.saveFile(c["name"], c.body) });
            return new JsonObject();
        }

        // The seller takes a customer's code: the bought copy is redeemed once, and only by its offer's seller.
        static JsonObject codeItem(Call c)
        {
            var me = c.me;
            var code = c["code"].Trim();
            var item = c.db.rows("items").FirstOrDefault(r => (string)r["code"] == code && code != "");
            var offer = item == null ? null : c.db.row("market", item["itid"]);
            if (offer == null || !mine(me, offer)) return new JsonObject { ["warning"] = "Код не найден" };
            if (num(item["selled"]) > 0) return new JsonObject { ["warning"] = "Код уже использован" };
            long tm = num(item["tm"]);
            if (tm > 0 && tm < Db.now()) return new JsonObject { ["warning"] = "Время действия кода вышло" };
            item["selled"] = Db.now();
            c.db.touch(item);
            return new JsonObject { ["code"] = code, ["code_id"] = offer["id"].DeepClone() };
        }
    }
}
