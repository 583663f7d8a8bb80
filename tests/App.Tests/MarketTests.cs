/*
 * Runs the market screens end to end for student, seller and admin accounts. market builds an
 * AppRun, lets the test seed the db, starts it and logs in. offer and bought add market and items
 * rows, relogin switches account within one run, and redeem enters a code in the seller's code
 * window. Assertions read both the printed screen and the server rows. Changes made while the app
 * runs are taken under lock(db), as the helpers also do.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Logic;
using Server;
using Xunit;

namespace App.Tests
{
    // The market: browse, buy, a bought code, the seller's figures, the editor, redeeming codes.
    // The seed's offers: 1 "Премиум на 30 дней" (100 coins, the admin's), 2 "Кофе" (20 coins, its code lives
    // 60 s) and 3 "Обед" (50 coins), both seller@'s.
    public class MarketTests
    {
        /// <summary>
        /// Inserts an offer of type 2 sold by user 5, the seller account whose auth the
        /// closed-market test copies. The defaults make it listed and in stock. The browse test
        /// passes status "0" or cnt 0 to get offers the list leaves out.
        /// </summary>
        static JsonObject offer(Db db, string header, int coins, string group, int cnt = 5, string status = "1")
        {
            lock (db) return db.insert("market", new JsonObject
            {
                ["coins"] = coins, ["rub"] = 0, ["type"] = "2", ["group"] = group, ["status"] = status, ["uniq"] = 1, ["uniqsaled"] = 999, ["cnt"] = cnt,
                ["order"] = 1, ["header"] = header, ["text"] = header + " в столовой", ["adress"] = "1 этаж", ["url"] = "", ["time"] = 0, ["seller"] = 5
            });
        }

        /// <summary>
        /// One unit of the offer for user uid, under a fixed code. The offer id is DeepClone'd so
        /// the market row keeps its own node. A nonzero selled is a Unix time, and the seller's
        /// figures count such rows apart from the rest.
        /// </summary>
        static JsonObject bought(Db db, int uid, JsonObject offer, string code, long selled = 0)
        {
            lock (db) return db.insert("items", new JsonObject { ["uid"] = uid, ["itid"] = offer["id"].DeepClone(), ["cnt"] = 1, ["tm"] = 0, ["selled"] = selled, ["code"] = code });
        }

        /// <summary>
        /// data runs before start, so the seeded rows exist when the app first loads. Passing the
        /// same folder to two runs is how the closed-market test carries a saved login over.
        /// </summary>
        static AppRun market(string email, string pass, Action<Db> data, string folder = null)
        {
            var app = new AppRun(start: false, dataFolder: folder);
            data(app.db);
            app.start();
            app.login(email, pass);
            return app;
        }

        /// <summary>
        /// Waits for the login window after logout. With save, the remember toggle is turned on
        /// before logging in again.
        /// </summary>
        static void relogin(AppRun app, string email, string pass, bool save = false)
        {
            app.logOut();
            app.see("WindowLogin/saveLogin");
            if (save) app.act("toggle WindowLogin/saveLogin on");
            app.login(email, pass);
        }

        /// <summary>
        /// Only opens the code window, types the code and confirms; each caller checks the outcome
        /// itself.
        /// </summary>
        static void redeem(AppRun app, string code)
        {
            app.act("click MainPanel/btnCodeMarket");
            app.act("type WindowMarketCode/code " + code);
            app.act("click WindowMarketCode/btn_ok");
        }

        [Fact]
        public void TheStudentBrowsesOffersAndOwnItemsByCategory()
        {
            using (var app = market("student@college.test", "student1", db =>
            {
                // The student, uid 3, owns one lunch, so it shows among the student's own items.
                // The withdrawn offer and the sold-out one never appear in the list.
                bought(db, 3, db.row("market", 3), "11111111");
                offer(db, "Снято с продажи", 10, "eat", status: "0");
                offer(db, "Распродано", 10, "eat", cnt: 0);
            }))
            {
                app.act("click hud/btnMarket");
                var shown = app.see("marketContent/MarketItem[3]/Header \"Обед\"");
                Assert.Contains("marketContent/MarketItem[1]/Header \"Премиум на 30 дней\"", shown);
                Assert.Contains("itemsContent/UserItem/Header \"Обед\"", shown);
                Assert.False(shown.Contains("Снято с продажи") || shown.Contains("Распродано"));
                // Category button 5 narrows the list to the premium offer alone.
                app.act("click MarketPanel/groupContent/MarketGroup[5]/btnClick");
                shown = app.see("marketContent/MarketItem/Header \"Премиум на 30 дней\"");
                Assert.DoesNotContain("Кофе", shown);
                // The schedule takes the market's place, and so does the home panel chosen before the market's reply came.
                app.act("click hud/btnCalendar");
                Assert.DoesNotContain("MarketPanel", app.see("ShedulePanel/"));
                // The lock is held over both clicks so that btnMain is chosen before the market's
                // reply. The reply arriving afterwards must log nothing and leave no MarketPanel.
                lock (app.db) app.acts("click hud/btnMarket", "click hud/btnMain");
                app.idle();
                Assert.Empty(app.logs);
                Assert.DoesNotContain("MarketPanel", app.show());
            }
        }

        [Fact]
        public void BuyingSpendsCoinsAndShowsTheBoughtItemWithItsCode()
        {
            using (var app = market("student@college.test", "student1", db => { }))
            {
                app.act("click hud/btnMarket");
                app.see("MarketItem[3]/Header \"Обед\"");
                app.act("click MarketItem[3]/btnBuy");
                app.see("WindowBuyMarket/marketItem/Coins \"50\"");
                app.act("click WindowBuyMarket/btnBuy");
                // The 50-coin lunch takes the balance from 120 to 70. Its stock drops to 19, and
                // its buy button turns off and shows КУПЛЕНО.
                var shown = app.see("hud/userCoins \"70\"");
                Assert.Contains("MarketItem[3]/Count \"19 шт\"", shown);
                Assert.Contains("MarketItem[3]/btnBuy [button, not interactable]", shown);
                Assert.Contains("MarketItem[3]/txtUniq \"КУПЛЕНО\"", shown);
                // The code is read from the student's items row, then required to appear in the
                // item window.
                var code = (string)app.db.rows("items").Single(r => (int)r["uid"] == 3)["code"];
                app.act("click UserItem/btnUse");
                shown = app.see("WindowUserItem/code \"" + code + "\"");
                Assert.Contains("WindowUserItem/marketItem/Header \"Обед\"", shown);
            }
        }

        [Fact]
        public void TooFewCoinsAreRefusedByTheAppAndByTheServer()
        {
            // At 500 coins the lunch costs more than the student holds, and the app itself answers
            // with its own message.
            using (var app = market("student@college.test", "student1", db => db.row("market", 3)["coins"] = 500))
            {
                app.act("click hud/btnMarket");
                app.see("MarketItem[3]/Coins \"500\"");
                app.act("click MarketItem[3]/btnBuy");
                app.act("click WindowBuyMarket/btnBuy");
                app.see("WindowInfo/text \"Не хватает пульсиков\"");
                app.act("click WindowInfo/btn_ok");
                app.act("click WindowBuyMarket/btn_close");
                // The price went up since the app last heard (the poll sends only touched rows): the server refuses.
                lock (app.db) app.db.row("market", 2)["coins"] = 150;
                // The coffee price goes from 20 to 150 under the lock while the app still shows
                // 20. The server's reply names 150 against the student's 120, and no items row is
                // written.
                app.act("click MarketItem[2]/btnBuy");
                app.act("click WindowBuyMarket/btnBuy");
                app.see("WindowInfo/text \"Не хватает монет: нужно 150, у вас 120\"");
                Assert.Empty(app.db.rows("items"));
            }
        }

        [Fact]
        public void TheSellerSeesOwnOffersAndTheirSalesByState()
        {
            using (var app = market("student@college.test", "student1", db =>
            {
                var lunch = db.row("market", 3);
                // Three lunches sold to users 1, 4 and 2; only the last has selled set, at now.
                bought(db, 1, lunch, "22222222");
                bought(db, 4, lunch, "44444444");
                bought(db, 2, lunch, "33333333", selled: Db.now());
            }))
            {
                app.act("click hud/btnMarket");
                // The student buys the coffee for 20, leaving 100, and so creates the sale that
                // expires below.
                app.act("click MarketItem[2]/btnBuy");
                app.act("click WindowBuyMarket/btnBuy");
                app.see("hud/userCoins \"100\"");
                relogin(app, "seller@college.test", "seller1");
                // The coffee's code runs out a minute after it was bought.
                Db.shift = 61;
                // Db.shift is set just above to 61 seconds, past the coffee code's 60-second life,
                // so the bought coffee counts among the expired codes.
                app.act("click WindowUserSett/btn_close");
                app.act("click MainPanel/btnAddMarket");
                var shown = app.see("WindowMarketSeller/listContent/content/MarketItem[2]/Header \"Обед\"");
                Assert.DoesNotContain("Премиум", shown);
                app.act("click WindowMarketSeller/btnItems");
                // listSeller counts the two lunches with no selled time, listSelled the one with
                // selled set, and listSelTime the expired coffee.
                shown = app.see("WindowMarketSeller/listSeller/SellerItem/Count \"2 шт\"");
                Assert.Contains("listSelled/SellerItem/Count \"1 шт\"", shown);
                Assert.Contains("listSelTime/SellerItem/Header \"Кофе\"", shown);
                Assert.Contains("listSelTime/SellerItem/Count \"1 шт\"", shown);
            }
        }

        [Fact]
        public void TheAdminCreatesAnOfferForTheSellerWithAPictureAndTheSellerChangesTheStock()
        {
            // A uniquely named temp file, whose bytes are later compared one for one with what the
            // server returns for the offer.
            var picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            using (var app = market("admin@college.test", "admin1", db => { }))
            {
                app.act("click WindowUserSett/btn_close");
                app.act("click MainPanel/btnAddMarket");
                app.act("click WindowMarketSeller/btnAddMarket");
                app.see("WindowEditMarket/itemHeader [input] \"\"");
                foreach (var field in new[] { "itemHeader Блины", "text Блины с мёдом", "coins 50", "count 10", "uniq 1" }) app.act("type WindowEditMarket/" + field);
                // itemGroup 2 is stored as "eat"; type 2 and status 1 are stored as given.
                foreach (var choice in new[] { "itemType 2", "itemStatus 1", "itemGroup 2" }) app.act("select WindowEditMarket/" + choice);
                app.act("click WindowEditMarket/btnSeller");
                app.see("GlobalUserFind/UserName \"Столовая\\nseller\"");
                app.act("click WindowFindUser/userScroll/GlobalUserFind/onSelect");
                app.see("WindowEditMarket/Seller \"Столовая\"");
                app.act("click WindowEditMarket/btn_ok");
                // app.row finds the list row with header Блины, so later clicks need no index.
                var pancakes = app.row("Header \"Блины\"", "WindowMarketSeller/listContent");
                // The new offer is market row 4. Its seller is 5, the account picked in the find
                // window, not the admin who created it.
                var row = app.db.row("market", 4);
                Assert.Equal(new[] { "Блины с мёдом", "2", "1", "eat" }, new[] { "text", "type", "status", "group" }.Select(k => (string)row[k]));
                Assert.Equal(new[] { 50, 10, 5 }, new[] { "coins", "cnt", "seller" }.Select(k => (int)row[k]));

                app.act("click " + pancakes + "/btnEdit");
                app.see("WindowEditMarket/itemHeader [input] \"Блины\"");
                app.act("file " + picture);
                app.act("click WindowEditMarket/btnAddImage");
                Assert.True(app.until(() => app.db.rows("media").Any()), app.show());
                // The market shows the picture that getmedia serves for the offer's id.
                var url = Queries.getMediaUrl("", "content", "market", "4");
                var served = new MemoryStream();
                // The URL from getMediaUrl for market id 4 is fetched with a plain HttpClient
                // outside the app. The body must equal the file written above.
                new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, url)).Content.ReadAsStream().CopyTo(served);
                Assert.Equal(File.ReadAllBytes(picture), served.ToArray());
                app.act("click WindowEditMarket/btn_close");
                app.act("click WindowMarketSeller/btn_close");

                // The seller may change only the stock and the status of his offer.
                relogin(app, "seller@college.test", "seller1");
                app.act("click WindowUserSett/btn_close");
                app.act("click MainPanel/btnAddMarket");
                app.act("click " + app.row("Header \"Блины\"", "WindowMarketSeller/listContent") + "/btnEdit");
                // For the seller, the header input is absent and the image button is disabled,
                // while the count stays editable.
                var shown = app.see("WindowEditMarket/count [input] \"10\"");
                Assert.DoesNotContain("WindowEditMarket/itemHeader", shown);
                Assert.Contains("WindowEditMarket/btnAddImage [button, not interactable]", shown);
                // btnAddCount raises the stock by one, from 10 to 11, in both the list and market
                // row 4.
                app.act("click WindowEditMarket/btnAddCount");
                app.act("click WindowEditMarket/btn_ok");
                app.see("/Count \"11 шт\"");
                Assert.Equal(11, (int)app.db.row("market", 4)["cnt"]);
            }
            File.Delete(picture);
        }

        [Fact]
        public void TheSellerRedeemsACodeOnceAndUnknownOrOthersCodesAreRefused()
        {
            using (var app = market("seller@college.test", "seller1", db =>
            {
                // Both codes belong to the student. The lunch is this seller's offer, while the
                // premium is the admin's.
                bought(db, 3, db.row("market", 3), "11111111");
                bought(db, 3, db.row("market", 1), "22222222");
            }))
            {
                app.act("click WindowUserSett/btn_close");
                // An unknown code and a code for another seller's offer get the same not-found
                // reply.
                foreach (var code in new[] { "99999999", "22222222" })
                {
                    redeem(app, code);
                    app.see("WindowInfo/text \"Код не найден\"");
                    app.act("click WindowInfo/btn_ok");
                    app.act("click WindowMarketCode/btn_close");
                }
                redeem(app, "11111111");
                var shown = app.see("WindowMarketCode/mess \"11111111\"");
                Assert.Contains("WindowMarketCode/item_header \"Обед\"", shown);
                app.act("click WindowMarketCode/btn_ok");
                // The same code given a second time is refused as already used.
                redeem(app, "11111111");
                app.see("WindowInfo/text \"Код уже использован\"");
            }
        }

        [Fact]
        public void WithTheMarketClosedPricesAreMaskedAndBuyingIsOffButASellersSavedLoginOpensIt()
        {
            // A fresh folder shared by both runs below and deleted at the end.
            var data = Path.Combine(Path.GetTempPath(), "apptest-market-" + Guid.NewGuid().ToString("N"));
            // Setting market to "0" closes the market. The second run reapplies it to its own db
            // before start.
            Action<Db> closed = db => db.config["sett"]["market"] = "0";
            string auth;
            using (var app = market("student@college.test", "student1", closed, data))
            {
                app.act("click hud/btnMarket");
                // Prices show as "# #" and stock as "#", and the buy window opens without its buy
                // button.
                var shown = app.see("MarketItem[3]/Coins \"# #\"");
                Assert.Contains("MarketItem[3]/Count \"#\"", shown);
                app.act("click MarketItem[3]/btnBuy");
                shown = app.see("WindowBuyMarket/marketItem/Header \"Обед\"");
                Assert.DoesNotContain("WindowBuyMarket/btnBuy", shown);
                app.act("click WindowBuyMarket/btn_close");
                relogin(app, "seller@college.test", "seller1", save: true);
                // The seller's auth value is copied into the second run's db, so the login saved
                // in the shared folder is accepted there.
                auth = (string)app.db.row("users", 5)["auth"];
            }
            using (var app = new AppRun(start: false, dataFolder: data))
            {
                closed(app.db);
                app.db.row("users", 5)["auth"] = auth;
                app.start();
                // The HUD shows the seller with no login step. For this account the closed market
                // shows real prices and an active buy button.
                app.see("hud/userName \"Столовая\"");
                app.idle();
                app.act("click hud/btnMarket");
                app.see("MarketItem[3]/Coins \"50\"");
                app.act("click MarketItem[3]/btnBuy");
                app.see("WindowBuyMarket/btnBuy [button]");
            }
            Directory.Delete(data, true);
        }
    }
}
