/*
 * Holds one scheduled run of a quiz with its publication window and key-entry data, read from
 * server JSON.
 */
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class VictCalendar
    {
        public int id;              // id
        public int uid;             // id создателя
        public int vict;            // id викторины
        public string code = "";    // код ключа
        public int icode;           // порядк аввода ключа (в очередь)
        public int stime;           // дата публикации
        public int etime;           // дата последнего входа

        public VictCalendar(JSONNode data)
        {
            update(data);
        }
        public void update(JSONNode data)
        {
            // загоняем данные в переменные класса
            this.id = data["id"];
            this.uid = data["uid"];
            this.vict = data["vict"];
            // code and icode change only when present in the node, so an update without them keeps
            // the earlier values.
            if (data["code"] != null) this.code = data["code"];
            if (data["icode"] != null) this.icode = data["icode"];
            this.stime = data["stime"];
            this.etime = data["etime"];
        }
        public bool isActive()
        {
            // Active strictly inside the window: a GameTimer value equal to stime or etime counts
            // as inactive.
            if (this.stime < GameTimer.get() && this.etime > GameTimer.get())
            {
                return true;
            }
            return false;
        }
        public bool hasCode()
        {
            // Any positive icode counts as having a key; zero or below does not.
            if (this.icode > 0)
            {
                return true;
            }
            return false;
        }
    }
}
