/*
 * Grade sheet window for a chat. show returns without opening anything in cached mode or when a
 * window with the same prefab name is open. If the chat is not a discipline, it shows a warning
 * instead. init fills the grades panel and the header. It wires the archive button to a
 * confirmation dialog and a server call, and the 1C button to a second window.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using SimpleJSON;
using UnityEngine.Events;
using static Logic.Main;

public class WindowBalls : CommonWindow
{
    public static void show(Logic.ChatData _chat, string _group, Action _close = null, string pref = "WindowBalls")
    {
        if (Logic.Main.useCache) return;
        if (isWindowOpen(pref))
        {
            return;
        }
        if (!_chat.isDisc())
        {
            WindowInfo.showInfo("Внимание", "Оценки можно выставлять только в разделе Дисциплины", "OK");
            return;
        }
        GameObject window_obj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent, true);
        RectTransform win_tr = window_obj.GetComponent<RectTransform>();
        win_tr.localPosition = new Vector3(0, 0, 0);
        win_tr.localScale = new Vector3(1, 1, 1);

        WindowBalls win_sc = window_obj.GetComponent<WindowBalls>();
        win_sc.name = pref;
        win_sc.addBack(window_obj);
        win_sc.chat = _chat;
        win_sc.group = _group;
        WindowsArray.Add(win_sc);
        win_sc.onShow();
    }

    public override void init()
    {
        base.init();
        BallsPanel.init(chat, group);
        // With name_pars "Math" and name "A1", the header reads "Ведомость: Math(A1)". Without
        // name_pars, only the chat name follows the prefix.
        if (!BaseUtils.isStringEmpty(chat.name_pars))
        {
            header.text = "Ведомость: " + chat.name_pars + "(" + chat.name + ")";
        }
        else
        {
            header.text = "Ведомость: " + chat.name;
        }
        btnArchiv.onClick.RemoveAllListeners();
        btnArchiv.onClick.AddListener(() =>
        {
            WindowInfo.show("Внимание", "Текущая ведомость будет полностью закрыта", "Закрыть текущую ведомость?", "Да", "Нет", (bool state) =>
            {
                // The archive request is sent only when the dialog returns true, from its "Да"
                // button.
                if (state)
                {
                    Logic.Queries.archivBallPars(chat.id, (data) =>
                    {
                        // Any server message is shown first. The user data is then updated from
                        // the reply and the panel is rebuilt so it reflects the closed sheet.
                        if (data["mess"])
                        {
                            WindowInfo.showInfo("Внимание", data["mess"], "OK");
                        }
                        Logic.Main.User.update(data, false);
                        BallsPanel.init(chat, group);
                    }, (data) =>
                    {

                    });
                }
            }, "WindowInfoFull");
        });

        if (btn1C != null)
        {
            // The button is visible only when User.isPrepod is true, and the null check lets
            // prefabs without this button skip the wiring.
            btn1C.gameObject.SetActive(User.isPrepod);
            btn1C.onClick.RemoveAllListeners();
            btn1C.onClick.AddListener(() =>
            {
                // This passes the group currently selected in the panel, not the group given to
                // show.
                WindowBalls1C.show(chat, BallsPanel.selectedGroup.group);
            });
        }

    }

    public ShowBallsPanel BallsPanel;
    public Button btnArchiv;
    public Button btn1C;
    string group;
    protected Logic.ChatData chat;
}
