/*
 * Card for one quiz, with an optional calendar slot. init stores the quiz and calendar, sets the
 * static countdown, and wires the enter, top, edit and upload buttons. It shows the lock when the
 * calendar carries a code and calls show for the header, text and image. Update then redraws the
 * calendar start and end every frame, along with a countdown. Before the start it counts down to
 * stime, and from then on it counts down to etime.
 */
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowVictorinaItem : MonoBehaviour
{
    public TMP_Text Header;
    public TMP_Text Text;
    public TMP_Text CalendarStime;
    public TMP_Text CalendarEtime;
    public GameObject objLock;
    public GameObject objTime;
    public TMP_Text Time;

    public GameObject objCalendar;
    public TMP_Text calendarHeader;
    public TMP_Text calendarTime;

    public ImageStreaming image;

    private int id;
    private string group;
    /// <summary>
    /// The quiz's time is copied once; the Time text built from it in init is not refreshed by
    /// Update.
    /// </summary>
    private int time;
    public Button btnEnter;
    public Button btnTop;
    public Button btnEdit;
    public Button btnUpload;

    private Victorina victorina;
    private VictCalendar calendar;

    public void init(Victorina vict, VictCalendar calend, System.Action<Victorina, VictCalendar> _onClick)
    {
        victorina = vict;
        calendar = calend;

        id = vict.id;
        group = vict.group;
        time = vict.time;

        if (Time != null)
        {
            Time.text = BaseUtils.DeltaTimeToString(time);
        }

        if (objTime != null)
        {
            objTime.SetActive(time > 0);
        }

        if (objCalendar != null)
        {
            // The calendar block appears only when a calendar was passed; calendar may be null
            // everywhere below.
            objCalendar.SetActive(calendar != null);
        }

        if (btnEnter != null)
        {
            btnEnter.onClick.RemoveAllListeners();
            btnEnter.onClick.AddListener(() =>
            {
                // The lambda reads the stored fields, so the caller receives the current quiz and
                // calendar, the latter possibly null.
                _onClick(victorina, calendar);
            });
        }

        if (btnTop != null)
        {
            btnTop.onClick.RemoveAllListeners();
            btnTop.onClick.AddListener(() =>
            {
                WindowVictorinaTop.show(vict);
            });
        }

        if (btnEdit != null)
        {
            // The edit button is visible only when vict.isEditVictorina() is true; show is passed
            // to the edit window so the card can redraw its header, text and image from the stored
            // victorina.
            btnEdit.gameObject.SetActive(vict.isEditVictorina());
            btnEdit.onClick.RemoveAllListeners();
            btnEdit.onClick.AddListener(() =>
            {
                WindowVictorinaAdd.show(vict, show);
            });
        }
        if (btnUpload != null)
        {
            // The upload button is visible only for admin users.
            btnUpload.gameObject.SetActive(Main.User.isAdmin);
            btnUpload.onClick.RemoveAllListeners();
            btnUpload.onClick.AddListener(() =>
            {
                Victorins.SendVictorinaFile(vict);
            });
        }

        if (objLock != null)
        {
            // The lock is shown only when a calendar exists and hasCode() is true.
            objLock.SetActive(calend != null && calend.hasCode());
        }

        show();
    }

    /// <summary>
    /// Redraws only the header, text and image from the stored victorina; buttons and timers are
    /// left as they are.
    /// </summary>
    private void show()
    {
        if (Header != null)
        {
            Header.text = victorina.header;
        }

        if (Text != null)
        {
            Text.text = victorina.text;
        }

        if (image != null)
        {
            image.setUrl = Queries.getMediaUrl("", "content", "victorina", victorina.id.ToString());
        }
    }

    public void Update()
    {
        // Without a calendar nothing here changes, so the card keeps whatever init set.
        if (calendar != null)
        {
            if (CalendarStime != null)
            {
                CalendarStime.text = BaseUtils.DateTimeToString(calendar.stime, "");
            }
            if (CalendarEtime != null)
            {
                CalendarEtime.text = BaseUtils.DateTimeToString(calendar.etime, "");
            }

            if (calendarTime != null)
            {
                // Example: with stime 1000 and the timer at 900, 100 remains, so the start header
                // and that delta are shown; from 1000 on, the end header shows etime minus now,
                // and this keeps being computed after etime passes.
                if (calendar.stime - GameTimer.get() > 0)
                {
                    if (calendarHeader != null) calendarHeader.text = Translate.getText("Начало через:");
                    calendarTime.text = BaseUtils.DeltaTimeToString(calendar.stime - GameTimer.get());
                }
                else
                {
                    if (calendarHeader != null) calendarHeader.text = Translate.getText("Окончание через:");
                    calendarTime.text = BaseUtils.DeltaTimeToString(calendar.etime - GameTimer.get());
                }
            }
        }
    }
}
