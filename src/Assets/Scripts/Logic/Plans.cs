/*
 * Keeps study plans in memory keyed by plan number, then semester, then discipline name, and
 * mirrors each plan to a file under the app's persistent data folder. update reads the plan table
 * from server data, rebuilds each listed plan and hands it to savePlan. savePlan writes every
 * subject as JSON text and then calls loadPlan through global User.plans, which parses the file
 * back and replaces that plan's entry in the map. PlanSubject converts between the server's field
 * names and the short keys of the saved form.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Logic
{
    public class Plans
    {
        /// <summary>
        /// Plan number → semester number → discipline name → subject. Created lazily, so it stays
        /// null until update or loadPlan first finds data.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<string, PlanSubject>>> Subjects;

        public void update(JSONNode data)
        {
            // Without the plan table nothing changes, and plans already held stay as they were.
            if (data == null || data[global::Logic.Model.SHEDULE_PLAN_TABLE] == null)
            {
                return;
            }
            // получения планов
            JSONNode plans = data[global::Logic.Model.SHEDULE_PLAN_TABLE]["УчебныеПланы"];
            if (plans != null)
            {
                if (Subjects == null)
                {
                    Subjects = new Dictionary<string, Dictionary<int, Dictionary<string, PlanSubject>>>();
                }
                foreach (var item in plans)
                {
                    if (item.Value["Номер"] != null && item.Value["ПланУчебногоПроцесса"] != null)
                    {
                        string Num = item.Value["Номер"];
                        // An existing plan's semester map is cleared rather than replaced, so
                        // semesters missing from the new data do not survive the update.
                        if (Subjects.ContainsKey(Num))
                        {
                            Subjects[Num].Clear();
                        }
                        else
                        {
                            Subjects.Add(Num, new Dictionary<int, Dictionary<string, PlanSubject>>());
                        }
                        foreach (var sub in item.Value["ПланУчебногоПроцесса"])
                        {
                            PlanSubject NewSub = new PlanSubject(sub.Value, false);
                            if (!Subjects[Num].ContainsKey(NewSub.semestr))
                            {
                                Subjects[Num].Add(NewSub.semestr, new Dictionary<string, PlanSubject>());
                            }
                            // Within one semester the first subject with a given name is kept and
                            // later duplicates are dropped.
                            if (!Subjects[Num][NewSub.semestr].ContainsKey(NewSub.name))
                            {
                                Subjects[Num][NewSub.semestr].Add(NewSub.name, NewSub);
                            }
                        }
                        // сохранения плана
                        savePlan(Num, Subjects[Num]);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens all semesters into one list of per-subject JSON strings, so the file keeps no
        /// nesting and loadPlan rebuilds semesters from each subject's own "sem" value.
        /// </summary>
        public void savePlan(string Num, Dictionary<int, Dictionary<string, PlanSubject>> plan)
        {
            if (!Directory.Exists(Application.persistentDataPath + "/plans/"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/plans/");
            }
            List<string> mydata = new List<string>();
            foreach (var sem in plan)
            {
                foreach (var sub in sem.Value)
                {
                    mydata.Add(sub.Value.toJson());
                }
            }
            string json = BaseUtils.ArrayToJson(mydata.ToArray());
            BaseUtils.SaveData(json, "/plans/" + Num, false);
            //загружаем его
            global::Logic.Main.User.plans.loadPlan(Num);
        }
        /// <summary>
        /// Returns null and leaves Subjects untouched when parsing yields null or an empty node;
        /// otherwise the rebuilt plan replaces any entry for this number.
        /// </summary>
        public Dictionary<int, Dictionary<string, PlanSubject>> loadPlan(string Num)
        {
            JSONNode data = JSON.Parse(BaseUtils.LoadData("/plans/" + Num));
            if (data != null && data.Count > 0)
            {
                Dictionary<int, Dictionary<string, PlanSubject>> mySub = new Dictionary<int, Dictionary<string, PlanSubject>>();
                foreach (var item in data)
                {
                    // Each saved item holds the text produced by toJson, so it is read with
                    // local=true and parsed a second time inside the constructor.
                    PlanSubject NewSub = new PlanSubject(item.Value, true);
                    if (!mySub.ContainsKey(NewSub.semestr))
                    {
                        mySub.Add(NewSub.semestr, new Dictionary<string, PlanSubject>());
                    }
                    if (!mySub[NewSub.semestr].ContainsKey(NewSub.name))
                    {
                        mySub[NewSub.semestr].Add(NewSub.name, NewSub);
                    }
                }
                if (Subjects == null)
                {
                    Subjects = new Dictionary<string, Dictionary<int, Dictionary<string, PlanSubject>>>();
                }
                if (Subjects.ContainsKey(Num))
                {
                    Subjects.Remove(Num);
                }
                Subjects[Num] = mySub;
                return mySub;
            }
            return null;
        }
        public Dictionary<int, Dictionary<string, PlanSubject>> GetPlan(string num)
        {
            if (Subjects != null && Subjects.ContainsKey(num))
            {
                return Subjects[num];
            }
            return null;
        }
    }

    public class PlanSubject
    {
        public string name;
        public int semestr;
        public string control;
        public int hours;
        public int zet;

        /// <summary>
        /// local selects the key set: true reads the short keys written by toJson from JSON text,
        /// false reads the server's field names directly.
        /// </summary>
        public PlanSubject(JSONNode data, bool local)
        {
            if (local)
            {
                JSONNode mydata = JSONNode.Parse(data);
                name = mydata["name"];
                semestr = mydata["sem"];
                control = mydata["cont"];
                hours = mydata["hours"];
                zet = mydata["zet"];
            }
            else
            {
                name = data["Дисциплина"];
                semestr = data["СеместрСквозной"];
                control = data["ВидКонтроля"];
                hours = data["Часов"];
                zet = data["ЗЕТ"];
            }
        }
        public string toJson()
        {
            JSONNode data = JSONNode.Parse("{ }");
            data["name"] = name;
            // The semester is written as a string; on reading, the int field takes it back through
            // SimpleJSON's numeric conversion.
            data["sem"] = semestr.ToString();
            data["cont"] = control;
            data["hours"] = hours;
            data["zet"] = zet;
            return data.ToString();
        }
        public static PlanSubject fromJson(string json)
        {
            JSONNode data = json;
            return new PlanSubject(data, true);
        }
        /// <summary>
        /// Drops the last character of control, e.g. "abc" gives "ab"; control must hold at least
        /// one character.
        /// </summary>
        public string controlName()
        {
            return control.Substring(0, control.Length - 1);
        }
    }
}
