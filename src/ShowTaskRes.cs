/*
 * Shows one submitted task result: its author, group, status with time, grade, comment and parsed
 * result fields. It also binds buttons to save a file, download the result's file or edit the
 * result. init stores the result and task, rebinds the buttons and calls onUpdate. onUpdate is
 * also handed to the edit window, so the row redraws after an edit.
 */
using System.Collections.Generic;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowTaskRes : MonoBehaviour
{
    protected ChatTaskRes taskRes;
    protected ChatTask task;
    public string editWindow = "WindowEditTaskRes";    // Окно редактирования, изменить, если оно перекрывается
    public Button btnUploadFile;
    public Button btnLoadFile;
    public Button btnSavedFile;
    public Button btnEdit;
    public TMP_Text UserName;
    public TMP_Text taskName;
    public TMP_Text group;
    public TMP_Text statusTaskRes;
    public TMP_Text ballTaskRes;
    public TMP_Text comment;
    public TMP_Text resultText;

    public GameObject newMess;

    public void init(ChatTaskRes _taskRes, ChatTask _task)
    {
        taskRes = _taskRes;
        task = _task;
        btnSavedFile?.onClick.RemoveAllListeners();
        btnSavedFile?.onClick.AddListener(onSaveClick);
        btnLoadFile?.onClick.RemoveAllListeners();
        btnLoadFile?.onClick.AddListener(onLoadClick);
        btnUploadFile?.onClick.RemoveAllListeners();
        btnUploadFile?.onClick.AddListener(onUpLoadClick);
        btnEdit?.onClick.RemoveAllListeners();
        btnEdit?.onClick.AddListener(delegate
        {
            WindowEditTaskRes.show(taskRes, onUpdate, editWindow);
        });
            
        
        onUpdate();
    }

    public void onSaveClick()
    {
        ChatTask.selectFile((string val) =>
        {
            taskRes.chatTask.SaveToServerFile(val, "task", "", 0, null);
        }); 
    }
    

    /// <summary>
    /// Differs from onLoadClick only in the second argument, which is true here and false there.
    /// </summary>
    public void onUpLoadClick()
    {
        // ЗАКАЧКА файла с сервера для оценки
        taskRes.chatTask.LoadFromServerFile(taskRes, true, true);
    }
    
    public void onLoadClick()
    {
        // ЗАКАЧКА файла с сервера для просмотра
        taskRes.chatTask.LoadFromServerFile(taskRes, false, true);
    }

    public void onUpdate()
    {
        if (UserName != null)
            UserName.text = Main.User.getGlobalUserName(taskRes.uid);

        if (group != null)
        {
            // When the user is not found in the global list, the group text is left unchanged.
            GlobalUser gUser = Main.User.getGlobalUser(taskRes.uid);
            if (gUser != null)
            {
                if(group!=null)
                    group.text = AllTypes.getGroupText(gUser.group, gUser.subgroup);
            }
        }
        
        if(statusTaskRes!=null) 
            statusTaskRes.text = taskRes.getStatusText() + " [" + BaseUtils.TimestampToDate(taskRes.time).ToString() + "]";
        if (ballTaskRes != null)
        {
            // An empty ball string shows a translated no-grade label instead of a blank.
            if (taskRes.ball == "")
                ballTaskRes.text = Translate.getText("нет оценки");
            else
                ballTaskRes.text = taskRes.ball;
        }

        if (taskName != null && task != null)
            taskName.text = task.name;
        if (comment != null)
            comment.text = taskRes.comment;
        // The new-message marker shows while the result's time is later than its comment_time.
        newMess.SetActive(taskRes.time > taskRes.comment_time);
        
        // result holds a JSON object, and each pair becomes one "key-value" line; for example,
        // {"a":"5"} gives "a-5".
        if (resultText != null && taskRes.result != null)
        {
            resultText.text = "";
            foreach (KeyValuePair<string, JSONNode> val in JSONNode.Parse(taskRes.result))
            {
                resultText.text += val.Key + "-" + (string)val.Value + "\n";
            }
        }
    }
}
