/*
 * Shows, for one content, the task results linked to it. show stores the content before onShow.
 * init calls onUpdateData, which asks the server for the content's task records. Each record is
 * paired with the chat task found in Main.User.chats.allTasks and stored in listContent, and
 * showContent then builds one ContentTask item per pair.
 */
using System.Collections.Generic;
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleJSON;


public class WindowFindTaskContent : CommonWindow
{
    [SerializeField] public GameObject contScroll;
    public ScrollRect searchContainer;

    private Content contenttask;
    private Dictionary<int, ContentTask> listContent;

    /// <summary>
    /// Pairs each task result with the content it belongs to, since ShowContentTask.init needs
    /// both.
    /// </summary>
    public class ContentTask
    {
        public Content content;
        public ChatTaskRes taskres;
    }

    public static WindowFindTaskContent show(Content _cont)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowFindTaskContent", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowFindTaskContent win = go.GetComponent<WindowFindTaskContent>();
        win.addBack(go);
        win.name = "WindowFindTaskContent";
        // Stored before onShow, because onUpdateData reads contenttask.id.
        win.contenttask = _cont;
        CommonWindow.WindowsArray.Add(win);
        win.onShow();
        return win;
    }


    public override void init()
    {
        base.init();
        onUpdateData();
    }


    public void onUpdateData()
    {
        Queries.getContentTasks(contenttask.id, (data) =>
        {
            // listContent exists only once a reply arrives. showContent is called only from this
            // reply handler, after the dictionary is built.
            listContent = new Dictionary<int, ContentTask>();
            if (data != null && data["m_conttasks"] != null)
            {
                foreach (var row in data["m_conttasks"])
                {
                    if (row.Key != "")
                    {
                        // The row's "task" field, as an int, selects the chat task that
                        // ChatTaskRes is built from.
                        var tsk_id = (int)row.Value["task"];

                        ChatTaskRes taskRes = new ChatTaskRes(Main.User.chats.allTasks[tsk_id], row.Value);
                        // Keyed by the result's id; Dictionary.Add throws if two rows yield the
                        // same id.
                        listContent.Add(taskRes.id, new ContentTask() { content= contenttask, taskres=taskRes});
                    }
                }
            }
            showContent();
        },
        (data) =>
        {

        });
    }


    private void showContent()
    {
        // Old item objects are removed first, so each reply fully replaces what is shown.
        BaseUtils.RemoveAllChildren(contScroll.transform);

        foreach (var task in listContent.Values)
        {
            ShowContentTask itm = AssetManager.getPrefab("Objects/ContentTask", contScroll.transform).GetComponent<ShowContentTask>();
            itm.init(task.taskres, task.content);
        }
    }

}
