/*
 * Registration window. show builds one instance from a prefab unless it is already open, adds it
 * to the shared window list and shows it, and init wires the buttons. Submitting sends the email
 * and name through Logic.Queries.NewUser and prints the server's result text. On success the
 * submit button is swapped for a login button. That button closes every window and opens the login
 * window with the entered email and a callback that reloads the user list.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using SimpleJSON;
using UnityEngine.Events;

public class WindowAddUser : CommonWindow
{
    public static void show(Action callback = null)
    {
        string pref = "WindowAddUser";
        if (isWindowOpen(pref))
        {
            return;
        }
        GameObject window_obj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent, true);
        RectTransform win_tr = window_obj.GetComponent<RectTransform>();
        win_tr.localPosition = new Vector3(0, 1000, 0);
        win_tr.localScale = new Vector3(1, 1, 1);

        WindowAddUser win_sc = window_obj.GetComponent<WindowAddUser>();
        win_sc.addBack(window_obj);

        WindowsArray.Add(win_sc);
        win_sc.gameObject.name = pref;
        win_sc.callback = callback;
        win_sc.onShow();
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(() =>
        {
            onOk();
        });

        btnForgot.onClick.RemoveAllListeners();
        btnForgot.onClick.AddListener(() =>
        {
            onForgot();
        });

        btnLogin.onClick.RemoveAllListeners();
        btnLogin.onClick.AddListener(() =>
        {
            CloseAllWindows();
            WindowLogin.show(email.text, () =>
            {
                Logic.Main.Instance.dataLoader.loadUsers(null);
            });
        });
        // The login button stays hidden until the server reports a successful registration in
        // onOk.
        btnLogin.gameObject.SetActive(false);

    }

    public override void onClose()
    {
        // A window that was never shown skips the base close logic.
        if (!windowShowed) return;
        base.onClose();
    }

    public void onForgot()
    {
        WindowForgotUser.show();
    }

    public void onOk()
    {
        // An empty email sends no request and leaves the message text unchanged.
        if (email.text == "") return;
        // This is disabled while the request is pending so a second click cannot send it again.
        btn_ok.interactable = false;
        close_callback = null;
        mess.text = "";
        Logic.Queries.NewUser(email.text, name.text, (data) =>
        {
            mess.text = data["result"];
            // Only the string "1" in the ok field counts as success; any other value leaves the
            // submit button available for another try.
            if(data["ok"] == "1")
            {
                btn_ok.gameObject.SetActive(false);
                btnLogin.gameObject.SetActive(true);
            }
            btn_ok.interactable = true;
        }, (data) =>
        {
            // The error handler only shows the error text it receives.
            mess.text = data;
        });
    }

    [SerializeField]
    public Button btnForgot;
    public Button btnLogin;
    

    public TMP_InputField email;
    public TMP_InputField name;
    public TMP_Text mess;
    Action callback;
}
