/*
 * Wraps each server operation the client uses in a static method that packs its arguments into
 * string dictionaries and passes them to Main.Networking, with results returned through complete
 * and error callbacks. Nearly every request method puts an "action" key naming the server
 * operation in the first dictionary and sends further values in a second one, which may be empty
 * or null; structured input is serialized to a single JSON string under "params". When a caller
 * passes no error callback, QueryError is substituted, so the failure is only logged as a warning.
 * A few read methods save each successful response under Settings.localFiles and answer failures
 * from that saved copy, so screens can work offline. The media and file helpers build download
 * URLs, cache downloads by table, id and version, and pick local files with a standalone or native
 * picker before uploading their bytes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using ExternalScripts;
using Paroxe.PdfRenderer;
using Assets.Scripts.Utility;
using Assets.Scripts.Logic;

namespace Logic
{
	/// <summary>
	/// Holds no instance state; every member is static, so the methods can be called from anywhere
	/// without setup. The shared parts are the logger and the Main.Networking object that sends
	/// every request.
	/// </summary>
	public class Queries
	{
		/// <summary>
		/// Logger used by QueryComplete and QueryError to record server failures under this class's
		/// name.
		/// </summary>
		static ExternalScripts.Logger log = LogContext.getLogger (typeof(Queries));
		static float logTimeout = 1f;
		static UnityEngine.Coroutine unknownAction;

		// Вычитываем все данные

		public static void getData (Action<JSONNode> complete, Action<string> error)
		{
			// Requests the full data set with only the action key and a null second dictionary. A
			// null error callback is swapped for QueryError, so a failure reaches the log and
			// nothing else.
			Dictionary<string, string> pars = new Dictionary<string, string> 
			{
				{ "action", "data" }
			};
			// This null check recurs in almost every method below: it lets callers pass null for
			// error and still have failures logged instead of silently dropped.
			if (error == null)
				error = QueryError;

			Main.Networking.Request (pars, null, complete, error);
		}

		/// <summary>
		/// Loads a packed data file through the networking layer and returns its promise. The name
		/// gets a "data/" prefix and a ".dat" suffix, so "maps" becomes "data/maps.dat".
		/// </summary>
		public static RSG.IPromise<object> getZipData (string name)
		{
			return Main.Networking.BinaryLoadZipFile (@"data/" + name + ".dat");
		}

		/// <summary>
		/// Unlike getZipData, no extension is appended: the name is used exactly as given after the
		/// "data/" prefix, so any extension must be part of name.
		/// </summary>
		public static RSG.IPromise<object> getJsonData (string name)
		{
			return Main.Networking.TextLoadJson ("data/" + name);
		}

		// Запрос на обновление юзера
		public static void UserUpd (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Sorts the caller's keys into two dictionaries: name, token, photo and data go into
			// the second one, while id and role join the action in the first. Each key is copied
			// only if present, and any other key in pars is ignored.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "upduser" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			// ContainsKey is checked before each copy because indexing a missing key would throw
			// KeyNotFoundException; pars itself must not be null.
			if (pars.ContainsKey ("name")) {
				headpars ["name"] = pars ["name"];
			}
			if (pars.ContainsKey ("token")) {
				headpars ["token"] = pars ["token"];
			}
			if (pars.ContainsKey ("photo")) {
				headpars ["photo"] = pars ["photo"];
			}
			if (pars.ContainsKey ("data")) {
				headpars ["data"] = pars ["data"];
			}
			if (pars.ContainsKey ("id")) {
				urlPars ["id"] = pars ["id"];
			}
			if (pars.ContainsKey ("role")) {
				urlPars ["role"] = pars ["role"];
			}
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		/// <summary>
		/// Asks for one user's details; the numeric id is converted to its decimal text, so 42 is
		/// sent as "42".
		/// </summary>
		public static void UserInfo (int uid, Action<JSONNode> complete, Action<string> error)
		{
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "infouser" },
				{ "id", uid.ToString() }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, null, complete, error);
		}

		/// <summary>
		/// Sends one statistics entry made of log, par and val alongside the action key, with an
		/// empty second dictionary. complete defaults to null and is passed on as it is; only error
		/// is replaced.
		/// </summary>
		public static void sendStatsLog (string log, string par, string val, Action<JSONNode> complete = null, Action<string> error = null)
		{
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "stslogs" },
				{ "log", log },
				{ "par", par },
				{ "val", val },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		//Вход
		public static void Login (string email, string pass, Action<JSONNode> complete, Action<string> error)
		{
			// Only the action goes in the first dictionary; the credentials and the operating
			// system string go in the second one.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "login" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> ();
			// Trim removes surrounding whitespace, so " user@host " is sent without the spaces; a
			// null email or pass throws NullReferenceException before any request is made.
			urlPars ["email"] = email.Trim ();
			urlPars ["pass"] = pass.Trim ();
			// SystemInfo.operatingSystem is Unity's descriptive OS string, sent so the server sees
			// which platform the login came from.
			urlPars ["os"] = SystemInfo.operatingSystem;

			if (error == null)
				error = QueryError;

			Main.Networking.Request (pars, urlPars, complete, error);
		}

		//Регистрация
		public static void NewUser (string email, string name, Action<JSONNode> complete, Action<string> error)
		{
			// Registers a new account from an email and a name, both trimmed, so a null argument
			// throws before the request is built.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "newuser" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "email", email.Trim() },
				{ "name", name.Trim() }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		//Пароль
		public static void ForgotUser (string email, Action<JSONNode> complete, Action<string> error)
		{
			// Starts password recovery for the trimmed email; the action and the email travel in
			// separate dictionaries as in Login.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "forgotuser" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "email", email.Trim() },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		//Логин в 1С
		public static void Link1CLogin (string log1c, string pass, string type, Action<JSONNode> complete, Action<string> error)
		{
			// Sends login, pass and type as given, without trimming, in the second dictionary;
			// duplicate keys are impossible here because each key appears once in the initializer.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "link1clogin" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "login", log1c },
				{ "pass", pass },
				{ "type", type }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		//Email в 1С
		public static void Link1CEmail (string name, string email, string code, string type, Action<JSONNode> complete, Action<string> error)
		{
			// Same shape as Link1CLogin but sends name, email, code and type; each value is passed
			// untouched.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "link1cemail" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "name", name },
				{ "email", email },
				{ "code", code },
				{ "type", type }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		// Получить информационные сообщения

		public static void getInfo (Action<JSONNode> complete, Action<string> error, bool getchats = true, bool getnews = false)
		{
			// The chats and news flags are added only when requested, so getInfo(c, e) sends
			// chats=1 and no news key, while getInfo(c, e, false, true) sends only news=1.
			Dictionary<string, string> pars = new Dictionary<string, string> 
			{
				{ "action", "info" }
			};
			if (getchats) {
				pars ["chats"] = "1";
			}
			if (getnews) {
				pars ["news"] = "1";
			}
			// The data value joins graphics API, operating system and device type with colons,
			// giving something like "Direct3D11:Windows 10:Desktop"; the device identifier goes
			// separately under dv.
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "data", SystemInfo.graphicsDeviceType.ToString()+":"+SystemInfo.operatingSystem+":"+SystemInfo.deviceType.ToString() },
				{ "name", Settings.name },
				{ "ver", Application.version },
				{ "os", SystemInfo.operatingSystem },
				{ "dv", SystemInfo.deviceUniqueIdentifier }
			};
			if (error == null)
				error = QueryError;
			string localFile = Settings.localFiles + "getInfo";
			// Offline fallback: a refused auth key goes to the caller's error callback; any other
			// failure parses the last saved copy and passes it to complete. If nothing was saved yet,
			// complete receives whatever JSON.Parse yields for that load result, so callers must
			// cope with missing or empty data here.
			Main.Networking.Request (pars, headpars, delegate(JSONNode data) {
				// The response is saved for offline use only when chats were requested, yet the
				// failure path below always reads the same file.
				if (getchats) {
					BaseUtils.SaveData(data, localFile, false, false);
				}
				complete (data);
			}, delegate(string mess) {
				// Only this exact message reaches the caller's error callback, so the caller can
				// react to a rejected session; any other text, even a slight variation, falls
				// through to the saved copy.
				if (mess == "Auth key error") {
					error (mess);
					return;
				}
				JSONNode data = JSON.Parse (BaseUtils.LoadData(localFile));
				complete (data);
			});
		}

		// Привязать устройство

		public static void initDevice (string num, Action<JSONNode> complete, Action<string> error)
		{
			// All three device methods use the checkdevice action and differ only in their extra
			// keys: init=1 here, device plus code in regDevice, clear=1 in clearDevice.
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "checkdevice" },
				{ "init", "1" },
				{ "num", num },
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		/// <summary>
		/// Binds this device: num goes with the action, while the device identifier and the
		/// confirmation code go in the second dictionary.
		/// </summary>
		public static void regDevice (string num, string code, Action<JSONNode> complete, Action<string> error)
		{
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "checkdevice" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "device", SystemInfo.deviceUniqueIdentifier },
				{ "code", code },
			};
			// num is set with the indexer after the initializer; the indexer overwrites an
			// existing key instead of throwing, as Add would.
			pars ["num"] = num;

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		/// <summary>
		/// Sends clear=1 with an empty second dictionary and no other arguments; it acts on
		/// whatever device or session the networking layer identifies.
		/// </summary>
		public static void clearDevice (Action<JSONNode> complete, Action<string> error)
		{
			Dictionary<string, string> pars = new Dictionary<string, string> {
				{ "action", "checkdevice" },
				{ "clear", "1" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (
				pars,
				urlPars,
				complete,
				error);
		}

		// Удалить юзера
		public static void delUser (Action<JSONNode> complete, Action<string> error)
		{
			// Takes no user id: the request carries only the action, so which account is removed
			// depends on the identity the networking layer sends.
			Dictionary<string, string> pars = new Dictionary<string, string> 
			{
				{ "action", "deluser" }
			};
			Dictionary<string, string> urlPars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (pars, urlPars, complete, error);
		}

		// Добавить чат
		public static void addChat (Dictionary<string, string> pars, string mess, string messTask, Action<JSONNode> complete, Action<string> error)
		{
			// The caller's dictionary is turned into one JSON object string and sent under params,
			// so its keys reach the server unchanged; the message texts travel as separate keys.
			string stringParChat = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "addchat" },
				{ "mess", mess },
				{ "mtask", messTask },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringParChat },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Обновить чат
		public static void editChat (Dictionary<string, string> pars, ChatUser chatuser, string mess, string messTask, Action<JSONNode> complete, Action<string> error)
		{
			// Like addChat but also sends cuid, the id of the ChatUser being edited, so chatuser
			// must not be null.
			string stringParChat = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editchat" },
				{ "cuid", chatuser.id.ToString() },
				{ "mess", mess },
				{ "mtask", messTask },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringParChat },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить данные чата
		public static void getChat (ChatData chat, Action<JSONNode> complete, Action<string> error)
		{
			// getres=1 is always sent; pers=1 is added only for personal chats, and chattm carries
			// the chat's lastUpdate so the server can judge what is new.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getchat" },
				{ "chat", chat._id.ToString() },
				{ "getres", "1" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			if (chat.type == AllTypes.CHAT_PERSONAL) {
				urlPars ["pers"] = "1";
			}
			urlPars ["chattm"] = chat.lastUpdate.ToString();
			if (error == null)
				error = QueryError;

			// The cache file name uses chat.id, while the request above uses chat._id.
			string localFile = Settings.localFiles + "getChat_" + chat.id;
			Main.Networking.Request (urlPars, headpars, delegate(JSONNode data) {
				BaseUtils.SaveData(data, localFile, false, false);
				complete (data);
			}, delegate(string mess) {
				JSONNode data = JSON.Parse (BaseUtils.LoadData(localFile));
				complete (data);
			});
		}

		// Удалить чат
		public static void delChat (string chatid, Action<JSONNode> complete, Action<string> error)
		{
			// The chat id is taken as a string and sent unchanged with the delete action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "delchat" },
				{ "chat", chatid},
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		/// <summary>
		/// Asks for new chats with only the action key and an empty second dictionary.
		/// </summary>
		public static void getNewChat (Action<JSONNode> complete, Action<string> error)
		{
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getnewchat" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Отправить сообщение
		public static void sendChat (ShowChatMess chatmess, ChatData chat, string mess, Action<JSONNode> complete, Action<string> error)
		{
			// Picks the action and the target key by chat type: personal chats use sendpers with
			// uid2, all others sendchat with chat. Both branches send the same idmess when
			// replying to a shown message.
			Dictionary<string, string> urlPars = new Dictionary<string, string> ();
			Dictionary<string, string> headPars = new Dictionary<string, string> ();
			if (chat.type == AllTypes.CHAT_PERSONAL) {
				urlPars ["action"] = "sendpers";
				// Both chatmess and its mess are checked, so a new message with no message to
				// refer to simply omits idmess.
				if (chatmess != null && chatmess.mess != null) {
					urlPars["idmess"] = chatmess.mess.id.ToString();
				}
				headPars ["uid2"] = chat._id.ToString ();
			} else {
				urlPars ["action"] = "sendchat";
				if (chatmess != null && chatmess.mess != null) {
					urlPars["idmess"] = chatmess.mess.id.ToString();
				}
				headPars ["chat"] = chat._id.ToString ();
			}
			// The plain text is always sent; the compressed copy is added beside it, never in its
			// place.
			headPars ["mess"] = mess;
			if (Settings.useZip) {
				string zipMess = Assets.Scripts.Utility.GZip.GZipCompressString(mess);
				// The compressed form is kept only if it is shorter than the original, so short
				// messages go without zmess.
				if (zipMess.Length < mess.Length)
					headPars ["zmess"] = zipMess;
			}
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Рейтинг для юзера
		public static void RateForUser (int user, string type, int val, Action<JSONNode> complete, Action<string> error)
		{
			// The user id and value are sent as decimal text, so val -1 becomes "-1"; the second
			// dictionary is null, not empty.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "ratinguser" },
				{ "user", user.ToString() },
				{ "type", type },
				{ "val", val.ToString() }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, null, complete, error);
		}

		// Проверка рейтинга для юзера
		public static void ratingGet (int user, string type, Action<JSONNode> complete, Action<string> error)
		{
			// Same keys as RateForUser minus val; it reads the rating rather than setting it.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "ratingget" },
				{ "user", user.ToString() },
				{ "type", type }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, null, complete, error);
		}
		// Обновляем настройки новостей
		public static void editNews (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Sends the caller's settings as a single JSON string under params; an empty
			// dictionary gives an empty JSON object.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editnews" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить данные по событиям за месяц
		public static void getCalendar (System.DateTime date, Action<JSONNode> complete, Action<string> error)
		{
			// The date is converted by BaseUtils.DateToTimestamp and sent as caltm; which part of
			// the month it must point to is left to that helper and the server.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getcalendar" },
				{ "caltm", BaseUtils.DateToTimestamp(date).ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Обновляем событие в календаре
		public static void editCalendar (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Same params pattern as editNews with the editcalendar action.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editcalendar" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Загрузка медиа

		public static void sendMedia (string id, string name, string type, string val, byte[] mess, Action<JSONNode> complete, Action<string> error)
		{
			// mediaid is added only when id is not the empty string, so an empty id asks the
			// server to create a new media entry instead of replacing one.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "sendmedia" }
			};
			if (id != "") {
				urlPars ["mediaid"] = id;
			}
			urlPars ["name"] = name;
			urlPars ["type"] = type;
			urlPars ["val"] = val;
			if (error == null)
				error = QueryError;
			
			// Goes through uploadFile rather than Request, so the bytes in mess are the payload
			// and the dictionary carries the metadata.
			Main.Networking.uploadFile (urlPars, mess, complete, error);
		}

		/// <summary>
		/// Returns a local file path through complete: from disk at once if already downloaded,
		/// otherwise after downloading it. With table "news", id "7", ver "2" and ext "pdf", the
		/// file is "media/news_7_2" with ".pdf", so a new ver never reuses an older download.
		/// </summary>
		public static void loadMedia (string id, string table, string type, string val, string ver,
				string ext, Action<JSONNode,PDFViewer.FileSourceType> complete)
		{
			string mediaUrl = getMediaUrl (id, table, type, val);
			string localFileName = BaseUtils.FullFileName ("media/" + table + "_" + id + "_" + ver, "." + ext);
			if (BaseUtils.FileExists (localFileName)) {
				// The path string is passed as the JSONNode argument through SimpleJSON's implicit
				// string conversion, tagged as a file path for the PDF viewer.
				complete (localFileName, PDFViewer.FileSourceType.FilePath);
				return;
			}
			// The loading window is shown before the download and hidden in the completion callback,
			// or by the download itself when it fails.
			WindowLoading.show ("WindowLoading");
			Main.Instance.loadFileFromServer (mediaUrl, localFileName, delegate() {
				WindowLoading.hide("WindowLoading");
				complete (localFileName, PDFViewer.FileSourceType.FilePath);
			});
		}

		/// <summary>
		/// Deletes the cached download for the given table, id, version and extension, if it
		/// exists; nothing is sent to the server.
		/// </summary>
		public static void clearMedia (string id, string table, string type, string val, string ver, string ext)
		{
			string mediaUrl = getMediaUrl (id, table, type, val);
			// The name is built as loadMedia builds it, ver included.
			string localFileName = BaseUtils.FullFileName ("media/" + table + "_" + id + "_" + ver, "." + ext);
			if (BaseUtils.FileExists (localFileName)) {
				BaseUtils.DeleteFile (localFileName);
			}
		}

		/// <summary>
		/// Builds a download URL without sending anything. type and val are added only when
		/// non-empty, and caching is asked for when type is "news" or table is "media"; so table
		/// "media" with type "" gives a URL with no type key and cache true.
		/// </summary>
		public static string getMediaUrl (string id, string table, string type, string val)
		{
			bool cache = false;
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getmedia" },
				{ "id", id },
				{ "table", table }
			};
			if (type != "") {
				urlPars ["type"] = type;
			}
			if (val != "") {
				urlPars ["val"] = val;
			}
			if (type == "news") {
				cache = true;
			}
			if (table == "media") {
				cache = true;
			}

			return Main.Networking.getUrl (urlPars, cache);
		}

		/// <summary>
		/// Builds the URL for a task file by id, always with caching off; unlike getMediaUrl no
		/// other keys are added.
		/// </summary>
		public static string getTaskFile (string id)
		{
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "gettaskfile" },
				{ "id", id },
			};

			return Main.Networking.getUrl (urlPars, false);
		}

		// Для чатов

		// Добавить юзера в чат

		public static void addChatUser (ChatData chat, GlobalUser user, Action<JSONNode> complete, Action<string> error)
		{
			// Both ids go in the second dictionary and only the action in the first; chat and user
			// must not be null.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "addchatuser" }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "chat", chat.id.ToString() },
				{ "user", user.id.ToString() },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		public static void addChatUsers (ChatData chat, string groups, Action<JSONNode> complete, Action<string> error)
		{
			// Adds whole groups at once: the chat id goes with the action, and groups is sent as
			// one string in the second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "addchatusers" },
				{ "chat", chat.id.ToString() }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "groups", groups },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		public static void addEventUser (ChatData chat, GlobalUser user, Action<JSONNode> complete, Action<string> error)
		{
			// Sends the action and the chat id; the user argument is not used in the request.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "addeventuser" }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "chat", chat.id.ToString() },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Обновить данные chatuser

		public static void updChatUser (ChatUser chatuser, string mess, string status, Action<JSONNode> complete, Action<string> error, string messTask = "")
		{
			// id, chat and user are always sent; mess, mtask and status are added only when not
			// empty, so the default messTask "" leaves mtask out and passing "" for status keeps
			// the current status out of the request.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "updchatuser" }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "id", chatuser.id.ToString() },
				{ "chat", chatuser.chat.ToString() },
				{ "user", chatuser.user.ToString() },
			};
			if (mess != "") {
				headPars ["mess"] = mess;
			}
			if (messTask != "") {
				headPars ["mtask"] = messTask;
			}
			if (status != "") {
				headPars ["status"] = status;
			}
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Удалить chatuser из чата

		public static void delChatUser (ChatUser chatuser, Action<JSONNode> complete, Action<string> error)
		{
			// Sends the same three identifying keys as updChatUser, with no optional fields.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "delchatuser" }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "id", chatuser.id.ToString() },
				{ "chat", chatuser.chat.ToString() },
				{ "user", chatuser.user.ToString() },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		public static void clearChatMess (ChatData chat, Action<JSONNode> complete, Action<string> error)
		{
			// chat.id is already a string here and is sent as is; the action clears the chat's
			// messages.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "clearchat" },
				{ "chat", chat.id },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		public static void clearChatUsers (ChatData chat, Action<JSONNode> complete, Action<string> error)
		{
			// Same shape as clearChatMess, but the action removes the chat's students instead of
			// its messages.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "delallchatstudents" },
				{ "chat", chat.id },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить пользователей
		public static void getUsers (int page, int count, Action<JSONNode> complete, Action<string> error)
		{
			// Paged user list: page and count are sent as text, so page 2 with count 20 sends "2"
			// and "20"; how pages are numbered is up to the server.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getusers" },
				{ "count", count.ToString() },
				{ "page", page.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить список ТОП
		public static void getTop (int page, int count, string fakult, Action<JSONNode> complete, Action<string> error)
		{
			// Paged top list filtered by fakult, which is sent as given even when empty.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "top" },
				{ "count", count.ToString() },
				{ "page", page.ToString() },
				{ "fakult", fakult }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить ТОП прошлого месяца
		public static void getTopHistory (int page, int count, string fakult, Action<JSONNode> complete, Action<string> error)
		{
			// Same keys as getTop, read from the previous period's top list via the tophistory
			// action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "tophistory" },
				{ "count", count.ToString() },
				{ "page", page.ToString() },
				{ "fakult", fakult }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Загрузить последние данные плей-офф
		public static void getVictorina (Action<JSONNode> complete, Action<string> error)
		{
			// Fetches the current state with only the action key and an empty second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victget" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить вопрос в плей-офф
		public static void getVictorinaQuestion (ChatTask victTask, Action<JSONNode> complete, Action<string> error)
		{
			// This overload finds the question through the task id; the overload below finds it
			// through a calendar entry and a code instead.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victquestion" },
				{ "taskid", victTask.id.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Обновление вопроса в плей-офф
		public static void editVictorinaQuestion (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Builds exactly the same request as editVictorina: the victedit action with the
			// caller's dictionary serialized under params.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "victedit" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить вопрос в плей-офф
		public static void getVictorinaQuestion (VictCalendar victCal, string code, Action<JSONNode> complete, Action<string> error)
		{
			// Calendar variant: victid comes from victCal.vict, clndr from victCal.id, and code is
			// sent as given.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victquestion" },
				{ "victid", victCal.vict.ToString() },
				{ "clndr", victCal.id.ToString() },
				{ "code", code }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить результаты в плей-офф
		public static void getVictorinaResult (string victId, ChatTask task, int vuid, Action<JSONNode> complete, Action<string> error)
		{
			// vuid is sent only when above zero and tid only when a task is given, so (victId,
			// null, 0) asks for results filtered by victId alone.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victresult" },
				{ "victid", victId }
			};
			if (vuid > 0) {
				urlPars ["vuid"] = vuid.ToString();
			}
			if (task != null) {
				urlPars ["tid"] = task.id.ToString();
			}
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void deltVictorinaResult (string victId, int uid, ChatTask task, Action<JSONNode> complete, Action<string> error)
		{
			// The user id is always sent; tid is added only when a task is given, which narrows
			// the deletion to that task.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victdelanswer" },
				{ "victid", victId },
				{"user", uid.ToString() }
			};
			if (task != null) {
				urlPars ["tid"] = task.id.ToString();
			}
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Отправить ответ в плей-офф
		public static void sendVictorinaAnswer (VictQuestion vict, ChatTask victTask, string answer, Action<JSONNode> complete, Action<string> error)
		{
			// Task variant of the answer: num comes from the question and taskid from the task,
			// both required.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victsend" },
				{ "num", vict.num.ToString() },
				{ "answer", answer },
				{ "taskid", victTask.id.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Отправить ответ в плей-офф календаря
		public static void sendVictorinaAnswer (VictQuestion vict, int calVictId, string code, string answer, Action<JSONNode> complete, Action<string> error)
		{
			// Calendar variant: sends code, the question's vict and num, and the calendar id
			// together with the answer.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victsend" },
				{ "code", code },
				{ "vict", vict.vict.ToString() },
				{ "num", vict.num.ToString() },
				{ "answer", answer },
				{ "calendar", calVictId.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Обновление плей-офф в чате
		public static void editVictorina (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Same params pattern as editNews with the victedit action.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "victedit" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Обновление плей-офф в календаре
		public static void editVictorinaCalendar (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Like editVictorina but with the victeditcalendar action for calendar entries.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "victeditcalendar" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить топ плей-офф
		public static void getVictorinaTop (Victorina vict, Action<JSONNode> complete, Action<string> error)
		{
			// Only the id of the given object is sent; vict must not be null.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "victtop" },
				{ "victid", vict.id.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void uploadVictorinaFile (string id, string file, byte[] bytes, Action<JSONNode> complete, Action<string> error)
		{
			// Uploads raw bytes; id and file name go with the action in the dictionary that
			// uploadFile receives.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "victupload" },
				{ "id", id },
				{ "file", file },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.uploadFile (urlPars, bytes, complete, error);
		}

		// Получение данных из 1С

		public static void get1c (Action<JSONNode> complete, Action<string> error)
		{
			// Fetches data with only the action key; the identity comes from the networking layer.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1c" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cGroup (Action<JSONNode> complete, Action<string> error)
		{
			// Same shape as get1c with the get1group action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1group" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cShedule (string group, DateTime date, string tutor, Action<JSONNode> complete, Action<string> error)
		{
			// The date is formatted as day.month.year with two-digit day and month, so day 5 of
			// month 3 is sent as "05.03." followed by the four-digit year.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1shedule" },
				{ "date", date.ToString("dd.MM.yyyy") }
			};
			// tutor wins over group: when both are given only tutor is sent, and when both are
			// null or empty neither key appears.
			if (tutor != null && tutor != "") {
				urlPars ["tutor"] = tutor;
			} else if (group != null && group != "") {
				urlPars ["group"] = group;
			}
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cPrepods (Action<JSONNode> complete, Action<string> error)
		{
			// Same shape as get1c with the get1prep action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1prep" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cNiokr (string uid, Action<JSONNode> complete, Action<string> error)
		{
			// The user id is passed as a string and sent under userid without conversion.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1cniokr" },
				{ "userid", uid }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cPlan (string plan, Action<JSONNode> complete, Action<string> error)
		{
			// Sends the plan identifier as given alongside the action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1plan" },
				{ "plan", plan }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1cGrades (Action<JSONNode> complete, Action<string> error)
		{
			// Same shape as get1c with the get1grades action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1grades" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void get1Control (string gr, string disc, Action<JSONNode> complete, Action<string> error)
		{
			// Unlike most readers here, group and disc travel in the second dictionary while the
			// first holds only the action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1control" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> {
				{ "group", gr },
				{ "disc", disc },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Таски 

		public static void addTask (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Creates a task from the caller's dictionary, serialized to one JSON string under
			// params.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "addtask" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Обновить данные task

		public static void editTask (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Same params pattern as addTask with the edittask action.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "edittask" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Получить данные по таску
		public static void getTask (ChatTask task, Action<JSONNode> complete, Action<string> error)
		{
			// The chat id is added only when BaseUtils.toInt of it is above zero, so a task not
			// tied to a chat sends just its own id.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "gettask" },
				{ "task", task.id.ToString() }
			};
			if (BaseUtils.toInt (task.chatData.id) > 0) {
				urlPars ["chat"] = task.chatData.id;
			}
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			// Cached per task id; the response handlers below work as in getChat, answering every
			// failure from this file.
			string localFile = Settings.localFiles + "getTask_" + task.id.ToString();
			Main.Networking.Request (urlPars, headpars, delegate(JSONNode data) {
				BaseUtils.SaveData(data, localFile, false, false);
				complete (data);
			}, delegate(string mess) {
				JSONNode data = JSON.Parse (BaseUtils.LoadData(localFile));
				complete (data);
			});
		}

		// Скопировать таски из таска
		public static void copyTaskContent (ChatData fromchat, ChatData tochat, List<int> copytasks, Action<JSONNode> complete, Action<string> error)
		{
			// Both chat ids are strings sent with the action; the selected task ids are
			// comma-joined into one value in the second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "copytask" },
				{ "fromchat", fromchat.id },
				{ "tochat", tochat.id },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "tasks", String.Join(",", copytasks.ToArray()) },
			};

			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Удалить таски из таска
		public static void delTaskContent (int taskid, int delcontent, Action<JSONNode> complete, Action<string> error)
		{
			// delcont is sent with the action and the task id in the second dictionary; both ints
			// are sent as decimal text.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "deltaskcontent" },
				{ "delcont", delcontent.ToString() },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "task", taskid.ToString() },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Удалить контент
		public static void delContent (int id, Action<JSONNode> complete, Action<string> error)
		{
			// Deletes one content entry; its id goes in the second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "delcontent" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "id", id.ToString() },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Взять все контенты
		public static void getAllContents (Action<JSONNode> complete, Action<string> error)
		{
			// Cached in one file shared by all calls, since no argument goes into the name;
			// failures are answered from it as in getChat.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getcontents" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			string localFile = Settings.localFiles + "getAllContents";
			Main.Networking.Request (urlPars, headpars, delegate(JSONNode data) {
				BaseUtils.SaveData(data, localFile, false, false);
				complete (data);
			}, delegate(string mess) {
				JSONNode data = JSON.Parse (BaseUtils.LoadData(localFile));
				complete (data);
			});
		}

		// Взять таски контента
		public static void getContentTasks (int id, Action<JSONNode> complete, Action<string> error)
		{
			// Cached per content id, so the saved copy for id 5 never answers a request for id 6.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getconttask" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "id", id.ToString() }
			};

			if (error == null)
				error = QueryError;

			string localFile = Settings.localFiles + "getContentTasks_" + id.ToString();
			Main.Networking.Request (urlPars, headpars, delegate(JSONNode data) {
				BaseUtils.SaveData(data, localFile, false, false);
				complete (data);
			}, delegate(string mess) {
				JSONNode data = JSON.Parse (BaseUtils.LoadData(localFile));
				complete (data);
			});
		}

		// Взять переменные чата
		public static void getPars (string chatid, Action<JSONNode> complete, Action<string> error)
		{
			// Reads the variables of one chat by its string id.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getpars" },
				{ "chat", chatid }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Добавить переменную
		public static void editPar (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// The device identifier is sent beside params, as in editParData and editParList.
			string strPar = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editpar" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", strPar },
				{ "dv", SystemInfo.deviceUniqueIdentifier }
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Архивация данных варианта
		public static void archivBallPars (string chatId, Action<JSONNode> complete, Action<string> error)
		{
			// Uses the editpar action like editPar but sends only the chat id, with no params and
			// an empty second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editpar" },
				{ "chat", chatId }
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Обновить/Добавить/Удалить данные переменной
		public static void editParData (string chatid, string parid, Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// chat and parid identify the variable; the caller's dictionary is serialized under
			// params and sent with the device identifier.
			string strPar = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editpardata" },
				{ "chat", chatid },
				{ "parid", parid },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", strPar },
				{ "dv", SystemInfo.deviceUniqueIdentifier }
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Пакетное Обновить/Добавить/Удалить данные переменной
		public static void editParList (string chatid, string parid, Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Same keys as editParData with the editparlist action, for changing several entries
			// in one call.
			string strPar = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editparlist" },
				{ "chat", chatid },
				{ "parid", parid },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", strPar },
				{ "dv", SystemInfo.deviceUniqueIdentifier }
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Принудительно обновить/сгенерировать свойства переменной для всех юзеров
		public static void editParUser (string chatid, string parid, Action<JSONNode> complete, Action<string> error)
		{
			// Sends only the chat and variable ids with the editparuser action and an empty second
			// dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editparuser" },
				{ "chat", chatid },
				{ "parid", parid },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Взять тип и список дисциплин для группы
		public static void getCourseType (string group, string disc, Action<JSONNode> complete, Action<string> error)
		{
			// group goes with the action and disc in the second dictionary, as in get1Control.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "get1coursedata" },
				{ "group", group }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> {
				{ "disc", disc },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Отправка лога
		public static void sendLog (string text, string type="log", Action<JSONNode> complete=null, Action<string> error=null)
		{
			// type defaults to "log" and both callbacks may be omitted; the text travels in the
			// second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "logs" },
				{ "type", type }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> {
				{ "text", text }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		/// <summary>
		/// On standalone builds each extension becomes its own "Files" filter in an asynchronous
		/// single-file dialog; elsewhere extensions are converted to native file types for the
		/// platform picker. Only an existing selected file is uploaded, and afterUpload gets the
		/// new content id.
		/// </summary>
		public static void selectFile (string id, string val, string type, Action<int> afterUpload, List<string> ext)
		{
			if (Main.BUILD_STANDALONE) {
				SFB.ExtensionFilter[] extensions = new SFB.ExtensionFilter[ext.Count];
				int i = 0;
				foreach(string tmpext in ext) {
					extensions [i] = new SFB.ExtensionFilter ("Files", tmpext);
					i++;
				}
				SFB.StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensions, false, delegate(string[] paths) {
					// Only the first path is used; an empty array, as when the dialog is closed,
					// uploads nothing.
					if (paths.Length > 0 && System.IO.File.Exists(paths[0])) {
						SaveToServerFile(paths[0], id, val, type, afterUpload);
					}
				});
			} else {
				string[] fileTypes = new string[ext.Count];
				int i = 0;
				foreach(string tmpext in ext) {
					fileTypes [i] = NativeFilePicker.ConvertExtensionToFileType (tmpext);
					i++;
				}
				NativeFilePicker.PickFile (delegate(string path) {
					// A null path means the user cancelled the picker, so only a log line is
					// written.
					if (path == null) {
						Debug.Log ("Operation cancelled");
					} else {
						Debug.Log ("Picked file: " + path);
						if (System.IO.File.Exists(path)) {
							SaveToServerFile(path, id, val, type, afterUpload);
						}
					}
				}, fileTypes);
			}
		}

		/// <summary>
		/// Reads the whole file into memory and uploads it under its bare file name, without the
		/// directory. On success the response updates Main.User and its m_contentid is passed to
		/// _onUpload as an int; on failure an info window is shown and _onUpload is not called.
		/// </summary>
		public static void SaveToServerFile (string selectedFile, string id, string val, string type, Action<int> _onUpload = null)
		{
			if (selectedFile != null && System.IO.File.Exists (selectedFile)) {
				byte[] myBinary = System.IO.File.ReadAllBytes (selectedFile);
				string name = System.IO.Path.GetFileName(selectedFile);
				Queries.uploadFile (id, val, name, type, myBinary, delegate(SimpleJSON.JSONNode data) {
					Main.User.update (data, false);
					if (_onUpload != null)
						_onUpload((int)data["m_contentid"]);
				}, delegate(string data) {
					WindowInfo.showInfo ("Сообщение",
						"Ошибка загрузки фала",
						"Ok", "WindowInfo");
				});
			}
		}

		/// <summary>
		/// Uploads content bytes; name, id, val and type travel as keys alongside the action.
		/// </summary>
		public static void uploadFile (string id, string val, string name, string type, byte[] bytes, Action<JSONNode> complete, Action<string> error)
		{
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "uploadcontent" },
				{ "name", name },
				{ "id", id },
				{ "val", val },
				{ "type", type },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.uploadFile (urlPars, bytes, complete, error);
		}

		public static void uploadTaskFile (ChatData chat, string name, string id, string type, string first, string newuid, byte[] bytes, Action<JSONNode> complete, Action<string> error)
		{
			// Task variant of uploadFile: also sends the chat id, newuid and first as given; chat
			// must not be null.
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "uploadtaskcontent" },
				{ "name", name },
				{ "id", id },
				{ "chatid", chat.id },
				{ "newuid", newuid },
				{ "type", type },
				{ "first", first },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.uploadFile (urlPars, bytes, complete, error);
		}

		public static void linkTaskContent (ChatTaskRes taskres, ChatTask task, Content cont, Action<JSONNode> complete, Action<string> error)
		{
			// resid is added only when a task result exists; task and cont are required, and their
			// ids are sent as text.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "linktaskcontent" },
			};
			if (taskres != null) {
				urlPars ["resid"] = taskres.id.ToString();
			}
			urlPars ["taskid"] = task.id.ToString();
			urlPars ["contid"] = cont.id.ToString();
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void linkTaskUrl (ChatTaskRes taskres, ChatTask task, string status, string val, string url, SimpleJSON.JSONNode mess, Action<JSONNode> complete, Action<string> error)
		{
			// Like linkTaskContent but links a URL: status and val go with the ids, and url plus
			// mess serialized as JSON go in the second dictionary, so mess must not be null.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "linktaskurl" },
			};
			if (taskres != null) {
				urlPars ["resid"] = taskres.id.ToString();
			}
			urlPars ["taskid"] = task.id.ToString();
			urlPars ["status"] = status;
			urlPars ["val"] = val;
			Dictionary<string, string> headpars = new Dictionary<string, string> {
				{ "url", url },
				{ "mess", mess.ToString() }
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Добавление статуса выполнения
		public static void addTaskRes (string tid, string status, string val, Action<JSONNode> complete, Action<string> error)
		{
			// Every value here is already a string and is sent unchanged with the addtaskres
			// action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "addtaskres" },
				{ "tid", tid },
				{ "status", status },
				{ "val", val },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Обновление результата
		public static void editTaskRes (string id, Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// The result id goes under tresid and the changes under params as one JSON string.
			string strPar = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "edittaskres" },
				{ "tresid", id },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", strPar },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Покупка товара
		public static void buyItem (int itid, Action<JSONNode> complete, Action<string> error)
		{
			// Buys one item by id, sent as text; the second dictionary is null.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "buyitem" },
				{ "itid", itid.ToString() },
			};
			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, null, complete, error);
		}

		// Обновить конфигурацию маркета
		public static void editMarket (Dictionary<string, string> pars, Action<JSONNode> complete, Action<string> error)
		{
			// Same params pattern as editNews with the editmarket action.
			string stringPars = BaseUtils.DictionaryToJson(pars).ToString();
			Dictionary<string, string> urlPars = new Dictionary<string, string> {
				{ "action", "editmarket" },
			};
			Dictionary<string, string> headPars = new Dictionary<string, string> {
				{ "params", stringPars },
			};
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headPars, complete, error);
		}

		// Загрузить последние данные маркета
		public static void getMarket (Action<JSONNode> complete, Action<string> error)
		{
			// Fetches the market with only the action key.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getmarket" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить данные по заработанному лавочнику
		public static void sellerMarket (Action<JSONNode> complete, Action<string> error)
		{
			// Fetches the seller's earnings with only the action key.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "infoseller" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Использование товара
		public static void codeMarket (string code, Action<JSONNode> complete, Action<string> error)
		{
			// Redeems an item code, sent as given alongside the action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "codeitem" },
				{ "code", code },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Взять сообщение о призах

		public static void getPrize (string prize, int num, Action<JSONNode> complete, Action<string> error)
		{
			// num goes under n with the action; prize travels in the second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getprize" },
				{ "n", num.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "prize", prize },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Сохранить призы в дроп
		public static void addPrizeDrop (string mess, int toUid, string coins, string money, Action<JSONNode> complete, Action<string> error)
		{
			// The target user, coins and money go with the action; the message goes in the second
			// dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "addprizedrop" },
				{ "touid", toUid.ToString() },
				{ "c", coins },
				{ "m", money },
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "mess", mess.Replace(" ", "_") },
			};

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Получить приз из дропа
		public static void getPrizeDrop (int pid, Action<JSONNode> complete, Action<string> error)
		{
			// Claims one prize by id, sent as text with the action.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getprizedrop" },
				{ "pid", pid.ToString() }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();
			if (error == null)
				error = QueryError;
			
			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		public static void getImpulse (Action<JSONNode> complete, Action<string> error)
		{
			// Fetches with only the action key and an empty second dictionary.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "getimpulse" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> ();

			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		// Запрос книжек

		public static void getBook (string query, string bookid, string jToken, Action<JSONNode> complete, Action<string> error)
		{
			// jt is always sent in the second dictionary; query joins it only when non-empty,
			// while bookid goes with the action, so an empty query and bookid send just the action
			// and jt.
			Dictionary<string, string> urlPars = new Dictionary<string, string> 
			{
				{ "action", "bookget" }
			};
			Dictionary<string, string> headpars = new Dictionary<string, string> 
			{
				{ "jt", jToken}
			};
			if (query != "") {
				headpars["query"] = query;
			}
			if (bookid != "") {
				urlPars["bookid"] = bookid.ToString();
			}
			if (error == null)
				error = QueryError;

			Main.Networking.Request (urlPars, headpars, complete, error);
		}

		/// <summary>
		/// Logs the given text at info level with the same prefix that QueryError uses.
		/// </summary>
		private static void QueryComplete (string text)
		{
			log.info ("Server does not respond : " + text);
		}

		/// <summary>
		/// Default error callback substituted by the request methods when the caller passes null;
		/// it only writes a warning, so the caller gets no other sign of the failure.
		/// </summary>
		private static void QueryError (string text)
		{
			log.warning ("Server does not respond : " + text);
		}
	}
}
