/*
 * Loads the app configuration file data.json at startup and spreads its sections into static
 * Settings fields, Main.User's group-type map and image settings, then marks the model as inited.
 * init fetches the file, keeps a local copy and falls back to that copy when the fetch fails,
 * resolving its promise after onGetData has run. getDayOfControl and getSpecDay read RitmTime,
 * whose keys have the form "course-type", with the type taken from getGroupType. The string
 * constants are table names used as keys into server payloads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CSharpDeferred;
using RSG;
using Logic;
using SimpleJSON;
using ExternalScripts;

namespace Logic {
	public class Model {
		private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

		/// <summary>
		/// Returns the shared instance held in Main.Static.
		/// </summary>
		public static Model Instance {
			get {
				return Main.Static;
			}
		}

		public static bool userInited = false;
		public static string MY_USER = "my_user";

		#region db table
		public static string USER_TABLE = "m_users";
		public static string USER_TABLE_ZIP = "m_users_zip";
		public static string CHAT_TABLE = "m_chats";
		public static string PERSCHAT_TABLE = "m_pers";
		public static string CHAT_USER_TABLE = "m_chatusers";
		public static string CHAT_MESS_TABLE = "m_chatstext";
		public static string CHAT_NEW_MESS = "new_mess";
		public static string CHAT_TASK_TABLE = "m_tasks";
		public static string CHAT_TASKRES_TABLE = "m_taskres";
		public static string CHAT_PARS_TABLE = "m_pars";
		public static string CHAT_PARSDATA_TABLE = "m_pars_data";
		public static string CHAT_SYSTEM = "m_system";
		public static string SHEDULE_TABLE = "1c_shedule";
		public static string SHEDULE_PREP_TABLE = "1c_prepshedule";
		public static string SHEDULE_GROUP_TABLE = "1c_grhedule";
		public static string SHEDULE_PLAN_TABLE = "1c_plan";
		public static string RARING_TABLE = "m_rating";
		public static string MEDIA_TABLE = "m_media";
		public static string NEWS_TABLE = "m_news";
		public static string ITEMS_TABLE = "m_items";
		public static string MARKET_TABLE = "m_market";
		public static string PRIZE_TABLE = "m_prize";
		public static string PRIZE_DROP_TABLE = "m_prize_drop";
		public static string PRIZE_USER = "m_prize_user";
		public static string USER_TOP = "m_top";
		public static string USER_TOP_HISTORY = "m_tophistory";
		public static string MARKET_SELLER = "m_seller";
		public static string VICTORINA_LIST = "m_victorina";
		public static string VICTORINA_CALENDAR = "m_vict_calendar";
		public static string VICTORINA_QUESTIONS = "m_vict_question";
		public static string VICTORINA_ANSWER = "m_vict_answer";
		public static string VICTORINA_TOP = "m_victorina_top";
		public static string CONTENT = "m_content";
		public static string CALENDAR_TABLE = "m_calendar";
		public static string BOOK_TABLE = "book";
		public static string BOOK_READ = "bookread";
		#endregion

		public Model() {
		}

        /// <summary>
        /// Uses the game timer once the model and user exist, otherwise falls back to
        /// User.getTimeNow.
        /// </summary>
        public static int getServerTime() {
			if (Instance != null && Main.User != null) {
				return GameTimer.get();
			} else {
				return User.getTimeNow();
			}
        }
        
		/// <summary>
		/// Each branch below resolves the promise and none rejects it, so callers continue whether
		/// the configuration came from the server or from the saved copy.
		/// </summary>
		public IPromise<object> init() {
            Deferred deferred = new Deferred();

            log.info("start load model");
			WindowLoading.setText("загрузка конфигурации");
			string local_file = Settings.localFiles + "data";

            Queries.getJsonData("data.json").Then(data => {
                // Stores the raw response under the same path as local_file, which the fallback
                // branches read.
                BaseUtils.SaveData(data, Settings.localFiles + "data", false, false);
                onGetData(JSONNode.Parse((string)data));
                deferred.resolve(null);
            }, error => {
                // Standalone builds retry once, over the same protocol, before using the saved copy;
                // other builds go straight to the saved copy.
                if (Main.BUILD_STANDALONE) {
                    WindowLoading.setText("повторная загрузка конфигурации");
					Queries.getJsonData("data.json").Then(data => {
						onGetData(JSONNode.Parse((string)data));
						BaseUtils.SaveData(data, local_file, false, false);
                        deferred.resolve(null);
                    }, error2 => {
						// The saved copy is parsed to a node and its string value is parsed again
						// before use.
						JSONNode all = JSON.Parse(BaseUtils.LoadData(local_file));
						onGetData(JSONNode.Parse((string)all));
                        deferred.resolve(null);
                    });
                } else {
                    JSONNode all = JSON.Parse(BaseUtils.LoadData(local_file));
                    onGetData(JSONNode.Parse((string)all));
                    deferred.resolve(null);
                }
            });
			
            return deferred.promise;
		}


		/// <summary>
		/// Every section is optional and a missing key leaves its setting untouched, while present
		/// prize, ritm and oop sections replace their dictionary wholesale. modelInited is set even
		/// when data is null.
		/// </summary>
		private void onGetData(JSONNode data) {
			log.info("start parse model");
            WindowLoading.setText("обработка конфигурации");

            if (data != null) {
				if (data["roles"] != null) {
					foreach (KeyValuePair<string, JSONNode> item in data["roles"]) {
                        // Roles are upserted, so roles absent from this payload keep their earlier
                        // values.
                        if (Settings.role_settings.ContainsKey(item.Key)) Settings.role_settings[item.Key] = item.Value;
                        else Settings.role_settings.Add(item.Key, item.Value);
                    }
				}

				if (data["sett"] != null) {
					if (data["sett"]["dt"] != null) {
						// Clamped to at least 5, e.g. dt 2 gives 5 and dt 30 stays 30.
						Settings.refreshTime = Mathf.Max(5,(int)data["sett"]["dt"]);
                    }
                    if (data["sett"]["logochat"] != null) {
                        // int.Parse throws on a non-numeric value.
                        WindowGetImage.imgSett[AllTypes.IMG_CHAT_LOGO] = int.Parse((string)data["sett"]["logochat"]);
                    }
                    if (data["sett"]["logotask"] != null) {
                        WindowGetImage.imgSett[AllTypes.IMG_TASK_LOGO] = int.Parse((string)data["sett"]["logotask"]);
                    }
					if (data["sett"]["cache"] != null) {
						Settings.cacheVer = (int)data["sett"]["cache"];
					}
					if (data["sett"]["day"] != null) {
						Settings.day = (int)data["sett"]["day"];
					}
					if (data["sett"]["daycoins"] != null) {
						Settings.daycoins = (int)data["sett"]["daycoins"];
					}
					if (data["sett"]["market"] != null) {
						// Only the exact string "1" turns the market on; any other value turns it
						// off.
						Settings.SHOW_MARKET = (data["sett"]["market"] == "1");
					}
					if (data["sett"]["archp"] != null) {
						Settings.ArchivePersonalDay = (int)data["sett"]["archp"];
					}
					if (data["sett"]["prize"] != null) {
                        // Keys 1 to 7 map to the BALL_ constants in this fixed order, and every
                        // one of them must be present in the prize object.
                        Settings.prizeRitmTime = new Dictionary<int, int>();
                        Settings.prizeRitmTime.Add(1, (int)data["sett"]["prize"][AllTypes.BALL_TK1]);
                        Settings.prizeRitmTime.Add(2, (int)data["sett"]["prize"][AllTypes.BALL_TK2]);
                        Settings.prizeRitmTime.Add(3, (int)data["sett"]["prize"][AllTypes.BALL_PK1]);
                        Settings.prizeRitmTime.Add(4, (int)data["sett"]["prize"][AllTypes.BALL_TK3]);
                        Settings.prizeRitmTime.Add(5, (int)data["sett"]["prize"][AllTypes.BALL_TK4]);
                        Settings.prizeRitmTime.Add(6, (int)data["sett"]["prize"][AllTypes.BALL_PK2]);
						Settings.prizeRitmTime.Add(7, (int)data["sett"]["prize"][AllTypes.BALL_Exam]);
					}
					if (data["sett"]["ritm"] != null) {
						Settings.RitmTime = new Dictionary<string, Dictionary<string, System.DateTime>>();
						foreach (KeyValuePair<string, JSONNode> row in data["sett"]["ritm"]) {
							// Each ritm row lists comma-separated course keys; for every non-empty
							// one, each field of the row whose name is in AllTypes.TYPE_PAR is
							// stored as a DateTime from its timestamp. A later row overwrites an
							// earlier one for the same course and field.
							string[] groups = ((string)row.Value["course"]).Split(',');
							foreach (string agrp in groups) {
								if (agrp == "") continue;
								if (!Settings.RitmTime.ContainsKey(agrp)) Settings.RitmTime.Add(agrp, new Dictionary<string, System.DateTime>());
								foreach (KeyValuePair<string, JSONNode> r in row.Value) {
									if (AllTypes.TYPE_PAR.ContainsKey(r.Key)) {
										if (Settings.RitmTime[agrp].ContainsKey(r.Key))
											Settings.RitmTime[agrp][r.Key] = BaseUtils.TimestampToDate((long)r.Value);
										else Settings.RitmTime[agrp].Add(r.Key, BaseUtils.TimestampToDate((long)r.Value));
									}
								}
							}
						}
					}
                    if (data["sett"]["grtype"] != null) {                        
                        if (data["sett"]["grtype"]["mag"] != null) {
                            string[] mags = data["sett"]["grtype"]["mag"].Value.Split(',');
                            foreach (string gr in mags) {
                                // A group listed under several types keeps the first type added,
                                // and entries from earlier loads are never replaced; groups not
                                // listed at all fall back to "b" in getGroupType.
                                if (!Main.User.groupsType.ContainsKey(gr)) Main.User.groupsType.Add(gr, "m");
                            }
						}
                        if (data["sett"]["grtype"]["spec"] != null) {
                            string[] specs = data["sett"]["grtype"]["spec"].Value.Split(',');
                            foreach (string gr in specs) {
                                if (!Main.User.groupsType.ContainsKey(gr)) Main.User.groupsType.Add(gr, "s");
                            }
                        }
                        if (data["sett"]["grtype"]["asp"] != null) {
                            string[] asps = data["sett"]["grtype"]["asp"].Value.Split(',');
                            foreach (string gr in asps) {
                                if (!Main.User.groupsType.ContainsKey(gr)) Main.User.groupsType.Add(gr, "a");
                            }
                        }
                    }                    
                    if (data["sett"]["prizedrop"] != null) {
                        if (data["sett"]["prizedrop"]["c"] != null) {
							Settings.PrizeCoins = (int)data["sett"]["prizedrop"]["c"];
                        }
						if (data["sett"]["prizedrop"]["m"] != null) {
							Settings.PrizeMoney = (int)data["sett"]["prizedrop"]["m"];
						}
                    }                    
				    if (data["sett"]["oop"] != null) {						
                        Settings.oopDocs = new Dictionary<int, string>();
                        // Each entry is stored as "name|url", and all six numbered entries are
                        // read.
                        Settings.oopDocs.Add(1, (string)data["sett"]["oop"]["1"]["name"]+"|"+ (string)data["sett"]["oop"]["1"]["url"]);
                        Settings.oopDocs.Add(2, (string)data["sett"]["oop"]["2"]["name"] + "|" + (string)data["sett"]["oop"]["2"]["url"]);
                        Settings.oopDocs.Add(3, (string)data["sett"]["oop"]["3"]["name"] + "|" + (string)data["sett"]["oop"]["3"]["url"]);
                        Settings.oopDocs.Add(4, (string)data["sett"]["oop"]["4"]["name"] + "|" + (string)data["sett"]["oop"]["4"]["url"]);
                        Settings.oopDocs.Add(5, (string)data["sett"]["oop"]["5"]["name"] + "|" + (string)data["sett"]["oop"]["5"]["url"]);
                        Settings.oopDocs.Add(6, (string)data["sett"]["oop"]["6"]["name"] + "|" + (string)data["sett"]["oop"]["6"]["url"]);
                    }
				}
				
				if (data["ver"] != null) {
					int ver = (int)data["ver"];
					// verios and verwin are read whenever ver is present; the value used depends
					// on the build flag, and with no flag set serverVersion is not changed.
					int iosVer = (int)data["verios"];
					int winVer = (int)data["verwin"];
					if (Main.BUILD_ANDROID) Settings.serverVersion = ver;
					else if (Main.BUILD_IOS) Settings.serverVersion = iosVer;
					else if (Main.BUILD_STANDALONE) Settings.serverVersion = winVer;

					// A local version lower than the server's opens the app-update window.
					if (Settings.version < Settings.serverVersion) {
						WindowLoadApp.show(true);
					}
				}
			}

			Main.modelInited = true;
		}

		/// <summary>
		/// group must contain "-": "2-ABC" splits into course "2" and group "ABC", and with ABC not
		/// listed in groupsType the lookup key becomes "2-b".
		/// </summary>
		public static System.DateTime getDayOfControl(string group, string control) {
            string[] cc = group.Split("-");
            string course = cc[0];
            group = cc[1];
            course = course + "-" + getGroupType(group);
			// Adding 86399 seconds, one second short of a day, moves a midnight timestamp to
			// 23:59:59 of that day. When the course or control is missing, the current time is
			// returned.
			if (Settings.RitmTime.ContainsKey(course) && Settings.RitmTime[course].ContainsKey(control))
				return Settings.RitmTime[course][control].AddSeconds(86399d);
			else return System.DateTime.Now;
		}

        public static string getGroupType(string group) { 
            if (Main.User.groupsType.ContainsKey(group)) return Main.User.groupsType[group];
            return "b";
		}

        /// <summary>
        /// Groups every RitmTime entry that falls on the given calendar day by control, then by
        /// course name, comparing dates as dd.MM.yyyy strings so the time of day is ignored.
        /// </summary>
        public static string getSpecDay(System.DateTime day) { // получаем список групп и рит в зависимости от даты
            Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();
            foreach (var rt in Settings.RitmTime) {
                foreach (var rc in rt.Value) {
                    if (rc.Value.ToString("dd.MM.yyyy") == day.ToString("dd.MM.yyyy")) {
                        if (!data.ContainsKey(rc.Key)) data.Add(rc.Key, new Dictionary<string, string>());
                        // A key such as "1-b" splits into course number "1" and type "b"; the type
                        // goes to AllTypes.NameCourse, and numbers sharing a name are joined with
                        // commas.
                        string[] cc = rt.Key.Split('-');
                        string course = AllTypes.NameCourse(cc[1]);
                        if (data[rc.Key].ContainsKey(course)) data[rc.Key][course] += "," + cc[0];
                        else data[rc.Key].Add(course, cc[0]);
                    }
                }
            }

            string mess = "";
            if (data.Count > 0) {
                foreach (var pr in data) {
                    string tt = pr.Key;
                    if (AllTypes.TYPE_PAR.ContainsKey(pr.Key)) tt = AllTypes.TYPE_PAR[pr.Key];
                    mess += tt + "-";
                    foreach (var dt in pr.Value) {
                        mess += dt.Key + " " + dt.Value + " курс,\n";
                    }
                    // Drops the trailing ",\n" of the last course line before ";\n\n" closes this
                    // control.
                    mess = mess.Substring(0, mess.Length - 2);
                    mess += ";\n\n";
                }
                // Removes the final ";\n\n". Example: one control on courses "1-b" and "2-b"
                // builds "T-N 1,2 курс,\n", is trimmed and closed, and ends as "T-N 1,2 курс",
                // with T its TYPE_PAR label and N the NameCourse of "b".
                mess = mess.Substring(0, mess.Length - 3);

                return mess;
            }

            return "";
        }
	}
}
