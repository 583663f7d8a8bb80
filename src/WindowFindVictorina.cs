/*
 * Requests victorina data, merges it into Main.User via update, and lists every stored victorina
 * whose isEditVictorina is true. Clicking an item passes that victorina to the callback and closes
 * the window only when closeAfterSelect is set.
 */
using System;
using Base;
using Logic;
using Assets.Scripts.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleJSON;

public class WindowFindVictorina : CommonWindow
{
    [SerializeField] public ScrollRect victScroll;

    private Action<Victorina> callback;
    private bool closeAfterSelect;

    public static WindowFindVictorina show(Action<Victorina> callback = null,
            bool closeAfterSelect = false)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowFindVictorina", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowFindVictorina win = go.GetComponent<WindowFindVictorina>();
        win.addBack(go);
        win.name = "WindowFindVictorina";
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.closeAfterSelect = closeAfterSelect;
        win.onShow();
        return win;
    }

    public override void init()
    {
        base.init();
        onUpdateContent();
    }

    public void onUpdateContent()
    {
        // The list is cleared before the request, so it stays empty if the request fails, because
        // the error handler does nothing.
        BaseUtils.RemoveAllChildren(victScroll.content.transform);
        Queries.getVictorina((data) =>
        {
            // The list is built from the whole Main.User.victorins collection after the merge, not
            // only from the entries in this reply.
            Main.User.update(data, false);
            foreach (var victor in Main.User.victorins.victorinas)
            {
                if (victor.Value.isEditVictorina())
                    AssetManager.getPrefab("Objects/VictorinaItemFind", victScroll.content.transform).GetComponent<ShowVictorinaItem>().init(victor.Value, null, onVictorinaClick);
            }
        },
        (data) =>
        {

        });

    }

    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }


    /// <summary>
    /// The calendar argument is not used here; only the victorina reaches the callback.
    /// </summary>
    public void onVictorinaClick(Victorina victorina, VictCalendar calendar)
    {
        close_callback = null;
        if (callback != null)
        {
            callback(victorina);
        }
        if (closeAfterSelect)
            onClose();
    }


}
