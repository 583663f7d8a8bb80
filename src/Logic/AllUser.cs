/*
 * Builds the shared directory of students and teachers in Main.User.allUsers, keyed by a
 * role-prefixed code, plus the group indexes used for timesheets. parceAllUsers walks a
 * course/group/subgroup/student tree and a teacher list from the incoming JSON; each list may come
 * gzip-compressed under a "_zip" key or as plain JSON. It registers each parsed entry through
 * addUser, writes "code#name#group#subgroup#role" strings to Settings.allusersFile and re-sorts.
 * loadFromFile rebuilds the same directory from that file by splitting each string back into five
 * fields. addUser keeps allUsers, groupUsers and groups in step, so entries go through it rather
 * than straight into the dictionaries.
 */
using ExternalScripts;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logic
{
    //Соответствие кода и фио для всех пользователей
    public class AllUser
    {
        /// <summary>
        /// Role-prefixed key such as "s_1001" or "p_45" made by setCode; the same string is the key
        /// in Main.User.allUsers and groupUsers.
        /// </summary>
        public string code;
        public string name;
        public string role;
        /// <summary>
        /// For students this is course and group joined by '-', e.g. course "3" and group "A" give
        /// "3-A"; teachers get an empty string.
        /// </summary>
        public string group;
        public string subgroup;
        public GlobalUser user;
        
        private static Logger log = LogContext.getLogger(typeof(Model));

        /// <summary>
        /// Delegates to update, so a new entry and a refresh of an existing one assign their fields
        /// the same way.
        /// </summary>
        public AllUser(string code, string name, string group, string subgroup, string role)
        {
            update(code, name, group, subgroup, role);
        }

        public void update(string _code, string _name, string _group, string _subgroup, string _role)
        {
            code = _code;
            name = _name;
            role = _role;
            group = _group;
            subgroup = _subgroup;
        }

        /// <summary>
        /// Five '#'-separated fields in the order code, name, group, subgroup, role. loadFromFile
        /// reads them back by position 0 to 4, so no field may itself contain '#'.
        /// </summary>
        public string toStr()
        {
            return code + "#" + name + "#" + group + "#" + subgroup + "#" + role;
        }

        //парсинг данных при инициализации в студента
        public static void parceAllUsers(JSONNode indata)
        {
            // Collects code to toStr() lines only for users parsed in this call; users already in
            // Main.User.allUsers from earlier loads are not written to the file.
            Dictionary<string,string> allusers = new Dictionary<string, string>();

            //создаем словарь группа:код
            JSONNode groupData = null;
            // The compressed form takes priority: when "1c_group_zip" is present, "1c_group" is
            // not read.
            if (indata["1c_group_zip"] != null)
            {
                groupData = SimpleJSON.JSON.Parse(Assets.Scripts.Utility.GZip.GZipDecompressString(indata["1c_group_zip"].Value));                
            }else if (indata["1c_group"] != null)
            {
                groupData = indata["1c_group"];
            }
            
            if (groupData!=null)
            {
                // These values carry over between iterations. A course, group or subgroup node
                // without its label key is skipped along with everything under it.
                string course = "";
                string group = "";
                string subgroup = "";
                if (groupData!=null && groupData["Курсы"] != null)
                {
                    foreach (KeyValuePair<string, JSONNode> item in groupData["Курсы"])
                    {
                        if (item.Value["Курс"] != null)
                        {
                            course = (string)item.Value["Курс"];
                            foreach (KeyValuePair<string, JSONNode> groupItem in item.Value["Группы"])
                            {
                                if (groupItem.Value["Группа"] != null)
                                {
                                    group = (string)groupItem.Value["Группа"];

                                    foreach (KeyValuePair<string, JSONNode> subgroupItem in groupItem.Value["Подгруппы"])
                                    {
                                        if (subgroupItem.Value["Подгруппа"] != null)
                                        {
                                            subgroup = (string)subgroupItem.Value["Подгруппа"];

                                            foreach (KeyValuePair<string, JSONNode> studentsItem in subgroupItem.Value["Студенты"])
                                            {
                                                // Student codes come from "НЗК" with the "s_"
                                                // prefix, e.g. "1001" becomes "s_1001", and the
                                                // group key passed on is course-group, e.g. "3-A".
                                                string code = setCode((string)studentsItem.Value["НЗК"], AllTypes.ROLE_STUDENT);
                                                string name = (string)studentsItem.Value["ФИО"];
                                                addUser(code, name, course + "-" + group, subgroup, AllTypes.ROLE_STUDENT);                                                
                                                // A code listed twice keeps its last entry.
                                                allusers[code] = Main.User.allUsers[code].toStr();
                                            }
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            //создаем словарь преподы :код
            JSONNode prepsData = null;
            // Same priority for teachers: "1c_prep_zip" wins over "1c_prep".
            if (indata["1c_prep_zip"] != null)
            {
                prepsData = SimpleJSON.JSON.Parse(Assets.Scripts.Utility.GZip.GZipDecompressString(indata["1c_prep_zip"].Value));
            }
            else if (indata["1c_prep"] != null)
            {
                prepsData = indata["1c_prep"];
            }

            

            if (prepsData != null && prepsData["Преподаватели"] != null)
            {
                foreach (KeyValuePair<string, JSONNode> prepItem in prepsData["Преподаватели"])
                {
                    // The "p_" prefix keeps a teacher and a student with the same raw code apart.
                    // Teachers get empty group and subgroup, so they all share the "" entry in
                    // groupUsers.
                    string code = setCode((string)prepItem.Value["Код"], AllTypes.ROLE_PREPOD);
                    string name = (string)prepItem.Value["Наименование"];
                    addUser(code, name, "", "", AllTypes.ROLE_PREPOD);                    
                    allusers[code] = Main.User.allUsers[code].toStr();
                }
            }

            //Сохраняем в файл
            if (allusers.Count>0)
            {
                // The file is rewritten only when this call parsed at least one user, so input
                // without group or teacher data leaves the previous file as it was.
                BaseUtils.SaveData(BaseUtils.DictionaryToJson(allusers), Settings.allusersFile);
            }
            

            // Sorting runs once after all additions because sortUsers rebuilds the whole
            // dictionary.
            sortUsers();

            Main.Instance.showLog($"Parce all users parceAllUsers cnt="+ Main.User.allUsers.Count);

        }

        //загружаем данные из файла allusersFile
        public static void loadFromFile()
        {            
            // Each value is one toStr() line; the JSON keys are not used because parse[0] holds
            // the code again. A line with fewer than five parts throws IndexOutOfRangeException.
            JSONNode data = SimpleJSON.JSON.Parse(BaseUtils.LoadData(Settings.allusersFile));
            foreach (KeyValuePair<string, JSONNode> item in data)
            {
                string[] parse = ((string)item.Value).Split("#");
                addUser(parse[0], parse[1], parse[2], parse[3], parse[4]);                
            }

            sortUsers();

            Main.Instance.showLog($"All users loadFromFile cnt="+ Main.User.allUsers.Count);
        }

        /// <summary>
        /// Upserts the user and mirrors it into two timesheet indexes. groupUsers[group][code]
        /// refers to the same AllUser object as allUsers[code], so later updates show through both.
        /// A user re-added under a different group stays listed under the old group as well.
        /// </summary>
        private static void addUser(string code, string name, string group, string subgroup, string role)
        {
            
            //создаем словарь код:значение
            if (Main.User.allUsers.ContainsKey(code))
            {
                // Updating in place instead of replacing keeps the object that groupUsers already
                // references.
                Main.User.allUsers[code].update(code, name, group, subgroup, role);
            }
            else
            {
                Main.User.allUsers.Add(code, new AllUser(code, name, group, subgroup, role));
            }

            //создаем словарь code: children[name,code] по группам для табелей
            if (Main.User.groupUsers.ContainsKey(group))
            {
                if (Main.User.groupUsers[group].ContainsKey(code)) {
                    Main.User.groupUsers[group][code] = Main.User.allUsers[code];
                }
                else
                {
                    Main.User.groupUsers[group].Add(code, Main.User.allUsers[code]);
                }
            }
            else
            {
                Main.User.groupUsers.Add(group, new Dictionary<string, AllUser>());
                Main.User.groupUsers[group].Add(code, Main.User.allUsers[code]);
            }

            //создаем словарь group:subgroup для табелей
            string gr = group;
            // With Settings.USE_SUBGROUP the key becomes "group:subgroup", e.g. "3-A:2"; otherwise
            // all subgroups of a group share one key.
            if (Settings.USE_SUBGROUP)
            {
                gr = group + ":" + subgroup;
            }

            if (Main.User.groups.ContainsKey(gr))
            {
                // Keeps the largest subgroup number seen for the key, compared as integers through
                // BaseUtils.toInt and stored back as a string: existing "1" and new "2" give "2".
                Main.User.groups[gr] = Math.Max(BaseUtils.toInt(subgroup), BaseUtils.toInt(Main.User.groups[gr])).ToString();
            }
            else
            {
                Main.User.groups.Add(gr, subgroup);
            }
        }

        //Тип группы по названию группы, по умолчанию "b"
        public static string getTypeByGroup(string group)
        {
            // Falls back to "b" when Main.User.groupsType has no entry for the group.
            if (Main.User.groupsType.ContainsKey(group))
            {
                return Main.User.groupsType[group];
            }

            return "b";
        }

        //Корректировка кода  
        public static string setCode(string code, string role)
        {
            // Any role other than student or teacher leaves the code unchanged.
            if (role == AllTypes.ROLE_STUDENT)
            {
                return "s_" + code;
            }
            else if (role == AllTypes.ROLE_PREPOD)
            {
                return "p_" + code;
            }

            return code;
        }

        //Код без префикса
        public static string getCode(string code)
        {                   
            // Takes the part after the first '_': "s_1001" gives "1001". A raw code that itself
            // contains '_' loses everything from its second '_' on, e.g. "p_12_3" gives "12".
            string[] parts = code.Split("_");
            if (parts.Length > 1)
            {
                return parts[1];
            }
            return parts[0];
        }
        
        /// <summary>
        /// The key must include the role prefix; an unknown key gives an empty string rather than
        /// null.
        /// </summary>
        public static string getName(string key)
        {
            if (Main.User.allUsers.ContainsKey(key))
            {
                return Main.User.allUsers[key].name;
            }
            return "";
        }

        public static AllUser getUser(string key)
        {
            if (Main.User.allUsers.ContainsKey(key))
            {
                return Main.User.allUsers[key];
            }
            return null;
        }

        public static void sortUsers()
        {           
            // Replaces Main.User.allUsers with a new dictionary filled in descending order of
            // name. Code holding a reference to the previous dictionary instance will not see it
            // change afterwards.
            Main.User.allUsers = Main.User.allUsers.OrderByDescending(x => x.Value.name).ToDictionary(x => x.Key, x => x.Value);
        }

    }
}
