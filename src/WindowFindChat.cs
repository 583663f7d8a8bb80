/*
 * Shows a chat picker: init lists the chats where the current user has the CHATUSER_ADMIN status
 * and the CATEGORY_CHAT_DISC category, plus the LIBRARY_CHAT entry when the user has it. Clicking
 * a chat row calls RefreshContent, which highlights that row and rebuilds a second list from the
 * chat's TASK_CONTENT tasks. The select button stays disabled until a row has been clicked. It
 * then passes the chosen chat and that content dictionary to the caller's callback, and closes the
 * window whatever closeAfterSelect holds.
 */
using System;
using System.Collections.Generic;
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleJSON;
using Assets.Scripts.Show;

public class WindowFindChat : CommonWindow
{
    [SerializeField] public GameObject ChatsList;
    public GameObject ContentList;

    public Button btnSelectChat;

    /// <summary>
    /// Keyed by chat id; Dictionary.Add throws on a repeated key, so each chat id may be added only
    /// once per init.
    /// </summary>
    protected Dictionary<string, ShowChatSelect> chatList = new Dictionary<string, ShowChatSelect>();
    /// <summary>
    /// Keyed by task id. This same dictionary instance goes to the callback, and a later
    /// RefreshContent clears and refills it.
    /// </summary>
    private Dictionary<int, ShowContentChat> contentList = new Dictionary<int, ShowContentChat>();

    private Action<ChatData, Dictionary<int, ShowContentChat>> callback;
    private bool closeAfterSelect;
    private ShowChatSelect selectedChat;


    public static WindowFindChat show(Action<ChatData, Dictionary<int, ShowContentChat>> callback = null,
            bool closeAfterSelect = false)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowFindChat", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowFindChat win = go.GetComponent<WindowFindChat>();
        win.addBack(go);
        win.name = "WindowFindChat";
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.closeAfterSelect = closeAfterSelect;
        win.onShow();
        return win;
    }


    public override void init()
    {
        base.init();
        btnSelectChat.onClick.RemoveAllListeners();
        btnSelectChat.onClick.AddListener(onSelectChat);
        // Kept disabled until RefreshContent sets selectedChat, because onSelectChat reads
        // selectedChat.chat without a null check.
        btnSelectChat.interactable = false;
        chatList = new Dictionary<string, ShowChatSelect>();
        selectedChat = null;
        foreach (var chat in Main.User.chats.All)
        {
            if (chat.Value.userStatus(Main.User.id) == AllTypes.CHATUSER_ADMIN && chat.Value.category==AllTypes.CATEGORY_CHAT_DISC)
            {
                addNewChat(chat.Value);
            }
        }
        // The library chat is added whatever the user's status is, after the admin chats are
        // added.
        if (Main.User.chats.All.ContainsKey(AllTypes.LIBRARY_CHAT))
        {
            addNewChat(Main.User.chats.All[AllTypes.LIBRARY_CHAT]);
        }

    }


    public ShowChatSelect addNewChat(ChatData chat, bool newChats = false, int index = 0)
    {
        string prefab = "ChatSelect";
        // Library chats use the ChatSpecial prefab; all others use ChatSelect.
        if (chat.isLibraryChat())
        {
            prefab = "ChatSpecial";
        }
        GameObject chatObj = AssetManager.getPrefab("Objects/"+ prefab, ChatsList.transform);
        // With the default index 0, each new row goes to the top. The library chat, added last in
        // init, therefore ends up first.
        chatObj.transform.SetSiblingIndex(index);
        ShowChatSelect chatSelect = chatObj.GetComponent<ShowChatSelect>();
        // The row gets RefreshContent as its click handler, so selecting a row goes through this
        // window.
        chatSelect.init(chat, RefreshContent);
        chatList.Add(chat.id, chatSelect);
        return chatSelect;
    }


    private void onSelectChat()
    {
        close_callback = null;
        if (callback != null)
        {
            callback(selectedChat.chat, contentList);
        }
        onClose();
    }


    public void RefreshContent(ShowChatSelect chat)
    {
        // Unity's overloaded equality makes a destroyed window compare equal to null, so a click
        // that arrives after the window is gone does nothing.
        if (this == null)
            return;
        if (chat==null)
            return;
        if (selectedChat != null)
        {
            // The previous row goes back to half-transparent white, and the new one is tinted blue
            // at 0.8 alpha.
            selectedChat.backImage.color = new Color(1f, 1f, 1f, 0.5f);
        }
        selectedChat = chat;
        selectedChat.backImage.color = new Color(0.6f, 0.6f, 1f, 0.8f);
        btnSelectChat.interactable = true;

        contentList.Clear();
        // The dictionary and the row objects are both cleared, so only the newly selected chat's
        // content shows. The onUpdate branch below runs only if the same task id comes up twice in
        // one pass.
        BaseUtils.RemoveAllChildren(ContentList.transform);
        foreach (var task in selectedChat.chat.Tasks)
        {
            if (task.Value.type == AllTypes.TASK_CONTENT)
            {
                if (contentList.ContainsKey(task.Value.id))
                {
                    contentList[task.Value.id].onUpdate();
                }
                else
                {
                    addNewContent(task.Value);
                }
            }
        }
    }


    private void addNewContent(ChatTask task)
    {
        ShowContentChat item = AssetManager.getPrefab("Objects/ContentChatSelect", ContentList.transform).GetComponent<ShowContentChat>();
        item.init(task);
        // Dictionary.Add throws on a repeated id; RefreshContent checks ContainsKey before calling
        // this.
        contentList.Add(task.id, item);

    }


    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }
}
