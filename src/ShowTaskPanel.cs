/*
 * Lists one chat's tasks as ShowTask items and lets permitted users add tasks. show sets the chat,
 * sets up chatMenu, applies a stored height and fetches the chat text before calling Refresh.
 * Refresh updates existing items by task id and adds new ones, showing chain tasks to non-admins
 * one at a time as earlier ones are completed.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic;
using SimpleJSON;
using UnityEngine.UI;
using AssetManager = Base.AssetManager;

public class ShowTaskPanel : MonoBehaviour
{
    //data
    [SerializeField]
    public string        taskPrefab;
    public Button        btnAddTask;
    public Text          textAddTask;
    public ShowChatMenu  chatMenu;
    public GameObject    TasksList;

    public ChatData chat;
    public LayoutElement layout;
    /// <summary>
    /// ShowTask items already made, keyed by task id, so that Refresh updates them instead of
    /// adding duplicates.
    /// </summary>
    protected Dictionary<int, ShowTask> taskList = new Dictionary<int, ShowTask>();

    void Start()
    {
        init();
    }

    public virtual void init()
    {
        if (btnAddTask != null)
        {
            btnAddTask.onClick.RemoveAllListeners();
            btnAddTask.onClick.AddListener(onAddTask);
            // Stays hidden until Refresh decides who may add tasks.
            btnAddTask.gameObject.SetActive(false);
        }
    }

    public virtual void onAddTask()
    {
        if (Main.User.isLogined)
        {
            // Refresh redraws the list once the task has been added.
            ChatTask.AddTask(chat, delegate ()
            {
                Refresh();
            });
        } 
    }

    public void show(ChatData _chat = null)
    {
        if (_chat != null)
        {
            chat = _chat;
        }

        chatMenu.init(chat, "task");

        // When present, "tsz" holds this chat's preferred panel height.
        if(chat.getDataKey("tsz") != null && layout != null)
        {
            layout.preferredHeight = BaseUtils.toFloat(chat.getDataKey("tsz"));
        }

        Main.User.chats.getChatText(chat, delegate ()
        {
            Refresh(chat);
        });
    }
    
    int maxNum = 1;

    public virtual void Refresh(ChatData _chat = null)
    {
        // Unity treats a destroyed component as equal to null, so a callback that arrives after
        // the panel is gone returns here.
        if(this == null)
        {
            return;
        }
        if (_chat != null)
        {
            chat = _chat;
        }

        int status = chat.userStatus(Main.User.id);
                
        if(btnAddTask != null)
        {
            // The add button shows for the "task_add" role action or for chat admins.
            btnAddTask.gameObject.SetActive(Settings.roleAction("task_add") || status == AllTypes.CHATUSER_ADMIN);
        }

        // maxNum starts again from zero on each refresh; shown non-chain or completed tasks raise
        // it, as new ones do, so the next chain task is added once the one before is complete.
        maxNum = 0;

        foreach (var task in chat.Tasks)
        {
            // TASK_CONTENT tasks are never shown as items.
            if(task.Value.type != AllTypes.TASK_CONTENT)
            {
                bool complete = task.Value.isComplete();
                if (taskList.ContainsKey(task.Value.id))
                {
                    taskList[task.Value.id].onUpdate();
                    if ((complete || !task.Value.isChain()) && maxNum < task.Value.num)
                        maxNum = task.Value.num;
                } 
                else if(!task.Value.isChain() || status == AllTypes.CHATUSER_ADMIN)
                {
                    addNewTask(task.Value, true);
                }
                else if(complete || task.Value.num == maxNum + 1)
                {
                    // Example, in the order chat.Tasks yields them: a non-admin has chain tasks 1,
                    // 2 and 3, with only 1 complete. Task 1 is added and sets maxNum to 1, task 2
                    // is added because 2 = maxNum + 1 but leaves maxNum at 1, and task 3 stays
                    // hidden.
                    addNewTask(task.Value, complete);
                }
            }
            

        }
    }

    private void addNewTask(ChatTask task, bool setNum)
    {
        // Event chats use a prefab suffixed with the task's "view" key, such as "_2", or "_1" when
        // the key is missing.
        string prefab = taskPrefab;
        if (chat.isEvent())
        {
            if(task.getDataKey("view") != null)
            {
                prefab = taskPrefab + "_" + task.getDataKey("view");
            }
            else
            {
                prefab = taskPrefab + "_1";
            }
        }
        GameObject item = AssetManager.getPrefab(prefab, TasksList.transform);
        // Sibling order follows task.num.
        item.transform.SetSiblingIndex(task.num);
        ShowTask taskItem = item.GetComponent<ShowTask>();
        taskItem.init(task);
        taskList.Add(task.id, taskItem);
        if(setNum && maxNum < task.num)
        {
            maxNum = task.num;
        }
    }

    public void OnReturnClick()
    {
        Main.Hud.switchPanel(false);
    }

    /// <summary>
    /// Destroys the whole panel GameObject, not just this component.
    /// </summary>
    public void Destroy()
    {
        GameObject.Destroy(this.gameObject);
    }
}
