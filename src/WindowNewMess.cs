using System.Collections.Generic;
using Base;
using Logic;
using UnityEngine;

/// <summary>
/// System-level popup listing new chat messages; tapping one opens its chat.
/// </summary>
public class WindowNewMess : CommonWindow {
    public RectTransform messContainer;

    private List<ChatMess> mess;

    public static void hide(string pref = "WindowNewMess") {
        closeIfOpen(pref);
    }

    /// <summary>
    /// The list is stored as given; init reads it and must not receive null.
    /// </summary>
    public static void show(List<ChatMess> _mess, string pref = "WindowNewMess") {
        if (isWindowOpen(pref)) {
            return;
        }
        var gameObject = AssetManager.getWindowPrefab(pref, Main.SystemWindowParent);
        var component = gameObject.GetComponent<RectTransform>();
        component.localPosition = new Vector3(0f, 0f, 0f);
        component.localScale = new Vector3(1f, 1f, 1f);
        var component2 = gameObject.GetComponent<WindowNewMess>();
        component2.name = pref;
        component2.mess = _mess;
        WindowsArray.Add(component2);
        component2.onShow(animate: false);
    }

    public override void init() {
        base.init();
        List<ShowChatMess> list = new List<ShowChatMess>();

        foreach (var item in mess) {
            var prefab = AssetManager.getPrefab(ShowChatMess.getNamePrefab(item), messContainer);
            // Each new item goes to the top, so the last message in the list appears first.
            prefab.transform.SetAsFirstSibling();
            var component = prefab.GetComponent<ShowChatMess>();
            component.init(item, showChat: true, onClick);

            if (component.backImage != null) {
                component.backImage.enabled = true;
            }

            list.Add(component);
        }

        // Layout is forced first so the container width is final before each message is sized from
        // it.
        Canvas.ForceUpdateCanvases();

        foreach (var item2 in list) {
            item2.initSize(messContainer.rect.width);
        }
    }

    private void onClick(ChatMess mess) {
        Main.Hud.onShowChats(_switch: true, newChats: false);
        Main.Hud.onChatClick(mess.chat);
        onClose();
    }
}
