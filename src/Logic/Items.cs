/*
 * Keeps two maps keyed by numeric id, the market catalogue and the user's own items, merged from a
 * server payload, and derives which owned item grants premium. update fills market before items
 * and then recomputes premiumItem. isPremium and timePremium read that cached item, and isPremium
 * re-runs the search once it has expired; the search also removes expired items from the items
 * map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Base;
using SimpleJSON;
using UnityEngine;
using Assets.Scripts.Logic;
using ExternalScripts;

namespace Logic {
	public class Items {
        public Dictionary<int, UserItem> items;
        public Dictionary<int, MarketItem> market;
        public UserItem premiumItem { get; private set; }
        private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

		public Items() {
			items = new Dictionary<int, UserItem>();
            market = new Dictionary<int, MarketItem>();
        }

        /// <summary>
        /// Rows are upserted by BaseUtils.toInt of the key; empty keys are skipped, and a row that
        /// throws is logged and skipped without stopping the rest.
        /// </summary>
        public void update(JSONNode data) {
            if (data != null && data[Model.MARKET_TABLE] != null) {
                foreach (KeyValuePair<string, JSONNode> row in data[Model.MARKET_TABLE]) {
                    try {
                        if (row.Key != "") {
                            int indx = BaseUtils.toInt(row.Key);
                            if (market.ContainsKey(indx)) market[indx].update(row.Value);
                            else market.Add(indx, new MarketItem(row.Value));
                        }
                    } catch {
                        log.error("Error market : " + row.Key);
                    }
                }
            }

            if (data != null && data[Model.ITEMS_TABLE] != null) {
                foreach (KeyValuePair<string, JSONNode> row in data[Model.ITEMS_TABLE]) {
                    try {
                        if (row.Key != "") {
                            int indx = BaseUtils.toInt(row.Key);
                            if (items.ContainsKey(indx)) items[indx].update(row.Value);
                            else items.Add(indx, new UserItem(row.Value));
                        }
                    } catch {
                        log.error("Error item : " + row.Key);
                    }
                }
            }
            premiumItem = getPremiumItem();
        }

		public MarketItem getItem(int itemId) {
            if (market.ContainsKey(itemId)) return market[itemId];
            return null;
		}

        /// <summary>
        /// An item with a positive time earlier than GameTimer.get() is collected for removal; the
        /// first item of type ITEM_PREMIUM whose time is still ahead is returned. Collected keys
        /// are removed only when the loop ends without a match, and items with time 0 are neither
        /// removed nor premium.
        /// </summary>
        private UserItem getPremiumItem() {
            List<int> keys = new List<int>();

            foreach (var it in items) {
                if (it.Value.time > 0 && it.Value.time < GameTimer.get()) { // время вышло
                    keys.Add(it.Key);
                } else if (it.Value.market_item.type == AllTypes.ITEM_PREMIUM && it.Value.time > GameTimer.get()) {
                    return it.Value;
                }
            }
            // Keys are removed after the loop because changing a Dictionary while enumerating it
            // throws.
            if (keys.Count > 0) {
                for (int i = 0; i < keys.Count; i++) {
                    items.Remove(keys[i]);
                }
            }
            
            return null;
        }

        /// <summary>
        /// When the cached item has expired, this call reports false and replaces the cache with
        /// the result of a fresh search.
        /// </summary>
        public bool isPremium() {
            if (premiumItem != null) {
                if (premiumItem.time > GameTimer.get()) return true;
                else {
                    premiumItem = getPremiumItem();
                    return false;
                }
            }

            return false;
        }

        public int timePremium() {
            // Remaining time is clamped at zero, e.g. time 1000 with GameTimer at 1200 gives 0,
            // and at 900 gives 100.
            if (premiumItem != null) return Mathf.Max(0, premiumItem.time - GameTimer.get());
            return 0;
        }
        
	}
}
