/*
 * Opens a chat's journal. The header shows the chat name, ShowParsPanel is initialised with the
 * chat and group, and the stats button opens WindowParsStats for the same chat. show does nothing
 * while Main.useCache is on or when the window is already open.
 */
using Base;
using Logic;
using UnityEngine;
using UnityEngine.UI;

public class WindowPars : CommonWindow {
    public Button btnStats;

    public ShowParsPanel parsPanel;

    private string group;

    protected ChatData chat;

    public static void show(ChatData _chat, string _group, System.Action _close = null, string pref = "WindowPars") {
       if (Main.useCache) {
           return;
       }
        
        if (isWindowOpen(pref)) {
            return;
        }
        
        var go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 0f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowPars>();
        window.name = pref;
        window.addBack(go);
        // chat and group must be stored before onShow, because init reads them to fill the panel
        // and header.
        window.chat = _chat;
        window.group = _group;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }

    public override void init() {
        base.init();
        parsPanel.init(chat, group);
        header.text = "Журнал: " + chat.name;
        btnStats.onClick.RemoveAllListeners();
        btnStats.onClick.AddListener(delegate {
            WindowParsStats.show(chat, null);
        });
    }
}
