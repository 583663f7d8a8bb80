/*
 * Keeps the client's in-memory store of chats and merges server JSON tables into it: chat rows,
 * personal chats, members, messages, tasks, task parameters and task results. Each update method
 * reads one named table from a response node. It finds the target chat either by the row's "chat"
 * field or by a personal-chat key built from a user id, then passes the row to that chat's own
 * update method. ChatTask and ChatTaskRes hold a task and its per-user results, and parse their
 * embedded data or mess strings as JSON only when those start with '{'. The rest of the file wraps
 * server requests and file pickers used to read and send chat text, edit tasks, and upload or open
 * task files; their callbacks run after Main.User.update has applied the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts.Push;
using Assets.Scripts.Logic;
using SFB;

namespace Logic {
    /// <summary>
    /// Owns every known chat and the counters derived from incoming rows; the update methods expect
    /// the chat table to be merged before the member, message, task and parameter tables that look
    /// chats up in All.
    /// </summary>
    public class Chats
    {
        /// <summary>
        /// Chats from the chat table are keyed by their id string, personal chats by
        /// ChatData.getPersChatId(partner uid), and the built-in library chat by
        /// AllTypes.LIBRARY_CHAT.
        /// </summary>
        public Dictionary<string, ChatData> All;

        /// <summary>
        /// Maps a chat key to the number of incoming messages from other users; updateNewMess
        /// increments it and nothing in this class resets it.
        /// </summary>
        public Dictionary<string, int> NewMess; // Список чатов с измененными сообщениями

		/// <summary>
		/// Task results are routed through this map by task id in updateTaskRes; a result whose
		/// task is not present here is skipped.
		/// </summary>
		public Dictionary<int, ChatTask> allTasks; // Список всех заданий

		/// <summary>
		/// Counted only when a chat row is first added in update; deleting a chat or changing its
		/// category does not lower either counter.
		/// </summary>
		public int cntDisc; // Количество объявлений
		public int cntEvents; // Количество событий

		/// <summary>
		/// Set when a new message names a chat that is not in All; this class never clears it.
		/// </summary>
		public bool needUpdateChats;

        public Chats()
        {
            All = new Dictionary<string, ChatData>();
            NewMess = new Dictionary<string, int>();			
			allTasks = new Dictionary<int, ChatTask>();
        }

        /// <summary>
        /// Merges the chat table and the personal chat table into All, then refreshes the chat list
        /// on the HUD; newChats is only passed through to Main.Hud.onShowChats.
        /// </summary>
        public void update(JSONNode data, bool newChats)
        {
			// The library chat is created on the first call even when data is null, so it is
			// present before any server row arrives and is never replaced by this method.
			if(!All.ContainsKey(AllTypes.LIBRARY_CHAT)) {
				ChatData chat = new ChatData(JSONNode.Parse("{id:"+AllTypes.LIBRARY_CHAT+", status:"+AllTypes.CHAT_STATUS_OK.ToString()+"}"));
				chat.name = "Книжная полка";
				chat.img = 28;
				All.Add(AllTypes.LIBRARY_CHAT, chat);
			}
			
			// Becomes true as soon as either table is present, even an empty one, which is enough
			// to trigger the HUD refresh below.
			bool isUpdate = false;

            if ((data != null) && (data[Model.CHAT_TABLE] != null))
            {
				isUpdate = true;
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_TABLE])
                {
                    try
                    {
                        if (pair.Key != "")
                        {
                            string key = BaseUtils.toInt(pair.Key).ToString();
                            // An existing chat is updated in place, so any object already holding
                            // this ChatData sees the new values.
                            if (All.ContainsKey(key))
                            {
                                All[key].update(pair.Value);
                            }
                            else
                            {
								ChatData chat = new ChatData(pair.Value);
								All.Add(pair.Key, chat);
								// Counters grow only here, for chats seen for the first time.
								if(chat.category==AllTypes.CATEGORY_CHAT_DISC)
									cntDisc++;
								if(chat.isEvent())
									cntEvents++;
                            }
                        }
                    }
                    catch
                    {
                        log.error("Error chats: " + pair.Key);
                    }
                }
            }
			
			if ((data != null) && (data[Model.PERSCHAT_TABLE] != null))
            {
				isUpdate = true;
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.PERSCHAT_TABLE])
                {
                    try
                    {
                        if (pair.Key != "")
                        {
							// Personal chat rows are keyed by the partner's uid, the same key that
							// updateMess, updateNewMess and addPersonChat build.
							string key = ChatData.getPersChatId(BaseUtils.toInt(pair.Key));
                            if (All.ContainsKey(key))
                            {
                                All[key].update(pair.Value);
                            }
                            else
                            {
                                All.Add(key, new ChatData(pair.Value));
                            }
                        }
                    }
                    catch
                    {
                        log.error("Error chats: " + pair.Key);
                    }
                }
            }
			
			// The HUD is refreshed only when both the chat panel and the message panel exist.
			if(isUpdate && Main.Hud.curChatPanel!=null && Main.Hud.curMessPanel!=null)
				Main.Hud.onShowChats(false, newChats);
        }

        /// <summary>
        /// Applies chat member rows to their chats and returns true if any updated chat reports
        /// unread messages, so the caller can decide to show the chat list.
        /// </summary>
        public bool updateUsers(JSONNode data)
        {
			bool needShowChat = false;
            if ((data != null) && (data[Model.CHAT_USER_TABLE] != null))
            {
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_USER_TABLE])
                {
                    JSONNode json = pair.Value;
                    // The "chat" node converts to a string key; rows for chats not in All are
                    // ignored.
                    if (json["chat"] != null && All.ContainsKey(json["chat"]))
                    {
                        try
                        {
							ChatData chat = All[json["chat"]];
                            chat.updateUser(json);
							if(chat.notReaded)
								needShowChat = true;
                        }
                        catch
                        {
                            log.error("Error chat users : " + pair.Key);
                        }
                    }
                }
            }
			return needShowChat;
        }

        /// <summary>
        /// Routes message rows to group chats by their "chat" field and, when "uid2" is present,
        /// also to the personal chat with the other user.
        /// </summary>
        public void updateMess(JSONNode data)
        {
            if ((data != null) && (data[Model.CHAT_MESS_TABLE] != null))
            {
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_MESS_TABLE])
                {
                    JSONNode json = pair.Value;
                    if (json["chat"] != null && All.ContainsKey(json["chat"]))
                    {
                        try
                        {
							All[json["chat"]].updateMess(json);
                        }
                        catch (ArgumentException ex)
                        {
							log.error("Error chat mess: " + pair.Key +" "+ex.Message);
                        }
                    }
					// The partner is whichever side is not the current user. Example with current
					// user 5: a row uid1=5, uid2=9 gives partner 9, and a row uid1=9, uid2=5 also
					// gives 9, so both directions land in one chat.
					if(json["uid2"]!=null) {
						int uid = json["uid1"];
						if(uid==Main.User.id)
							uid = json["uid2"];
						string key = ChatData.getPersChatId(uid);
						// A personal message for a partner with no chat is dropped here; only
						// updateNewMess creates the chat.
						if(All.ContainsKey(key)) {
							All[key].updateMess(json);
						}
					}
                }
            }
        }

		/// <summary>
		/// Passes task rows to their chat; the outer catch covers failures while reading the row,
		/// the inner one failures inside the chat's updateTask.
		/// </summary>
		public void updateTask(JSONNode data)
		{
			if ((data != null) && (data[Model.CHAT_TASK_TABLE] != null))
			{
				foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_TASK_TABLE])
				{
					try
					{
							
						JSONNode json = pair.Value;
						if (json["chat"] != null && All.ContainsKey(json["chat"]))
						{
							try
							{
								All[json["chat"]].updateTask(json);
							}
							catch
							{
								log.error("Error chat mess: " + pair.Key);
							}
						}
					}
					catch
					{
						log.error("Error task: " + pair.Key);
					}
				}
			}
		}
		
		/// <summary>
		/// Merges two parameter tables: flat rows that name their chat, and a nested table keyed
		/// first by chat id and then by entry.
		/// </summary>
		public void updatePars(JSONNode data)
		{
			if ((data != null) && (data[Model.CHAT_PARS_TABLE] != null))
			{
				foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_PARS_TABLE])
				{
					try
					{
							
						JSONNode json = pair.Value;
						if (json["chat"] != null && All.ContainsKey(json["chat"]))
						{
							try
							{
								All[json["chat"]].updatePar(json);
							}
							catch
							{
								log.error("Error chat par: " + pair.Key);
							}
						}
					}
					catch
					{
						log.error("Error chat par: " + pair.Key);
					}
				}
			}

			if ((data != null) && (data[Model.CHAT_PARSDATA_TABLE] != null))
			{
				foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_PARSDATA_TABLE])
				{
					// In the nested table the outer key is itself the chat id, so the entries
					// carry no "chat" field of their own.
					string chatId = pair.Key;
					foreach (KeyValuePair<string, JSONNode> entry in pair.Value)
					{
						JSONNode json = entry.Value;
						if (All.ContainsKey(chatId))
						{
							try
							{
								All[chatId].updateParData(json);
							}
							catch
							{
								log.error("Error chat par: " + entry.Key);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Passes task result rows to the task they name, looked up in allTasks by the integer
		/// value of "task".
		/// </summary>
		public void updateTaskRes(JSONNode data)
		{
			if ((data != null) && (data[Model.CHAT_TASKRES_TABLE] != null))
			{
				foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_TASKRES_TABLE])
				{
					try
					{		
						JSONNode json = pair.Value;
						if (json["task"] != null && allTasks.ContainsKey(json["task"]))
						{
							try
							{
								allTasks[json["task"]].updateTaskRes(json);
							}
							catch
							{
								log.error("Error chattaskres: " + pair.Key);
							}
						}
					}
					catch
					{
						log.error("Error task: " + pair.Key);
					}
				}
			}			
		}

        /// <summary>
        /// Merges newly arrived messages and returns those from other users that should be shown as
        /// new; group and personal messages both add to NewMess under their chat key.
        /// </summary>
        public List<ChatMess> updateNewMess(JSONNode data)
        {
			List<ChatMess> curChatMess = new List<ChatMess>();
			
            if (data != null && (data[Model.CHAT_NEW_MESS] != null))
            {
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_NEW_MESS])
                {
                    JSONNode json = pair.Value;
					
                    if (json["chat"] != null)
                    {
						if(All.ContainsKey(json["chat"])) {
							try
							{
								string key = json["chat"];
								// Passing true makes updateMess return the stored ChatMess, which
								// is then counted and possibly returned.
								ChatMess newMess = All[key].updateMess(json, true);
								// Messages sent by the current user are stored but neither counted
								// nor returned.
								if ((int)json["uid"] != Main.User.id) {
									if (NewMess.ContainsKey(key))
										NewMess[key]++;
									else
										NewMess.Add(key, 1);
									// System messages still count toward NewMess but are not
									// returned to the caller.
									if(newMess.uid!=AllTypes.SYSTEM_MESS)
										curChatMess.Add(newMess);
								}
							}
							catch
							{
								log.error("Error chat mess: " + pair.Key);
							}
						} else {
							// The chat is not known yet, so the message is dropped and
							// needUpdateChats asks for a fresh chat list.
							needUpdateChats = true;
						}
                    }
					else if (json["uid1"] != null)
					{
						int uid = json["uid1"];
						if(uid==Main.User.id)
							uid = json["uid2"];
						// The sender is kept apart because uid may have been replaced by the
						// partner's id above; only uid1 tells whether the current user sent it.
						int uid1 = json["uid1"];
						ChatData chat;
						
						string key = ChatData.getPersChatId(uid);

						if(All.ContainsKey(key)) {
							chat = All[key];
							ChatMess newMess = chat.updateMess(json, true);
							
							if (uid1 != Main.User.id) {
								curChatMess.Add(newMess);
							}
						} else {
							// A message from an unknown partner creates the personal chat with that
							// partner. Every message now in that chat is returned, which here is
							// just the one added.
							chat = addPersonChat(uid);
							chat.updateMess(json, true);
							
							if (uid1 != Main.User.id) {
								// For a new chat every message now in it is returned; since the
								// chat was just created with no messages, that is only this one.
								curChatMess.AddRange(chat.Mess.Values.ToList());
							}
						}
						
						// Incoming personal messages are counted whether the chat existed or was
						// just created.
						if (uid1 != Main.User.id) {
							if (NewMess.ContainsKey(key))
								NewMess[key]++;
							else
								NewMess.Add(key, 1);
						}
						
					}
                }
            }
			
            // Each system entry goes to ChatMess.systemMess and is not added to the returned list.
            if (data != null && (data[Model.CHAT_SYSTEM] != null))
            {
                foreach (KeyValuePair<string, JSONNode> pair in data[Model.CHAT_SYSTEM])
                {
					ChatMess.systemMess(pair.Value);
                }
            }
			return curChatMess;
        }
		
		/// <summary>
		/// Opens the vacancy editor for the vacancy category and the chat editor for any other; All
		/// is not changed here.
		/// </summary>
		public static void AddChat(string CurCategoryChats, ChatDataBlank _chatBlank=null, Action callback = null) {
			if(CurCategoryChats==AllTypes.CATEGORY_CHAT_VACANCY)
				WindowEditVacancy.show(null, callback);
			else
				WindowEditChat.show(null, _chatBlank, callback);
		}

		/// <summary>
		/// Requests the chat's contents. On success it applies the response to the user, marks the
		/// last message read, and stores the server time "tm" as the chat's lastUpdate; failures
		/// are ignored and the callback is not run.
		/// </summary>
		public void getChatText(ChatData chat, Action callback) {
            Queries.getChat(chat,
                data => {
                    Main.User.update(data);
                    chat.setReadLastMess();

                    chat.lastUpdate = (int)data["tm"];
                    // The read time is copied to the current user's member record only when the
                    // user is a member.
                    if (chat.Users.ContainsKey(Main.User.id))
                        chat.Users[Main.User.id].tm = chat.lastUpdate;

					if(callback!=null)
                    	callback();                    
                },
                data => { });
		}
		
		/// <summary>
		/// The push notification is issued before the send request, so it does not depend on
		/// whether the send succeeds; callback or error runs once the request finishes.
		/// </summary>
		public void sendChatText(ShowChatMess chatmess, ChatData chat, string text, string media, Action callback, Action error) {
			PushNotification.PushMessage(chat, text);
            Queries.sendChat(chatmess, chat, ChatMess.initMess(text, media),
                data => {
                    Main.User.update(data);
					if(callback!=null)
                    	callback();
            	},
                data => {
					if(error!=null)
                    	error();
				});
		}
		
		/// <summary>
		/// Calls Delete on the chat when it exists; Remove on a missing key does nothing, so an
		/// unknown id is harmless.
		/// </summary>
		public void delChat(string chatid) {
			if (All.ContainsKey(chatid)) {
				ChatData chatDel = All[chatid];
				chatDel.Delete();
			}
			All.Remove(chatid);			
		}
		
		/// <summary>
		/// Returns the personal chat with uid, creating it from a row holding only uid2 when
		/// absent; repeated calls return the same object.
		/// </summary>
		public ChatData addPersonChat(int uid) {
			string key = ChatData.getPersChatId(uid);
			if(All.ContainsKey(key)) {
				return All[key];
			} else {
				JSONNode data = JSONNode.Parse("{}");
				data["uid2"] = uid;
				All.Add(key, new ChatData(data));
			}
			return All[key];
		}
		
        /// <summary>
        /// Returns the first chat with the given name in dictionary order, or null. For users with
        /// isPrepod set, only chats with status OK are considered.
        /// </summary>
        public ChatData getChatByName(string name, List<string> group) {
            foreach (KeyValuePair<string, ChatData> pair in All)
            {
                if (!Main.User.isPrepod || pair.Value.status == AllTypes.CHAT_STATUS_OK)
                {
                    if (pair.Value.name == name) {
                        if (group == null)
                            return pair.Value;
                        else {
                            // A non-null group must share at least one entry with the chat's
                            // groupList, e.g. groupList ["a","b"] and group ["b"] match; an empty
                            // group never matches.
                            if (pair.Value.groupList.Intersect(group).Count() > 0) {
                                return pair.Value;
                            }
                        }
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// True when any non-deleted chat of the category, taken from Main.User.chats, has unread
		/// messages or a new task.
		/// </summary>
		public bool hasNotReaded(string category) {
			foreach (KeyValuePair<string, ChatData> pair in Main.User.chats.All) {
                if (pair.Value.status != AllTypes.CHAT_STATUS_DEL) {
					if (pair.Value.category == category) {
						if(pair.Value.notReaded || pair.Value.newTask)
							return true;
					}
				}
			}			
			return false;
		}
		
		static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
	}
	
    public class ChatTask
    {
        public int id;
        public int chat;
        public int time;
        public int updtime;
        public string name;
        public string desc;
        public string category;  // Категория результата
        public string type; // Условия выполнения
        public int num;
        public int img; // картинка вопроса
        public string status;
        public string data;
        public string result;
        public string link;

        /// <summary>
        /// Stays an empty object unless the data string starts with '{'.
        /// </summary>
        public JSONNode dataJSON;  // Используется json файл
        public ChatData chatData;

        public Dictionary<int, ChatTaskRes> TaskRes;
		
        public ChatTask(ChatData _chatData, JSONNode jsondata)
        {
            chatData = _chatData;
            TaskRes = new Dictionary<int, ChatTaskRes>();
            // Initialised before update so getDataKey and isChain work when the first row has no
            // JSON data.
            dataJSON = JSON.Parse("{}");
            update(jsondata);
        }

        public void update(JSONNode jsondata)
        {
            id = jsondata["id"];
            chat = jsondata["chat"];
            time = jsondata["time"];
            updtime = jsondata["updtime"];
            name = jsondata["name"];
            desc = jsondata["desc"];
            category = jsondata["category"];
            type = jsondata["type"];
            num = jsondata["num"];
			img = jsondata["img"];
            status = jsondata["status"];
            data = jsondata["data"];
            result = jsondata["result"];
            link = jsondata["link"];
			
            // A row whose data is not JSON leaves the previous dataJSON in place rather than
            // clearing it.
            if (!BaseUtils.isStringEmpty(data) && data.Length > 0 && data[0] == '{')
            {
                dataJSON = JSON.Parse(data);
            }
        }

        public string getDataKey(string par)
        {
            return dataJSON[par];
        }
        
        public void setDataKey(string par, string val)
        {
            dataJSON[par] = val;
        }

        public bool isChain()
        {
            if (dataJSON["use"] != null && dataJSON["use"] == AllTypes.TASK_TYPEUSE_CHAIN)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the "tst" value from the task data, or -1 when the key is absent.
        /// </summary>
        public int victId()
        {
            if (dataJSON["tst"] != null)
            {
                return dataJSON["tst"];
            }
            return -1;
        }

        /// <summary>
        /// Checks the current user's result and requires the field that matters for the task's
        /// category, e.g. a file-result task is complete once the result has a file name and a
        /// question task once it has a score in ball.
        /// </summary>
        public bool isComplete()
        {
            ChatTaskRes taskres = getTaskRes(Main.User.id);
            if (taskres == null) return false;

            if (category == AllTypes.TASK_RES_FILE && !BaseUtils.isStringEmpty(taskres.file))
                return true;

            if (category == AllTypes.TASK_RES_QR && !BaseUtils.isStringEmpty(taskres.val))
                return true;

            if (category == AllTypes.TASK_RES_QUESTION && !BaseUtils.isStringEmpty(taskres.ball))
                return true;

            if (category == AllTypes.TASK_RES_ENTER && !BaseUtils.isStringEmpty(taskres.val))
                return true;

            if (category == AllTypes.TASK_TESTS && !BaseUtils.isStringEmpty(taskres.result))
                return true;

            return false;
        }
		
		public void updateTaskRes(JSONNode data) {
			// Results are keyed by their own id. Matching by user goes through getTaskRes, which
			// scans the results and returns the first one for that uid.
			int res_id = data["id"];
			if (TaskRes.ContainsKey(res_id)) {
				TaskRes[res_id].update(data);
			} else {
				ChatTaskRes taskRes = new ChatTaskRes(this, data);
				TaskRes.Add(res_id, taskRes);
			}
        }

        /// <summary>
        /// Linear scan; with several results for one uid the first in dictionary order wins.
        /// </summary>
        public ChatTaskRes getTaskRes(int uid) {
            foreach (KeyValuePair<int, ChatTaskRes> pair in TaskRes)
            {
                if (pair.Value.uid == uid)
                    return pair.Value;
            }
            return null;
        }
        
        /// <summary>
        /// Creates a task that expects a file result and starts in the on status; the callback runs
        /// after the response is applied to the user, and failures are ignored.
        /// </summary>
        public static void AddSpecTask(ChatData chatData, string name, string desc, Action callback) {
            Dictionary<string, string> parmJson = new Dictionary<string, string>();

            parmJson.Add("chat", chatData.id.ToString());
            parmJson.Add("name", name);
            parmJson.Add("desc", desc);
            parmJson.Add("category", AllTypes.TASK_RES_FILE);
            parmJson.Add("status", AllTypes.STATUS_ON);

            Queries.addTask(parmJson,
                data => {                    
                    Main.User.update(data);
					if(callback!=null)
						callback();
            	},
                data => { });
        }
		
		public static void AddTask(ChatData chatData, Action callback) {
			WindowEditTask.show(chatData, null, callback, "WindowEditTask");
		}

		public static void AddContent(ChatData chatData, Action callback) {
			WindowEditContent.show(chatData, null, callback, false, "WindowEditContent");
		}

        /// <summary>
        /// Fetches the task, records its updtime as the current user's task read time when the user
        /// is a member, refreshes the shown task, then opens the editor.
        /// </summary>
        public void EditTask(ShowTask task, Action callback)
        {
            Queries.getTask(this,
                data => {                    
                    Main.User.update(data);
					if(chatData.Users.ContainsKey(Main.User.id)) {
						chatData.Users[Main.User.id].tmtask = updtime;
	                    if (task != null)
                            task.onUpdate();
					}
					WindowEditTask.show(chatData, this, callback, "WindowEditTask");
            	},
                mess => {});
		}

        /// <summary>
        /// Builds the task logo URL from the asset base, e.g. id 12 gives the base, then
        /// IMG_TASK_LOGO, then "/12.png".
        /// </summary>
        public static string getTaskImgUrl(int id) {
            return Settings.assetUrl(false) + AllTypes.IMG_TASK_LOGO + "/" + id + ".png";
        }
        
        /// <summary>
        /// A book result that has a "cover" in its mess supplies its own image; every other case
        /// uses the task logo URL.
        /// </summary>
        public string getImgUrl(int id) {
            ChatTaskRes curTaskRes = getTaskRes(Main.User.id); // Для книг рисунок берем из результата задания
            if(curTaskRes!=null && curTaskRes.status==AllTypes.CHAT_BOOK) {
                if(curTaskRes!=null && curTaskRes.mess!=null && curTaskRes.mess["cover"]!=null)
                    return curTaskRes.mess["cover"];
            }
            return ChatTask.getTaskImgUrl(id);
        }        
        
        /// <summary>
        /// Opens a result according to its status: file results go to the browser or the PDF
        /// viewer, content results are opened, viewed or saved, and book results open the book
        /// viewer.
        /// </summary>
        public void LoadFromServerFile(ChatTaskRes taskres, bool load=false, bool save=true) {
            // Загрузка файла с сервера
 			string url = Queries.getMediaUrl(taskres.val, "content", "task", taskres.id + ":" + taskres.code);

			// With load the media URL opens externally; otherwise the PDF viewer loads the task
			// file URL from the web.
			if (taskres.status == "file") {
				if (load) {
					Application.OpenURL(url);
                } else {
					WindowViewPdf.show(Queries.getTaskFile(taskres.id.ToString()), Paroxe.PdfRenderer.PDFViewer.FileSourceType.Web, null);
				}
			}
			if (taskres.status == "content") {
				if (load) {
                    Application.OpenURL(url);
                } else {
					// A PDF that is not being saved is downloaded and shown in the viewer;
					// anything else is saved on standalone builds or opened by URL elsewhere.
					if (taskres.ext == "pdf" && !save) {
						Queries.loadMedia(taskres.val, "content", "task", taskres.id + ":" + taskres.code, taskres.time.ToString(), taskres.ext, (a, type) => {
							WindowViewPdf.show(a, type); }
						);
					}
					else
					{
						if(Main.BUILD_STANDALONE)
						{
							StandaloneFileBrowser.SaveFilePanelAsync("Сохранить файл", "",
								Path.GetFileNameWithoutExtension(taskres.file), taskres.ext, path => {
									// An empty path means the save dialog was cancelled, so
									// nothing is downloaded.
									if (path != "") {
										Main.Instance.loadFileFromServer(url, path, () => { Application.OpenURL(path); });
                                    }
                            });
						} else {
							Application.OpenURL(url);
						}
					}                		
                }
            }
            if (taskres.status == "book") //Книга
            {
                Assets.Scripts.Logic.BookLan.viewBook(taskres.val);
            }
        }		

        /// <summary>
        /// Lets the user pick a document and passes its path to afterSelect. Standalone builds
        /// filter by the listed extensions, other builds allow only pdf, doc and docx; a cancelled
        /// pick or missing file never calls afterSelect.
        /// </summary>
        static public void selectFile(Action<string> afterSelect) {
			if(Main.BUILD_STANDALONE)
			{
					string[] extensions = { "pdf", "doc", "docx", "txt", "xls", "xlsx", "zip", "ppt"};
					var extensionList = new[]
					{
                        new ExtensionFilter("Documents", extensions)
					};

					StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensionList, false, (paths) => {
						//paths - выбранные файлы
						if (paths.Length > 0 && File.Exists(paths[0])) {
							if(afterSelect!=null)
								afterSelect(paths[0]);
						}
					});
			} else {
				string pdf = NativeFilePicker.ConvertExtensionToFileType("pdf");
				string doc = NativeFilePicker.ConvertExtensionToFileType("doc");
				string docx = NativeFilePicker.ConvertExtensionToFileType("docx");

				NativeFilePicker.PickFile(delegate (string path) {
					if (path == null)
						UnityEngine.Debug.Log("Operation cancelled");
					else
					{
						UnityEngine.Debug.Log("Picked file: " + path);
						if (File.Exists(path)) {
							if(afterSelect!=null)
								afterSelect(path);
						}
					}
				}, new string[] { pdf, doc, docx });
			}
        }

		/// <summary>
		/// Same flow as selectFile, restricted to jpg and png images.
		/// </summary>
		static public void selectImage(Action<string> afterSelect) {
			if(Main.BUILD_STANDALONE)
			{
				string[] extensions = { "jpg", "png"};
				var extensionList = new[]
				{
					new ExtensionFilter("Images", extensions)
				};

				StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensionList, false, (paths) => {
					//paths - выбранные файлы
					if (paths.Length > 0 && File.Exists(paths[0])) {
						if(afterSelect!=null)
							afterSelect(paths[0]);
					}
				});
			} else {
				string jpg = NativeFilePicker.ConvertExtensionToFileType("jpg");
				string png = NativeFilePicker.ConvertExtensionToFileType("png");

				NativeFilePicker.PickFile(delegate (string path) {
					if (path == null)
						UnityEngine.Debug.Log("Operation cancelled");
					else
					{
						UnityEngine.Debug.Log("Picked file: " + path);
						if (File.Exists(path)) {
							if(afterSelect!=null)
								afterSelect(path);
						}
					}
				}, new string[] { jpg, png });
			}
		}
        
        /// <summary>
        /// Reads the whole file into memory and uploads it for this task with the type, first flag
        /// and newuid. A null or missing path does nothing; on failure a message window appears,
        /// with the server text only when SHOW_DEBUG is set.
        /// </summary>
        public void SaveToServerFile(string selectedFile, string type, string newuid="", int first=0, Action _onUpload = null) {
            if (selectedFile != null && File.Exists(selectedFile))
            {
                byte[] bytes = File.ReadAllBytes(selectedFile);
                string file = Path.GetFileName(selectedFile);
                Queries.uploadTaskFile(chatData, file, id.ToString(), type, first.ToString(), newuid, bytes,
                    data => {
                        Main.User.update(data);
						if(_onUpload!=null)
							_onUpload();
                    },
                    data => {
                        if(Settings.SHOW_DEBUG)
							WindowInfo.showInfo("Сообщение", "Ошибка загрузки фала\n"+data, "Ok");
						else
							WindowInfo.showInfo("Сообщение", "Ошибка загрузки фала", "Ok");
                    });
            }
        }
		
        static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
    }
		
    /// <summary>
    /// One user's result for a task, rebuilt from each server row.
    /// </summary>
    public class ChatTaskRes
    {
        public int id;
        public int task;
        public int uid;
        public int time;
        public JSONNode mess;
        public string status;
        public string file;
        public string val;
        public string ext;
        public int comment_time;
        public string code;
        public string result;
        public string ball = "";       
        public string comment = "";

        public ChatTask chatTask;        

        public ChatTaskRes(ChatTask _chattask, JSONNode data)
        {
            chatTask = _chattask;
            update(data);
        }

        public void update(JSONNode data)
        {
            // Reset on every update, so a row whose mess is not JSON clears the previous mess.
            mess = JSON.Parse("{}");
            
            id = data["id"];
            task = data["task"];
            uid = data["uid"];
            time = data["time"];
            string taskMess = data["mess"];
            if (!BaseUtils.isStringEmpty(taskMess) && taskMess.Length > 0 && taskMess[0] == '{')
            {
                mess = JSON.Parse(taskMess);
            }
			status = data["status"];
			file = data["file"];
			if(file!=null) {
				// The extension is taken without its dot, e.g. "report.pdf" gives "pdf"; when file
				// is null, ext keeps its previous value.
				ext = Path.GetExtension(file).Replace(".", "");
			}
			code = data["code"];
			result = data["result"];
			val = data["val"];
            // The empty-string defaults are overwritten by whatever the row holds.
            ball = data["ball"];
            comment = data["comment"];
			comment_time = data["commtime"];						
        }
		
		public string getStatusText() {
			if(file!=null) {
				return "Файл : " + file;
			}
			return "Статус неизвестен";
		}
		
		static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
    }
	
    /// <summary>
    /// A chat membership row; tm and tmtask hold the times up to which messages and tasks were
    /// read.
    /// </summary>
    public class ChatUser
    {
        public int id;
        public int user;
        public int chat;
        public int tm;
        public int tmtask;
        public int status;
		public int mess;
		public int messtask;

        public ChatUser(JSONNode data)
        {
            update(data);
        }

        public void update(JSONNode data)
        {
            id = data["id"];
            user = data["user"];
            chat = data["chat"];
            tm = data["tm"];
            tmtask = data["tmtask"];
            status = data["status"];
			mess = data["mess"];
			// The row names this field "mtask".
			messtask = data["mtask"];
        }

        /// <summary>
        /// Maps a member status code to its display text, with a fallback for any other code.
        /// </summary>
        public static string getStatusText(int userStatus)
        {
			if(userStatus==AllTypes.CHATUSER_ADMIN)
                return "Администратор";
			if(userStatus==AllTypes.CHATUSER_GUEST)
				return "Гость";
			if(userStatus==AllTypes.CHATUSER_STUDENT)
				return "Студент";
			return "Статус неизвестен";
        }
		
		static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
	}
    
    //Публикации
    public class Content
    {
        public int id;
        public int uid;
        public int time;
        public string name;
        public string type;
        public string status;
        public int view;

        public Content(JSONNode data)
        {
            update(data);
        }

        /// <summary>
        /// Every field is overwritten from the row on each update.
        /// </summary>
        public void update(JSONNode data)
        {
            id = data["id"];
            uid = data["uid"];
            time = data["time"];
            name = data["name"];
            status = data["status"];
            type = data["type"];
            view = data["view"];
        }
		
		static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Model));
	}
}
