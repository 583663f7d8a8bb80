/*
 * Shows a chat's content tasks as cards inside a scroll container, one card per task id, and lets
 * permitted users add content or copy chosen content from another chat. show sets the chat, sets
 * up the menu and the stored height, asks for the chat text and rebuilds the cards in its callback
 * through Refresh; it also titles the group sections and hides them. Refresh updates cards it
 * already has and creates missing ones through addNewContent, keeping them in contentList by task
 * id. Adding and copying both end with Refresh, so new tasks show up.
 */
using Base;
using Logic;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowContentChatPanel : MonoBehaviour
{
    public Button btnAddContent;
    public Button btnCopyContent;
    public ShowChatMenu chatMenu;
    public GameObject ContentScrool;
    public List<ShowContentGroup> groupList;
    public LayoutElement layout;
    public ChatData chat;
    /// <summary>
    /// Cards created so far, keyed by task id; Refresh looks here to update instead of duplicating.
    /// Entries are never removed in this class, even after a card destroys itself.
    /// </summary>
    Dictionary<int, ShowContentChat> contentList = new Dictionary<int, ShowContentChat>();
    // Use this for initialization
    void Start()
    {
        // Clearing listeners first leaves onAddContent as the only handler, whatever the prefab
        // had wired.
        btnAddContent.onClick.RemoveAllListeners();
        btnAddContent.onClick.AddListener(onAddContent);
        // Both buttons are shown only when the role allows the "cont_add" action.
        btnAddContent.gameObject.SetActive(Settings.roleAction("cont_add"));
        // The copy button is optional in the prefab, so it is wired only when assigned.
        if (btnCopyContent != null)
        {
            btnCopyContent.onClick.RemoveAllListeners();
            btnCopyContent.onClick.AddListener(onCopyContent);
            btnCopyContent.gameObject.SetActive(Settings.roleAction("cont_add"));
        }
    }

    public void onAddContent()
    {
        if (!Logic.Main.User.isLogined)
        {
            return;
        }

        // Once the task is created, Refresh finds it in chat.Tasks and adds its card.
        ChatTask.AddContent(chat, delegate ()
        {
            Refresh();
        });
    }

    public void onCopyContent()
    {
        if (!Logic.Main.User.isLogined)
        {
            return;
        }
        // The callback gets the source chat and that window's own card map, whose parameter hides
        // the field here; only cards reporting isSelected contribute their task ids.
        WindowFindChat win = WindowFindChat.show(delegate (ChatData fromchat, Dictionary<int, ShowContentChat> contentList)
        {
            List<int> idList = new List<int>();
            if (contentList != null)
            {
                foreach (var content in contentList)
                {
                    if (content.Value.isSelected())
                    {
                        idList.Add(content.Value.task.id);
                    }
                }
            }
            // With nothing selected, no copy request is sent.
            if (idList.Count > 0)
            {
                Queries.copyTaskContent(fromchat, chat, idList, delegate (SimpleJSON.JSONNode data)
                {
                    // The reply is merged into user data before Refresh, so the copied tasks are
                    // in chat.Tasks when cards are built; failure is ignored.
                    Main.User.update(data, false);
                    Refresh();
                }, delegate (string mess)
                {
                });
            }
        });

        win.header.text = "Скопировать материалы из другой дисциплины";
    }

    /// <summary>
    /// A null argument keeps the current chat, so chat must already be set in that case.
    /// </summary>
    public void show(ChatData _chat = null)
    {
        if (_chat != null)
        {
            chat = _chat;
        }

        chatMenu.init(chat, "content");

        // A stored "csz" value becomes the preferred height; this is skipped if the key is absent
        // or no layout is assigned.
        if (chat.getDataKey("csz") != null && layout != null)
        {
            layout.preferredHeight = BaseUtils.toFloat(chat.getDataKey("csz"));
        }
        // Cards are built only after the chat text has loaded.
        Main.User.chats.getChatText(chat, delegate
        {
            Refresh(chat);
        });

        if (groupList != null)
        {
            // Titles go by position: categories past the group count are skipped, and groups past
            // the category count keep their old titles.
            for (int pos = 0; pos < AllTypes.CATEGORY_DISC.Count; pos++)
            {
                if (pos < this.groupList.Count)
                {
                    groupList[pos].title.text = AllTypes.CATEGORY_DISC[pos].text;
                }
            }
            for (int pos = 0; pos < groupList.Count; pos++)
            {
                groupList[pos].gameObject.SetActive(false);
            }
        }
    }

    public void Refresh(ChatData _chat = null)
    {
        // Unity's equality check is true for a destroyed component, so a late callback returns
        // here instead of touching destroyed objects.
        if (this == null)
            return;
        if (_chat != null)
        {
            chat = _chat;
        }
        foreach (var task in chat.Tasks)
        {
            if (task.Value.type == AllTypes.TASK_CONTENT)
            {
                if (contentList.ContainsKey(task.Value.id))
                {
                    // A deleted material's card has destroyed itself.
                    if (contentList[task.Value.id] != null)
                        contentList[task.Value.id].onUpdate();
                }
                else
                {
                    addNewContent(task.Value);
                }
            }

        }
    }

    /// <summary>
    /// Instantiates the card prefab under ContentScrool, passes it the groups and registers it by
    /// id; Add throws on a repeated id, so callers check ContainsKey first.
    /// </summary>
    void addNewContent(ChatTask task)
    {
        ShowContentChat contentChat = AssetManager
                .getPrefab("Objects/ContentChat", ContentScrool.transform)
                .GetComponent<ShowContentChat>();
        contentChat.init(task, groupList);
        contentList.Add(task.id, contentChat);
    }

    public void OnReturnClick()
    {
        Main.Hud.switchPanel(false);
    }

    public void Destroy()
    {
        // Destroys the whole game object, not only this component.
        Destroy(gameObject);
    }
}
