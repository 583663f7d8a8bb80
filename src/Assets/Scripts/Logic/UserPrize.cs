/*
 * Maps prize records from server JSON into plain fields. UserPrize holds seven numbered mark/count
 * pairs read from m1–m7 and cnt1–cnt7. UserPrizeDrop holds one prize grant with its text, sender,
 * coin and money amounts, type, image and status. Both fill their fields only through update, so
 * calling it again overwrites every field from the new node.
 */
using SimpleJSON;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class UserPrize
    {
        public int id;
        public int uid;
        public string prize;
        public int mark1, count1;
        public int mark2, count2;
        public int mark3, count3;
        public int mark4, count4;
        public int mark5, count5;
        public int mark6, count6;
        public int mark7, count7;
        public int time;

        public UserPrize(JSONNode data)
        {
            update(data);
        }
        public void update(JSONNode data)
        {
            id = data["id"];
            uid = data["uid"];
            prize = data["prize"];
            mark1 = data["m1"];
            mark2 = data["m2"];
            mark3 = data["m3"];
            mark4 = data["m4"];
            mark5 = data["m5"];
            mark6 = data["m6"];
            mark7 = data["m7"];
            count1 = data["cnt1"];
            count2 = data["cnt2"];
            count3 = data["cnt3"];
            count4 = data["cnt4"];
            count5 = data["cnt5"];
            count6 = data["cnt6"];
            count7 = data["cnt7"];
            time = data["tm"];
        }
        /// <summary>
        /// Maps 1–7 to count1–count7; any other number, such as 0 or 8, gives 0.
        /// </summary>
        public int getCount(int num)
        {
            if(num == 1) return count1;
            if (num == 2) return count2;
            if (num == 3) return count3;
            if (num == 4) return count4;
            if (num == 5) return count5;
            if (num == 6) return count6;
            if (num == 7) return count7;
            return 0;
        }
    }
    public class UserPrizeDrop
    {
        public int id;
        public int uid;
        public string prize;
        public string text;
        public int from;
        public int coins;
        public int money;
        public int time;
        public string type;
        public string img;
        public int status;
        public UserPrizeDrop(JSONNode data)
        {
            update(data);
        }
        public void update(JSONNode data)
        {
            id = data["id"];
            uid = data["uid"];
            prize = data["prize"];
            text = data["text"];
            from = data["from"];
            coins = data["coins"];
            money = data["money"];
            status = data["status"];
            time = data["tm"];
            type = data["type"];
            img = data["img"];
        }
    }
}
