/*
 * Admin screen that lists the victorinas the user may edit and, for the one picked, its calendar
 * entries. onUpdate fetches victorinas into Main.User and fills victScroll. A click stores the
 * victorina in curVictorina and fills calendarScroll from Main.User.victorins.calendar. The add
 * and edit windows get callbacks that rebuild these lists after they save.
 */
using Base;
using Logic;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Logic;

public class WindowVictorinaAdmin : CommonWindow
{
    [SerializeField]
    public ScrollRect victScroll;
    public ScrollRect calendarScroll;
    public Button btnAddVictorina;
    public Button btnAddCalendar;
    /// <summary>
    /// Last clicked victorina; it is null until a click, and adding a calendar entry needs it.
    /// </summary>
    private Victorina curVictorina;
    public static WindowVictorinaAdmin show(System.Action callback = null)
    {
        GameObject prefab = AssetManager.getWindowPrefab("WindowVictorinaAdmin", Main.WindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowVictorinaAdmin script = prefab.GetComponent<WindowVictorinaAdmin>();
        script.addBack(prefab);
        WindowsArray.Add(script);
        script.onShow(false, false);
        return script;
    }

    public override void init()
    {
        base.init();
        victScroll.content.gameObject.SetActive(true);
        onUpdate();
        btnAddCalendar.onClick.RemoveAllListeners();
        btnAddCalendar.onClick.AddListener(onVictorinaCalendarAdd);
        btnAddVictorina.onClick.RemoveAllListeners();
        // onUpdate is passed as the callback so the list reloads after a new victorina is saved.
        btnAddVictorina.onClick.AddListener(() => WindowVictorinaAdd.show(null, onUpdate));
        // The calendar panel stays hidden until a victorina is clicked.
        calendarScroll.gameObject.SetActive(false);
    }

    public void onUpdate()
    {
        // Old items are removed at once and refilled only when the server answers; on failure the
        // list stays empty.
        BaseUtils.RemoveAllChildren(victScroll.content.transform);
        Queries.getVictorina(data => {
            Main.User.update(data, false);
            foreach (KeyValuePair<int, Victorina> vict in Main.User.victorins.victorinas)
            {
                // Only victorinas passing isEditVictorina get an item.
                if(vict.Value.isEditVictorina())
                    AssetManager.getPrefab("Objects/VictorinaAdminItem", victScroll.content.transform).GetComponent<ShowVictorinaItem>().init(vict.Value, null, onVictorinaClick);
            }
        }, data => {
        });
    }

    private void onVictorinaClick(Victorina vict, VictCalendar calend)
    {
        calendarScroll.gameObject.SetActive(true);
        curVictorina = vict;
        BaseUtils.RemoveAllChildren(calendarScroll.content.transform);
        // Entries match when vict equals the victorina id; they come from data already in
        // Main.User, with no new request.
        foreach (KeyValuePair<int,VictCalendar> calendarEntry in Main.User.victorins.calendar)
        {
            if (calendarEntry.Value.vict == curVictorina.id)
                AssetManager.getPrefab("Objects/VictorinaCalendarAdmin", calendarScroll.content.transform).GetComponent<ShowVictorinaItem>().init(curVictorina, calendarEntry.Value, onVictorinaCalendarClick);
        }
    }

    private void onVictorinaCalendarClick(Victorina vict, VictCalendar calend)
    {
        // After a save, the entries of the same victorina are rebuilt.
        WindowVictorinaCalendarAdd.show(vict, calend, () => {
            onVictorinaClick(vict, calend);
        });
    }

    private void onVictorinaCalendarAdd()
    {
        // Does nothing until a victorina has been clicked.
        if(curVictorina != null)
            WindowVictorinaCalendarAdd.show(curVictorina, null, () => {
                onVictorinaClick(curVictorina, null);
            });
    }

    public override void onClose()
    {
        // Returns early when windowShowed is false, so base close runs only for a shown window.
        if (!windowShowed)
            return;
        base.onClose();
    }
}
