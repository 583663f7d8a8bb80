using System;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Month calendar. DOMContainer holds a cell per grid place of the target month, weeks starting on
/// Monday: blank cells named "Empty" around the days, and a ButtonEvent named "Day N" for each day.
/// A click on a day makes it the selected one.
/// </summary>
public class Calendar : MonoBehaviour
{
    public delegate void SelectionChanged(ButtonEventData eventData);
    public delegate void EventCreated(ButtonEvent eventData);
    public delegate void CalendarUpdated();

    /// <summary>
    /// A day was clicked; selected already holds it.
    /// </summary>
    public event SelectionChanged OnSelectionChanged;
    /// <summary>
    /// A day button was built.
    /// </summary>
    public event EventCreated OnEventCreated;
    /// <summary>
    /// The cells of the target month are built.
    /// </summary>
    public event CalendarUpdated OnCalendarUpdated;

    public Transform DOMContainer;
    public ButtonEvent dayPrefab;
    public TMP_Text monthText;
    public Button btnPrev;
    public Button btnNext;

    public DateTime targetDate { get; private set; } = DateTime.Today;
    public ButtonEventData selected { get; private set; } = new ButtonEventData();

    void Awake()
    {
        // A template kept inside the calendar is not a day of it.
        if (dayPrefab != null && dayPrefab.transform.IsChildOf(transform))
            dayPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// The first build is left to Start, so the owners that subscribe right after creating the
    /// calendar get its first OnCalendarUpdated.
    /// </summary>
    void Start()
    {
        btnPrev?.onClick.RemoveAllListeners();
        btnPrev?.onClick.AddListener(() => { setTargetDate(targetDate.AddMonths(-1)); });
        btnNext?.onClick.RemoveAllListeners();
        btnNext?.onClick.AddListener(() => { setTargetDate(targetDate.AddMonths(1)); });

        build();
    }

    /// <summary>
    /// Shows the month of the date. The selection keeps its date; it points at a cell only while
    /// that day is on screen.
    /// </summary>
    public void setTargetDate(DateTime date)
    {
        targetDate = date.Date;
        build();
    }

    private void build()
    {
        if (monthText != null)
        {
            string month = targetDate.ToString("MMMM yyyy");
            monthText.text = month.Substring(0, 1).ToUpper() + month.Substring(1);
        }

        // Old cells go at the end of the frame, as with any Destroy; the template is kept.
        for (int i = DOMContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = DOMContainer.GetChild(i);
            if (child != dayPrefab.transform)
                Destroy(child.gameObject);
        }

        selected = new ButtonEventData(selected.date, selected.hasEvents, null);

        DateTime first = new DateTime(targetDate.Year, targetDate.Month, 1);
        int days = DateTime.DaysInMonth(first.Year, first.Month);
        // Monday is the first column: a month starting on Sunday has 6 blank cells before it.
        int before = ((int)first.DayOfWeek + 6) % 7;
        int after = (7 - (before + days) % 7) % 7;

        for (int i = 0; i < before; i++)
            addCell("Empty", new ButtonEventData());

        for (int day = 1; day <= days; day++)
        {
            DateTime date = first.AddDays(day - 1);
            ButtonEvent cell = addCell("Day " + day, new ButtonEventData(date, hasEvents(date), null));
            if (date == selected.date)
                selected = cell.data;
            if (OnEventCreated != null)
                OnEventCreated(cell);
        }

        for (int i = 0; i < after; i++)
            addCell("Empty", new ButtonEventData());

        if (OnCalendarUpdated != null)
            OnCalendarUpdated();
    }

    private ButtonEvent addCell(string name, ButtonEventData data)
    {
        ButtonEvent cell = Instantiate(dayPrefab, DOMContainer);
        cell.gameObject.name = name;
        cell.gameObject.SetActive(true);
        cell.init(data, onDayClick);
        return cell;
    }

    private void onDayClick(ButtonEvent cell)
    {
        selected = cell.data;
        if (OnSelectionChanged != null)
            OnSelectionChanged(cell.data);
    }

    /// <summary>
    /// A day has events when the user's own calendar holds entries for it.
    /// </summary>
    private bool hasEvents(DateTime date)
    {
        if (Main.User == null || Main.User.shedule == null)
            return false;
        return Main.User.shedule.getCalendar(date) != null;
    }
}
