/*
 * Holds one news entry parsed from JSON. update overwrites only the fields present in the payload,
 * so the same method serves both for creation and for later partial updates.
 */
using System.Collections.Generic;
using UnityEngine;
using Base;
using SimpleJSON;
using ExternalScripts;

namespace Logic {
	public class NewsData {
		public string id;
        public int uid;
		public string header;
		public string text;
        public string fulltext;
		public string url;
		public string group;
		public int time;
		public string status;
        public string pos;
        public string widget;
        public float popup;
        public List<string> groupList;
        private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

        public NewsData(JSONNode data) {
			// groupList is created before update because update clears and refills it.
			groupList = new List<string>();
			update(data);
		}

		public void update(JSONNode data) {
			// id is read on every update, unlike the other fields, which are read only when
			// present.
			id = (string)data["id"];
            if (data["uid"] != null) uid = (int)data["uid"];
			if (data["header"] != null) header = (string)data["header"];
			if (data["text"] != null) text = (string)data["text"];
            if (data["fulltext"] != null) fulltext = (string)data["fulltext"];
            if (data["url"] != null) url = (string)data["url"];
			if (data["group"] != null) {
				group = (string)data["group"];
				groupList.Clear();
				// The group string is "#"-separated and empty parts are dropped, e.g. "#12#34#"
				// gives 12 and 34; groupList changes only when group is present.
				foreach(string gid in ((string)data["group"]).Split("#")) {
					if (gid !="") groupList.Add(gid);
				}
			}
			if (data["time"] != null) time = (int)data["time"];
			if (data["status"] != null) status = (string)data["status"];
            if (data["pos"] != null) pos = (string)data["pos"];
            if (data["widget"] != null) widget = (string)data["widget"];
            if (data["popup"] != null) popup = BaseUtils.toFloat((string)data["popup"]); // 1 = 1 час
		}
	}
}
