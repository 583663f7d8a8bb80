/*
 * Shows a system-level technical work notice at the centre of the system window parent, unless the
 * app has already switched to cached data. Its cache button sets Main.useCache and closes. After
 * that, show returns early.
 */
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using static Logic.Main;

public class WindowTechnicalWork : CommonWindow
{
#pragma warning disable 0649
    [SerializeField]
    public Button btnCache;
#pragma warning restore 0649
    public static void show(string pref = "WindowTechnicalWork")
    {
        // Once cached mode is on, the notice is not shown again.
        if (Main.useCache)
            return;

        if (isWindowOpen(pref))
            return;

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Main.SystemWindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        // Placed at the origin instead of the y=1000 start used by ordinary windows.
        rt.localPosition = new Vector3(0, 0, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowTechnicalWork win = windowObj.GetComponent<WindowTechnicalWork>();
        win.name = pref;
        win.addBack(windowObj);
        WindowsArray.Add(win);

        win.onShow();
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.AddListener(onOk);
        btnCache.onClick.RemoveAllListeners();
        btnCache.onClick.AddListener(() =>
        {
            Main.useCache = true;
            onClose();
        });
    }

    public override void onOk()
    {
        base.onOk();
    }
}
