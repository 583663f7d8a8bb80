/*
 * Shows one task result in a popup and lets a chat admin grade it. show builds the window from a
 * prefab, registers it, and stores the result and callback. init reads taskRes throughout, so it
 * must run only after show has assigned it. It wires the buttons and shows or hides the file, test
 * and control sections by the result's status and the viewer's role. It then sizes the window and
 * fills the texts through onUpdate. For quiz results it parses the stored JSON and either prints a
 * correct-answer count or draws a radar chart.
 */
using Base;
using Logic;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowEditTaskRes : CommonWindow
{
    /// <summary>
    /// Viewer's role in the task's chat, set in init and cached for the button checks and for onOk.
    /// While it holds the default unknown value, onOk sends nothing.
    /// </summary>
    private int userStatus = AllTypes.CHATUSER_UNKNOWN;

    [SerializeField]
    public ChatTaskRes taskRes;

    public Button btnOpenFile;
    public Button btnLoadFile;
    public Button btnSavedFile;
    public Button btnPrizeUser;
    public Button btnUpdateTest;
    public Button btnDelTest;
    public GameObject fileContent;
    public ShowVictorinaChart victorinaChart; 
    public GameObject testContent;
    public GameObject commentContent;
    public TMP_Text UserName;
    public TMP_Text dateTaskRes;
    public TMP_Text statusTaskRes;
    public TMP_InputField ballTaskRes;
    public TMP_InputField txtComment;
    /// <summary>
    /// Invoked after a successful server call (quiz delete, quiz refresh or saving the grade) so
    /// the caller can refresh its own view; it may be null.
    /// </summary>
    private System.Action callback;

    /// <summary>
    /// Places the window at y 1000 with unit scale, adds a back handler and registers it in
    /// CommonWindow.WindowsArray. Callback and taskRes are assigned before onShow(false). pref lets
    /// another prefab carrying this component be used.
    /// </summary>
    public static void show(ChatTaskRes _taskRes, System.Action callback = null, string pref = "WindowEditTaskRes")
    {
        GameObject contentObj = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rect = contentObj.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000f, 0);
        rect.localScale = new Vector3(1f, 1f, 1f);

        WindowEditTaskRes view = contentObj.GetComponent<WindowEditTaskRes>();

        view.addBack(contentObj);
        CommonWindow.WindowsArray.Add(view);

        view.callback = callback;
        view.taskRes = _taskRes;
        view.onShow(false);
    }

    public override void init()
    {
        base.init();
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);

        btnSavedFile?.onClick.RemoveAllListeners();
        btnSavedFile?.onClick.AddListener(onSaveClick);

        // Saving a file is hidden when there is no result or the chat is archived or deleted.
        if (taskRes == null || taskRes.chatTask.chatData.status == AllTypes.CHAT_STATUS_ARCHIV
            || taskRes.chatTask.chatData.status == AllTypes.CHAT_STATUS_DEL)
        {
            btnSavedFile?.gameObject.SetActive(false);
        }

        btnOpenFile?.onClick.RemoveAllListeners();
        btnOpenFile?.onClick.AddListener(onOpenClick);

        btnLoadFile?.onClick.RemoveAllListeners();
        btnLoadFile?.onClick.AddListener(onLoadClick);

        // When the result's user is not known globally, globalUser is null and the prize button is
        // shown but disabled.
        GlobalUser globalUser = Main.User.getGlobalUser(taskRes.uid);
        if(btnPrizeUser!=null)
        {
            btnPrizeUser.interactable = (globalUser != null);
            btnPrizeUser.onClick.RemoveAllListeners();
            btnPrizeUser.onClick.AddListener(() => {
                // The prize title names the chat and the task (its number when the task is not known).
                string taskName = taskRes.task.ToString();
                if (Main.User.chats.allTasks.ContainsKey(taskRes.task)) taskName = Main.User.chats.allTasks[taskRes.task].name;
                WindowSendPrize.show("Задача " + taskRes.chatTask.chatData.name + ": " + taskName,
                    globalUser);
            });
        }


        // Computed once here; the delete and refresh visibility below and onOk all use this cached
        // value.
        userStatus = taskRes.chatTask.chatData.userStatus(Main.User.id);

        if (fileContent != null)
        {
            // The file section is only for file or content results.
            fileContent.SetActive(taskRes.status == AllTypes.TASK_RES_FILE || taskRes.status == AllTypes.TASK_CONTENT);
        }

        if (btnDelTest != null)
        {
            btnDelTest?.onClick.RemoveAllListeners();
            // On success the server reply is merged into the user model, the chart is hidden and
            // the callback fires. The failure handler does nothing.
            btnDelTest?.onClick.AddListener(() => {
                Queries.deltVictorinaResult(taskRes.val, taskRes.uid, taskRes.chatTask,
                (SimpleJSON.JSONNode data) => {
                    Main.User.update(data);
                    victorinaChart.chartPanel.SetActive(false);
                    if(callback!=null) callback();
                }
                      ,
                (string data) => {;
                }
                      );

            });

            // Delete and refresh appear only for quiz results viewed by an admin. An empty quiz
            // result hides delete again further down.
            btnDelTest.gameObject.SetActive(taskRes.status == AllTypes.TASK_TESTS && userStatus == AllTypes.CHATUSER_ADMIN);
        }

        if (btnUpdateTest != null)
        {
            btnUpdateTest?.onClick.RemoveAllListeners();
            // Refresh fetches the quiz result again for this user and merges it; failures are
            // ignored.
            btnUpdateTest?.onClick.AddListener(() => {
                Queries.getVictorinaResult(taskRes.val, taskRes.chatTask, taskRes.uid,
                (SimpleJSON.JSONNode data) => {
                    Main.User.update(data);
                    if(callback!=null) callback();
                }
                      ,
                (string data) => {;
                }
                      );

            });

            btnUpdateTest.gameObject.SetActive(taskRes.status == AllTypes.TASK_TESTS && userStatus == AllTypes.CHATUSER_ADMIN);
        }


        if (testContent != null)
        {
            testContent.SetActive(taskRes.status == AllTypes.TASK_TESTS);
        }

        // maxHeigth picks the window height per case: 600 for a quiz with no result, 900 for a
        // quiz with a result, 550 for every other kind. onResize at the end applies it.
        if (taskRes.status == AllTypes.TASK_TESTS )
        {

            Dictionary<string, int> results = new Dictionary<string, int>();

            // With no stored answers, the chart, result panel, result text, delete button and the
            // whole test section are all hidden.
            if (BaseUtils.isStringEmpty(taskRes.result))
            {
                maxHeigth = 600;
                if (victorinaChart.chartPanel != null)
                {
                    victorinaChart.chartPanel.SetActive(false);
                }
                if (victorinaChart.resultPanel != null)
                {

                    victorinaChart.resultPanel.SetActive(false);
                }
                if (victorinaChart.textResult != null)
                {

                    victorinaChart.textResult.gameObject.SetActive(false);
                }

                if (btnDelTest != null)
                {
                    btnDelTest.gameObject.SetActive(false);
                }
                if (testContent != null)
                {
                    testContent.SetActive(false);
                }
            }
            else
            {

                maxHeigth = 900;
                // Every non-empty key of the result JSON is cast to int into results. For example
                // {"a":3,"b":5} gives a→3 and b→5.
                SimpleJSON.JSONNode js = SimpleJSON.JSONNode.Parse(taskRes.result);
                if (js != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> child in js)
                    {
                        if (child.Key != "") results.Add(child.Key, (int)child.Value);
                    }
                }

                // A result_cnt key means the result is a plain count of correct answers, so a text
                // line replaces the chart.
                if (js["result_cnt"] != null)
                {
                    if (victorinaChart.chartPanel != null)
                    {
                        victorinaChart.chartPanel.SetActive(false);
                    }
                    if (victorinaChart.resultPanel != null)
                    {

                        victorinaChart.resultPanel.SetActive(false);
                    }
                    if (victorinaChart.textResult != null)
                    {

                        victorinaChart.textResult.text = "Вы ответили на все вопросы\n Правильных ответов " + (string)js["result_cnt"];
                    }
                }
                else
                {
                    Assets.Scripts.Logic.Victorina vic = null;
                    // The quiz is looked up by taskRes.val converted to int. If it is not loaded,
                    // vic stays null and is passed on as such.
                    if(Main.User.victorins.victorinas.ContainsKey(BaseUtils.toInt(taskRes.val)))
                        vic = Main.User.victorins.victorinas[BaseUtils.toInt(taskRes.val)];
                                                                                            
                    if (victorinaChart.chartPanel != null)
                    {
                        victorinaChart.chartPanel.SetActive(true);
                    }
                    if (victorinaChart.textResult != null)
                    {

                        victorinaChart.textResult.gameObject.SetActive(false);
                    }

                    // The chart is drawn in a coroutine, so it may finish after init has returned.
                    StartCoroutine(victorinaChart.RadarAdd(vic, results));
                }
            }
        }
        else
        {
            maxHeigth = 550;
        }
        onResize();
        onUpdate();

    }

    /// <summary>
    /// Copies user name, status text, bracketed date, score and comment from taskRes. Each optional
    /// field is null-checked, but txtComment must be assigned.
    /// </summary>
    public void onUpdate()
    {
        if(UserName!=null)
            UserName.text = Main.User.getGlobalUserName(taskRes.uid);

        if (statusTaskRes != null)
        {
            statusTaskRes.text = taskRes.getStatusText();
        }


        if (dateTaskRes != null)
        {
            dateTaskRes.text = "[" + BaseUtils.TimestampToDate(taskRes.time).ToString() + "]";
        }
        if (ballTaskRes != null)
        {
            ballTaskRes.text = taskRes.ball;
        }

        txtComment.text = taskRes.comment;
    }

    /// <summary>
    /// Lets the user pick a local file and uploads it to the server as a "task" file tied to the
    /// result's user id. newuid stays empty when there is no result.
    /// </summary>
    public void onSaveClick()
    {
        string newuid = "";
        if (taskRes != null)
        {
            newuid = taskRes.uid.ToString();
        }

        ChatTask.selectFile((string val) => {

            taskRes.chatTask.SaveToServerFile(val,
                                             "task",
                                             newuid
                                             );


        });
    }

    public void onOpenClick()
    {
        taskRes.chatTask.LoadFromServerFile(taskRes);
    }

    /// <summary>
    /// Same as onOpenClick except that true is passed as the second argument.
    /// </summary>
    public void onLoadClick()
    {
        taskRes.chatTask.LoadFromServerFile(taskRes,true);
    }


    /// <summary>
    /// OK is disabled to block repeat submits until the server replies, and close_callback is
    /// cleared. For a non-admin nothing is sent and the button remains disabled.
    /// </summary>
    public void onOk()
    {
        btn_ok.interactable = false;
        close_callback = null;
        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The comment is always sent; the score only when its field exists. Both go as strings
            // keyed by the result id.
            data.Add("comment", txtComment.text);

            if(ballTaskRes!=null)
                data.Add("ball", ballTaskRes.text);

            Queries.editTaskRes(taskRes.id.ToString(), data,
            (SimpleJSON.JSONNode res) => {
                Main.User.update(res);
                if(callback!=null) callback();
                btn_ok.interactable = true;
                onClose();
            }
                  , 
            (string err) => {
                btn_ok.interactable = true;
            }
            );

        }

    }
}
