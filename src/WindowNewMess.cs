/*
 * Pops up new chat messages over the system window layer. Tapping one opens the chat list, jumps
 * to that message's chat and closes the popup. show stores the list before onShow, and init builds
 * one view per message, then sizes the views after a forced layout pass.
 */
using System.Collections.Generic;
using Base;
using Logic;
using UnityEngine;

public class WindowNewMess : CommonWindow {
    public RectTransform messContainer;

    private List<ChatMess> mess;

    public static void hide(string pref = "WindowNewMess") {
        closeIfOpen(pref);
    }

    public static void show(List<ChatMess> _mess, string pref = "WindowNewMess") {
        if (isWindowOpen(pref)) {
            return;
        }
        // The window is placed under SystemWindowParent and registers no back handler.
        var go = AssetManager.getWindowPrefab(pref, Main.SystemWindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 0f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowNewMess>();
        window.name = pref;
        window.mess = _mess;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }

    public override void init() {
        base.init();
        List<ShowChatMess> views = new List<ShowChatMess>();

        foreach (var item in mess) {
            var prefab = AssetManager.getPrefab(ShowChatMess.getNamePrefab(item), messContainer);
            // Each new view is moved to the top, so the last message in the list ends up first on
            // screen.
            prefab.transform.SetAsFirstSibling();
            var view = prefab.GetComponent<ShowChatMess>();
            view.init(item, showChat: true, onClick);

            if (view.backImage != null) {
                view.backImage.enabled = true;
            }

            views.Add(view);
        }

        // Forces a layout pass so that messContainer.rect.width is current before each view sizes
        // itself to it.
        Canvas.ForceUpdateCanvases();

        foreach (var view in views) {
            view.initSize(messContainer.rect.width);
        }
    }

    private void onClick(ChatMess mess) {
        Main.Hud.onShowChats(_switch: true, newChats: false);
        Main.Hud.onChatClick(mess.chat);
        onClose();
    }
}
