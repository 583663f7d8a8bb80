/*
 * Holds data objects filled from SimpleJSON nodes: BookLan describes one library book and
 * MarketItem one shop offer. Each constructor just calls update, so an existing object can be
 * refilled later from a new node with the same keys. BookLan.viewBook is a static helper that asks
 * Queries.getBook for a book and opens its reader link in WindowViewUrl.
 */
using Assets.Scripts.Show;
using Logic;
using SimpleJSON;

namespace Assets.Scripts.Logic {
	public class BookLan {
		public int id;
		public float score;
		public string title;
		public string description;
		public string year;
		public string author;
        public int pages;
        public string biblioRecord;
		public string coverUrl;
        
		/// <summary>
		/// Construction delegates to update, so new and refreshed objects are filled by the same
		/// key mapping.
		/// </summary>
		public BookLan(JSONNode data) {
			update(data);
		}

		public void update(JSONNode data) {
			id = (int)data["id"];
			score = (float)data["score"];
			title = (string)data["title"];
			description = (string)data["description"];
			year = (string)data["year"];
			author = (string)data["author"];
            pages = (int)data["pages"];
            biblioRecord = (string)data["biblioRecord"];
			// The cover link is read from the "cover" key, not "coverUrl".
			coverUrl = (string)data["cover"];
		}

        /// <summary>
        /// Returns the bibliographic record text, not the description field.
        /// </summary>
        public string getDescr() {
            return biblioRecord;
        }

        /// <summary>
        /// Only the book id is passed to Queries.getBook. The window opens only when the reply has
        /// the whole path BOOK_READ, then data, then reader_url; otherwise nothing is shown.
        /// </summary>
        public static void viewBook(string bookid) {
            Queries.getBook("", bookid, "", (data) => {
                if (data != null && data[Model.BOOK_READ] != null && data[Model.BOOK_READ]["data"] != null && data[Model.BOOK_READ]["data"]["reader_url"] != null) {
                    WindowViewUrl.show((string)data[Model.BOOK_READ]["data"]["reader_url"]);
                    
                }
            }, (data) => {

            });
        }

    }
    
    /// <summary>
    /// Shop offer read from JSON; note that count is filled from the "cnt" key.
    /// </summary>
    public class MarketItem {
		public int id;
        public int coins;
		public int rub;
        public string type;
        public string group;
        public string status;
		public int uniq;
		public int uniqsaled;
		public int count;		
		public int order;
		public string header;
		public string text;
		public string adress;
		public int time;
		public int stime;
		public int etime;
		public int seller;
        public string rub_id = "";
        public string url = "";

        public MarketItem(JSONNode data) {
			update(data);
		}

		public void update(JSONNode data) {
            id = (int)data["id"];
            coins = (int)data["coins"];
            // rub and rub_id are assigned only when their keys are present, so a refresh without
            // them keeps the earlier values (0 and "" on a new object).
            if (data["rub"] != null) {
                rub = (int)data["rub"];
            }
            if (data["rub_id"] != null) {
                rub_id = (string)data["rub_id"];
            }
			type = (string)data["type"];
			group = (string)data["group"];
            url = (string)data["url"];
            status = (string)data["status"];
			uniq = (int)data["uniq"];
			uniqsaled = (int)data["uniqsaled"];
			count = (int)data["cnt"];			
			order = (int)data["order"];
			header = (string)data["header"];
			text = (string)data["text"];
			time = (int)data["time"];
			stime = (int)data["stime"];
			etime = (int)data["etime"];
			seller = (int)data["seller"];
			adress = (string)data["adress"];
		}
	}
}
