/*
 * Picks a day on a calendar and a time on two scroll wheels, hours and five-minute steps, then
 * returns the combined DateTime through the callback on OK. show stores the starting time. init
 * wires the buttons, calendar events and wheel listeners, then positions the wheels from
 * selectedDate. Calendar clicks change selectedDate and move a selector marker onto the chosen
 * day. The wheels snap to whole steps and set curHour and curMin, which onOk joins with the chosen
 * day.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WindowSelectDay : CommonWindow
{

    public Button btnNow;
    private System.Action<DateTime> callback;
    public Calendar calendar;
    private DateTime selectedDate;
    public GameObject selector;
    public ScrollRect hours;
    /// <summary>
    /// This is the number of steps on the hour wheel. Step n sits at normalized position n /
    /// hoursCnt, counted from the bottom.
    /// </summary>
    public float hoursCnt;
    public ScrollRect mins;
    /// <summary>
    /// This is the number of five-minute steps on the minute wheel.
    /// </summary>
    public float minCnt;

    public RectTransform daySize;
    public GridLayoutGroup dayGrid;

    private GameObject curSelector;

    private RectTransform current;
    private float curWidth = 0;
    private float curHeight = 0;

    private bool inited = false;


    public static void show(System.DateTime time, System.Action<DateTime> callback, string pref = "WindowSelectDay")
    {
        if (CommonWindow.isWindowOpen(pref)) {
            return;
        }

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();

        rt.localPosition = new UnityEngine.Vector3(0, 1000, 0);
        rt.localScale = new UnityEngine.Vector3(1, 1, 1);

        WindowSelectDay newWindow;
        newWindow = windowObj.GetComponent<WindowSelectDay>();
        newWindow.name = pref;
        newWindow.addBack(windowObj);

        newWindow.callback = callback;
        newWindow.selectedDate = time;

        CommonWindow.WindowsArray.Add(newWindow);

        newWindow.onShow(false);
    }


    private void myUpdate() {

        // The grid is resized only when the window's own rect has changed size since the last
        // call.
        if (current.rect.width != curWidth || current.rect.height != curHeight) {

            // Days are laid out seven per row. For example, 35 days give 5 rows and 36 give 6.
            var rows = Mathf.CeilToInt(dayGrid.transform.childCount / 7f);
            RectTransform g_rt = dayGrid.transform.GetComponent<RectTransform>();

            // Row height is the grid height, minus padding and the gaps between rows, divided
            // evenly. For example, height 600, padding 10+10, spacing 5 and 6 rows give
            // (600-20-25)/6 = 92.5.
            dayGrid.cellSize = new Vector2(daySize.rect.width-1, (g_rt.rect.height - dayGrid.padding.top - dayGrid.padding.bottom - ( dayGrid.spacing.y * (rows-1))) / rows);

            curWidth = current.rect.width;
            curHeight = current.rect.height;
        }
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);


        btnNow.onClick.RemoveAllListeners();
        btnNow.onClick.AddListener(() => {
            selectedDate = DateTime.Now;
            // The wheels are moved to the current time first, then the calendar jumps to today.
            initDate();
            calendar.setTargetDate(selectedDate);
        });



        calendar.OnSelectionChanged += onCalendarChange;
    
        calendar.OnCalendarUpdated += onCalendarUpdated;
        calendar.OnEventCreated += onEventCreated;

        current = this.gameObject.transform.GetComponent<RectTransform>();

        initDate();



        hours.onValueChanged.RemoveAllListeners();
        hours.onValueChanged.AddListener(onHourChange);

        mins.onValueChanged.RemoveAllListeners();
        mins.onValueChanged.AddListener(onMinChange);

    }

    private void initDate() {

        curHour = selectedDate.Hour;
        curMin = selectedDate.Minute;

        float a = 1f / hoursCnt;
        // Position 1 is the top of a ScrollRect, so hours count down from the top. For example,
        // hoursCnt 23 and hour 9 give step 14 and position 14/23, about 0.609.
        int step = Mathf.RoundToInt(hoursCnt) - curHour;

        hours.verticalNormalizedPosition = step * a;


        a = 1f / minCnt;
        // Integer division rounds minutes down to a five-minute step. For example, 37 minutes with
        // minCnt 11 gives step 11-7 = 4, which shows 35.
        step = Mathf.RoundToInt(minCnt) - curMin / 5;

        mins.verticalNormalizedPosition = (step) * a;

    }

    public override void onShowed()
    {
        base.onShowed();
        myUpdate();
    }



    private void setSelected() {

        if (curSelector != null ) {
            GameObject.Destroy(curSelector);            
        }
        
        // The old marker is destroyed above, so only one selector copy exists. It is centred on
        // the selected day.
        if(calendar.selected.gameObject != null)
        {
            curSelector = GameObject.Instantiate(selector,calendar.selected.gameObject.transform);
            curSelector.transform.localPosition = Vector3.zero;
            curSelector.GetComponent<Image>().enabled = true;
        }
    }

    public void onCalendarChange(ButtonEventData eventData) {


        // Only the day part matters, because onOk takes .Date and replaces the time.
        selectedDate = calendar.selected.date;
        setSelected();
    }

    public void onEventCreated(ButtonEvent eventData) {
    }

    public void onCalendarUpdated() {
        
        // Only the first calendar update jumps to selectedDate, so later updates do not snap the
        // view back.
        if (!inited) {
            inited = true;
            calendar.setTargetDate(selectedDate);
        }
        
    }

    public override void onOk() {

        // The hour and minutes of the wheels are set on the selected day.
        if (callback != null) callback(selectedDate.Date.AddHours(curHour).AddMinutes(curMin));

        base.onOk();
    }


    public int curHour = 0;
    public int curMin = 0;

    private void onHourChange(Vector2 vector) {
        // The wheel snaps only once it has nearly stopped. For example, hoursCnt 23 and position
        // 0.6 give step round(13.8) = 14, hour 9, and the wheel is reset to 14/23.
        if (Mathf.Abs(hours.velocity.y) < 2) {

            float a = 1f / hoursCnt;
            int step = Mathf.RoundToInt(hours.verticalNormalizedPosition / a);
            curHour = Mathf.RoundToInt(hoursCnt) - step;

            hours.verticalNormalizedPosition = (step) * a;
        }
    }

    private void onMinChange(Vector2 vector) {

        if (Mathf.Abs(mins.velocity.y) < 2) {

            float a = 1f / minCnt;
            int step = Mathf.RoundToInt(mins.verticalNormalizedPosition / a);
            // For example, minCnt 11 and step 4 give 5*(11-4) = 35 minutes.
            curMin = 5 * ( Mathf.RoundToInt(minCnt) - step );

            mins.verticalNormalizedPosition = (step) * a;
        }
    }


}
