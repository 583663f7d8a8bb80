using System;
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box (showInfo: one button) and confirm dialog (show: OK and Cancel buttons). The
/// callback gets true when OK closes the window and false when it is cancelled: the cancel
/// button, the close button, a click on the back or Escape.
/// </summary>
public class WindowInfo : CommonWindow
{
    public TMP_Text text;
    public TMP_Text text2;

    private string title;
    private string mess;
    private string mess2;
    private string okLabel;
    private string cancelLabel;
    private bool confirm;
    private Action<bool> callback;

    public static WindowInfo showInfo(string title, string text, string button = "Ok", string pref = "WindowInfo", Action<bool> callback = null)
    {
        WindowInfo window = create(pref);
        window.title = title;
        window.mess = text;
        window.mess2 = "";
        window.okLabel = button;
        window.cancelLabel = "";
        window.confirm = false;
        window.callback = callback;
        window.onShow(true, false);
        return window;
    }

    /// <summary>
    /// text2 is a second line under the message (hidden when empty). Some callers pass an empty
    /// link and link text as well.
    /// </summary>
    public static WindowInfo show(string title, string text, string text2, string btnOk, string btnCancel, Action<bool> callback, string pref = "WindowInfo", string link = "", string linkText = "")
    {
        WindowInfo window = create(pref);
        window.title = title;
        window.mess = text;
        window.mess2 = text2;
        window.okLabel = btnOk;
        window.cancelLabel = btnCancel;
        window.confirm = true;
        window.callback = callback;
        window.onShow(true, false);
        return window;
    }

    private static WindowInfo create(string pref)
    {
        // Errors may be reported before Main has started, then the window has no parent.
        GameObject go = AssetManager.getWindowPrefab(pref, Main.Instance != null ? Main.WindowParent : null);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowInfo window = go.GetComponent<WindowInfo>();
        window.name = pref;
        window.addBack(go);
        WindowsArray.Add(window);
        return window;
    }

    public override void init()
    {
        base.init();

        if (header != null)
            header.text = title;
        if (text != null)
            text.text = mess;
        if (text2 != null)
        {
            text2.text = mess2 ?? "";
            text2.gameObject.SetActive(!string.IsNullOrEmpty(mess2));
        }

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        setLabel(btn_ok, okLabel);
        if (btn_cancel != null)
        {
            btn_cancel.gameObject.SetActive(confirm);
            setLabel(btn_cancel, cancelLabel);
        }

        keyEnterAction = onOk;
    }

    private void setLabel(Button button, string label)
    {
        if (button == null)
            return;
        TMP_Text t = button.GetComponentInChildren<TMP_Text>(true);
        if (t != null)
            t.text = label ?? "";
    }

    public override void onOk()
    {
        answer(true);
    }

    public override void onCancel()
    {
        answer(false);
    }

    /// <summary>
    /// The window closes before the callback runs, so a callback may close or open other windows.
    /// </summary>
    private void answer(bool result)
    {
        Action<bool> cb = callback;
        callback = null;
        onClose();
        if (cb != null)
            cb(result);
    }
}
