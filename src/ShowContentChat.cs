/*
 * Card for one task in a chat's content library. init drops deleted tasks, reads the viewer's chat
 * status to decide whether editing is shown, wires the open and upload buttons and, when group
 * lists are given, moves the card under the group matching the task's category. Both editing and
 * opening first fetch the current task from the server and merge the reply into Main.User before
 * acting. onUpdate shows the task's name and description and tints its image by status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Logic;

public class ShowContentChat : MonoBehaviour
{
    public ChatTask task;
    public ChatTaskRes taskres;
    public Toggle btnSelect=null;

    public Button btnSett;
    public Button btnLoadFile;
    public Button btnUploadFile;
    public ImageStreaming TaskImage;
    public Text ContentName;
    public Text ContentDesc;
    /// <summary>
    /// Kept from the first init that supplied it, so a re-init with no list, as after editing,
    /// reuses the same groups.
    /// </summary>
    List<ShowContentGroup> groupList;
    int userStatus=AllTypes.CHATUSER_UNKNOWN;

    public void init(ChatTask _task,List<ShowContentGroup> _groupList=null)
    {
        task = _task;
        // A deleted task gets no card: the object is destroyed and nothing else is wired.
        if (task.status==AllTypes.STATUS_DEL)
        {
            Destroy(gameObject);            
            return;
        }
        if(_groupList!=null)
            groupList=_groupList;
        // The viewer's role in this task's chat; only admins get the settings button.
        userStatus = task.chatData.userStatus(Main.User.id);
        TaskImage.setUrl=task.getImgUrl(task.img);
        //settings
        if (userStatus == AllTypes.CHATUSER_ADMIN && task != null)
        {
            btnSett?.onClick.RemoveAllListeners();
                btnSett?.onClick.AddListener(onSettClick);
            btnSett?.gameObject.SetActive(true);
        }
        else
        {
            btnSett?.gameObject.SetActive(false);
            if (_task.status==AllTypes.STATUS_DEL)
            {
                this.gameObject.SetActive(false);
                return;
            }
        }
        //load
        btnLoadFile?.onClick.RemoveAllListeners();
        // Open and upload share one handler; the flag is passed to LoadFromServerFile as its save
        // argument.
        btnLoadFile?.onClick.AddListener(()=>{onLoadClick(false);});
        btnLoadFile?.gameObject.SetActive(true);
        //save
        btnUploadFile?.onClick.RemoveAllListeners();
        btnUploadFile?.onClick.AddListener(()=>{onLoadClick(true);});
        btnUploadFile?.gameObject.SetActive(true);
        //group
        if(groupList!=null && groupList.Count>0)
        {
            // Category is mapped to a dropdown index for the discipline category list. An index
            // past the end falls into the last group; for example index 7 with 5 groups uses group
            // 4.
            int groupIndex=AllTypes.getDropdownNum(AllTypes.CATEGORY_DISC,task.category);
            if(groupIndex>=groupList.Count)
                groupIndex=groupList.Count-1;
            groupList[groupIndex].gameObject.SetActive(true);
            // Reparents the card into that group's content container and makes sure the group is
            // visible.
            gameObject.transform.parent=groupList[groupIndex].content.transform;
        }
        onUpdate();
    }
    
    public bool isSelected()
    {
        return (btnSelect!=null && btnSelect.isOn);
    }
    
    public void onSettClick()
    {
        // The server reply refreshes user data before the editor opens; library chats use the book
        // editor window. Closing the editor re-runs init with the same task, so the card redraws
        // and may move group.
        Queries.getTask(task,(data)=>{
                Main.User.update(data,false);
                string wname="WindowEditContent";
                if(task.chatData.isLibraryChat())
                    wname="WindowEditBookContent";
                WindowEditContent.show(task.chatData,task, ()=>{
                    init(task);
                },false,wname);
        },(mess)=>{
            
        });
    }

    public void onLoadClick(bool save)
    {
        Queries.getTask(task,(data)=>{
            Main.User.update(data,false);
            if(task.TaskRes!=null && task.TaskRes.Count>0)
            {                
                // Only the last entry enumerated from TaskRes is kept and loaded.
                foreach(KeyValuePair<int,ChatTaskRes> tr in task.TaskRes)
                {
                    taskres=tr.Value;
                }
                if (taskres != null)
                {
                    task.LoadFromServerFile(taskres,false,save);
                }
            }
            else if(task.link!=null)
            {
                Application.OpenURL(task.link);
            }
        },(mess)=>{
            
        });
    }

    public void onUpdate()
    {
        if (ContentName!=null)
        {
            ContentName.text = task.name;
        }
        if (ContentDesc!=null)
        {
            ContentDesc.text = task.desc;
        }
        if (task!=null)
        {
        // White for on, gray for off, red for deleted; any other status keeps the current color.
        if (task.status==AllTypes.STATUS_ON)
            TaskImage.Image.color=Color.white;
        if (task.status==AllTypes.STATUS_OFF)
            TaskImage.Image.color=Color.gray;
        if (task.status==AllTypes.STATUS_DEL)
            TaskImage.Image.color=Color.red;
        }
    }
}
