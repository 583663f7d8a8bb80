/*
 * Holds one user's answer to a quiz and builds a key joining user id, quiz id and answer number
 * with underscores, e.g. 5, 12, 3 give "5_12_3".
 */
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class VictAnswer
    {
        public int uid;
        public int vict;
        public int num;
        public int time;

        public VictAnswer(JSONNode data)
        {
            update(data);
        }
        public void update(JSONNode data)
        {
            uid = data["uid"];
            vict = data["vict"];
            num = data["num"];
            time = data["time"];
        }
        public string getKey()
        {
            return getKey(this.uid, this.vict, this.num);
        }
        /// <summary>
        /// Static form builds the same key from plain values without an instance.
        /// </summary>
        static public string getKey(int uid, int vict, int answer)
        {
            return uid.ToString()+"_"+vict.ToString()+"_"+answer.ToString();
        }
    }
}
