/*
 * Sends the typed email to Queries.ForgotUser and shows the server's reply text in mess. show does
 * nothing when a window with the same name is already open. It sets that name at 789, so the check
 * at 781 finds it on later calls.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Show.UI;
using Base;
using Logic;
using SimpleJSON;

public class WindowForgotUser : CommonWindow
{
    [SerializeField] public TMP_InputField email;
    public TMP_Text mess;

    private Action callback;



    public static void show(Action callback = null)
    {
        string wname = "WindowForgotUser";
        if (isWindowOpen(wname))
            return;
        GameObject go = AssetManager.getWindowPrefab(wname, Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowForgotUser win = go.GetComponent<WindowForgotUser>();
        win.addBack(go);
        win.name = wname;
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.onShow();
    }



    public override void init()
    {
        base.init();
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onForgot);
    }

    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }

    public void onForgot()
    {
        // An empty field is ignored without showing any message.
        if (email.text == "")
            return;
        // The button is disabled while the request is pending, so a second click cannot send the
        // request again.
        btn_ok.interactable = false;
        close_callback = null;

        Queries.ForgotUser(email.text,
            (data) =>
            {
                mess.text = data["result"];
                // On "ok" equal to "1" the button is hidden, so the form cannot be submitted
                // again. Otherwise it is enabled again after the message is shown.
                if (data["ok"]=="1")
                    btn_ok.gameObject.SetActive(false);
                btn_ok.interactable = true;
            },
            (data) =>
            {
                // The error path shows the message and enables btn_ok again.
                mess.text = data;
                btn_ok.interactable = true;
            }
        );

    }

}
