/*
 * Holds one calendar entry built from a JSON node. update copies only the keys present in the
 * node, so a partial node refreshes some fields and leaves the rest. The '#'-separated group
 * string is also kept split into groupList.
 */
using System;
using System.Collections.Generic;
using ExternalScripts;
using SimpleJSON;

namespace Logic
{
    public class CalendarData
    {
        private static Logger log = LogContext.getLogger(typeof(Model));
        public string id;
        public int uid;
        public string group;
        public string text;
        public string room;
        public string prep;
        public string type;
        public string status; //"s" Ok "d" del
        /// <summary>
        /// Timestamp from which date is derived through BaseUtils.TimestampToDate.
        /// </summary>
        public int stime;
        public string dtime; //дата без времени
        public DateTime date;
        
        /// <summary>
        /// The non-empty parts of group split on '#', e.g. "A#B#" gives A and B.
        /// </summary>
        public List<string> groupList;

        public CalendarData(JSONNode data)
        {
            // Must exist before update runs, because update clears and refills it.
            groupList = new List<string>();
            update(data);
            // update sets date with stime; here it is also set when the data has no stime.
            date = BaseUtils.TimestampToDate(stime);
        }

        public void update(JSONNode data)
        {
            if (data["id"] != null)
            {
                id = (string)data["id"];
            }
            if (data["uid"] != null)
            {
                uid = (int)data["uid"];
            }
            if (data["text"] != null)
            {
                text = (string)data["text"];
            }
            if (data["room"] != null)
            {
                room = (string)data["room"];
            }

            if (data["prep"] != null)
            {
                prep = (string)data["prep"];
            }

            if (data["type"] != null)
            {
                type = (string)data["type"];
            }

            if (data["status"] != null)
            {
                status = (string)data["status"];
            }
            if (data["stime"] != null)
            {
                stime = (int)data["stime"];
                date = BaseUtils.TimestampToDate(stime);
            }

            if (data["dtime"] != null)
            {
                dtime = (string)data["dtime"];
            }
            
            if (data["group"] != null)
            {
                group = (string)data["group"];             
                
                // Cleared first so that a new group string replaces the old list instead of adding
                // to it.
                groupList.Clear();
                string[] list = ((string)data["group"]).Split("#");                
                foreach (string name in list)
                {
                    // Skips the empty parts left by leading, trailing or doubled '#'.
                    if (name!="") {
                        groupList.Add(name);
                    }                    
                }
            }
        }
    }
}
