/*
 * Client-side model of the logged-in user and several records built from server JSON. User is a
 * lazily created singleton that holds profile fields, role checks, persisted preferences and a set
 * of sub-models. Its update method copies each key present in the user object, then passes the
 * whole response to every sub-model, and finally raises UI notices for new messages, daily rewards
 * and drops. Rating stores Rate records under "uid_user_type" keys, so repeated updates overwrite
 * records in place. RITMDiscipline holds one discipline's results as strings, and setControl
 * routes one JSON record into one of its fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Assets.Scripts.Logic;
using ExternalScripts;
using Logic;

namespace Logic
{
    public class Rate
    {
        public int id;
        public int uid;
        public int user;
        public string type;
        public int val;

        /// <summary>
        /// Delegates to update, so construction and refresh parse fields the same way.
        /// </summary>
        public Rate(JSONNode data)
        {
            update(data);
        }

        public void update(JSONNode data)
        {
            id = (int)data["id"];
            uid = (int)data["uid"];
            user = (int)data["user"];
            type = (string)data["type"];
            val = (int)data["val"];
        }

        /// <summary>
        /// Builds the lookup key as uid, user and type joined by underscores; for example, uid 12,
        /// user 5 and type "like" give "12_5_like". Both overloads must produce the same format, or
        /// getMyRating will not find records stored from JSON.
        /// </summary>
        public static string getKey(JSONNode data)
        {
            return data["uid"].Value.ToString() + "_" + data["user"].Value.ToString() + "_" + data["type"].Value.ToString();
        }

        public static string getKey(int uid, int user, string type)
        {
            return uid.ToString() + "_" + user.ToString() + "_" + type.ToString();
        }

    }

    public class Rating
    {
        public Dictionary<string, Rate> ratings;

        public Rating()
        {
            ratings = new Dictionary<string, Rate>();
        }

        /// <summary>
        /// Walks the entries of the rating table and skips any with an empty key. A record whose
        /// key already exists is updated in place; otherwise a new one is added. An exception on
        /// one entry is logged with its key, and the loop moves on to the next entry.
        /// </summary>
        public void update(JSONNode data)
        {
            if (data != null && data[Model.RARING_TABLE] != null)
            {
                foreach (KeyValuePair<string, JSONNode> item in data[Model.RARING_TABLE])
                {
                    try
                    {
                        if (item.Key != "")
                        {
                            string _key = Rate.getKey(item.Value);
                            if (ratings.ContainsKey(_key))
                            {
                                ratings[_key].update(item.Value);
                            }
                            else
                            {
                                ratings.Add(_key, new Rate(item.Value));
                            }
                        }
                    }
                    catch
                    {
                        log.error("Error rating: " + item.Key);
                    }
                }
            }
        }

        public Rate getMyRating(int uid, string type)
        {
            // The current user's id fills the uid slot and the argument fills the user slot, so
            // this finds the record whose uid is the current user and whose user is the given id.
            // It returns null when no such record exists.
            string _key = Rate.getKey(Main.User.id, uid, type);
            if (ratings.ContainsKey(_key))
            {
                return ratings[_key];
            }
            return null;
        }

        /// <summary>
        /// Divides the numeric value by 5, so "4" gives 0.8.
        /// </summary>
        public static float getProgress(string val)
        {
            return BaseUtils.toFloat(val) / 5f;
        }

        static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));
    }

    /// <summary>
    /// Holds one discipline's results as strings; every field starts empty.
    /// </summary>
    public class RITMDiscipline
    {
        public string Disciplina = "";
        public string TK1 = "";
        public string TK2 = "";
        public string TK3 = "";
        public string TK4 = "";
        public string PK1 = "";
        public string PK2 = "";
        public string SI = "";
        public string Exam = "";
        public string Mark = "";

        public RITMDiscipline()
        {
            Disciplina = "";
            TK1 = "";
            TK2 = "";
            TK3 = "";
            TK4 = "";
            PK1 = "";
            PK2 = "";
            SI = "";
            Exam = "";
            Mark = "";
        }

        /// <summary>
        /// Reads the record's kind field and tests it for six markers in a fixed order. The first
        /// marker contained in the kind decides which field receives the record's "О" value, and
        /// the method returns. Matching uses Contains, so order matters: a kind containing both
        /// "ТК1" and "ТК2" goes to TK1. When the kind is null or matches no marker, the record is
        /// treated as the final result: "О" goes to Exam and "Оч" goes to Mark. SI is never written
        /// here.
        /// </summary>
        public static void setControl(JSONNode ritmData, RITMDiscipline curr_discipline)
        {
            object valType = ritmData["Вид"];
            if (valType != null)
            {
                if (valType.ToString().Contains("ТК1"))
                {
                    curr_discipline.TK1 = (string)ritmData["О"];
                    return;
                }
                else if (valType.ToString().Contains("ТК2"))
                {
                    curr_discipline.TK2 = (string)ritmData["О"];
                    return;
                }
                else if (valType.ToString().Contains("ПК1"))
                {
                    curr_discipline.PK1 = (string)ritmData["О"];
                    return;
                }
                else if (valType.ToString().Contains("ТК3"))
                {
                    curr_discipline.TK3 = (string)ritmData["О"];
                    return;
                }
                else if (valType.ToString().Contains("ТК4"))
                {
                    curr_discipline.TK4 = (string)ritmData["О"];
                    return;
                }
                else if (valType.ToString().Contains("ПК2"))
                {
                    curr_discipline.PK2 = (string)ritmData["О"];
                    return;
                }
            }
            curr_discipline.Exam = (string)ritmData["О"];
            curr_discipline.Mark = (string)ritmData["Оч"];
        }
    }

    public class User
    {
        public int id { get; set; }
        public string login { get; private set; }
        public string email { get; private set; }
        private string _role;
        /// <summary>
        /// An unset role reads as the guest role, whether the stored value is null or empty. The
        /// setter stores whatever it is given.
        /// </summary>
        public string role {
            get
            {
                if (_role == null)
                {
                    return AllTypes.ROLE_GUEST;
                }
                if (_role == "")
                {
                    return AllTypes.ROLE_GUEST;
                }
                return _role;
            }
            set
            {
                _role = value;
            }
        }

        public string group { get; private set; }
        public string cource { get; private set; }
        public string subgroup { get; private set; }
        public int sem { get; private set; }
        public string name { get; private set; }
        public string plan { get; private set; }
        public string authKey { get; set; } = "";
        public string token { get; private set; }
        public string code { get; private set; }
        public string login1C { get; private set; }
        public string status { get; private set; }
        public string kafedra { get; private set; }
        public string fakult { get; private set; }
        public string profile { get; private set; }
        public string gender { get; private set; }
        public string photo { get; set; }
        public int coins { get; private set; }
        public int money { get; private set; }
        public int c_prize { get; private set; }
        public int m_prize { get; private set; }
        public int day { get; private set; }
        public int device { get; set; }
        public string bumerang { get; set; }
        public string fzvo { get; set; }
        public int lasttm { get; set; }
        public bool needAuthDevice;
        public int tester { get; private set; }
        /// <summary>
        /// Static, so Clear and reset keep it. Set from "fstssk" in update.
        /// </summary>
        public static int fssk = 0;
        public string dataStr;
        public JSONNode dataJSON;
        public string impulseStr;
        public JSONNode impulseJSON;
        public Chats chats { get; private set; }
        public Shedule shedule;
        public Plans plans;
        public News news { get; private set; }
        public Rating rating { get; private set; }
        public Items items { get; private set; }
        public PrizeList prize { get; private set; }
        public Victorins victorins { get; private set; }
        public Dictionary<int, GlobalUser> globalUsers;
        public Dictionary<string, AllUser> allUsers;
        public Dictionary<string, Dictionary<string, AllUser>> groupUsers;
        public Dictionary<string, string> groups;
        public Dictionary<string, string> groupsType;
        public Dictionary<string, string> extraGroups;
        public List<string> profiles;
        public static string pkey = "YOUR_PKEY";

        public bool onlyActiveChats = true;

        /// <summary>
        /// Created on first read. Clear and reset replace it with a new User, while references
        /// taken earlier still point to the old object and its data.
        /// </summary>
        public static User instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new User();
                }
                return _instance;
            }
        }

        static ExternalScripts.Logger logs = LogContext.getLogger(typeof(User));

        private static User _instance = null;

        public static void Clear()
        {
            _instance = new User();
        }

        /// <summary>
        /// Builds every container empty, so update and the lookups can run before any server data
        /// arrives. extraGroups is seeded with fixed pseudo-group keys and their display labels:
        /// "*", "prep", "stud" and course keys "1&gt;" to "6&gt;".
        /// </summary>
        public User()
        {
            chats = new Chats();
            globalUsers = new Dictionary<int, GlobalUser>();
            allUsers = new Dictionary<string, AllUser>();
            groupUsers = new Dictionary<string, Dictionary<string, AllUser>>();
            groups = new Dictionary<string, string>();
            groupsType = new Dictionary<string, string>();
            profiles = new List<string>();
            shedule = new Shedule();
            plans = new Assets.Scripts.Logic.Plans();
            news = new News();
            rating = new Rating();
            items = new Items();
            prize = new PrizeList();
            victorins = new Victorins();
            dataJSON = JSONNode.Parse("{}");
            extraGroups = new Dictionary<string, string>();
            extraGroups.Add("*", "Для всех");
            extraGroups.Add("prep", "Препод.");
            extraGroups.Add("stud", "Студент");
            extraGroups.Add("1>", "1 курс");
            extraGroups.Add("2>", "2 курс");
            extraGroups.Add("3>", "3 курс");
            extraGroups.Add("4>", "4 курс");
            extraGroups.Add("5>", "5 курс");
            extraGroups.Add("6>", "6 курс");
            photo = "";
        }

        /// <summary>
        /// Requires both a non-zero id and a non-empty auth key. Every role check below repeats
        /// this pair except isAuthDevice and isLinked1C.
        /// </summary>
        public bool isLogined
        {
            get
            {
                if (id != 0 && authKey != "")
                {
                    return true;
                }
                return false;
            }
        }

        public bool isAdmin
        {
            get
            {
                if (id != 0 && authKey != "" && role == AllTypes.ROLE_ADMIN)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isTester
        {
            get
            {
                if (id != 0 && authKey != "" && tester>0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isGuest
        {
            get
            {
                // Because role maps an empty stored role to the guest role, a logged-in user with
                // no role counts as a guest here.
                if (id != 0 && authKey != "" && role == AllTypes.ROLE_GUEST)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isStudent
        {
            get
            {
                if (id != 0 && authKey != "" && role == AllTypes.ROLE_STUDENT)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Admins pass first. Otherwise a logged-in user with either the prepod or the secretar
        /// role qualifies.
        /// </summary>
        public bool isPrepod
        {
            get
            {
                if (isAdmin)
                {
                    return true;
                }

                if (id != 0 && authKey != "")
                {
                    if (role == AllTypes.ROLE_PREPOD || role == AllTypes.ROLE_SECRETAR)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool isFzvoStudent
        {
            get
            {
                // All five conditions must hold. fzvo comes from the "fzvo" key in update.
                if (id != 0 && authKey != "" && role == AllTypes.ROLE_STUDENT && fakult == "ФЗВО" && !BaseUtils.isStringEmpty(fzvo))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Admins pass first, as in isPrepod and isEmployer.
        /// </summary>
        public bool isSeller {
            get
            {
                if (isAdmin)
                {
                    return true;
                }

                if (id != 0 && authKey != "" && role == AllTypes.ROLE_SELLER)
                {
                    return true;
                }

                return false;
            }
        }

        public bool isEmployer
        {
            get
            {
                if (isAdmin)
                {
                    return true;
                }

                if (id != 0 && authKey != "" && role == AllTypes.ROLE_EMPLOYER)
                {
                    return true;
                }

                return false;
            }
        }

        
        /// <summary>
        /// Depends only on device, which update reads from "dv_id". Login state is not checked.
        /// </summary>
        public bool isAuthDevice
        {
            get
            {
                if (device > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool isLinked1C
        {
            get
            {
                // Only an empty string counts as unlinked. The value comes from "log1c" in update.
                if (login1C == "")
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clears stored preferences and the image cache first. On a mobile build, while still
        /// logged in, it removes the push id and, if needUpdate is set, sends a user update with an
        /// empty token whose callbacks do nothing. The singleton is replaced last, so isLogined is
        /// read from the old state.
        /// </summary>
        public void reset(bool needUpdate = true)
        {
            Main.User.clearPrefs();
            ImageStreaming.clearAllCache();
            if (isLogined && Main.BUILD_MOBILE)
            {
                Dictionary<string, string> _data = new Dictionary<string, string>();
                _data.Add("id", Main.User.id.ToString());
                _data.Add("token", "");

                Assets.Scripts.Push.PushNotification.RemoveId();

                if (needUpdate)
                {

                    Queries.UserUpd(_data, (JSONNode data) => {

                    }, (string data) => {

                    });
                }
            }
            _instance = new User();
        }

        /// <summary>
        /// Restores the keys written by setPrefs, plus group and subgroup. With Unity's
        /// PlayerPrefs, a missing key reads as 0 or "". The course is derived at the end.
        /// </summary>
        public void initFromPrefs()
        {
            id = PlayerPrefs.GetInt("uid");
            authKey = PlayerPrefs.GetString("authKey");
            group = PlayerPrefs.GetString("group");
            subgroup = PlayerPrefs.GetString("subgroup");
            code = PlayerPrefs.GetString("code");
            _role = PlayerPrefs.GetString("role");
            name = PlayerPrefs.GetString("name");
            getcourse();
        }

        private void getcourse()
        {
            // Reads Main.User.group and keeps the text before the first "-"; for example, "3-AB"
            // gives "3". A group without a dash gives the whole string, and "" gives "".
            string[] parts = Main.User.group.Split("-");
            cource = parts[0];
        }

        /// <summary>
        /// Same split as getcourse, applied to the argument.
        /// </summary>
        public static string getCourse(string _course) {

            string[] parts = _course.Split("-");
            return parts[0];
        }

        /// <summary>
        /// Saves role through the getter, so an empty stored role is saved as the guest role. group
        /// is saved separately in update.
        /// </summary>
        public void setPrefs()
        {
            PlayerPrefs.SetInt("uid", id);
            PlayerPrefs.SetString("authKey", authKey);
            PlayerPrefs.SetString("code", code);
            PlayerPrefs.SetString("role", role);
            PlayerPrefs.SetString("name", name);
        }

        /// <summary>
        /// Deletes the same keys initFromPrefs reads. It also resets dataJSON to an empty object
        /// and clears the HUD.
        /// </summary>
        public void clearPrefs()
        {
            dataJSON = JSONNode.Parse("{}");
            PlayerPrefs.DeleteKey("uid");
            PlayerPrefs.DeleteKey("authKey");
            PlayerPrefs.DeleteKey("group");
            PlayerPrefs.DeleteKey("subgroup");
            PlayerPrefs.DeleteKey("code");
            PlayerPrefs.DeleteKey("role");
            PlayerPrefs.DeleteKey("name");
            Main.Hud.clearHud();
        }

        public void setPref(string par, int val)
        {
            PlayerPrefs.SetInt(par, val);
        }

        public void setPref(string par, string val)
        {
            PlayerPrefs.SetString(par, val);
        }

        public int getIntPref(string par)
        {
            return PlayerPrefs.GetInt(par);
        }

        public string getStringPref(string par)
        {
            return PlayerPrefs.GetString(par);
        }

        /// <summary>
        /// Called from update when the user's group changes, so cached files from the old group are
        /// not reused.
        /// </summary>
        public void ClearCache()
        {
            BaseUtils.DeleteDirectory(Settings.localFiles);
            BaseUtils.DeleteDirectory(Settings.shedulerFiles);
            BaseUtils.DeleteFile("ritm.dat.bin");
        }

        public static int getTimeNow() {

            // Whole seconds elapsed since the Unix epoch in UTC, truncated to int.
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Prefers the gzip-compressed user table, decompressed and parsed as JSON, over the plain
        /// table. Each entry is keyed by the integer in its "id" field; existing users are updated
        /// in place and new ones added. Sorting and logging happen only when one of the two tables
        /// was present.
        /// </summary>
        public void updateGlobalUsers(JSONNode data)
        {
            JSONNode _users = null;
            if (data != null && data[Model.USER_TABLE_ZIP] != null)
            {
                _users = JSONNode.Parse(Assets.Scripts.Utility.GZip.GZipDecompressString(data[Model.USER_TABLE_ZIP].Value));
            }
            else if (data != null && data[Model.USER_TABLE] != null)
            {
                _users = data[Model.USER_TABLE];
            }
            if (_users != null)
            {
                foreach (KeyValuePair<string, JSONNode> item in _users)
                {
                    if (item.Key != "")
                    {
                        int _id = BaseUtils.toInt((string)item.Value["id"]);
                        if (globalUsers.ContainsKey(_id))
                        {
                            globalUsers[_id].update(item.Value);
                        }
                        else
                        {
                            globalUsers.Add(_id, new GlobalUser(item.Value));
                        }
                    }
                }
                GlobalUser.sortUsers();
                Main.Instance.showLog("Global users updateGlobalUsers cnt=" + Main.User.globalUsers.Count.ToString(), false);
            }
        }

        /// <summary>
        /// dataJSON is replaced in update whenever the server's "data" string starts with '{', and
        /// is reset by clearPrefs. Values set through setDataKey live only in that object.
        /// </summary>
        public string getDataKey(string par) {
            return dataJSON[par];
        }

        public void setDataKey(string par, string val) {
            dataJSON[par] = val;
        }

        /// <summary>
        /// Merges one server response. Each user field is copied only when its key is present, so a
        /// partial response leaves the other fields unchanged. The sub-models are then updated from
        /// the same response, and UI notices follow. The chat refresh check at the end runs even
        /// when data is null.
        /// </summary>
        public void update(JSONNode data, bool newChats = false)
        {
            if (data != null)
            {
                if (data["tm"] != null) {
                    // The server time drives both lasttm and the game timer, and is applied before
                    // anything else.
                    lasttm = BaseUtils.toInt(data["tm"].Value);
                    GameTimer.update(lasttm);
                }

                if (data[Model.MY_USER] != null)
                {
                    JSONNode _user = data[Model.MY_USER];
                    if (_user["id"] != null)
                    {
                        id = BaseUtils.toInt(_user["id"].Value);
                    }
                    if (_user["auth"] != null)
                    {
                        authKey = _user["auth"].Value;
                    }
                    if (_user["login"] != null)
                    {
                        login = _user["login"].Value;
                    }
                    if (_user["email"] != null)
                    {
                        email = _user["email"].Value;
                    }
                    if (_user["log1c"] != null)
                    {
                        login1C = _user["log1c"].Value;
                    }
                    if (_user["code"] != null)
                    {
                        code = _user["code"].Value;
                    }
                    if (_user["role"] != null)
                    {
                        _role = _user["role"].Value;
                    }
                    if (_user["name"] != null)
                    {
                        name = _user["name"].Value;
                    }
                    if (_user["token"] != null)
                    {
                        token = _user["token"].Value;
                    }
                    if (_user["plan"] != null)
                    {
                        plan = _user["plan"].Value;
                    }
                    if (_user["coins"] != null)
                    {
                        coins = _user["coins"];
                    }
                    if (_user["money"] != null)
                    {
                        money = _user["money"];
                    }
                    if (_user["c_prize"] != null)
                    {
                        c_prize = _user["c_prize"];
                    }
                    if (_user["m_prize"] != null)
                    {
                        m_prize = _user["m_prize"];
                    }
                    if (_user["day"] != null)
                    {
                        day = _user["day"];
                    }
                    if (_user["tester"] != null)
                    {
                        tester = _user["tester"];
                    }
                    if (_user["dv_id"] != null)
                    {
                        device = _user["dv_id"];
                    }
                    if (_user["bumerang"] != null)
                    {
                        bumerang = _user["bumerang"];
                    }
                    if (_user["fzvo"] != null)
                    {
                        fzvo = _user["fzvo"];
                    }
                    if (_user["data"] != null)
                    {
                        dataStr = _user["data"];
                        // Only a string starting with '{' is parsed. Otherwise dataStr changes but
                        // dataJSON keeps its previous value.
                        if (!BaseUtils.isStringEmpty(dataStr) && dataStr.Length > 0 && dataStr[0] == '{')
                        {
                            dataJSON = JSONNode.Parse(dataStr);
                        }
                    }
                    if (_user["impulse"] != null)
                    {
                        impulseStr = _user["impulse"];
                        if (!BaseUtils.isStringEmpty(impulseStr) && impulseStr.Length > 0 && impulseStr[0] == '{')
                        {
                            impulseJSON = JSONNode.Parse(impulseStr);
                        }
                    }
                    if (_user["group"] != null)
                    {
                        // On a fresh User, group is null, so the first update that contains a
                        // group clears the cache. After initFromPrefs, an unchanged group does not
                        // clear it.
                        if (group != _user["group"].Value) {

                            ClearCache();
                        }
                        group = _user["group"].Value;
                        getcourse();
                        // Persisted here because setPrefs does not save group. The new group is
                        // also sent to push notifications.
                        PlayerPrefs.SetString("group", group);
                        Dictionary<string, string> _data = new Dictionary<string, string>();
                        _data.Add("group", group);
                        Assets.Scripts.Push.PushNotification.setGroup(_data);
                    }
                    if (_user["sgr"] != null)
                    {
                        subgroup = _user["sgr"].Value;
                    }
                    if (_user["sem"] != null)
                    {
                        sem = BaseUtils.toInt(_user["sem"].Value);
                    }
                    if (_user["status"] != null)
                    {
                        status = _user["status"].Value;
                    }
                    if (_user["profil"] != null)
                    {
                        profile = _user["profil"].Value;
                    }
                    if (_user["kafedra"] != null)
                    {
                        kafedra = _user["kafedra"].Value;
                    }
                    if (_user["fakult"] != null)
                    {
                        fakult = _user["fakult"].Value;
                    }
                    if (_user["gender"] != null)
                    {
                        gender = _user["gender"].Value;
                    }
                    
                    if (_user["photo"] != null)
                    {
                        photo = _user["photo"].Value;
                        // Copies the photo into this user's global-user entry. Global users are
                        // only refreshed further down, so this affects only an entry that already
                        // existed from an earlier update.
                        GlobalUser gu = Main.User.getGlobalUser(Main.User.id);
                        if (gu != null) {
                            gu.photo = Main.User.photo;
                        }
                    }
                }

                // Global users are refreshed before the chat updates.
                updateGlobalUsers(data);
                chats.update(data, newChats);
                bool new_users = chats.updateUsers(data);
                chats.updateMess(data);
                chats.updateTask(data);
                chats.updateTaskRes(data);
                chats.updatePars(data);
                items.update(data);
                prize.update(data);
                List<ChatMess> new_messages = chats.updateNewMess(data);
                shedule.update(data);
                plans.update(data);
                rating.update(data);
                victorins.update(data);
                // News UI is refreshed and the popup check runs only when news.update returns
                // true.
                if(news.update(data)){
                    Main.Hud.updateNews();
                    news.checkWindowPopup();
                }

                if (data["fstssk"] != null) {
                    fssk = BaseUtils.toInt(data["fstssk"].Value);
                }


                if (new_messages.Count > 0)
                {
                    Main.Hud.chekNewMess();
                }

                // The sound and unread check fire for new messages or new chat users, while the
                // new-message window below needs actual messages.
                if (new_messages.Count > 0 || new_users)
                {
                    SoundController.Instance.playSound(SoundController.Instance.newMess, 0);
                    Main.Hud.checkNotReaded();
                }
                if (new_messages.Count > 0)
                {
                    WindowNewMess.show(new_messages, "WindowNewMess");
                }

                if (data["newday"] != null)
                {
                    myFirebaseAnalytics.LogEvent("WindowDay", "open", data["newday"].Value.ToString());
                    // The daily window receives the "newcoins" node; the event is logged with the
                    // "newday" value.
                    WindowDay.show(data["newcoins"], null, "WindowDay");
                }

                if (data["dropmoney"] != null || data["dropcoins"] != null)
                {
                    WindowDrop.show(data, null, "WindowDrop");
                }
            
            }

            if (Main.User.chats.needUpdateChats)
            {

                // Requests full info and feeds it back into update with newChats set to true. The
                // callback hides the loading window first.
                Queries.getInfo(delegate (JSONNode data) {
                    WindowLoading.hide("WindowLoading");
                    Main.User.update(data, true);
                }, delegate (string data) {

                }, true, false);

                // Cleared as soon as the request is issued, not when it returns, so this update
                // does not send a second request.
                Main.User.chats.needUpdateChats = false;
            }
        }

        public string getGlobalUserName(int uid)
        {
            if (globalUsers.ContainsKey(uid))
            {
                return globalUsers[uid].name;
            }
            // Unknown ids fall back to a label followed by the id, so callers always get text.
            return "Пользователь #" + uid.ToString();
        }

        public GlobalUser getGlobalUser(int uid) {
            if (globalUsers.ContainsKey(uid))
            {
                return globalUsers[uid];
            }
            return null;
        }

        /// <summary>
        /// Each entry has the form "group:subgroup"; parts after the second colon are ignored, and
        /// an entry without a colon uses an empty subgroup. The converted entries are joined with
        /// spaces, and an empty list gives "".
        /// </summary>
        public static string groupSearch(List<string> groups)
        {

            List<string> groupsLocal = new List<string>();
            foreach (string item in groups)
            {
                string[] groupSearch = item.Split(":");
                if (groupSearch.Length > 1)
                {
                    groupsLocal.Add(groupToFullSearch(groupSearch[0], groupSearch[1]));
                }
                else {
                    groupsLocal.Add(groupToFullSearch(groupSearch[0], ""));
                }
            }

            if (groupsLocal.Count > 0)
            {
                return string.Join(" ", groupsLocal.ToArray());
            }
            return "";

        }

        public static string groupToFullSearch(string group, string subgroup)
        {
            // Digits 0 to 9 become q, w, e, r, t, y, u, i, o, p; '-' becomes 'a', '.' becomes 's',
            // and '#' becomes a space. For example, "21-1" becomes "ewaw". No replacement output
            // contains a later key, so the order of replacements does not change the result.
            string[] keysReplace = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "-", ".", "#" };
            string[] valuesReplace = new string[] { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p", "a", "s", " " };

            for (int i = 0; i <= keysReplace.Length - 1; i++)
            {
                group = group.Replace(keysReplace[i], valuesReplace[i]);
            }
            if (Settings.USE_SUBGROUP)
            {
                // Subgroup digits map to the uppercase letters and '*' to 'X', so they stay
                // distinct from group digits once appended; "ewaw" with subgroup "2" gives
                // "ewawE".
                string[] keysReplace2 = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "*" };
                string[] valuesReplace2 = new string[] { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P", "X" };

                for (int i = 0; i <= keysReplace2.Length - 1; i++)
                {
                    subgroup = subgroup.Replace(keysReplace2[i], valuesReplace2[i]);
                }

                group = group + subgroup;
            }

            return group;
        }

        public static string subgroupToText(string sgr)
        {
            // Returns the subgroup text unchanged.
            return sgr;
        }

        /// <summary>
        /// Compares against the coins, and shows a notice when the balance is short.
        /// </summary>
        public bool checkCoins(int _money) {
            // An equal balance passes; with 10 coins and _money 10 it returns true. The balance is
            // not reduced here.
            if (coins < _money)
            {
                WindowInfo.showInfo("Информация", "Не хватает пульсиков", "Ok", "WindowInfo", null);
                return false;
            }

            return true;
        }
    }
}
