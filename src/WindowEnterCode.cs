/*
 * Asks for a code in a popup and passes the entered text to a callback. show returns null without
 * opening when isWindowOpen reports the prefab name as open. Otherwise the view is named after the
 * prefab.
 */
using System;
using UnityEngine;
using Base;
using TMPro;

public class WindowEnterCode : CommonWindow
{
    public TMP_Text item_header;
    public TMP_Text item_text;
    public TMP_InputField code;

    private Action<string> onEnter;

    public static WindowEnterCode show(Action<string> _callback=null, string pref = "WindowEnterCode")
    {
        if (isWindowOpen(pref)) return null;
        GameObject contentObj = AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);

        RectTransform rect = contentObj.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1f, 1f, 1f);

        WindowEnterCode view = contentObj.GetComponent<WindowEnterCode>();
        view.name = pref;
        view.addBack(contentObj);
        view.onEnter = _callback;

        CommonWindow.WindowsArray.Add(view);
        view.onShow(false);

        return view;
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.AddListener(onOk);
    }

    /// <summary>
    /// The callback is cleared after use, so it fires at most once before the window closes.
    /// </summary>
    public void onOk()
    {
        if(onEnter!=null) onEnter(code.text);
        onEnter = null;
        onClose();

    }
}
