/*
 * Shows a seller's market view with two tabs. "market" lists entries from Main.User.items.market,
 * and "items" shows per-item counts grouped as on sale, sold or timed out. The items data is
 * fetched with Queries.sellerMarket on the first switch to that tab and kept in itemSeller, so
 * later switches redraw from it without asking again. refresh reads the tab field and rebuilds
 * that tab's content. init wires the buttons, and the add button, shown only to admins, passes
 * refresh to the edit window.
 */
using System.Collections.Generic;
using Base;
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowMarketSeller : CommonWindow {
    /// <summary>
    /// One row of the items tab: the item id, which of the three status strings it belongs to, and
    /// the count read from the server's "sum" field.
    /// </summary>
    public class sellerStats {
        public int id;

        public string type;

        public int cnt;
    }

    /// <summary>
    /// These three strings serve both as the type stored in sellerStats and as the key prefix in
    /// itemSeller, so one item id can appear once per status.
    /// </summary>
    public static string ITEM_SELLER = "в продаже";

    public static string ITEM_SELLED = "продано";

    public static string ITEM_SELTIME = "вышло время";

    public ScrollRect listContent;

    public ScrollRect statsContent;

    public GameObject listSeller;

    public GameObject listSelled;

    public GameObject listSelTime;

    public Button btnAddMarket;

    public Button btnMarket;

    public Button btnItems;

    public Button updateItems;

    /// <summary>
    /// Holds either "market" or "items", and refresh compares it by exact text.
    /// </summary>
    private string tab = "market";

    /// <summary>
    /// Stays null until the first successful sellerMarket reply. The items button uses null to
    /// decide whether to fetch.
    /// </summary>
    private Dictionary<string, sellerStats> itemSeller;

    public static void show(System.Action _close = null, string pref = "WindowMarketSeller") {
        if (isWindowOpen(pref)) {
            return;
        }
        var go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 0f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowMarketSeller>();
        window.name = pref;
        window.addBack(go);
        window.close_callback = _close;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }

    public override void init() {
        base.init();
        // refresh runs before the tab buttons are wired. tab is still "market" at this point, so
        // the first draw is the market list.
        refresh();
        btnAddMarket.gameObject.SetActive(Main.User.isAdmin);
        btnAddMarket.onClick.RemoveAllListeners();
        btnAddMarket.onClick.AddListener(delegate {
            WindowEditMarket.show(null, refresh);
        });
        btnMarket.onClick.RemoveAllListeners();
        btnMarket.onClick.AddListener(delegate {
            tab = "market";
            refresh();
        });
        btnItems.onClick.RemoveAllListeners();
        btnItems.onClick.AddListener(delegate {
            tab = "items";

            if (itemSeller == null) {
                getItems();
            } else {
                refresh();
            }
        });
    }

    private void refresh() {
        var market = Main.User.items.market;
        // The market list is cleared on every refresh, even when the items tab is active, so it
        // holds no stale rows when the user switches back.
        BaseUtils.RemoveAllChildren(listContent.content.transform);

        if (tab == "market") {
            listContent.gameObject.SetActive(value: true);
            statsContent.gameObject.SetActive(value: false);

            foreach (var marketEntry in market) {
                // Admins see every entry, while other users see only entries whose seller id
                // equals their own. These rows have buying disabled and get refresh as their
                // callback.
                if (Main.User.isAdmin || Main.User.id == marketEntry.Value.seller) {
                    AssetManager.getPrefab("Objects/MarketItem", listContent.content.transform)
                        .GetComponent<ShowMarketItem>()
                        .init(marketEntry.Value, buyEnabled: false, refresh);
                }
            }
        }

        if (tab == "items") {
            listContent.gameObject.SetActive(value: false);
            statsContent.gameObject.SetActive(value: true);
            // parent starts at listSeller, and each item picks its list by its type string. A type
            // matching none of the three keeps the list chosen for the previous item.
            var parent = listSeller;
            BaseUtils.RemoveAllChildren(listSeller.transform);
            BaseUtils.RemoveAllChildren(listSelled.transform);
            BaseUtils.RemoveAllChildren(listSelTime.transform);

            // Iterating here needs itemSeller to be filled. The items button calls refresh
            // directly only once itemSeller is not null; otherwise it goes through getItems first.
            foreach (var item in itemSeller) {
                if (item.Value.type == ITEM_SELLER) {
                    parent = listSeller;
                } else if (item.Value.type == ITEM_SELLED) {
                    parent = listSelled;
                } else if (item.Value.type == ITEM_SELTIME) {
                    parent = listSelTime;
                }

                AssetManager.getPrefab("Objects/SellerItem", parent.transform).GetComponent<ShowSellerItem>().init(item.Value.id, item.Value.cnt);
            }
        }
    }

    private void getItems() {
        Queries.sellerMarket(
            delegate (JSONNode data) {
                // Each reply builds a new dictionary, so counts never pile up on top of earlier
                // results.
                itemSeller = new Dictionary<string, sellerStats>();

                if (data != null) {
                    // The three blocks read the on-sale, sold and timed-out objects, each mapping
                    // an item id key to an object holding a "sum". Keys are prefixed with the
                    // status: item 12 on sale becomes ITEM_SELLER followed by "12". The same id
                    // under another status is added as a separate entry.
                    if (data[Model.MARKET_SELLER] != null) {
                        string status = ITEM_SELLER;

                        foreach (var onSaleEntry in data[Model.MARKET_SELLER]) {
                            // Empty keys are skipped, and every other key is turned into an id by
                            // BaseUtils.toInt.
                            if (onSaleEntry.Key != "") {
                                int itemId = BaseUtils.toInt(onSaleEntry.Key);
                                string key = ITEM_SELLER + itemId;

                                // When the key already exists the entry is updated in place, so
                                // the last value for that key wins.
                                if (itemSeller.ContainsKey(key)) {
                                    itemSeller[key].id = itemId;
                                    itemSeller[key].type = status;
                                    itemSeller[key].cnt = onSaleEntry.Value["sum"];
                                } else {
                                    itemSeller.Add(key, new sellerStats {
                                        id = itemId,
                                        type = status,
                                        cnt = onSaleEntry.Value["sum"]
                                    });
                                }
                            }
                        }
                    }

                    if (data["m_selled"] != null) {
                        string status = ITEM_SELLED;

                        foreach (var soldEntry in data["m_selled"]) {
                            if (soldEntry.Key != "") {
                                int itemId = BaseUtils.toInt(soldEntry.Key);
                                string key = ITEM_SELLED + itemId;

                                if (itemSeller.ContainsKey(key)) {
                                    itemSeller[key].id = itemId;
                                    itemSeller[key].type = status;
                                    itemSeller[key].cnt = soldEntry.Value["sum"];
                                } else {
                                    itemSeller.Add(key, new sellerStats {
                                        id = itemId,
                                        type = status,
                                        cnt = soldEntry.Value["sum"]
                                    });
                                }
                            }
                        }
                    }

                    if (data["m_seltime"] != null) {
                        string status = ITEM_SELTIME;

                        foreach (var expiredEntry in data["m_seltime"]) {
                            if (expiredEntry.Key != "") {
                                int itemId = BaseUtils.toInt(expiredEntry.Key);
                                string key = ITEM_SELTIME + itemId;

                                if (itemSeller.ContainsKey(key)) {
                                    itemSeller[key].id = itemId;
                                    itemSeller[key].type = status;
                                    itemSeller[key].cnt = expiredEntry.Value["sum"];
                                } else {
                                    itemSeller.Add(key, new sellerStats {
                                        id = itemId,
                                        type = status,
                                        cnt = expiredEntry.Value["sum"]
                                    });
                                }
                            }
                        }
                    }
                }

                // refresh runs even when data is null, which draws an empty items tab.
                refresh();
            },
            delegate (string mess) {
                // On failure, tab goes back to "market" without a redraw. itemSeller stays null,
                // so the next press of the items button asks the server again.
                tab = "market";
            });
    }
}
