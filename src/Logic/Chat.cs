/*
 * Models chats and the data attached to them. ChatData holds a chat's members, messages, tasks and
 * grading parameters, fills them from server JSON through its update methods, and raises OnUpdate
 * or OnDelete for listeners. ChatMess decodes a message body that is JSON, gzip-compressed when it
 * does not start with '{'. For system messages it applies member changes back to the chat through
 * systemMess and updateUser. ChatPar and ChatParUser hold grading parameters and per-student
 * grades, indexed in ChatData.Pars and BallPars. User actions open windows, send requests through
 * Queries, and pass each successful response to Main.User.update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExternalScripts;
using SimpleJSON;

namespace Logic
{
    public class ChatData  {
        private static Logger log = LogContext.getLogger(typeof(Model));

        //Делегат для оповещения при обновлении или удалении чата
        public delegate void UpdateDelegate();
        /// <summary>
        /// Raised at the end of update unless the chat is removed instead; Delete sets it to null,
        /// which drops all handlers.
        /// </summary>
        public event UpdateDelegate OnUpdate;

        public delegate void DeleteDelegate();
        /// <summary>
        /// Raised from Delete before the collections are released, then cleared.
        /// </summary>
        public event DeleteDelegate OnDelete;

        public int _id; //id chat на сервере
        public int uid; //id создателя беседы

        /// <summary>
        /// Personal chats use "p" plus the other user's id, e.g. _id 42 gives "p42". Group chats
        /// use the plain number, so the two kinds of key cannot be equal.
        /// </summary>
        public string id { get {
                if (type == AllTypes.CHAT_PERSONAL)
                {
                    return getPersChatId(_id);
                }
                return _id.ToString();
            }
        }
        public int time; //время последнего сообщения		
        private string _name;
        /// <summary>
        /// For personal chats the stored _name is not used; the other user's name is looked up
        /// through Main.User.getGlobalUserName on each read.
        /// </summary>
        public string name
        {
            get
            {
                if (type == AllTypes.CHAT_PERSONAL)
                {
                    return Main.User.getGlobalUserName(_id);
                }
                return _name;
            }
            set { _name = value; }
        }

        public int img; //id главной картинки беседы
        public int type; //тип беседы см. CHAT_... в AllTypes
        public string profiles;
        public int year; //год учебного плана		
        public string data; //дополнительные данные
        /// <summary>
        /// Parsed form of data, set only when data starts with '{'. setDataKey changes this node
        /// but not the data string.
        /// </summary>
        public JSONNode dataJSON;
        public List<string> groupList;

        //gl_users
        public string name_pars; //определяеть способ парсинга сообщений, данные для оценок
        public string desc; //краткое описание		

        //end gl_users
        
        public int lastUpdate; //последнее обновление из Main.update <100 - не обновлять, так как пользователь вошел только что и список новый        
        private int lastMessCount;
        
		public Dictionary<int, ChatUser> Users = null;
		public Dictionary<string, ChatMess> Mess;
		public Dictionary<int, ChatTask> Tasks;
        public Dictionary<int, ChatPar> Pars;
        public Dictionary<string, Dictionary<string, ChatPar>> BallPars; //И3: данные для просмотра баллов Группа - Тип занятия - Занятие
        public GlobalUser persUser
        {
            get
            {
                if (type == AllTypes.CHAT_PERSONAL)
                {
                    return Main.User.getGlobalUser(_id);
                }
                return null;
            }
        }

        private ChatMess lastMess;
        private ChatTask lastTask;

        public bool isPersonal
        {
            get { return type == AllTypes.CHAT_PERSONAL; }
        }

        public string group = ""; //с каких курсов набрана беседа по формату группа#группа#группа		
        public int status = AllTypes.CHAT_STATUS_OK; //статус
        public string category = AllTypes.CATEGORY_CHAT_NULL;

        //есть не прочитанные
        public bool notReaded
        {
            // A member's chat is unread when their last-read time tm is older than the chat's
            // time. Only when the current user is not in Users does it fall back to whether the
            // latest message is marked read.
            get
            {
                if (Users != null && Users.ContainsKey(Main.User.id))
                {
                    if(Users[Main.User.id].tm<time)
                    {
                        return true;
                    }
                }
                else if (lastMess != null && lastMess.status != AllTypes.MESS_STATUS_READ)
                {
                    return true;
                }
                return false;
            }
        }

        //Есть невыполненные задачи
        public bool newTask
        {
            // Admins compare their tmtask with the last task's updtime, other members with its
            // time, matching how updateTask chooses lastTask. Users must be non-null here.
            get
            {
                if (Users.ContainsKey(Main.User.id))
                {
                    if (userStatus() == AllTypes.CHATUSER_ADMIN)
                    {
                        if (lastTask != null && Users[Main.User.id].tmtask < lastTask.updtime)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (lastTask != null && Users[Main.User.id].tmtask < lastTask.time)
                        {
                            return true;
                        }
                    }

                }
               
                return false;
            }
        }

        //инициализация из json
        public  ChatData(JSONNode data)
        {
            if (Users == null)
            {
                Users = new Dictionary<int, ChatUser>();
            }

            Mess = new Dictionary<string, ChatMess>();
            Tasks = new Dictionary<int, ChatTask>();
            Pars = new Dictionary<int, ChatPar>();
            BallPars = new Dictionary<string, Dictionary<string, ChatPar>>();

            groupList = new List<string>();

            // Starts as an empty object so getDataKey and setDataKey work before any data arrives.
            dataJSON = JSON.Parse("{}");

            // Runs after the collections are created because update fills groupList and calls
            // userStatus, which reads Users.
            update(data);
        }

        //инициализация личной беседы
        public ChatData(int uid2)
        {
            // Only Users, Mess, Tasks and groupList are created here; Pars, BallPars and dataJSON
            // stay null for a chat built this way.
            if (Users == null)
            {
                Users = new Dictionary<int, ChatUser>();
            }

            Mess = new Dictionary<string, ChatMess>();
            Tasks = new Dictionary<int, ChatTask>();

            groupList = new List<string>();
            // For a personal chat _id is the other user's id, which id and name build on.
            _id = uid2;
            type = AllTypes.CHAT_PERSONAL;
            img = -1;
            status = AllTypes.CHAT_STATUS_OK;
        }

        //Обновляем данные по чату
        public void update(JSONNode jsondata)
        {
            // Recreates the collections that Delete sets to null, so an update after Delete does
            // not fail on Users, Mess or Tasks.
            if (Users == null)
            {
                Users = new Dictionary<int, ChatUser>();
            }

            if (Mess == null)
            {
                Mess = new Dictionary<string, ChatMess>();
            }
            if (Tasks == null)
            {
                Tasks = new Dictionary<int, ChatTask>();
            }

            if (jsondata["uid2"] != null) //Персональный чат uid2, остальные id
            {
                // A personal-chat node returns early: name, group, data and the other keys are not
                // read, and neither the removal check nor OnUpdate runs.
                _id = (int)jsondata["uid2"];
                type = AllTypes.CHAT_PERSONAL;
                status = AllTypes.CHAT_STATUS_OK;
                if (jsondata["time"] != null)
                {
                    time = (int)jsondata["time"];
                }
                img = -1;
                return;
            }

            // Unlike the other keys, "id" is read without a presence check.
            _id = (int)jsondata["id"];
            if (jsondata["uid"] != null)
            {
                uid = (int)jsondata["uid"];
            }
            if (jsondata["time"] != null)
            {
                time = (int)jsondata["time"];
            }
            if (jsondata["name"] != null)
            {
                _name = (string)jsondata["name"];
            }

            if (jsondata["name_pars"] != null)
            {
                name_pars = (string)jsondata["name_pars"];
            }

            if (jsondata["desc"] != null)
            {
                desc = (string)jsondata["desc"];
            }
            if (jsondata["category"] != null)
            {
                category = (string)jsondata["category"];
            }

            if (jsondata["group"] !=null){
                group = (string)jsondata["group"];

                // Cleared before refilling so the new group string replaces the old list.
                groupList.Clear();
                string[] list = ((string)jsondata["group"]).Split("#");

                foreach (string name in list)
                {
                    if (name != "")
                    {
                        groupList.Add(name);
                    }
                }                
            }

            if (jsondata["profiles"] != null)
            {
                profiles = (string)jsondata["profiles"];
            }

            if (jsondata["year"] != null)
            {
                year = (int)jsondata["year"];
            }
            if (jsondata["status"] != null)
            {
                status = (int)jsondata["status"];
            }
            if (jsondata["img"] != null)
            {
                img = (int)jsondata["img"];
            }
            if (jsondata["data"] != null)
            {

                data = (string)jsondata["data"];

                // Only a string starting with '{' is parsed. Any other value keeps the earlier
                // dataJSON, while data itself is still replaced.
                if (!BaseUtils.isStringEmpty(data) && data.Length >0 && data[0] == '{')
                {
                    dataJSON = JSON.Parse(data);
                }
            }
            
            // A chat marked deleted is removed locally for members who are not admins; admins keep
            // it and get OnUpdate. userStatus reads Users, so the members known before this update
            // decide the outcome.
            if (userStatus() != AllTypes.CHATUSER_ADMIN && status == AllTypes.CHAT_STATUS_DEL)
            {
                Main.User.chats.delChat(id); //Если беседа удалена - чистим
            }
            else
            {
                if (OnUpdate != null)
                {
                    OnUpdate();
                }
            }
        }

        //доп данные по ключу
        public string getDataKey(string par) {            
            // Reads from dataJSON, not from the raw data string.
            return (string)dataJSON[par];
        }

        //запись доп данных по ключу
        public void setDataKey(string par, string val)
        {
            dataJSON[par] = val;
        }

        //Текст по группам
        public string groupText(string separator = ", ")
        {
            // Replaces '#' with the separator and each '-' with a non-breaking hyphen character so
            // a group name is not wrapped at the hyphen, e.g. "3-A#3-B" gives "3‑A, 3‑B".
            return group.Replace("#", separator).Replace("-", "‑");
        }

        //Текст по группам
        static public string groupText(List<string> groupList, string separator = ", ", bool forSave = false)
        {
            // With forSave the stored group codes are joined unchanged. Otherwise each code is
            // swapped for its display name from Main.User.extraGroups when one exists. An empty
            // list gives "" for saving and placeholder text for display.
            if (groupList.Count > 0)
            {
                if (forSave) { 
                    return String.Join(separator, groupList.ToArray());
                }                
                List<string> list = new List<string>();
                foreach (string group in groupList)
                {                                            
                    if(Main.User.extraGroups.ContainsKey(group))
                    {                                                    
                        list.Add(Main.User.extraGroups[group]);
                    }
                    else
                    {
                        list.Add(group);
                    }
                }
                return String.Join(separator, list.ToArray());
            }else if (forSave)
            {
                return "";
            }

            return "группы не выбраны";
        }

        //Сортировка сообщений
        public void SortMess()
        {
        }
        

        //Доступ к беседе у пользователя
        public int userStatus( int uid = -1)
        {
            // In the library chat everyone counts as an admin, members or not. Elsewhere, uid -1
            // means the current user, and a user not in Users gets CHATUSER_UNKNOWN.
            if (isLibraryChat()) { //Для библиотеки все администраторы
                return AllTypes.CHATUSER_ADMIN;
            }
            else {
                if (uid == -1)
                {
                    uid = Main.User.id;
                }

                if (Users.ContainsKey(uid))
                {
                    return Users[uid].status;
                }

                return AllTypes.CHATUSER_UNKNOWN;
            }
        }

        public bool isLibraryChat()
        {
            // Goes through the id property, so a personal chat's id carries its "p" prefix here.
            return this.id == AllTypes.LIBRARY_CHAT; 
        }

        //Возвращаем объект пользователя беседы при наличии
        public ChatUser chatUser(int uid)
        {
            if (Users.ContainsKey(uid))
            {
                return Users[uid];
            }

            return null;
        }

        //Обновить данные пользователя
        public void updateUser(JSONNode data, bool system = false, ChatMess mess = null)
        {
            if ((int)data["status"] == AllTypes.CHATUSER_DEL)  //Признак удаления пользователя по старым сообщениям может попасть на сервер как обновление, поэтому проверяем
            {
                if (mess !=null && !mess.isNew) //Если сообщение не новое 
                {
                    return;
                }

                if ((int)data["user"] == Main.User.id) //Если себя, выходим из чата/удаляем
                {
                    Main.User.chats.delChat(id);
                    return;
                }                

                // Removing a user who is not listed has no effect.
                Users.Remove((int)data["user"]);
                return;
            }
            

            // New members are added even from system records; the system flag only stops
            // overwriting members already present.
            if(!Users.ContainsKey((int)data["user"]))
            {                
                Users.Add((int)data["user"], new ChatUser(data));
            }
            else
            {                
                //При удалении не обновляем
                if (!system)
                {
                    Users[(int)data["user"]].update(data);
                }                
            }            
        }

        //заполняем последнее сообщение
        public void setLastMess(ChatMess mess)
        {
            // Keeps the message with the greatest time; on a tie the earlier one stays.
            if (lastMess == null || (lastMess != null && lastMess.time < mess.time))
            {
                lastMess = mess;
            }
        }

        //ставим статус последнего прочтения
        public void setReadLastMess()
        {
            if (lastMess!=null)
            {
                // Marking lastMess read makes notReaded false for a chat whose Users do not
                // contain the current user.
                lastMess.status = AllTypes.MESS_STATUS_READ;
            }
        }

        //Добавить/обновить сообщение
        public ChatMess updateMess(JSONNode data, bool isNew = false)
        {
            // A new ChatMess is built on each call. For a known id it replaces the old object in
            // Mess, but lastMess is advanced only for ids not seen before.
            ChatMess mess = new ChatMess(data, this, isNew);
            if (!Mess.ContainsKey((string)data["id"]))
            {
                Mess.Add((string)data["id"], mess);
                setLastMess(mess);
            }
            else
            {
                Mess[(string)data["id"]] = mess;
            }

            // The chat's time follows the newest message, which notReaded compares against.
            if (time < mess.time)
            {
                time = mess.time;
            }

            //Обновляем непрочитанные для себя
            if (mess.uid == Main.User.id)
            {
                // The user's own messages move their last-read time forward, so a message the user
                // sends does not mark the chat unread for them.
                if (Users.ContainsKey(Main.User.id))
                {
                    if (Users[Main.User.id].tm < mess.time)
                    {
                        Users[Main.User.id].tm = mess.time;
                    }
                }
            }
            
            return mess;
        }
        
        //Добавить/обновить задачу
        public void updateTask( JSONNode data, bool isNew = false)
        {
            ChatTask task = null;
            // A new task goes into this chat's Tasks and into the shared Main.User.chats.allTasks,
            // where an existing entry with that id is left as it is. A known task is updated in
            // place through update.
            if (!Tasks.ContainsKey((int)data["id"]))
            {
                var id = data["id"];
                task = new ChatTask(this, data);
                Tasks.Add((int)id, task);
                if (!Main.User.chats.allTasks.ContainsKey((int)id))
                {
                    Main.User.chats.allTasks.Add((int)id, task);                    
                }
            }
            else
            {
                task = Tasks[(int)data["id"]];
                task.update(data);
            }

            // Which task counts as last depends on the viewer's role, matching the comparisons in
            // newTask.
            if (userStatus() == AllTypes.CHATUSER_ADMIN)
            {
                // For admins the last task is the one edited last (updtime).
                if (lastTask == null || (lastTask != null && lastTask.updtime < task.updtime))
                {
                    lastTask = task;
                }
            }
            else
            {
                if (lastTask == null || (lastTask != null && lastTask.time < task.time))
                {
                    lastTask = task;
                }
            }
        }

        

        //Добавить/обновить параметры оценки        
        public void updatePar(JSONNode data)
        {
            ChatPar par = null;

            //Если объекта нет, создаем
            if (!Pars.ContainsKey((int)data["id"]))
            {
                var id = data["id"];
                par = new ChatPar(this, data);
                Pars.Add((int)id, par);
                //Для оценок заполняем словарь [Группы][Тип залятия][Занятие]
                if (par.isBallPar)
                {

                    // The group entry is created even for an inactive parameter. Only a parameter
                    // with STATUS_ON is stored, and only the first one for each group and type.
                    if (!BallPars.ContainsKey(par.group))
                    {
                        BallPars.Add(par.group, new Dictionary<string, ChatPar>());
                    }

                    if (par.status == AllTypes.STATUS_ON && !BallPars[par.group].ContainsKey(par.type))
                    {
                        BallPars[par.group].Add(par.type, par);
                    }
                }
            }
            else
            {
                // BallPars is not revisited here; it keeps the entries chosen when the parameters
                // were first added.
                par = Pars[(int)data["id"]];
                par.update(data);
            }
        }

        /// <summary>
        /// Stores a grade row under its parameter, keyed by the student's ucode. A row whose
        /// parameter is not in Pars is dropped.
        /// </summary>
        public void updateParData(JSONNode data)
        {
            ChatParUser parUser = null;
            
            var ucode = data["ucode"];

            if (Pars.ContainsKey((int)data["par"])){
                if (!Pars[(int)data["par"]].parUser.ContainsKey((string)ucode))
                {
                    parUser = new ChatParUser(data);
                    Pars[(int)data["par"]].parUser.Add((string)ucode, parUser);
                }
                else
                {
                    parUser = Pars[(int)data["par"]].parUser[(string)ucode];
                    parUser.update(data);
                }
            }
        }



        //Добавляем пользователя в беседу
        public void AddUser(Action callback = null)
        {
            // win is declared before show so that the selection callback can close the window show
            // returns.
            WindowFindUser win = null;
            win = WindowFindUser.show(null, (GlobalUser user) => {
                // On success the response is applied through Main.User.update, then the optional
                // callback runs and the search window closes. The error handler does nothing.
                Queries.addChatUser(this, user, (JSONNode resp) =>
                {
                    Main.User.update(resp);
                    if (callback !=null)
                    {
                        callback();
                    }                    
                    if (win!=null)
                    { 
                        win.onClose();
                    }
                },
                (string err) =>
                {
                }
                );
            }, false);

        }

        //Добавляем пользователей в беседу по группам
        public void AddUsersByGroup(Action callback = null)
        {
            WindowLoading.show("WindowLoading");

            // Sends the selected groups joined with '#', the same format as the group field. The
            // loading window is hidden on both success and error.
            Queries.addChatUsers(this, String.Join("#",groupList.ToArray()), (JSONNode resp) =>
            {
                WindowLoading.hide("WindowLoading");
                Main.User.update(resp);
                if (callback != null)
                {
                    callback();
                }
            },
            (string err) =>
            {
                WindowLoading.hide("WindowLoading");
             }
            );

        }

        //Удалить беседу пользователя
        public void DeleteChat()
        {
            WindowInfo.show("Выход из беседы", "Вы точно хотите покинуть беседу?", "", "Да", "Heт", (bool val) =>
            {
                if (val)
                {
                    // After the server confirms, the response is applied first and then the chat
                    // is removed locally through delChat.
                    Queries.delChat(id, (JSONNode resp) =>
                    {
                        Main.User.update(resp);
                        Main.User.chats.delChat(id);

                    },
                    (string err) =>
                    {
                    }
                    );
                }
            });

        }

        //Очистить сообщения в БД
        public void ClearChat()
        {
            WindowInfo.show("Удалить сообщения", "Вы точно хотите удалить все сообщения в беседе?", "", "Да", "Heт", (bool val) =>
            {
                if (val)
                {
                    // Only the local message cache is cleared after the server confirms; errors
                    // leave it intact.
                    Queries.clearChatMess(this, (JSONNode resp) =>
                    {
                        Main.User.update(resp);
                        Mess.Clear();                    
                    },
                    (string err) =>
                    {
                    }
                    );
                }
            });
        }

        //Очистить студентов и гостей в БД
        public void ClearChatUsers()
        {
            WindowInfo.show("Удалить всех студентов и гостей", "Вы точно хотите удалить всех студентов и гостей из беседы?\nАдминистраторы в беседе останутся.", "", "Да", "Heт", (bool val) =>
            {
                if (val)
                {
                    Queries.clearChatUsers(this, (JSONNode resp) =>
                    {
                        Main.User.update(resp);
                        // This clears the local message list, not Users.
                        Mess.Clear();
                    },
                    (string err) =>
                    {
                    }
                    );
                }
            });
        }

       
        /// <summary>
        /// OnUpdate handlers are dropped, OnDelete listeners are notified, then Users, Mess and
        /// Tasks are emptied and set to null. Until update recreates them, members that read these
        /// collections, such as needMess or chatUser, throw NullReferenceException.
        /// </summary>
        public void Delete(){

            OnUpdate = null;

            if (OnDelete != null)
            {
                OnDelete();
            }
            OnDelete = null;

            Users.Clear();
            Users = null;

            Mess.Clear();
            Mess = null;

            Tasks.Clear();
            Tasks = null;
        }

        
        //Редактирование беседы
        public void EditChat(Action callback = null)
        {
            if (isVacancy())
            {
                WindowEditVacancy.show(this, callback);
            }
            else
            {
                WindowEditChat.show(this, null, callback);
            }            
        }

        //Показать список пользователей        
        public void ShowUsers(Action onClose = null)
        {
            WindowChatUsers.show(this, false, (ChatUser user) =>
            {
                WindowUserInfo.show(user.user, "WindowUserInfo");
            }, onClose);
        }
        
        //Картинка беседы        
        public string getImgUrl(int imgId = -1)
        {
            // Events and vacancies take their picture from the media service by chat id. Other
            // chats use a numbered logo under the asset URL, e.g. img 3 gives assetUrl +
            // IMG_CHAT_LOGO + "/3.png". A non-negative imgId overrides the stored img.
            if (isEvent())
            {
                return Queries.getMediaUrl("", "content", "event", id);
            }else if (isVacancy())
            {
                return Queries.getMediaUrl("", "content", "vacancy", id);
            }
            if (imgId >= 0)
                return Settings.assetUrl() + AllTypes.IMG_CHAT_LOGO + "/" + imgId + ".png";
            return Settings.assetUrl() + AllTypes.IMG_CHAT_LOGO + "/" + img + ".png";
        }

        //Дискуссия
        public bool isDisc()
        {
            if (category == AllTypes.CATEGORY_CHAT_DISC)
            {
                return true;
            }
            return false;
        }

        //Мероприятие
        public bool isEvent()
        {
            if (category == AllTypes.CATEGORY_CHAT_EVENT)
            {
                return true;
            }
            return false;
        }

        //Вакансия    
        public bool isVacancy()
        {
            if (category == AllTypes.CATEGORY_CHAT_VACANCY)
            {
                return true;
            }
            return false;
        }

        //id для персонального чата при _id
        public static string getPersChatId(int uid)
        {
            return "p"+uid;
        }

        public bool needMess(int userId)
        {
            // False for non-members; true only when the member's mess setting is above zero.
            return Users.ContainsKey(userId) && Users[userId].mess > 0;
        }

        public bool needMessTask(int userId)
        {
            return Users.ContainsKey(userId) && Users[userId].messtask > 0;
        }

        /// <summary>
        /// Counts admins in Users other than delUid; 0 means no other admin would remain once
        /// delUid is left out.
        /// </summary>
        public int checkAdmin(int delUid) {
            int cnt = 0;
            foreach (var item in Users)
            {
                if (item.Value.user != delUid && item.Value.status == AllTypes.CHATUSER_ADMIN)
                {
                    cnt++;
                }
            }
            
            return cnt;
        }
    }



    public class ChatDataBlank
    {
        public string name;
        public string desc;
        public string group;        
        public string category = "";
    }

    public class ChatMess
    {
        private static Logger log = LogContext.getLogger(typeof(Model));
        public string id;
        public int time;
        public string name;
        public string text;
        public int uid;
        public string status;
        public bool isNew;
        public string media = "";
        public ChatData chat;

        /// <summary>
        /// initMess replaces each key with a sprite tag built from its number, e.g. ":)" becomes
        /// "&lt;sprite=4&gt;".
        /// </summary>
        private static Dictionary<string, int> emoticons = new Dictionary<string, int>() {
            {":)",4 }
        };

        public ChatMess(JSONNode data, ChatData _chat, bool _new = false)
        {
            isNew = _new;
            chat = _chat;
            update(data);
        }
        
        /// <summary>
        /// Reads id, time and the raw body from "mess"; when both "uid" and "uid1" are present,
        /// "uid1" wins.
        /// </summary>
        public void update(JSONNode data)
        {
            id = (string)data["id"];
            time = (int)data["time"];
            text = (string)data["mess"];
            if (data["uid"] != null)
            {
                uid = (int)data["uid"];
            }
            if (data["uid1"] != null)
            {
                uid = (int)data["uid1"];
            }

            status = (string)data["status"];

            // A body that does not begin with '{' is treated as gzip-compressed and decompressed
            // before parsing. An empty body throws in Substring.
            if (text.Substring(0, 1) != "{")
            {
                text = Assets.Scripts.Utility.GZip.GZipDecompressString(text);
            }

            JSONNode mess = SimpleJSON.JSON.Parse(text);

            // System messages are applied as a membership change, and for "m_chatusers" the text
            // becomes the user's name followed by "txt". For other messages, name, text and media
            // come from the parsed body. A missing key leaves the earlier value, which for text is
            // the raw JSON.
            if (uid == AllTypes.SYSTEM_MESS)
            {
                systemMess(mess, this);
                //Формируем сообщения о действиях системы при выходе-приходе пользователей
                if (mess["m_chatusers"] != null)
                {
                    text = (Main.User.getGlobalUserName((int)mess["m_chatusers"]["user"])) + (string)mess["m_chatusers"]["txt"];
                }
            }
            else
            {                                
                if (mess["name"] != null)
                {
                    name = (string)mess["name"];
                }

                if (mess["mess"] != null)
                {
                    text = (string)mess["mess"];
                }

                if (mess["media"] != null)
                {
                    media = (string)mess["media"];
                }
            }
        }

        /// <summary>
        /// Builds the outgoing body in the same name/mess/media shape that update parses, using the
        /// current user's name and converted emoticons. Media is included only when non-empty.
        /// </summary>
        static public string initMess(string text, string media)
        {
            foreach (var emoji in emoticons)
            {
                text = text.Replace(emoji.Key, "<sprite=" + emoji.Value + ">");
            }            
            
            Dictionary<string, string> mess = new Dictionary<string, string>();
            mess["name"] = Main.User.name;
            mess["mess"] = text;
            if (media != "")
            {
                mess["media"] = media;
            }
            
            return BaseUtils.DictionaryToJson(mess).ToString();
        }

        // Applies the chat-member record (join or leave) that a system message carries.
        public static void systemMess(JSONNode res, ChatMess mess = null)
        {
            if (res == null || res[Model.CHAT_USER_TABLE] == null)
            {
                return;
            }

            JSONNode json = res[Model.CHAT_USER_TABLE];
            // The chat named in the record takes precedence over the message's own chat when
            // Main.User.chats.All knows it.
            ChatData chat = mess != null ? mess.chat : null;
            if (json["chat"] != null && Main.User.chats.All.ContainsKey(json["chat"]))
            {
                chat = Main.User.chats.All[json["chat"]];
            }

            if (chat != null && json["user"] != null)
            {
                // system is true, so members already present are not overwritten. Passing mess
                // lets updateUser ignore removal records from messages that are not new.
                chat.updateUser(json, true, mess);
            }
        }

        
    }

    public class ChatPar
    {
        private static Logger log = LogContext.getLogger(typeof(Model));
        public int id;
        public int chat;
        public int time;
        public int balltime;
        public int chktime;
        public string group;
        public string type;
        public string subgr = "";
        public string exam;
        public string mess;
        public string disc;
        public string status;
        public string data;
        public JSONNode dataJSON;
        public bool isBallPar;
        public ChatData chatData;
        public Dictionary<string, ChatParUser> parUser;

        public ChatPar(ChatData _chatData, JSONNode jsondata)
        {
            chatData = _chatData;
            parUser = new Dictionary<string, ChatParUser>();            
            dataJSON = JSON.Parse("{}");            
            update(jsondata);
            // Fixed at construction from the first type received; update does not recompute it.
            if (AllTypes.TYPE_PAR.ContainsKey(type))
            {
                isBallPar = true;
            }
            else
            {
                isBallPar = false;
            }

        }

        //Обновляем данные по параметру
        public void update(JSONNode jsondata)
        {
            
            // Every key except data is read without a presence check, so the node must carry all
            // of them.
            id = (int)jsondata["id"];
            chat = (int)jsondata["chat"];
            time = (int)jsondata["time"];
            balltime = (int)jsondata["balltime"];
            chktime = (int)jsondata["chktime"];
            group = (string)jsondata["group"];
            type = (string)jsondata["type"];
            exam = (string)jsondata["exam"];
            disc = (string)jsondata["disc"];
            mess = (string)jsondata["mess"];
            status = (string)jsondata["status"];

            // subgr is the second space-separated part of group, e.g. "3-A 2" gives "2". A group
            // without a space leaves subgr at its previous value.
            String[] subgroups = group.Split(" ");
            if (subgroups.Length > 1)
            {
                subgr = subgroups[1];
            }

            if (jsondata["data"] != null)
            {

                data = (string)jsondata["data"];
                // As in ChatData, only a '{'-prefixed string replaces dataJSON.
                if (!BaseUtils.isStringEmpty(data) && data.Length > 0 && data[0] == '{')
                {
                    dataJSON = JSON.Parse(data);
                }
            }



        }

        //доп данные по ключу
        public string getDataKey(string par)
        {
            return (string)dataJSON[par];
        }

        //запись доп данных по ключу
        public void setDataKey(string par, string val)
        {
            dataJSON[par] = val;
        }
    }

    /// <summary>
    /// One student's grade for a parameter, stored in ChatPar.parUser under ucode.
    /// </summary>
    public class ChatParUser
    {
        public int id;
        public int par;
        public int time;
        public string ucode;
        public string ball;
        public string comment;
        private static Logger log = LogContext.getLogger(typeof(Model));
        public ChatParUser(JSONNode jsondata) {
            update(jsondata);        
        }

        public void update(JSONNode jsondata)
        { 
            // Each field is read without a presence check and overwritten on every update.
            id = (int)jsondata["id"];
            par = (int)jsondata["par"];
            time = (int)jsondata["time"];
            ucode = (string)jsondata["ucode"];
            ball = (string)jsondata["ball"];
            comment = (string)jsondata["comment"];
        }
    }



}
