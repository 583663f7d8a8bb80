/*
 * Row that links a content item to the task result using it, showing the content name and status
 * next to the chat and task names reached through the result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Logic;

public class ShowContentTask : MonoBehaviour
{
    Content content;
    ChatTaskRes taskres;

    public TMP_Text chat_name;
    public TMP_Text task_name;
    public TMP_Text cont_name;
    public TMP_Text status;

    public void init(ChatTaskRes _taskres, Content _content)
    {
        content = _content;
        taskres=_taskres;
        onUpdate();
    }

    /// <summary>
    /// The chat name is read through the result's task and that task's chat data, so both must be
    /// set when a chat_name label is present.
    /// </summary>
    public void onUpdate()
    {
        if (cont_name!=null)
        {
            cont_name.text = content.name;
        }
        if(chat_name!=null)
        {
            chat_name.text = taskres.chatTask.chatData.name;
        }
        if(task_name!=null)
        {
            task_name.text = taskres.chatTask.name;
        }
        if (status != null)
        {
            status.text = content.status;
        }
    }
}
