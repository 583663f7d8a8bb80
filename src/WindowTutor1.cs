/*
 * Shows the first tutorial window. Its link button opens the WindowLink1C window and closes this
 * one.
 */
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Logic.Main;

public class WindowTutor1 : CommonWindow
{
#pragma warning disable 0649
    public Button btnLink1C;
#pragma warning restore 0649

    public static void show(System.Action callback = null, string pref = "WindowTutor1")
    {
        // Unlike the other windows here, this makes no open check and sets no name, so each call
        // loads another window. onShow is passed true.
        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowTutor1 win = windowObj.GetComponent<WindowTutor1>();
        win.addBack(windowObj);
        WindowsArray.Add(win);

        win.onShow(true);
    }

    public override void init()
    {
        base.init();
        btnLink1C.onClick.RemoveAllListeners();
        btnLink1C.onClick.AddListener(() =>
        {
            WindowLink1C.show();
            onClose();
        });
    }
}
