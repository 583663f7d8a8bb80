/*
 * Lists a chat's learning materials as cards and lets users add or copy them. show stores the
 * chat, calls the user's chat store with a callback that runs Refresh, and relabels and hides the
 * group headers. Refresh creates a card for each content-type task not yet in contentList and
 * updates the cards it already has. Adding goes through a library picker and an edit window, and
 * copying goes through a chat finder and a server query; both end by calling Refresh. contentList,
 * keyed by task id, is the shared state that stops Refresh from creating a second card for the
 * same task.
 */
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
/// <summary>
/// Панель учебного контента
/// </summary>
public class ShowContentBookPanel : MonoBehaviour
{
    /// <summary>
    /// Отображаемый учебный контент по id задачи
    /// </summary>
    private Dictionary<int, ShowContentChat> contentList = new Dictionary<int, ShowContentChat>();
    /// <summary>
    /// Кнопка добавления учебного контента
    /// </summary>
    public Button btnAddContent;
    /// <summary>
    /// Список учебного контента
    /// </summary>
    public GameObject ContentScrool;
    /// <summary>
    /// Список групп учебного контента
    /// </summary>
    public List<ShowContentGroup> groupList;
    /// <summary>
    /// Текущий чат
    /// </summary>
    public ChatData chat;
    #region Методы, переопределяемые в потомках
    void Start() {
        btnAddContent.onClick.RemoveAllListeners();
        btnAddContent.onClick.AddListener(onAddContent);
        // Only roles allowed the lib_add action see the add button, and onAddContent still returns
        // early for users who are not logged in.
        btnAddContent.gameObject.SetActive(Settings.roleAction("lib_add"));
    }
    #endregion
    #region Добавление учебного контента
    /// <summary>
    /// Добавление учебного контента
    /// </summary>
    public void onAddContent()
    {
        if (!Main.User.isLogined)
        {
            return;
        }
        // Picking a book opens the content editor for this chat with no existing item, initialised
        // from that book; its completion callback refreshes the list.
        WindowLibrary.show((book) => { WindowEditContent.show(chat, null, () => { Refresh(null); }, false, "WindowEditBookContent").initByBook(book); });
    }
    /// <summary>
    /// Копирование учебного контента
    /// </summary>
    public void onCopyContent()
    {
        if (!Main.User.isLogined)
        {
            return;
        }

        // The lambda's contentList parameter is the finder's cards, not this panel's field. Only
        // cards marked selected contribute task ids, and nothing is sent when the map is null or
        // no card is selected.
        WindowFindChat.show((fromchat, contentList) => {
            List<int> ids = new List<int>();
            if (contentList != null)
            {
                foreach (KeyValuePair<int, ShowContentChat> k in contentList)
                {
                    if (k.Value.isSelected())
                    {
                        ids.Add(k.Value.task.id);
                    }
                }
            }

            if (ids.Count > 0)
            {
                // On success the returned data updates the user model before Refresh, so the
                // copied tasks are already in chat.Tasks when the cards are built. Failures are
                // ignored.
                Queries.copyTaskContent(fromchat, chat, ids, (data) => { Main.User.update(data); Refresh(); }, (mess) => { });
            }
        }).header.text = "Скопировать материалы из другой дисциплины";
    }

    public void show(ChatData _chat = null)
    {
        // A null argument keeps the previously stored chat.
        if (_chat != null)
        {
            chat = _chat;
        }
        Main.User.chats.getChatText(chat, () => { Refresh(chat); });
        if (groupList != null)
        {
            // Titles are copied by position only while both lists have that index. For example, 4
            // categories and 3 groups label groups 0 to 2; every group is then hidden by the next
            // loop.
            for (int i = 0; i < AllTypes.CATEGORY_DISC.Count; i++)
            {
                if (i < groupList.Count)
                {
                    groupList[i].title.text = AllTypes.CATEGORY_DISC[i].text;
                }
            }
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// преобразовывает и обновляет список выбранного учебного контента
    /// </summary>
    /// <param name="_chat">Чат и его материалы</param>
    public void Refresh(ChatData _chat = null)
    {
        // Unity's overloaded == is true for a destroyed component, so a late callback that arrives
        // after the panel was destroyed returns here.
        if (this == null)
        {
            return;
        }

        if (_chat != null)
        {
            chat = _chat;
        }
        // Only TASK_CONTENT tasks get cards. Keys are never removed from contentList, so a
        // destroyed card keeps its key and is skipped rather than recreated.
        foreach (KeyValuePair<int, ChatTask> k in chat.Tasks)
            {
            if (k.Value.type == AllTypes.TASK_CONTENT)
            {
                if (contentList.ContainsKey(k.Value.id))
                {
                    // A deleted material's card has destroyed itself.
                    if (contentList[k.Value.id] != null)
                        contentList[k.Value.id].onUpdate();
                }
                else
                {
                    addNewContent(k.Value);
                }
            }
        }
    }
    /// <summary>
    /// Добавление учебного контента
    /// </summary>
    /// <param name="task">Задача</param>
    private void addNewContent(ChatTask task)
    {
        ShowContentChat contentChat = AssetManager.getPrefab("Objects/ContentBookChat", ContentScrool.transform).GetComponent<ShowContentChat>();
        // The card receives groupList, the same list that show relabels and hides.
        contentChat.init(task, groupList);
        // Dictionary.Add throws on a repeated id, which Refresh avoids by checking the key first.
        contentList.Add(task.id, contentChat);
    }
    #endregion
}
