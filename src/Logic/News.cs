/*
 * Keeps news entries keyed by id and decides which of them to show as popups. update merges a
 * server payload into All. checkWindowPopup compares each active entry's popup interval against
 * the last-shown times kept in the "news" user pref, shows the entries that are due and writes the
 * pref back.
 */
using System.Collections.Generic;
using Base;
using ExternalScripts;
using SimpleJSON;

namespace Logic {
	public class News {
        public Dictionary<string, NewsData> All;
        private static Logger log = LogContext.getLogger(typeof(Model));

		public News() {
            All = new Dictionary<string, NewsData>();
        }

		/// <summary>
		/// Returns true when at least one row with a non-empty key was stored or updated.
		/// </summary>
		public bool update(JSONNode data) {
            bool isNews = false;
			if (data != null && data[Model.NEWS_TABLE] != null) {
				foreach (KeyValuePair<string, JSONNode> row in data[Model.NEWS_TABLE]) {
					try {
						if (row.Key != "") {
                            // Entries are looked up and stored by the numeric form of the key.
                            string id = BaseUtils.toInt(row.Key).ToString();
							if (All.ContainsKey(id)) All[id].update(row.Value);
							else All.Add(id, new NewsData(row.Value));
							isNews = true;
						}
					} catch {
                        log.error("Error news : " + row.Key);
                    }
				}
			}
            
			return isNews;
		}
        
        public void checkWindowPopup() {
            string shownPref = Main.User.getStringPref("news");
            if (shownPref == null) shownPref = "";
            Dictionary<string, string> lastShown = BaseUtils.ParseQueryString(shownPref);
            bool isChange = false;

            foreach (var row in All) {
                if (row.Value.status == AllTypes.NEWS_OFF) continue;
                if (row.Value.popup <= 0) continue;
                // popup is in hours, so popup 0.5 shows the entry again 1800 seconds after its
                // last showing; an id with no record is shown at once.
                if (!lastShown.ContainsKey(row.Value.id) || BaseUtils.toInt(lastShown[row.Value.id]) + row.Value.popup*3600 < User.getTimeNow()) {
                    WindowShowNews.show(row.Value);
                    isChange = true;

                    if (!lastShown.ContainsKey(row.Value.id)) lastShown.Add(row.Value.id, User.getTimeNow().ToString());
                    else lastShown[row.Value.id] = User.getTimeNow().ToString();
				}
            }

            // Drops records for ids no longer in All, so the pref only holds current news.
            Dictionary<string, string> keptShown = new Dictionary<string, string>();
            foreach (var row in lastShown) {
                if (All.ContainsKey(row.Key)) keptShown.Add(row.Key, row.Value);
                else isChange = true;
            }

            // The pref is written only when a popup was shown or a record was dropped.
            if (isChange) {
                Main.User.setPref("news", BaseUtils.GetQueryString("", keptShown));
            }
        }
    }
}
