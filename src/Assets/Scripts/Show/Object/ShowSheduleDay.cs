/*
 * Renders one day of a timetable. init loads the day for a schedule code and merges in the user's
 * own calendar entries when the code is theirs. It then fills the date label, a special-day note
 * and fill bars counting regular and calendar entries, and colours the header by weekday. showPars
 * builds the entry rows inside a container from the state init left, and setMinSize widens an
 * empty day. init must run before the other two, since it sets day, specDay and the RectTransform
 * they use.
 */
using Assets.Scripts.Logic;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Logic;

namespace Assets.Scripts.Show.Object {
    class ShowSheduleDay : MonoBehaviour {
        /// <summary>
        /// The default is the culture's long date followed by the weekday name in brackets; a
        /// non-empty _dateFormat passed to init replaces it.
        /// </summary>
        private string dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern + " (dddd)";

        public Color day1_5;
        public Color day6;
        public Color day7;
        public DateTime date;
        private RectTransform transf;

        private SheduleDay day;
        private List<ShowShedulePar> calendarPars;
        public TMP_Text fillText;
        public Image HeaderImg;
        public Image fillImg;
        public Image fillDopImg;
        public TMP_Text dateText;
        public GameObject ParsContainer;
        private string specDay;

        private string prefab = "";

        public void init(string code, DateTime _date, bool clearPars = true, string _prefab = "", string _dateFormat = "") {
            date = _date;
            transf = gameObject.GetComponent<RectTransform>();
            prefab = _prefab;
            if (_dateFormat != "") {
                dateFormat = _dateFormat;
            }
            day = Shedule.loadShedle(code, date);
            // Calendar entries are merged only for the user's own code or for their "group
            // subgroup" string, e.g. group "A" and subgroup "2" give "A 2".
            if (code == Main.User.code || code == Main.User.group + " " + Main.User.subgroup) {
                var calDay = Main.User.shedule.getCalendar(date);
                // With no loaded day the calendar day is used as is; otherwise its entries are
                // added to the loaded day through unionPars.
                if (day == null) {
                    day = calDay;
                } else {
                    if (calDay != null) {
                        day.unionPars(calDay);
                    }
                }
            }

            if (dateText != null) {
                dateText.text = BaseUtils.DateTimeToString(date, dateFormat);
            }
            specDay = Model.getSpecDay(date);

            // The day counts as filled when it has an id or a special-day text; otherwise the
            // counter and both bars are hidden.
            if ((day != null && day.id != null) || specDay != "") {
                if (dateText != null) {
                    dateText.gameObject.SetActive(true);
                }
                if (ParsContainer != null) {
                    ParsContainer.gameObject.SetActive(true);
                    showPars(ParsContainer, clearPars);
                }
                // Calendar entries are counted in dop and all others in pars. Each bar is full at
                // three entries, e.g. 2 regular entries give 0.67, and Image.fillAmount clamps
                // larger counts to 1.
                int pars = 0;
                int dop = 0;
                if (day != null) {
                    if (day.shedulePars.Count > 0) {
                        foreach (var par in day.shedulePars) {
                            if (par.Value.isCalendar()) {
                                dop++;
                            } else {
                                pars++;
                            }
                        }
                    }
                }
                if (fillText != null) {
                    fillText.gameObject.SetActive(true);
                    fillText.text = pars.ToString();
                }
                if (fillImg != null) {
                    fillImg.gameObject.SetActive(true);
                    fillImg.fillAmount = pars / 3f;
                }
                if (fillDopImg != null) {
                    fillDopImg.gameObject.SetActive(true);
                    fillDopImg.fillAmount = dop / 3f;
                }
            } else {
                if (fillText != null) {
                    fillText.gameObject.SetActive(false);
                }
                if (fillImg != null) {
                    fillImg.gameObject.SetActive(false);
                }
                if (fillDopImg != null) {
                    fillDopImg.gameObject.SetActive(false);
                }
            }
            if (HeaderImg != null) {
                if (date.DayOfWeek == DayOfWeek.Saturday) {
                    HeaderImg.color = day6;
                } else if (date.DayOfWeek == DayOfWeek.Sunday) {
                    HeaderImg.color = day7;
                } else {
                    HeaderImg.color = day1_5;
                }
            }
        }

        /// <summary>
        /// Returns the rows it created and keeps them in calendarPars, which is replaced on every
        /// call. When this object has no dateText, a date line prefab is added to the container
        /// instead.
        /// </summary>
        public List<ShowShedulePar> showPars(GameObject _ParsContainer, bool clearPars = false) {
            calendarPars = new List<ShowShedulePar>();
            if (_ParsContainer != null) {
                if (dateText != null) {
                    dateText.text = BaseUtils.DateTimeToString(date, dateFormat);
                }
                if (_ParsContainer != null & clearPars) {
                    BaseUtils.RemoveAllChildren(_ParsContainer.transform);
                }
                if (dateText == null) {
                    var dt = Base.AssetManager.getPrefab("Objects/ShowSheduleLineDay", _ParsContainer.transform).GetComponent<ShowGroup>();
                    dt.Name.text = BaseUtils.DateTimeToString(date, dateFormat);
                }
                if (specDay != "") {
                    // The message prefab path embeds prefab, e.g. "Big" gives
                    // "Objects/ShowSheduleBigMess" and the default "" gives
                    // "Objects/ShowSheduleMess".
                    var md = Base.AssetManager.getPrefab("Objects/ShowShedule" + prefab + "Mess", _ParsContainer.transform).GetComponent<ShowGroup>();
                    md.Name.text = specDay;
                }
                if (day != null) {
                    if (day.shedulePars != null || specDay != "") {
                        foreach (var par in day.shedulePars) {
                            var prf = Base.AssetManager.getPrefab("Objects/ShowShedulePar", _ParsContainer.transform).GetComponent<ShowShedulePar>();
                            prf.init(par.Value);
                            calendarPars.Add(prf);
                        }
                    }
                }
            }
            return calendarPars;
        }

        /// <summary>
        /// Applies the width only when no rows were built and there is no special day; the height
        /// is kept.
        /// </summary>
        public void setMinSize(float width) {
            if (calendarPars == null || calendarPars.Count == 0) {
                if (specDay == "") {
                    transf.sizeDelta = new Vector2(width, transf.sizeDelta.y);
                }
            }
        }
    }
}
