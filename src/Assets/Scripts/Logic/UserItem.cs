/*
 * Holds one item owned by a user, filled from a server record's short keys, and links it to its
 * market entry by looking up item_id in the user's item catalog on every update.
 */
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class UserItem
    {
        public string id;
        public string uid;
        public int item_id;
        public int count;
        public int time;
        public int selled;
        public string code;
        public MarketItem market_item;

        public UserItem(JSONNode data)
        {
            update(data);
        }
        public void update(JSONNode data)
        {
            id = data["id"];
            uid = data["uid"];
            item_id = data["itid"];
            count = data["cnt"];
            time = data["tm"];
            selled = data["selled"];
            code = data["code"];
            market_item = global::Logic.Main.User.items.getItem(item_id);
        }
    }
}
