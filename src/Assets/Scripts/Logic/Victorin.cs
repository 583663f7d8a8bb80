/*
 * Holds quizzes and their schedule entries read from server data, and uploads a file for a quiz.
 * Victorina parses one quiz, splitting its "#"-separated group string and keeping its params as
 * parsed JSON. Victorins.update merges the quiz list and the calendar list into dictionaries keyed
 * by id, updating existing objects in place. selectFile opens a desktop or mobile file picker, and
 * SendVictorinaFile sends the chosen file's bytes to the server and reports the result in a
 * window.
 */
using SimpleJSON;
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// классы викторин

namespace Assets.Scripts.Logic
{
    public class Victorina
    {
        public int id;              // id
        public int uid1;            // id создателя
        public int uid2;            // id создателя
        public int uid3;            // id создателя
        public string header;       // имя викторины
        public string text;         // описание
        public string group;         // описание
        public int time;            // время последнего изменения
        public JSONNode victParams;       // параметры викторины
        public List<string> groupList; // параметры викторины

        public Victorina(JSONNode data)
        {
            // groupList is created here once; update clears and refills it only when the node has
            // "group".
            groupList = new List<string>();
            update(data);
        }
        public void update(JSONNode data)
        {
            // загоняем данные в переменные класса
            this.id = data["id"];
            this.uid1 = data["uid1"];
            this.uid2 = data["uid2"];
            this.uid3 = data["uid3"];
            this.header = data["header"];
            this.text = data["text"];
            this.time = data["time"];
            if (data["group"] != null)
            {
                this.group = data["group"];
                groupList.Clear();
                // Example: "a#b#" gives ["a","b"]; empty pieces are skipped.
                foreach(string val in ((string)data["group"]).Split("#"))
                {
                    if(val != "")
                    {
                        this.groupList.Add(val);
                    }
                }
            }
            if (data["params"] != null)
            {
                // params arrives as JSON text and is parsed; without it an empty object is used,
                // so victParams is never left null after update.
                victParams = JSONNode.Parse(data["params"]);
            }
            else
            {
                victParams = JSONNode.Parse("{}");
            }
        }
        /// <summary>
        /// Editing is allowed for admins or when the current user id equals any of uid1, uid2 or
        /// uid3.
        /// </summary>
        public bool isEditVictorina()
        {
            if (global::Logic.Main.User.isAdmin)
            {
                return true;
            }
            if (this.uid1 == global::Logic.Main.User.id)
            {
                return true;
            }
            if (this.uid2 == global::Logic.Main.User.id)
            {
                return true;
            }
            if (this.uid3 == global::Logic.Main.User.id)
            {
                return true;
            }
            return false;
        }
    }
    public class Victorins
    {
        public Dictionary<int, Victorina> victorinas;
        public Dictionary<int, VictCalendar> calendar;
        public Victorins()
        {
            victorinas = new Dictionary<int, Victorina>();
            calendar = new Dictionary<int, VictCalendar>();
        }
        public void update(JSONNode data)
        {
            if (data == null)
            {
                return;
            }
            // проверяем список викторин
            if (data[global::Logic.Model.VICTORINA_LIST] != null)
            {
                JSONNode arr = data[global::Logic.Model.VICTORINA_LIST];
                if (arr != null)
                {
                    // парсинг объявлений 
                    foreach (KeyValuePair<string, JSONNode> item in arr)
                    {
                        // Entries with an empty key are skipped.
                        if (item.Key != "")
                        {
                            // A new Victorina is built first only to read the id; when the id
                            // already exists, the stored object is updated instead, so references
                            // to it stay current.
                            Victorina newvict = new Victorina(item.Value);
                            if (this.victorinas.ContainsKey(newvict.id))
                            {
                                this.victorinas[newvict.id].update(item.Value);
                            }
                            else
                            {
                                this.victorinas.Add(newvict.id, newvict);
                            }
                        }
                    }
                }
            }

            // проверяем календарь викторины
            if (data[global::Logic.Model.VICTORINA_CALENDAR] != null)
            {
                JSONNode arr = data[global::Logic.Model.VICTORINA_CALENDAR];
                if (arr != null)
                {
                    // парсинг викторины-календарь 
                    foreach (KeyValuePair<string, JSONNode> item in arr)
                    {
                        if (item.Key != "")
                        {
                            // Same merge rule as for quizzes: an existing entry with this id is
                            // updated in place, and otherwise the new one is added.
                            VictCalendar newCalendar = new VictCalendar(item.Value);
                            if (this.calendar.ContainsKey(newCalendar.id))
                            {
                                this.calendar[newCalendar.id].update(item.Value);
                            }
                            else
                            {
                                this.calendar.Add(newCalendar.id, newCalendar);
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Calls afterSelect with the path only when a file was chosen and exists. Desktop builds
        /// accept xlsx and zip, while the mobile picker is limited to xlsx.
        /// </summary>
        static public void selectFile(Action<string> afterSelect)
        {
            // выбор файла на компьютере
            if (global::Logic.Main.BUILD_STANDALONE)
            {
                var extensions = new[] {
                    new ExtensionFilter("Documents", "xlsx", "zip"),
                };
                StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensions, false,
                 (string[] paths) =>
                {
                    // An empty path array means the panel was closed without a choice.
                    if (paths.Length == 0) return;
                    if (File.Exists(paths[0]))
                    {
                        if(afterSelect != null) afterSelect(paths[0]);
                    }
                });
            }
            // выбор файла на телефоне
            else
            {
                var extensions = new[] { "xlsx" };
                string fileType = NativeFilePicker.ConvertExtensionToFileType(extensions[0]);
                NativeFilePicker.PickFile((path) => {
                    // The mobile picker passes null when the user cancels.
                    if (path == null)
                    {
                        Debug.Log("Operation cancelled");
                    }
                    else
                    {
                        Debug.Log("Picked file: " + path);
                        if (File.Exists(path))
                        {
                            if(afterSelect != null) afterSelect(path);
                        }
                    }
                }, new[] { fileType });

            }
        }
        /// <summary>
        /// After a file is chosen, its bytes are uploaded together with the quiz id and the full
        /// path. On success the reply updates the user, and a "warning" field is shown as an alert;
        /// on failure a fixed message is shown.
        /// </summary>
        static public void SendVictorinaFile(Victorina vict)
        {
            // выбираем файл 
            selectFile((selectedFile) => {

                if (selectedFile != null && File.Exists(selectedFile))
                {
                    // читаем файл как бинарник
                    byte[] file_bytes = File.ReadAllBytes(selectedFile);
                    string fileName = Path.GetFileName(selectedFile);
                    // отправляем на сервер
                    global::Logic.Queries.uploadVictorinaFile(vict.id.ToString(), selectedFile, file_bytes, (data) => 
                    {
                        // обновляем статус пользователя
                        global::Logic.Main.User.update(data);
                        if (data["warning"] != null)
                        {
                            WindowInfo.showInfo("Ошибка", data["warning"], "Ok", "WindowInfoAlert");
                        }
                    }, (data) =>
                    {
                        WindowInfo.showInfo("Сообщение", "Ошибка загрузки фала", "Ok", "WindowInfo");
                    });
                }
            });
        }
        public Victorina GetVictorina(int _id)
        {
            if (victorinas.ContainsKey(_id))
            {
                return victorinas[_id];
            }
            return null;
        }
    }
}
