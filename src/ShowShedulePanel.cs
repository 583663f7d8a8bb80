/*
 * Shows the schedule and calendar for a chosen group subgroup or teacher. init builds the combo
 * list from Main.User.groups and the teachers in Main.User.allUsers, then requests the schedule
 * (getSedule) and the calendar events (getCalendar). Both replies feed Main.User and end in
 * onCalendarUpdated, which binds a ShowSheduleDay to each day cell of the calendar's month and
 * indexes it in showDays by "dd-MM-yyyy". Picking a date lists lessons from five days before it to
 * five days after it and scrolls to the picked day. Update and resize keep the grid and lessons
 * area sized to the panel and the "size" setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using SimpleJSON;
using UnityEngine.UI;
using ExternalScripts;
using Assets.Scripts.Show.UI;
using Assets.Scripts.Show.Object;

public class ShowShedulePanel : MonoBehaviour
{
    private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

    public Calendar calendar;
    public GameObject selector;
    private Transform selectorParent;
    public RectTransform daySize;
    public GridLayoutGroup dayGrid;
    public SetPercentSize calendarSize;

    public ScrollRect ParsScroll;
    public GameObject ParsContainer;
    public SetPercentSize parsSize;

    public Button btnAddCalendar;

    public AutoComboBox selectGroup;
    public Button btnGetShedule;
    
    /// <summary>
    /// Day cells of the month on show, keyed by "dd-MM-yyyy" and rebuilt on each onCalendarUpdated,
    /// so days of other months are never found here.
    /// </summary>
    private Dictionary<string, ShowSheduleDay> showDays = new Dictionary<string, ShowSheduleDay>();

    private RectTransform current;
    private float curWidth;
    private float curHeight;
    /// <summary>
    /// The group or teacher whose schedule is requested and bound to the day cells; it is a struct,
    /// so its fields stay null until set.
    /// </summary>
    private AutoComboBox.listItem sheduleCode;

    /// <summary>
    /// DateTime.MinValue means no date has been picked yet; the add-event button checks for it.
    /// </summary>
    private DateTime selectedDate = DateTime.MinValue;

    void Start()
    {
        calendar.OnSelectionChanged += new Calendar.SelectionChanged(onCalendarChange);
        calendar.OnCalendarUpdated += new Calendar.CalendarUpdated(onCalendarUpdated);
        calendar.OnEventCreated += new Calendar.EventCreated(onEventCreated);

        btnGetShedule.onClick.RemoveAllListeners();
        btnGetShedule.onClick.AddListener(delegate()
        {
            getSedule();
        });

        btnAddCalendar.onClick.RemoveAllListeners();
        btnAddCalendar.onClick.AddListener(delegate()
        {
            if (selectedDate != DateTime.MinValue)
            {
                WindowEditCalendar.show(null, selectedDate);
            }
            else
            {
                WindowInfo.showInfo(
                    Translate.getText("Добавить событие"),
                    Translate.getText("Для добавления события в календарь - выберите дату"),
                    Translate.getText("Закрыть"),
                    "WindowInfo"
                    );
            }
        });

        // Adding calendar events is offered only when Main.User.isPrepod.
        btnAddCalendar.gameObject.SetActive(Main.User.isPrepod);

        current = gameObject.transform.GetComponent<RectTransform>();
        // Stored so that Update can tell when the panel size changes.
        curWidth = current.rect.width;
        curHeight = current.rect.height;

        // Kept so that onCalendarUpdated can move the selector back out of a day cell.
        selectorParent = selector.gameObject.transform.parent;

        if(Main.BUILD_STANDALONE && selectGroup.sizeGrid != null)
        {
            selectGroup.sizeGrid.cntWidth = 3;
        }
    }

    public void init()
    {
        resize();

        List<AutoComboBox.listItem> list = new List<AutoComboBox.listItem>();

        foreach (var grp in Main.User.groups)
        {
            // grp.Value gives the subgroup count, so group "X" with value "2" yields keys "X 1"
            // and "X 2". A student's own group and subgroup becomes the default choice.
            for (int i = 1; i <= BaseUtils.toInt(grp.Value); i++)
            {
                var item = new AutoComboBox.listItem()
                {
                    key = grp.Key + " " + i,
                    text = AllTypes.getGroupText(grp.Key, i.ToString()),
                    type = "gr",
                };
                list.Add(item);
                if (Main.User.isStudent && Main.User.group == grp.Key && Main.User.subgroup == i.ToString())
                {
                    sheduleCode = item;
                }
            }
        }

        foreach (var usr in Main.User.allUsers)
        {
            if (usr.Value.role == AllTypes.ROLE_PREPOD)
            {
                // Teachers are keyed by AllUser.getCode of their code, and a teacher whose code
                // matches the user gets their own schedule by default.
                string code = AllUser.getCode(usr.Value.code);
                var item = new AutoComboBox.listItem()
                {
                    key = code,
                    text = usr.Value.name,
                    type = AllTypes.ROLE_PREPOD
                };
                list.Add(item);
                if (Main.User.isPrepod && Main.User.code == code)
                {
                    sheduleCode = item;
                }
            }
        }

        // Sorted by display text, so groups and teachers are mixed in one alphabetical list.
        list.Sort((a, b) =>
        {
            return a.text.CompareTo(b.text);
        });

        selectGroup.initItems(list);
        // sheduleCode is set only when the user's own group or teacher code is in the list;
        // otherwise it keeps the last choice, or is an empty item (a struct) that asks for the
        // schedule by date alone.
        selectGroup.inputField.text = sheduleCode.text;

        getSedule(false);
        getCalendar();
    }

    /// <summary>
    /// Does work only in frames where the panel rect differs from the stored size.
    /// </summary>
    void Update()
    {

        if (current.rect.width != curWidth || current.rect.height != curHeight)
        {
            resize();
            // Rows are the day cells divided by seven, rounded up: 35 cells give 5 rows and 36
            // give 6. Cell height shares out the grid height less padding and row gaps, so 500
            // high, no padding, spacing 5 and 5 rows give (500 - 20) / 5 = 96.
            int row = Mathf.CeilToInt(dayGrid.transform.childCount / 7f);
            RectTransform gridParent = dayGrid.transform.GetComponent<RectTransform>();

            dayGrid.cellSize = new Vector2(
                daySize.rect.width - 1,
                (gridParent.rect.height - dayGrid.padding.top - dayGrid.padding.bottom - dayGrid.spacing.y * (row - 1)) / row
            );
            curWidth = current.rect.width;
            curHeight = current.rect.height;

            onCalendarUpdated();
        }
    }

    /// <summary>
    /// The vertical gap shrinks as "size" grows. The calendar takes 0.4 + 0.033 * size of the
    /// height and the lessons take the rest, so size 2 gives 0.466 and 0.534.
    /// </summary>
    private void resize()
    {

        dayGrid.spacing = new Vector2(5, 5 / (float)Settings.localSett["size"]);
        calendarSize.pHeight = 0.4f + 0.033f * (float)Settings.localSett["size"];
        parsSize.pHeight = 1f - calendarSize.pHeight;
    }

    public void onEventCreated(ButtonEvent eventData)
    {
    }

    public void onCalendarUpdated()
    {
        // Takes the selector out of the day cell where onCalendarChange put it and centres it on
        // its saved parent.
        selector.transform.SetParent(selectorParent, false);
        selector.transform.localPosition = Vector3.zero;

        // The cell binding is deferred by 0.01 seconds through Main.Instance.Delay, and the day
        // cells are read when it runs.
        Main.Instance.Delay(0.01f, () =>
        {
            showDays.Clear();

            RectTransform gridParent = dayGrid.transform.GetComponent<RectTransform>();
            int row = Mathf.CeilToInt(dayGrid.transform.childCount / 7f);

            dayGrid.cellSize = new Vector2(
                daySize.rect.width - 1,
                (gridParent.rect.height - dayGrid.padding.top - dayGrid.padding.bottom - dayGrid.spacing.y * (row - 1)) / row
            );

            for (int k = 0; k < calendar.DOMContainer.childCount; k++)
            {
                string name = calendar.DOMContainer.GetChild(k).gameObject.name;
                var showDay = calendar.DOMContainer.GetChild(k).gameObject.GetComponent<ShowSheduleDay>();
                string[] nameParts = name.Split(" ");
                // Only children named "Day N" are day cells. N is the day in calendar.targetDate's
                // month, and each cell is bound to sheduleCode.key for that date.
                if (nameParts[0] == "Day")
                {
                    showDay.init(sheduleCode.key, new DateTime(calendar.targetDate.Year, calendar.targetDate.Month, BaseUtils.toInt(nameParts[1])));
                    string dateString = BaseUtils.DateTimeToString(showDay.date, "dd-MM-yyyy");
                    if (!showDays.ContainsKey(dateString))
                    {
                        showDays.Add(dateString, showDay);
                    } else
                    {
                        // When two cells share a date, showDays keeps the first.
                        Debug.Log("day exists");
                    }
                }
            }
        });

    }

    /// <summary>
    /// Moves the selector onto the picked cell, empties and resets the lessons container, then adds
    /// lessons for the eleven days from five before the picked date to five after it, in order.
    /// </summary>
    public void onCalendarChange(ButtonEventData eventData)
    {
        selectedDate = calendar.selected.date;

        selector.transform.SetParent(calendar.selected.gameObject.transform, false);
        selector.transform.localPosition = Vector3.zero;
        selector.GetComponent<Image>().enabled = true;
        BaseUtils.RemoveAllChildren(ParsContainer.transform);
        
        (ParsContainer.transform as RectTransform).sizeDelta = Vector2.zero;
        (ParsContainer.transform as RectTransform).anchoredPosition = Vector2.zero;
        Canvas.ForceUpdateCanvases();

        var bottom = (ParsContainer.transform as RectTransform).offsetMin.y;
        var showDay = calendar.selected.gameObject.GetComponent<ShowSheduleDay>();
        if (showDay != null)
        {
            float y = 0, ly = 0;
            DateTime start = showDay.date;

            for (int i = -5; i <= 5; i++)
            {
                // Just before day 0 is added, the container height plus its bottom offset is
                // measured as ly, the space the five earlier days take. The final anchoredPosition
                // of ly scrolls the picked day to the top, and ForceUpdateCanvases makes the
                // heights current before each measure.
                if (i == 0)
                {
                    Canvas.ForceUpdateCanvases();
                    ly = (ParsContainer.transform as RectTransform).rect.height + bottom;
                }

                string dateString = BaseUtils.DateTimeToString(start.AddDays(i), "dd-MM-yyyy");

                if (showDays.ContainsKey(dateString))
                {
                    y += showDays[dateString].showPars(ParsContainer).Count;
                }                
            }

            Canvas.ForceUpdateCanvases();
            (ParsContainer.transform as RectTransform).anchoredPosition = new Vector2(0, ly);
        }
    }

    /// <summary>
    /// A combo box selection with a non-null key replaces sheduleCode. A teacher item is sent as
    /// code with an empty group; any other item is sent as group with an empty code.
    /// </summary>
    public void getSedule(bool useCache = false) //no useCache - get data from 1c
    {
        string code = "";
        string group = "";

        if (selectGroup.selectedItem.key != null)
        {
            sheduleCode = selectGroup.selectedItem;
        }

        if (sheduleCode.type == AllTypes.ROLE_PREPOD)
        {
            code = sheduleCode.key;
        }
        else
        {
            group = sheduleCode.key;
        }

        BaseUtils.RemoveAllChildren(ParsContainer.transform);

        // With the cache on, the day cells are only rebound from data already held; no request is
        // sent and no fetch time is written.
        if(Main.useCache || useCache)
        {
            onCalendarUpdated();
        }
        else
        {

            WindowLoading.show("WindowLoading");

            // The request starts on the first of the calendar's month, or on the picked date if
            // that is earlier: with March shown and 27 February picked, it starts on 27 February.
            DateTime start = new DateTime(calendar.targetDate.Year, calendar.targetDate.Month, 1);
            if(calendar.selected.date != DateTime.MinValue && calendar.selected.date < start)
            {
                start = calendar.selected.date;
            }

            Queries.get1cShedule(group, start, code, (data) => { //success
                Main.User.update(data);
                onCalendarUpdated();
                WindowLoading.hide("WindowLoading");
            }, (data) => { //error
                WindowLoading.hide("WindowLoading");
            });

            // "sheduletime" records when a request was sent, whatever its outcome.
            Main.User.setPref("sheduletime", BaseUtils.DateToTimestamp(DateTime.UtcNow));
        }
    }
    

    /// <summary>
    /// Uses the same start rule as getSedule, but from today's month rather than the calendar's
    /// target month. On success it updates Main.User and rebinds the day cells.
    /// </summary>
    public void getCalendar()
    {
        DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        if (calendar.selected.date != DateTime.MinValue && calendar.selected.date < start)
        {
            start = calendar.selected.date;
        }

        Queries.getCalendar(start, (data) => { //success
            Main.User.update(data);
            WindowLoading.hide("WindowLoading");
            onCalendarUpdated();
        }, (data) => { //error
            WindowLoading.hide("WindowLoading");
        });
    }
}
