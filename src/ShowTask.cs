/*
 * Renders one chat task card and drives its actions by task category. init stores the task, binds
 * the edit, click and upload buttons, and hides the QR image, the complete mark and the input
 * before calling onUpdate. onUpdate rebuilds the view from the current user's result and the
 * result returned for id -1, and rebinds the buttons for that category. Callbacks from QR scans,
 * answers and enter submissions update the user data and call onUpdate again, so the card redraws
 * after each submission. checkNewMess ends every refresh and uses the admin flag that onUpdate
 * computes.
 */
using SimpleJSON;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowTask :  MonoBehaviour
{
    /// <summary>
    /// Set by init; every handler and onUpdate read it.
    /// </summary>
    protected ChatTask task;
    public Image backImage;
    public Button btnClickTask;
    public Button btnEditTask;
    public Button btnViewTaskUsers;
    public Button btnUploadFile;
    public Button btnQrCheck;
    public Button btnLink;
    public GameObject imgQR;
    public GameObject imgComplete;
    
    public ImageStreaming TaskImage;
    public TMP_Text TaskName;
    public TMP_Text TaskDesc;
    public TMP_Text TaskStatus;
    public GameObject    cntInfo;
    public TMP_Text      CntText;
    public TMP_Text      TaskCnt;
    public GameObject    ballInfo;
    public TMP_Text      ballText;
    public TMP_Text      TaskBall;
    public GameObject    commentInfo;
    public TMP_Text      TaskComment;

    public TMP_InputField inpText;
    public Button         sendText;
    public GameObject     newMess;

    /// <summary>
    /// Set to the current user's result at the start of each onUpdate; null selects the
    /// not-yet-submitted branches.
    /// </summary>
    private ChatTaskRes myChatTaskRes;
    /// <summary>
    /// Computed in onUpdate from the chat's userStatus(-1); checkNewMess reads it, so onUpdate must
    /// run first.
    /// </summary>
    private bool isAdminChat = false;
    public void init(ChatTask _task)
    {
        task = _task;
        if (TaskImage != null)
        {
            TaskImage.setUrl = task.getImgUrl(task.img);
        }
        if (btnEditTask != null)
        {
            btnEditTask.onClick.RemoveAllListeners();
            btnEditTask.onClick.AddListener(onEditTask);
        }
        // The null-conditional calls let a prefab leave these buttons out, and Remove-then-Add
        // keeps a repeated init from stacking listeners.
        btnClickTask?.onClick.RemoveAllListeners();
        btnClickTask?.onClick.AddListener(onClick);
        btnUploadFile?.onClick.RemoveAllListeners();
        btnUploadFile?.onClick.AddListener(onUploadClick);

        // These start hidden; onUpdate turns on only the ones that the task's category and result
        // state call for.
        if (imgQR != null) imgQR.SetActive(false);
        if (imgComplete != null) imgComplete.SetActive(false);
        if(inpText != null)
            inpText.gameObject.SetActive(false);

        onUpdate();
    }

    public void onClick()
    {
        // A test task opens the quiz result window once it is complete and the quiz itself
        // otherwise. A QR task does nothing on click because scanning goes through btnQrCheck, and
        // other categories fall through with no action.
        if (task.category == AllTypes.TASK_TESTS)
        {
            if (task.isComplete())
            {
                WindowVictorinaResult.show(task.victId(), task, null);
            }
            else
            {
                WindowVictorina.show(task, null);
            }
            return;
        }
        if (task.category == AllTypes.TASK_RES_QR)
        {
            return;
        }
    }
    
    public void onEditTask()
    {
        // EditTask gets this card and onUpdate, so the card can redraw after the edit.
        task.EditTask(this, onUpdate);
    }

    public void onUploadClick()
    {
        // The chosen file value is saved under the "task" type, with onUpdate passed as the
        // callback.
        ChatTask.selectFile((string val) =>
        {
            task.SaveToServerFile(val, "task", "", 0, onUpdate);
        });
    }

    public void onUpdate()
    {
        // myChatTaskRes is the user's own result. allTaskRes, looked up with id -1, decides
        // whether QR and enter actions are offered at all.
        myChatTaskRes = task.getTaskRes(Main.User.id);
        ChatTaskRes allTaskRes = task.getTaskRes(-1);
        if (TaskName != null)
            TaskName.text = task.name;
        if (TaskDesc != null)
            TaskDesc.text = task.desc;
        if (TaskStatus != null)
            TaskStatus.text = AllTypes.getStatusText(task.status);
        
        if(task!=null)
        {
            if (TaskImage != null)
            {
                // Status tints the image white for on, gray for off and red for deleted; any other
                // status keeps the previous color.
                if (task.status == AllTypes.STATUS_ON) 
                    TaskImage.Image.color = Color.white;
                if (task.status == AllTypes.STATUS_OFF) 
                    TaskImage.Image.color = Color.gray;
                if (task.status == AllTypes.STATUS_DEL) 
                    TaskImage.Image.color = Color.red;
            }
            
            // Admin rights come from the chat's userStatus(-1) and decide the counter, the edit
            // button, the users button and the new-message marker.
            isAdminChat = task.chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN;

            cntInfo.SetActive(isAdminChat);
            if (btnEditTask != null) btnEditTask.gameObject.SetActive(isAdminChat);
            // The grade block is only for file tasks seen by non-admins, and the QR button shows
            // only for QR tasks.
            if (ballInfo != null) ballInfo.SetActive(task.category == AllTypes.TASK_RES_FILE && !isAdminChat);
            if (btnQrCheck != null) btnQrCheck?.gameObject.SetActive(task.category == AllTypes.TASK_RES_QR);
            if (btnLink != null)
            {
                // An empty link hides the button. Otherwise a media link opens in the media viewer
                // and anything else goes to the system URL handler.
                if (BaseUtils.isStringEmpty(task.link)) btnLink.gameObject.SetActive(false);
                else
                {
                    btnLink.onClick.RemoveAllListeners();
                    btnLink.onClick.AddListener(delegate
                    {
                        if (WindowViewMedia.isMedia(task.link))
                        {
                            WindowViewMedia.show(task.link, null, "WindowViewMedia");
                        }
                        else
                            Application.OpenURL(task.link);
                    });
                }
            }

            // Admins see the count of all results for the task, under a label chosen by category;
            // other categories keep the previous label.
            if (isAdminChat)
            {
                if (task.category == AllTypes.TASK_RES_FILE)
                    CntText.text = Translate.getText("Сдано работ");
                else if(task.category == AllTypes.TASK_RES_QR)
                    CntText.text = Translate.getText("Колич.");
                TaskCnt.text = task.TaskRes.Count.ToString();
            }
            if (btnViewTaskUsers != null)
            {
                // Non-admins see this button disabled rather than hidden, and it gets no new
                // listener.
                btnViewTaskUsers.interactable = isAdminChat;
                if (isAdminChat)
                {
                    btnViewTaskUsers.onClick.RemoveAllListeners();
                    btnViewTaskUsers.onClick.AddListener(delegate
                    {
                        WindowEditTask.show(task.chatData, task, null, "WindowEditTaskUsers");
                    });
                }
            }

            if (task.category == AllTypes.TASK_RES_FILE)
            {
                // For a file task with a result, the grade and any comment are shown. Without a
                // result, a not-submitted label replaces the grade and the comment block is
                // hidden.
                if (myChatTaskRes != null)
                {
                    if (ballText != null) ballText.text = Translate.getText("Оценка");
                    if (TaskBall != null)
                        TaskBall.text = myChatTaskRes.ball;
                    // An empty comment hides the block, so no stale comment text is shown.
                    if (myChatTaskRes.comment != "")
                    {
                        TaskComment.text = myChatTaskRes.comment;
                        if (commentInfo != null) commentInfo.SetActive(true);
                    }
                    else
                    {
                        if (commentInfo != null) commentInfo.SetActive(false);
                    }
                }
                else
                {
                    if(ballText!=null) ballText.text = Translate.getText("Сдано");
                    if(TaskBall!=null) TaskBall.text = Translate.getText("нет");
                    if(commentInfo!=null) commentInfo.SetActive(false);
                }
            }
            else if (task.category == AllTypes.TASK_RES_QR)
            {
                // Сдача QR-кода
                if (myChatTaskRes == null)
                {
                    // A scan is offered only when the user has no result yet and an entry exists
                    // under id -1. The scanner is given a media URL built from that entry's val,
                    // its id and its code joined with ':'.
                    if (allTaskRes != null)
                    {
                        btnQrCheck?.onClick.RemoveAllListeners();
                        btnQrCheck?.onClick.AddListener(delegate
                        {
                            SimpleBarcodeScanner.readBarCode(Queries.getMediaUrl(task.getTaskRes(-1).val, "content", "task", task.getTaskRes(-1).id.ToString()+":"+task.getTaskRes(-1).code), delegate
                            {
                                // After a successful scan the value "1" is posted. The response
                                // updates the user data and redraws the card, and the failure
                                // callback does nothing.
                                Queries.addTaskRes(task.id.ToString(), AllTypes.TASK_RES_QR, "1", (data) =>
                                    {
                                        Main.User.update(data, false);
                                        onUpdate();
                                    }, (data) => {});

                            });
                        });
                        imgQR.SetActive(true);
                        imgComplete.SetActive(false);
                    }
                    else
                    {
                        imgQR.SetActive(false);
                        imgComplete.SetActive(false);
                    }
                }
                else
                {
                    // A stored result means the QR task is done, so the complete mark replaces the
                    // QR image.
                    imgQR.SetActive(false);
                    imgComplete.SetActive(true);
                }
            }
            else if (task.category == AllTypes.TASK_RES_QUESTION)
            {
                // A question task posts the input text as its answer. Rebinding on each refresh
                // keeps a single listener on the send button.
                sendText.onClick.RemoveAllListeners();
                sendText.onClick.AddListener(delegate
                {
                    Queries.addTaskRes(task.id.ToString(), AllTypes.TASK_RES_QUESTION, inpText.text, (data) =>
                    {
                        Main.User.update(data, false);
                        onUpdate();
                    }, (data) => {});
                });
                if (myChatTaskRes != null)
                {
                    inpText.text = myChatTaskRes.val;
                    // An answer without a grade stays editable. Once it is graded, the input and
                    // grade label are hidden and a completed label is shown in the grade block.
                    if (BaseUtils.isStringEmpty(myChatTaskRes.ball))
                    {
                        inpText.gameObject.SetActive(true);
                    }
                    else
                    {
                        if(inpText!=null) inpText.gameObject.SetActive(false);
                        if(ballText!=null) ballText.gameObject.SetActive(false);
                        if (TaskBall != null) TaskBall.text = Translate.getText("ВЫПОЛНЕНО");
                        if(ballInfo!=null) ballInfo.SetActive(true);
                    }
                }
                else
                {
                    inpText.gameObject.SetActive(true);
                }
            }
            else if (task.category == AllTypes.TASK_RES_ENTER)
            {
                if (myChatTaskRes == null)
                {
                    // An enter task shows the send button only when the user has no result and an
                    // entry under id -1 exists. Sending posts "1" and redraws the card, and a
                    // stored result shows the complete mark instead.
                    if (allTaskRes != null)
                    {
                        sendText.onClick.RemoveAllListeners();
                        sendText.onClick.AddListener(delegate
                        {
                            Queries.addTaskRes(task.id.ToString(), AllTypes.TASK_RES_ENTER, "1", (data) =>
                            {
                                Main.User.update(data, false);
                                onUpdate();
                            }, (data) => {});
                        });
                        imgComplete.SetActive(false);
                        sendText.gameObject.SetActive(true);
                    }
                    else
                    {
                        sendText.gameObject.SetActive(false);
                        imgComplete.SetActive(false);
                    }
                }
                else
                {
                    sendText.gameObject.SetActive(false);
                    imgComplete.SetActive(true);
                   
                }
            }
        }
        
        checkNewMess();
    }

    public void changeChatSize()
    {
        // Hides the task name while the HUD has its chats minimized and shows it otherwise.
        if (Main.Hud.minimizeChats)
        {
            TaskName.gameObject.SetActive(false);
        }else
            TaskName.gameObject.SetActive(true);
        
    }

    public void checkNewMess()
    {
        // The marker shows for admins whose stored tmtask in this chat's Users is older than the
        // task's updtime. Because of the &&, the Users lookup runs only for admins.
        if (isAdminChat && task.chatData.Users[Main.User.id].tmtask < task.updtime)
        {
            newMess.SetActive(true);
            return;
        }
        newMess.SetActive(false);
    }
}
