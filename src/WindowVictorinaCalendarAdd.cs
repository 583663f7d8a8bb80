/*
 * Window for adding or changing one calendar entry of a victorina: a code plus a start and end
 * time. show turns away victorinas failing isEditVictorina and stores the victorina, entry and
 * callback. init fills the fields from the entry, or from defaults for a new one, and wires both
 * time buttons to WindowSelectDay. onOk sends the entry through Queries.editVictorinaCalendar; on
 * success it updates user data, runs the callback and closes.
 */
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowVictorinaCalendarAdd : CommonWindow
{
    [SerializeField]
    public TMPro.TMP_Text VictorinaName;
    public TMPro.TMP_InputField code;
    public UnityEngine.UI.Button btnCalendarStime;
    public TMPro.TMP_Text CalendarStime;
    public UnityEngine.UI.Button btnCalendarEtime;
    public TMPro.TMP_Text CalendarEtime;
    /// <summary>
    /// Working start and end times; the pickers change them, and onOk alone converts them to
    /// timestamps.
    /// </summary>
    private DateTime stime;
    private DateTime etime;
    private Victorina victorina;
    /// <summary>
    /// Null means a new entry; otherwise its id goes into the request.
    /// </summary>
    private VictCalendar victCalendar;
    private Action callback;
    public static void show(Victorina victorina, VictCalendar victCalendar, Action callback = null)
    {
        // No window opens for a victorina the user may not edit.
        if (!victorina.isEditVictorina())
            return;
        if (isWindowOpen("WindowVictorinaCalendarAdd"))
            return;

        GameObject prefab = AssetManager.getWindowPrefab("WindowVictorinaCalendarAdd", Main.WindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowVictorinaCalendarAdd script = prefab.GetComponent<WindowVictorinaCalendarAdd>();
        script.name = "WindowVictorinaCalendarAdd";
        script.addBack(prefab);
        WindowsArray.Add(script);
        script.callback = callback;
        script.victorina = victorina;
        script.victCalendar = victCalendar;
        script.onShow(false, false);
    }

    public override void init()
    {
        base.init();
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        VictorinaName.text = victorina.header;
        if (victCalendar != null)
        {
            stime = BaseUtils.TimestampToDate(victCalendar.stime);
            etime = BaseUtils.TimestampToDate(victCalendar.etime);
            code.text = victCalendar.code.ToString();
        }
        else
        {
            // A new entry starts now and ends one hour later, for example 14:00 to 15:00.
            stime = DateTime.Now;
            etime = DateTime.Now.AddHours(1);
        }
        btnCalendarStime.onClick.RemoveAllListeners();
        btnCalendarStime.onClick.AddListener(() => {
            // Each picker writes its own field, then redraws both labels.
            WindowSelectDay.show(stime, time => {
                stime = time;
                updateTime();
            }, "WindowSelectDay");
        });
        btnCalendarEtime.onClick.RemoveAllListeners();
        btnCalendarEtime.onClick.AddListener(() => {
            WindowSelectDay.show(etime, time => {
                etime = time;
                updateTime();
            }, "WindowSelectDay");
        });
        updateTime();
    }

    private void updateTime()
    {
        // Each label is checked for null so a prefab lacking it is skipped.
        if(CalendarStime != null)
            CalendarStime.text = BaseUtils.DateTimeToString(stime, "");
        if (CalendarEtime != null)
            CalendarEtime.text = BaseUtils.DateTimeToString(etime, "");
    }

    public void onOk()
    {
        // The button stays disabled until the server answers, and both callbacks enable it again.
        btn_ok.interactable = false;
        close_callback = null;
        Dictionary<string, string> param = new Dictionary<string, string>();
        // vict, code and both timestamps are always sent; the code goes as typed.
        param.Add("vict", victorina.id.ToString());
        param.Add("code", code.text);
        param.Add("stime", BaseUtils.DateToTimestamp(stime).ToString());
        param.Add("etime", BaseUtils.DateToTimestamp(etime).ToString());
        // id is added only when editing, so its absence marks a new entry.
        if (victCalendar != null)
            param.Add("id", victCalendar.id.ToString());
        Queries.editVictorinaCalendar(param, (JSONNode data) => {
            Main.User.update(data, false);
            callback?.Invoke();
            btn_ok.interactable = true;
            onClose();
        }, data => {
            btn_ok.interactable = true;
        });
    }
}
