/*
 * Shows a chat task editor window. Admins use it to create or edit a task, and other members use
 * it to view their own result for it. show() stores the chat, the task (null means a new task) and
 * the current user's result. init() then works out the user's role and sets which controls are
 * visible, fills the dropdowns and builds the list of per-user results. The type dropdown drives
 * further visibility through onTypeChanged and showParams. onOk either creates the task or sends
 * only the changed fields, then runs the callback and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Logic;
using Assets.Scripts.Show.Object;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowEditTask : CommonWindow
{
	[SerializeField]
	public TMP_InputField name;
	public TMP_InputField desc;
	public TMP_InputField link;
	public TMP_Text statusTaskRes;
	public Button btnSaveFile;
	public Button btnLoadFile;
	public Button btnImage;
	public ImageStreaming img;
	public GameObject dopSettings;
	public GameObject loadedFile;
	public TMP_Text linkTestName;
	public Button linkTest;
	public GameObject LoadedTask;
	public GameObject userScroll;
	public GameObject groupScroll;
	public ShowToggle toggleAllUsers;
	/// <summary>
	/// Group filter for the user list. Null shows every group; onGroupSelect sets or clears it and
	/// redraws the list.
	/// </summary>
	private ShowMenuGroup selectedGroup;

	public TMP_Dropdown TaskType;

	public TMP_Dropdown TaskStatus;

	public TMP_Dropdown TaskViewType;

	public TMP_Dropdown TaskUseType;

	public TMP_InputField num;

	public TMP_InputField result;

	public TMP_Text txtTaskStatus;

	public TMP_Text txtTaskType;

	public GameObject pnlBall;

	public TMP_Text ball;

	public TMP_Text comment;


	/// <summary>
	/// Logo image id. init seeds it from the task, onImageSelect replaces it, and onOk compares it
	/// with chatTask.img to decide whether to send "img".
	/// </summary>
	private int imgId;

	/// <summary>
	/// Runs only after a successful add or edit request, before the window closes.
	/// </summary>
	private Action callback;


	private ChatTask chatTask;

	private ChatData chatData;

	/// <summary>
	/// The current user's own result for the task. It stays null for a new task, and then the score
	/// panel is hidden.
	/// </summary>
	private ChatTaskRes myChatTaskRes;

	/// <summary>
	/// The test linked to the task. init seeds it from the task data key "tst" only when the user's
	/// victorina list contains that id. onOk writes its id back into the task data.
	/// </summary>
	private Victorina selectedVict;

	/// <summary>
	/// Rows of the user list, keyed by user identity. The key lets the all-members pass skip users
	/// who already have a result row.
	/// </summary>
	private Dictionary<string, UserListObj> listUserTasks;

	/// <summary>
	/// Stores the context on the window instance before onShow. A null chatTask puts the window in
	/// create mode, so the user's result is only looked up for an existing task. The OnDelete
	/// subscription made here is removed in OnDestroy.
	/// </summary>
	public static void show(ChatData chatData, ChatTask chatTask, Action callback = null, string prefab = "WindowEditTask")
	{
		var windowObject = Base.AssetManager.getWindowPrefab(prefab, Logic.Main.WindowParent, true);
		var windowRect = windowObject.GetComponent<RectTransform>();

		windowRect.localPosition = new Vector3(0f, 1000f, 0f);
		windowRect.localScale = new Vector3(1f, 1f, 1f);

		var window = windowObject.GetComponent<WindowEditTask>();
		window.addBack(windowObject, false);
		WindowsArray.Add(window);

		window.callback = callback;
		window.chatData = chatData;
		window.chatTask = chatTask;
	    if(window.chatTask != null)
	       window.myChatTaskRes = chatTask.getTaskRes(Logic.Main.User.id);
		window.onShow(true, false);
		window.chatData.OnDelete += window.chatDelete;
	}

	/// <summary>
	/// Only the OK and image buttons are wired when there is no chat data; everything after the
	/// early return depends on userStatus, which comes from the chat.
	/// </summary>
	public override void init()
	{
		base.init();

		if (btn_ok != null) {
			btn_ok.onClick.RemoveAllListeners();
			btn_ok.onClick.AddListener(onOk);
		}

		if (btnImage != null) {
			btnImage.onClick.RemoveAllListeners();
			btnImage.onClick.AddListener(() =>
			{
				// For QR tasks the image button opens the stored QR result in the media viewer
				// instead of picking a logo.
				if (chatTask != null && chatTask.category == AllTypes.TASK_RES_QR)
				{
					onLoadClick();
					return;
				}

				WindowGetImage.show(AllTypes.IMG_TASK_LOGO, onImageSelect);
			});
		}

		if (chatData == null) {
			return;
		}

		userStatus = chatData.userStatus(Logic.Main.User.id);

		btnSaveFile?.onClick.RemoveAllListeners();
		btnSaveFile?.onClick.AddListener(onSaveClick);
		btnLoadFile?.onClick.RemoveAllListeners();
		btnLoadFile?.onClick.AddListener(onLoadClick);
		linkTest?.onClick.RemoveAllListeners();
		linkTest?.onClick.AddListener(onSelectTest);

	    curCategory = "";
	    string view = "";
	    string use = "";
	    int tst= -1;
	    var status = AllTypes.STATUS_ON;

	    if (chatTask != null) {
			if(img != null)
			{
				imgId = chatTask.img;

				if (chatTask.category == AllTypes.TASK_RES_QR)
				{
					// A QR task's image is the result stored under uid -1, addressed by its val
					// and "id:code". With no such result the image URL is left unchanged.
					if (chatTask.getTaskRes(-1) != null)
					   img.setUrl = Logic.Queries.getMediaUrl(chatTask.getTaskRes(-1).val, "content", "task", chatTask.getTaskRes(-1).id +":"+ chatTask.getTaskRes(-1).code); 
				}
				else
					img.setUrl = chatTask.getImgUrl(imgId);
			}
            curCategory = chatTask.category;
            status = chatTask.status;

            // Reads the view and use keys and the linked test id from the task's JSON data. They
            // select the dropdown entries and the test further down.
            view = (string)chatTask.dataJSON["view"];
            use = (string) chatTask.dataJSON["use"];
            tst = (int)chatTask.dataJSON["tst"];

			if(result!=null)
                result.text = chatTask.result;

            if (num != null)
                num.text = chatTask.num.ToString();

            if (loadedFile != null)
            {
	            loadedFile.SetActive(chatTask.category != AllTypes.TASK_TESTS);
			}
            if (linkTest != null)
            {
	            linkTest.gameObject.SetActive(chatTask.category == AllTypes.TASK_TESTS && userStatus == AllTypes.CHATUSER_ADMIN);
			}
            if (linkTestName != null)
            {
	            if (Main.User.victorins.victorinas.ContainsKey(tst))
		            selectedVict = Main.User.victorins.victorinas[tst];
			}
		}
        else
        {
            if (num != null)
            {
                // New tasks default to the next ordinal: a chat with 3 tasks prefills "4".
                num.text = (chatData.Tasks.Count() + 1).ToString();
            }
			if (loadedFile != null)
			{
				loadedFile.SetActive(false);
			}
			if (linkTest != null)
			{
				linkTest.gameObject.SetActive(false);
			}
        }

		// File upload is hidden when creating a task or when the chat is archived or deleted.
		if (chatTask == null || chatData.status == AllTypes.CHAT_STATUS_ARCHIV || chatData.status == AllTypes.CHAT_STATUS_DEL)
		{
			btnSaveFile?.gameObject.SetActive(false);
		}

		btnLoadFile?.gameObject.SetActive(chatTask != null);

		if (LoadedTask != null)
		{
			LoadedTask.gameObject.SetActive((userStatus == AllTypes.CHATUSER_ADMIN));
		}

		if (dopSettings != null)
		{
			dopSettings.SetActive((userStatus == AllTypes.CHATUSER_ADMIN));
		}


        // The per-user result list, group filter and all-members toggle exist only for admins
        // viewing a file or test task.
        if (userStatus == AllTypes.CHATUSER_ADMIN && chatTask != null)
        {
            if (chatTask.category == AllTypes.TASK_RES_FILE || chatTask.category == AllTypes.TASK_TESTS)
            {

                 if (toggleAllUsers != null)
                {
                    toggleAllUsers.init(toggleSwitch, false);
				}

                 if (groupScroll != null)
                {
					// Groups are listed in sorted order, and each entry calls onGroupSelect when
					// clicked.
					foreach (var group in chatData.groupList.OrderBy((x) => x).ToList())
					{
                        var objGroup = Base.AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.transform).GetComponent<ShowMenuGroup>();
						objGroup.init(group, "", group, onGroupSelect);
					}
				}
			}

			else
			{
                if (toggleAllUsers != null)
                     toggleAllUsers.gameObject.SetActive(false);

                if (groupScroll != null)
                    groupScroll.gameObject.SetActive(false);
            }
			
		}
		else
		{
			if (toggleAllUsers != null)
                toggleAllUsers.gameObject.SetActive(false);

            if (groupScroll != null)
                groupScroll.gameObject.SetActive(false);
        }

		drawTasks();
		showTest();

        // The extra view and use settings are hidden for content and test tasks.
        showDopViewParams = curCategory != AllTypes.TASK_CONTENT && curCategory != AllTypes.TASK_TESTS;

        int dropDownType = 0, dropDownStatus = 0, dropDownViewType = 0, dropDownUseType = 0;
		if (TaskType != null)
		{
            // initDropdown returns the option index matching the current key, so the dropdown
            // opens on the task's existing category.
            dropDownType = AllTypes.initDropdown(AllTypes.TASK_TYPES, TaskType, curCategory);
            TaskType.value = dropDownType;
			TaskType.interactable = userStatus == AllTypes.CHATUSER_ADMIN;
			TaskType.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN);

			// The listener is attached after setting value, so that assignment does not reach
			// onTypeChanged through it; the explicit call at the end of init applies the
			// visibility instead.
			TaskType.onValueChanged.AddListener(onTypeChanged);
		}

        
        if (TaskStatus != null)
		{
            dropDownStatus = AllTypes.initDropdown(AllTypes.BASE_STATUS, TaskStatus, status);
            TaskStatus.value = dropDownStatus;
			TaskStatus.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN);
		}

        if (TaskViewType != null)
        {
		    dropDownViewType = AllTypes.initDropdown(AllTypes.TASK_VIEWTYPE, TaskViewType, view);
			TaskViewType.value = dropDownViewType;
			TaskViewType.interactable = userStatus == AllTypes.CHATUSER_ADMIN;
			TaskViewType.gameObject.transform.parent.gameObject.SetActive( chatTask != null  && userStatus == AllTypes.CHATUSER_ADMIN && showDopViewParams);
		}

        if (TaskUseType != null)
        {
	        dropDownUseType = AllTypes.initDropdown(AllTypes.TASK_USETYPE, TaskUseType, use);
     	    TaskUseType.value = dropDownUseType;
	        TaskUseType.interactable = userStatus == AllTypes.CHATUSER_ADMIN;
		    TaskUseType.gameObject.transform.parent.gameObject.SetActive( chatTask != null && userStatus == AllTypes.CHATUSER_ADMIN && showDopViewParams);
        }


        if (userStatus == AllTypes.CHATUSER_ADMIN)
		{
		
			if (txtTaskStatus != null)
			{
				txtTaskStatus.text = "Статус";
			}

		
			if (txtTaskType != null)
			{
				txtTaskType.text = "Вид задачи";
			}
		}
		else
		{
            // Non-admins never see the dropdowns, so the labels carry the current status and type
            // text, looked up by the same indices the dropdowns were set to.
            if (txtTaskStatus != null)
			{
				txtTaskStatus.text = "Статус : " + AllTypes.BASE_STATUS[dropDownStatus].text;
			}

			if (txtTaskType != null)
			{
				txtTaskType.text = "Вид : " + AllTypes.TASK_TYPES[dropDownType].text;
			}
		}

        // The score panel and result status are filled last, and then type-dependent visibility is
        // applied.
        updateTaskRes();
		onTypeChanged(dropDownType);
	}

    /// <summary>
    /// The argument is not used. The category is read from TaskType.value, so calling this from
    /// init with any index gives the same result as a user change.
    /// </summary>
    void onTypeChanged(int state)
    {
        if (TaskType != null)
        {
            var item = AllTypes.TASK_TYPES[TaskType.value];
            curCategory = item.key;
            showDopViewParams = curCategory != AllTypes.TASK_CONTENT && curCategory != AllTypes.TASK_TESTS;
            showParams();
        }
    }

	/// <summary>
	/// Result text is shown only for question tasks. The file row is hidden and the test picker is
	/// shown for test tasks.
	/// </summary>
	void showParams()
	{
	    if (loadedFile != null)
        {
	        loadedFile.SetActive(curCategory != AllTypes.TASK_TESTS);
		}
        if (linkTest != null)
        {
	        linkTest.gameObject.SetActive(curCategory == AllTypes.TASK_TESTS && userStatus == AllTypes.CHATUSER_ADMIN);
		}
        
        if (result != null)
        {
	        result.transform.parent.gameObject.SetActive(curCategory == AllTypes.TASK_RES_QUESTION);
        }


        if (TaskViewType != null)
		{
			TaskViewType.gameObject.transform.parent.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN && showDopViewParams);
		}

        if (TaskUseType != null)
        {
		    TaskUseType.gameObject.transform.parent.gameObject.SetActive(chatTask != null && userStatus == AllTypes.CHATUSER_ADMIN && showDopViewParams);
		}

    }

	/// <summary>
	/// Clears the old highlight first. Clicking the group already selected clears the filter;
	/// clicking another group selects and highlights it. For example, with A selected, clicking A
	/// shows all groups and clicking B filters to B.
	/// </summary>
	void onGroupSelect(ShowMenuGroup gr)
	{
		if (selectedGroup != null)
		{
            selectedGroup.Select(false);
        }

		if (selectedGroup != null && selectedGroup.group == gr.group)
		{
			selectedGroup = null;
		}
		else
		{
			selectedGroup = gr;
			selectedGroup.Select(true);
		}
		drawTasks();
	}

    /// <summary>
    /// Turning the toggle on also lists chat members who have no result yet.
    /// </summary>
    void toggleSwitch()
	{
		toggleAllUsers.state = !toggleAllUsers.state;
		drawTasks();
	}

	/// <summary>
	/// A list row plus the string used to order it.
	/// </summary>
	class UserListObj
	{
		public GameObject view;
		public string sort;
	}


	/// <summary>
	/// Rebuilds the admin's user list from scratch on every call, because group and toggle changes
	/// both redraw.
	/// </summary>
	void drawTasks()
	{
		if (userStatus == AllTypes.CHATUSER_ADMIN && chatTask != null)
		{

			if (chatTask.category == AllTypes.TASK_RES_FILE || chatTask.category == AllTypes.TASK_TESTS)
			{
				BaseUtils.RemoveAllChildren(userScroll.transform);
				listUserTasks = new Dictionary<string, UserListObj>();
				foreach (var res in chatTask.TaskRes)
				{
				    // Results with a negative uid, such as the shared QR result under -1, are not
				    // user rows.
				    if (res.Value.uid >= 0)
					{
						var uid = res.Value.uid.ToString();
						var sort = "0";
                        // Known users get the key "id_code" and sort by group then name. Unknown
                        // uids keep their plain number as key and "0" as sort key, and the group
                        // filter does not apply to them.
                        if (Logic.Main.User.globalUsers.ContainsKey(res.Value.uid))
						{
                            var gUser = Logic.Main.User.globalUsers[res.Value.uid];
							uid = gUser.id + "_" + gUser.code;
							
						    if(selectedGroup != null && selectedGroup.group != gUser.group)
						    {
						        continue;
						    }
						    sort = gUser.group + " " + gUser.name;
						}
						var item = Base.AssetManager.getPrefab("Objects/Task_ResUser", userScroll.transform).GetComponent<ShowTaskRes>();
						item.init(res.Value, chatTask);
						listUserTasks.Add(uid, new UserListObj(){view = item.gameObject, sort = sort});
					}
				}

				// Adds members of the chat's groups who were not already added from results.
				// Active members use the same "id_code" key as result rows, so nobody appears
				// twice. Members without an account get the key "_code" and the inactive prefab.
				if (toggleAllUsers != null && toggleAllUsers.state)
				{
					foreach (var group in chatData.groupList)
					{
					    if (selectedGroup != null && selectedGroup.group != group)
					    {
					        continue;
					    }

						if (Main.User.groupUsers.ContainsKey(group))
						{
							foreach (var user in Main.User.groupUsers[group])
							{
								string uid;
							    string name = "Task_ChatUser";
								if (user.Value.user != null)
								{
									uid = user.Value.user.id + "_" + user.Value.user.code;
							        name = "Task_ChatUser";
							    }
								else
								{
									uid = "_" + user.Value.code;
									name = "Task_ChatUserInactive";
								}

							    

								if (!listUserTasks.ContainsKey(uid))
								{
									var item = Base.AssetManager.getPrefab("Objects/" + name, userScroll.transform).GetComponent<ShowChatUser>();
									item.init(user.Value.user ,user.Value, chatData.userStatus(-1), null, null, null, null, null);
									listUserTasks.Add(uid, new UserListObj() { view = item.gameObject, sort = user.Value.group + " " + user.Value.name});
								}
							}
						}
					}
				}

				// Applies the order by re-indexing siblings under the scroll, so a row sorted "A
				// Ivan" ends up above "B Anna".
				var items = listUserTasks.OrderBy((x) => x.Value.sort).ToList();
				int i = 0;
				foreach (var item in items)
				{
					item.Value.view.transform.SetSiblingIndex(i);
					i++;
				}
			}
			else
			{
				if (LoadedTask != null)
				    LoadedTask.gameObject.SetActive(false);
			}
		}
		else
		{
			if (LoadedTask != null)
				LoadedTask.gameObject.SetActive(false);
		}
	}


	private int userStatus = AllTypes.CHATUSER_UNKNOWN;
	private string curCategory = "";
	private bool showDopViewParams = false;

	/// <summary>
	/// Result status and time are shown only when the user's result has a file; the score and
	/// comment are shown for any result.
	/// </summary>
	void updateTaskRes()
	{
	    if (myChatTaskRes != null)
	    {
	        if (myChatTaskRes.file != null && statusTaskRes != null)
	        {
	            statusTaskRes.text = myChatTaskRes.getStatusText()+"<br>["+BaseUtils.TimestampToDate(myChatTaskRes.time)+"]";
	        }
			if (ball != null)
			{
			  ball.text = myChatTaskRes.ball;
			}
            
			if (comment != null)
			{
			  comment.text = myChatTaskRes.comment;
			}

            if (pnlBall != null)
            {
	            pnlBall.SetActive(true);
            }
        }
        else
        {

            if (pnlBall != null)
            {
	            pnlBall.SetActive(false);
            }

        }
	}

	/// <summary>
	/// File tasks upload the picked file under index 0, and QR tasks upload an image under -1,
	/// which is the slot init and onLoadClick read back. Both refresh the result display when done.
	/// </summary>
	public void onSaveClick()
	{
		if (chatTask != null)
		{
			if (chatTask.category == AllTypes.TASK_RES_FILE)
			{
				ChatTask.selectFile(
					(val) =>
					{
						chatTask.SaveToServerFile(val, "task", "", 0, updateTaskRes);
					});
				return;
			}

			if (chatTask.category == AllTypes.TASK_RES_QR)
			{
	
				ChatTask.selectImage(
					(val) => {
						chatTask.SaveToServerFile(val, "task", "", -1, updateTaskRes);
					});
			}
		}
	}

	/// <summary>
	/// Expects a task to exist; the load button is only active when chatTask is set. For QR tasks
	/// with no stored result the viewer opens with an empty URL.
	/// </summary>
	public void onLoadClick()
	{
		if (chatTask.category == AllTypes.TASK_RES_QR)
		{
			var taskRes = chatTask.getTaskRes(-1);
			var url = "";
			if(taskRes != null)
				url =Logic.Queries.getMediaUrl(chatTask.getTaskRes(-1).val, "content", "task", taskRes.id + ":" + taskRes.code);
			WindowViewMedia.show(url, null, "WindowViewMedia");
		}
		else
		{
			if (myChatTaskRes != null && myChatTaskRes.file != null)
			{
				chatTask.LoadFromServerFile(myChatTaskRes, false, true);
			}
		}
	}

	/// <summary>
	/// The picked test is kept only in the window until onOk writes it into the task data.
	/// </summary>
	public void onSelectTest()
	{
		WindowFindVictorina.show((vict) => {
		
			selectedVict = vict;
			showTest();
		}, true);
	}

	void showTest()
	{
		if (linkTestName != null)
		{
		    if (selectedVict != null)
		    {
				linkTestName.text = "Выбран тест :\n" + selectedVict.header;
		    }
		    else
		    {
				linkTestName.text = "Выбор теста";
		    }
		}
	}

	/// <summary>
	/// Text fields are filled on showing and become read-only for anyone who is not an admin of the
	/// chat.
	/// </summary>
	public override void onShowed()
	{
		if (chatTask != null)
		{
			if (name != null)
			{
				name.text = chatTask.name;
				name.readOnly = userStatus != AllTypes.CHATUSER_ADMIN;
			}

			if (desc != null) {
				desc.text = chatTask.desc;
				desc.readOnly = userStatus != AllTypes.CHATUSER_ADMIN;
			}

			if (link != null)
			{
				link.text = chatTask.link;
				link.readOnly = userStatus != AllTypes.CHATUSER_ADMIN;
			}
		}

		base.onShowed();
	}

	public void onImageSelect(int id)
	{
		imgId = id;
		img.setUrl = ChatTask.getTaskImgUrl(imgId);
	}

	/// <summary>
	/// Does nothing if the window is not currently shown.
	/// </summary>
	public override void onClose()
	{
		if (!windowShowed)
			return;

		base.onClose();
	}

	public void onOk()
	{
		// The button is disabled until the request finishes, so repeated clicks cannot send
		// duplicate requests. Both the success and the failure callbacks enable it again.
		btn_ok.interactable = false;
		close_callback = null;
	    // Reads all four dropdowns before the role check, so they must be assigned even though
	    // non-admins never see them.
	    var type = AllTypes.TASK_TYPES[TaskType.value];
		
	    var status = AllTypes.BASE_STATUS[TaskStatus.value];
	    var view = AllTypes.TASK_VIEWTYPE[TaskViewType.value];
	    var use = AllTypes.TASK_USETYPE[TaskUseType.value];

		if (userStatus == AllTypes.CHATUSER_ADMIN)
		{
			var param = new Dictionary<string, string>();
            if (chatTask != null)
            {
                param.Add("id", chatTask.id.ToString());
            }

			// Creating a task sends every field, with view, use and any chosen test packed into
			// one JSON "data" string.
			if (chatTask == null)
			{
				param.Add("chat", "" + chatData.id);
				param.Add("name", name.text);
				param.Add("desc", desc.text);
				param.Add("link", link.text);
				param.Add("category", type.key);
				param.Add("status", status.key);
				param.Add("img", imgId.ToString());
                param.Add("result", result.text);
                param.Add("num", num.text);

                var jdata = JSON.Parse("{}");
                jdata["view"] = view.key;
                jdata["use"] = use.key;
                if (selectedVict != null)
                {
	                jdata["tst"] = selectedVict.id.ToString();
                }
				param.Add("data", jdata.ToString());


                Queries.addTask(param, (data) =>
				{
					Main.User.update(data, false);

					if (callback != null)
						callback();
					btn_ok.interactable = true;
					onClose();

					Main.Hud.Refresh();
				},
				(data) =>
				{
					btn_ok.interactable = true;
				});
			}
			else
            {
                // Editing sends only fields that differ from the stored task.
                if (chatTask.name != name.text)
                    param.Add("name", name.text);

                if (chatTask.desc != desc.text)
                    param.Add("desc", desc.text);

                if (chatTask.link != link.text)
                    param.Add("link", link.text);

                if (chatTask.img != imgId)
                    param.Add("img", imgId.ToString());

                if (chatTask.category != type.key)
                    param.Add("category", type.key);

                if (chatTask.status != status.key)
                    param.Add("status", status.key);

                if (chatTask.num.ToString() != num.text)
                    param.Add("num", num.text);

                if (chatTask.result != result.text)
                    param.Add("result", result.text);

                // Writes the dropdown values into the task's JSON data before comparing its text
                // with chatTask.data, so "data" is sent only when something in it changed.
                chatTask.setDataKey("view", view.key);
                chatTask.setDataKey("use", use.key);
			    if (selectedVict != null)
			    {
				    chatTask.setDataKey("tst", selectedVict.id.ToString());
			    }

			    string jtext = chatTask.dataJSON.ToString();
				if (chatTask.data != jtext)
					param.Add("data", jtext);

				// "id" is always present, so more than one entry means at least one real change.
				// Only a new name gives 2 entries and sends a request; no changes just closes.
				// "chat" is added after this check so it does not count.
				if (param.Count > 1)
				{
					param.Add("chat", "" + chatData.id);

					Queries.editTask(param, (data) => {
						Main.User.update(data, false);

						if (callback != null)
							callback();
						btn_ok.interactable = true;
						onClose();

						Main.Hud.Refresh();
					},
					(data) =>
					{
						btn_ok.interactable = true;
					});
				}
				else
				{
					onClose();
				}
			}
		}
		else
		{
			onClose();
		}
	}

    /// <summary>
    /// Closes the editor when its chat is deleted while the window is open.
    /// </summary>
    void chatDelete()
    {
        onClose();
    }

	/// <summary>
	/// Removes the OnDelete handler added in show, so a later chat deletion does not call into this
	/// destroyed window.
	/// </summary>
	void OnDestroy()
	{
		if (chatData == null)
			return;

		chatData.OnDelete -= chatDelete;
	}
}
