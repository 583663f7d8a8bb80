/*
 * Shows the tasks of a vacancy chat and lets applicants submit a resume. Refresh rebuilds the
 * result rows, one per task result with a user id of zero or more, and sets which buttons and
 * which task list are visible depending on whether the current user is the chat admin. Both add
 * buttons start hidden in init and act only for a logged-in user, and each calls Refresh once its
 * server work completes.
 */
using UnityEngine;
using UnityEngine.UI;
using XCharts.Runtime;
using Logic;
using Base;
using TMPro;

public class ShowVacancyTaskPanel : ShowTaskPanel
{
    public Button btnAddResumeTask;

    public Button btnAddResume;

	public GameObject TaskList;

    /// <summary>
    /// Id of the task named «Резюме», found during Refresh; values of zero or below count as no
    /// resume task.
    /// </summary>
    int resumeTask = -1;

    public override void init()
    {
        base.init();

        btnAddResumeTask.onClick.RemoveAllListeners();
        btnAddResumeTask.onClick.AddListener(onAddResumeTask);
        btnAddResumeTask.gameObject.SetActive(false);

        btnAddResume.onClick.RemoveAllListeners();
        btnAddResume.onClick.AddListener(onAddResume);
        btnAddResume.gameObject.SetActive(false);
    }

    public void onAddResumeTask()
    {
        if (!Main.User.isLogined) return;

        ChatTask.AddSpecTask(chat, "Резюме", "", () =>
        {
            Refresh();
        });
    }

    public void onAddResume()
    {
        if (!Main.User.isLogined) return;

        if (resumeTask > 0)
        {
            ChatTask.selectFile((val) =>
            {
                chat.Tasks[resumeTask].SaveToServerFile(val, "task", "", 0, () =>
                {
                    Refresh();
                });
            });
        }
    }

    public override void Refresh(ChatData _chat = null)
    {
        bool resume = false;

        int userStatus = chat.userStatus(Main.User.id);

        // Admins get the button that creates the resume task only while the chat has no tasks at
        // all.
        btnAddResumeTask.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN && chat.Tasks.Count == 0);

        BaseUtils.RemoveAllChildren(TasksList.transform);

        foreach (var t in chat.Tasks)
        {
            if (t.Value.name == "Резюме") resumeTask = t.Value.id;

            foreach (var res in t.Value.TaskRes)
            {
                if (res.Value.uid >= 0)
                {
                    if (t.Value.name == "Резюме") resume = true;

                    GameObject g = AssetManager.getPrefab("Objects/Task_ResUserVacancy", TasksList.transform);
                    ShowTaskRes taskPanel = g.GetComponent<ShowTaskRes>();
                    taskPanel.init(res.Value, t.Value);
                    ShowUser userInfo = g.GetComponent<ShowUser>();
                    GlobalUser globuser = Main.User.globalUsers[res.Value.uid];
                    userInfo.init(globuser, (user) =>
                    {
                        WindowUserInfo.show(user.id, "WindowUserInfo");
                        return;
                    });

                    if (userStatus == AllTypes.CHATUSER_ADMIN) taskPanel.btnSavedFile.gameObject.SetActive(false);
                }
            }
        }

        // Shown to non-admins once a resume task exists and that task has no result with a user id
        // yet.
        btnAddResume.gameObject.SetActive(userStatus != AllTypes.CHATUSER_ADMIN && resumeTask > 0 && !resume);

        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            TaskList.gameObject.SetActive(true);
        }
        else
        {
            TaskList.gameObject.SetActive(resumeTask > 0);
        }
    }
}
