/*
 * Builds a window from a prefab under the main window parent and stores the address, which init
 * shows as text and binds to a button that opens it in the system browser; show sets the address
 * before onShow.
 */
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a web address (an e-book reader, a site) with a button that opens it in the browser.
/// </summary>
public class WindowViewUrl : CommonWindow
{
    public TMP_Text urlText;
    public Button btnOpen;

    private string url;

    public static WindowViewUrl show(string url, string pref = "WindowViewUrl")
    {
        // If a window of this prefab name is already open, nothing is built and callers get null.
        if (isWindowOpen(pref))
            return null;
        GameObject go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowViewUrl window = go.GetComponent<WindowViewUrl>();
        window.name = pref;
        window.addBack(go);
        window.url = url;
        WindowsArray.Add(window);
        window.onShow(true, false);
        return window;
    }

    public override void init()
    {
        base.init();

        urlText.text = url;
        // Clearing first stops a repeated init from adding a second handler that would open the
        // address twice.
        btnOpen.onClick.RemoveAllListeners();
        btnOpen.onClick.AddListener(() => Application.OpenURL(url));
    }
}
