/*
 * Parses teacher, group and calendar tables into days of lessons, stores each lesson day as its
 * own file in a folder per schedule code, and reads them back one day at a time. Shedule.update
 * groups ShedulePar entries into SheduleDay objects keyed by a dd-MM-yyyy string, passes them to
 * saveShedle, and keeps calendar events in the in-memory calendar map. SheduleDay writes its
 * lessons as numbered pars_ entries, and fromJson reverses that and reorders them by start hour.
 * ShedulePar reads either the server's fields or its own saved form and merges group lists when
 * two entries share a key. When a saved code matches the current user, the widget data is rebuilt
 * from the next 30 days of files.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class Shedule
    {
        static public AndroidJavaObject _plaginStackActivity;
        static public AndroidJavaObject _plaginScrollActivity;

        /// <summary>
        /// Calendar days keyed by dd-MM-yyyy. update only adds to it, so events from earlier
        /// updates stay alongside new ones.
        /// </summary>
        public Dictionary<string, SheduleDay> calendar;
        public Shedule()
        {
            calendar = new Dictionary<string, SheduleDay>();
        }

        /// <summary>
        /// Teacher and group lessons are saved apart; only a group table under the teacher's own
        /// code (a tutor's) adds to the teacher lessons parsed first.
        /// </summary>
        public void update(JSONNode data)
        {
            // One dictionary serves both tables; keeping it between them is how a tutor's group
            // lessons join the teacher lessons.
            Dictionary<string, SheduleDay> mySheduleDays = new Dictionary<string, SheduleDay>();
            string prepcode = "";
            string groupcode = "";

            // Преподы
            if (data != null && data[global::Logic.Model.SHEDULE_PREP_TABLE] != null)
            {
                JSONNode arr = data[global::Logic.Model.SHEDULE_PREP_TABLE];
                // парсинг расписания
                if (arr != null)
                {
                    if (arr["data"] != null)
                    {
                        // prepcode stays "" when the teacher table has no "data", and the later
                        // widget checks compare against that empty value.
                        prepcode = arr["prep"];
                        foreach (var item in arr["data"])
                        {
                            ShedulePar par = new ShedulePar(item.Value);
                            // Lessons are grouped by calendar day, so every lesson dated the same
                            // day lands in one SheduleDay whatever its time.
                            string dayIndex = BaseUtils.DateTimeToString(par.date, "dd-MM-yyyy");
                            if (mySheduleDays.ContainsKey(dayIndex))
                            {
                                mySheduleDays[dayIndex].addPar(par);
                            }
                            else
                            {
                                SheduleDay day = new SheduleDay(dayIndex);
                                day.addPar(par);
                                mySheduleDays.Add(dayIndex, day);
                            }
                        }
                    }
                    // This is called even when "data" is missing; the code is then empty and
                    // nothing is saved.
                    saveShedle(prepcode, mySheduleDays);
                }
            }
            // Группы
            if (data != null && data[global::Logic.Model.SHEDULE_GROUP_TABLE] != null)
            {
                JSONNode arr = data[global::Logic.Model.SHEDULE_GROUP_TABLE];
                // парсинг расписания
                if (arr != null)
                {
                    if (arr["data"] != null)
                    {
                        if (arr["group"] != null)
                        {
                            groupcode = arr["group"];
                        }
                        // When both keys are present, "tutor" wins over "group".
                        if (arr["tutor"] != null)
                        {
                            groupcode = arr["tutor"];
                        }
                        // Only when the code equals the teacher code are the teacher days kept, so
                        // the group lessons are added to them and the combined set is saved again
                        // under that code.
                        if (groupcode != prepcode) mySheduleDays = new Dictionary<string, SheduleDay>();
                        foreach (var item in arr["data"])
                        {
                            ShedulePar par = new ShedulePar(item.Value);
                            string dayIndex = BaseUtils.DateTimeToString(par.date, "dd-MM-yyyy");
                            if (mySheduleDays.ContainsKey(dayIndex))
                            {
                                mySheduleDays[dayIndex].addPar(par);
                            }
                            else
                            {
                                SheduleDay day = new SheduleDay(dayIndex);
                                day.addPar(par);
                                mySheduleDays.Add(dayIndex, day);
                            }
                        }
                    }
                    // With no "data", groupcode is still "" and saveShedle returns at once.
                    saveShedle(groupcode, mySheduleDays);
                }
            }
            if (data != null && data[global::Logic.Model.CALENDAR_TABLE] != null)
            {
                // парсинг календаря
                foreach (var item in data[global::Logic.Model.CALENDAR_TABLE])
                {
                    // A failing entry is logged by key and skipped, so the other events are still
                    // added.
                    try
                    {
                        // Entries with an empty key are skipped.
                        if (item.Key != "")
                        {
                            global::Logic.CalendarData NewCalendar = new global::Logic.CalendarData(item.Value);
                            string dayIndex = BaseUtils.DateTimeToString(NewCalendar.date, "dd-MM-yyyy");
                            // Calendar events are wrapped as ShedulePar so a calendar day uses the
                            // same SheduleDay logic as lessons.
                            ShedulePar par = new ShedulePar(NewCalendar);
                            if (calendar.ContainsKey(dayIndex))
                            {
                                calendar[dayIndex].addPar(par);
                            }
                            else
                            {
                                SheduleDay day = new SheduleDay(dayIndex);
                                day.addPar(par);
                                calendar.Add(dayIndex, day);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Debug.LogError("Error calendar: " + item.Key);
                    }
                }
            }

            // Each of these checks runs its own refresh, so a teacher whose code matches both
            // prepcode and groupcode refreshes twice.
            if(global::Logic.Main.User.isPrepod && global::Logic.Main.User.code == prepcode)
            {
                // // обновляем виджет
                UpdateInformationOnWidget();
            }
            if (global::Logic.Main.User.isStudent && global::Logic.Main.User.group == groupcode)
            {
                // // обновляем виджет
                UpdateInformationOnWidget();
            }
            if (global::Logic.Main.User.isPrepod && global::Logic.Main.User.code == groupcode)
            {
                // // обновляем виджет
                UpdateInformationOnWidget();
            }
        }

        /// <summary>
        /// Returns null when no calendar event was stored for that day.
        /// </summary>
        public SheduleDay getCalendar(DateTime day)
        {
            string dayIndex = BaseUtils.DateTimeToString(day, "dd-MM-yyyy");
            if(calendar.ContainsKey(dayIndex))
            {
                return calendar[dayIndex];
            }
            return null;
        }
        /// <summary>
        /// The folder is deleted before writing, so days missing from the new data disappear rather
        /// than lingering as stale files. An empty code names no folder, so nothing is deleted.
        /// </summary>
        public void saveShedle(string Code, Dictionary<string, SheduleDay> mySheduleDays)
        {
            if (Code == "") return;
            // приводим название к латинице
            Code = CodeToLat(Code);
            // удаляем папку с расписанием
            BaseUtils.DeleteDirectory(Settings.shedulerFiles + Code + "/");
            // создаем папку для сохранения расписания
            if (!Directory.Exists(Application.persistentDataPath + Settings.shedulerFiles + Code + "/"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + Settings.shedulerFiles + Code + "/");
            }
            // сохраняем в файлы
            foreach (var day_pair in mySheduleDays)
            {
                // Each day goes to its own file named by the day id, e.g. a day keyed "dd-MM-yyyy"
                // is written as Code/dd-MM-yyyy.
                BaseUtils.SaveData(day_pair.Value.toJson(), Settings.shedulerFiles + Code + "/" + day_pair.Value.id);
            }
        }

        /// <summary>
        /// Returns the saved day for this code and date, or null when the file reads back as "" or
        /// "{}". A null code is treated as "".
        /// </summary>
        public static SheduleDay loadShedle(string Code, DateTime date)
        {
            if (Code == null) Code = "";
            // приводим название к латинице
            Code = CodeToLat(Code);
            // пробуем загрузить день
            string day_file_name = BaseUtils.DateTimeToString(date, "dd-MM-yyyy");
            string result = BaseUtils.LoadData(Settings.shedulerFiles + Code + "/" + day_file_name);
            if(result != "" && result != "{}")
                return SheduleDay.fromJson(result);
            else
                return null;
        }

        /// <summary>
        /// Reverse of CodeToLat: turns the Latin m, M, a and A into their Cyrillic look-alikes.
        /// </summary>
        private static string CodeToRus(string val)
        {
            val = val.Replace('m', 'м');
            val = val.Replace('M', 'М');
            val = val.Replace('a', 'а');
            val = val.Replace('A', 'А');
            return val;
        }
        /// <summary>
        /// Replaces only the Cyrillic м, М, а and А with Latin m, M, a and A, so a code such as
        /// "2мА" becomes "2mA" and other characters stay unchanged.
        /// </summary>
        private static string CodeToLat(string val)
        {
            val = val.Replace('м', 'm');
            val = val.Replace('М', 'M');
            val = val.Replace('а', 'a');
            val = val.Replace('А', 'A');
            return val;
        }
        static public void initWidjet()
        {
            UpdateInformationOnWidget();
        }
        
        /// <summary>
        /// Walks 30 days starting from today and collects every saved day for the user's code that
        /// has at least one entry, then serializes that list with Newtonsoft.Json.
        /// </summary>
        static public void UpdateInformationOnWidget()
        {
            // количество дней впреде для поиска расписания занятий
            int daysCount = 30;
            // формирование списка дней с расписанием
            List<SheduleDay> days = new List<SheduleDay>();
            // начинаем с сегодняшнего дня
            DateTime startDay = DateTime.Now;
            for (int i = 0; i < daysCount; i++)
            {
                // пробуем загрузить расписания для дня
                SheduleDay myday = Shedule.loadShedle(global::Logic.Main.User.code, startDay);
                // если имеется расписание пар
                if (myday != null && myday.shedulePars.Count > 0)
                {
                    days.Add(myday);
                }
                // переходим к следующему дню
                startDay = startDay.AddDays(1);
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(days.ToArray());
            byte[] jsonbytes = System.Text.Encoding.Default.GetBytes(json);
        }

    }
    /// <summary>
    /// One day of entries. id is the dd-MM-yyyy key that also names the day's file.
    /// </summary>
    public class SheduleDay
    {
        public string id;           // дата занятий, ключ
        public DateTime date;       // оригинальная дата занятий
        // список пар
        public Dictionary<string, ShedulePar> shedulePars;

        public SheduleDay(string _id)
        {
            id = _id;
            // The date is parsed from the id with an empty time part, so it holds only the day.
            date = BaseUtils.TimeFromString(id, "");
            shedulePars = new Dictionary<string, ShedulePar>();
        }
        /// <summary>
        /// Key is id + name, for a calendar event its id alone. Entries with the same key merge their
        /// groups, except calendar events, which overwrite the stored event's data.
        /// </summary>
        public void addPar(ShedulePar par)
        {
            // ключ делаем из id + имя дисциплины
            string key = par.isCalendar() ? par.id : par.id + par.name;
            // если такая пара уже есть
            if (shedulePars.ContainsKey(key))
            {
                // если это календарное событие, заменяем
                if (par.isCalendar())
                {
                    shedulePars[key].update(par.calData);
                }
                // иначе объединяем
                else
                {
                    shedulePars[key].addGroup(par);
                }
            }
            else
            {
                // Example: two lessons with the same id (same date and time) but names A and B get
                // separate keys, while the same lesson for a second group merges its groups into
                // the first.
                shedulePars.Add(key, par);
            }
            // сортируем по порядку
            shedulePars = shedulePars.OrderBy(obj => obj.Key)
                                    .ToDictionary(obj => obj.Key, obj => obj.Value);
        }
        /// <summary>
        /// type 1 counts calendar events and type 0 counts ordinary lessons; any other value gives
        /// 0.
        /// </summary>
        public int numPar(int type)
        {
            if (shedulePars.Count > 0)
            {
                int result = 0;
                foreach (var item in shedulePars)
                {
                    // календарные события
                    if (type == 1 && item.Value.isCalendar())
                    {
                        result++;
                    }
                    // обычные занятия
                    if (type == 0 && !item.Value.isCalendar())
                    {
                        result++;
                    }
                }
                return result;
            }
            return 0;
        }
        /// <summary>
        /// Unlike addPar this keys entries by id alone, so entries sharing a date and time merge
        /// through addGroup even when their names differ. A null day does nothing.
        /// </summary>
        public void unionPars(SheduleDay day)
        {
            if (day == null) return;
            foreach (var item in day.shedulePars)
            {
                if (shedulePars.ContainsKey(item.Value.id))
                {
                    shedulePars[item.Value.id].addGroup(item.Value);
                }
                else
                {
                    shedulePars.Add(item.Value.id, item.Value);
                }
                // сортируем по порядку
                shedulePars = shedulePars.OrderBy(obj => obj.Key)
                                        .ToDictionary(obj => obj.Key, obj => obj.Value);
            }
        }
        /// <summary>
        /// Entries are written as pars_1, pars_2 … in the dictionary's current order, each as a
        /// JsonUtility string; the date uses DateTime.ToString with the current culture.
        /// </summary>
        public string toJson()
        {
            JSONNode result = JSONNode.Parse("{ }");
            result["id"] = id;
            result["date"] = date.ToString();
            // список пар дня
            int index = 1;
            foreach (var par_pair in shedulePars)
            {
                result["pars_" + index.ToString()] = JsonUtility.ToJson(par_pair.Value);
                index++;
            }
            return result.ToString();
        }
        /// <summary>
        /// Rebuilds a day from toJson output: the id re-creates the day, and every key containing
        /// "pars_" is parsed as JSON text and added through addPar.
        /// </summary>
        static public SheduleDay fromJson(string json)
        {
            JSONNode data = JSONNode.Parse(json);

            SheduleDay result = new SheduleDay(data["id"]);
            // проходим по списку пар
            foreach (var item in data)
            {
                if (item.Key.IndexOf("pars_") > -1)
                {
                    // загружаем данные пары
                    ShedulePar par = new ShedulePar(JSONNode.Parse(item.Value));
                    result.addPar(par);
                }
            }
            // сортируем по порядку
            result.shedulePars = result.shedulePars.OrderBy(x => x.Value.index).ToDictionary(x => x.Key, x => x.Value);
            return result;
        }
    }
    /// <summary>
    /// One lesson or calendar event. fullGroupList keeps subgroup stars such as "2-3*";
    /// onlyGroupList holds the same groups with stars removed.
    /// </summary>
    public class ShedulePar
    {
        public string id;
        public DateTime date;
        public string group;        // номер группы
        public string partype;      // вид занятия
        public string time;         // окно занятия
        public string name;         // название дисциплины
        public string room;         // аудитория
        public string prep;         // код преподавателя
        public string type;         // тип занятия, ИЛИ ПАРА ИЛИ СОБЫТИЕ В КАЛЕНДАРЕ
        public global::Logic.CalendarData calData; // данные из календаря
        public List<string> fullGroupList = new List<string>(); 
        public List<string> onlyGroupList = new List<string>();
        public ShedulePar(JSONNode data)
        {
            // расписание занятий
            type = global::Logic.AllTypes.SHEDULE_PAR;
            // A node with "id" is the saved form, while server records carry no "id" and take the
            // else branch.
            if (data["id"] != null)
            {
                id = data["id"];
                date = BaseUtils.TimeFromString(data["date"], "");
                group = data["group"];
                partype = data["partype"];
                name = data["name"];
                room = data["room"];
                time = data["time"];
                prep = data["prep"];

                fullGroupList.Clear();
                onlyGroupList.Clear();
                // Example: group "2-3*,2-4" gives fullGroupList ["2-3*","2-4"] and onlyGroupList
                // ["2-3","2-4"]; empty pieces are skipped.
                foreach (string val in group.Split(","))
                {
                    if (val != "")
                    {
                        fullGroupList.Add(val);
                        onlyGroupList.Add(val.Replace("*", ""));
                    }
                }
            }
            else
            {
                // The date combines the day with the time window, unlike the saved form, which
                // parses the date with an empty time.
                date = BaseUtils.TimeFromString(data["Дата"], data["ВременноеОкно"]);
                // приводим подгруппу к формату
                string subgroup = data["Подгруппа"];
                // Subgroup numbers become stars: Курс 2, Группа 3, Подгруппа 2 give "2-3**". A
                // subgroup outside 0–3 is appended as it is.
                if (subgroup == "0") subgroup = "";
                if (subgroup == "1") subgroup = "*";
                if (subgroup == "2") subgroup = "**";
                if (subgroup == "3") subgroup = "***";
                group = data["Курс"] + "-" + data["Группа"] + subgroup;
                time = data["ВременноеОкно"];
                partype = data["ВидЗанятий"];
                name = data["Дисциплина"];
                room = data["Аудитория"];
                // prep stays null when the record has no teacher code.
                if (data["Преподаватель"] != null && data["Преподаватель"]["Код"] != null)
                {
                    prep = data["Преподаватель"]["Код"].Value;
                }
                // генерация id
                id = BaseUtils.DateTimeToString(date, "dd-MM-yyyy") + " " + time;
            }
        }
        public ShedulePar(global::Logic.CalendarData caldata)
        {
            update(caldata);
        }
        /// <summary>
        /// Depends only on calData being set, not on the type field.
        /// </summary>
        public bool isCalendar()
        {
            if (this.calData != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Turns this entry into a calendar event. The id gets the calendar type as a prefix, and
        /// groups are split on "#" rather than ",".
        /// </summary>
        public void update(global::Logic.CalendarData caldata)
        {
            // занятие из календаря
            calData = caldata;
            type = global::Logic.AllTypes.SHEDULE_PAR_CALENDAR;
            id = type + "_" + caldata.id;
            date = caldata.date;
            group = caldata.group;
            name = caldata.text;
            room = caldata.room;
            time = caldata.dtime;
            prep = caldata.prep;

            fullGroupList.Clear();
            onlyGroupList.Clear();
            foreach (string val in group.Split("#"))
            {
                if (val != "")
                {
                    fullGroupList.Add(val);
                    onlyGroupList.Add(val.Replace("*", ""));
                }
            }
        }

        /// <summary>
        /// Merges another entry into this one: partype, name and room are joined with "," only when
        /// they differ, and the groups are always joined and then reduced.
        /// </summary>
        public void addGroup(ShedulePar addPar)
        {
            if (partype != addPar.partype)
            {
                partype = partype + "," + addPar.partype;
            }
            if (name != addPar.name)
            {
                name = name + "," + addPar.name;
            }
            if (room != addPar.room)
            {
                room = room + "," + addPar.room;
            }
            group = group + "," + addPar.group;
            fullGroupList = new List<string>();
            var groups = group.Split(",");
            // сначала собираем все ряды без *
            foreach (string grp in groups)
            {
                string grp_val = grp.Replace("*", "");
                if (grp == grp_val)
                {
                    fullGroupList.Add(grp_val);
                }
            }
            // доавбляем группы со *
            foreach (string grp in groups)
            {
                string grp_val = grp.Replace("*", "");
                if (!fullGroupList.Contains(grp_val))
                {
                    fullGroupList.Add(grp);
                }
            }
            group = string.Join(",", fullGroupList.ToArray());
        }
        // получам правильный порядок пар в расписании
        public int index
        {
            get
            {
                // Start hour taken from the text before the first ":", e.g. time "13:45" gives 13.
                return BaseUtils.toInt(time.Split(":")[0]);
            }
        }
    }
}
