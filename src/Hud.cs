/*
 * Runs the app's main HUD: it binds the top and bottom buttons, creates panel prefabs on first
 * use, and switches which panel is visible. The panels are the main page, the chat list, the
 * per-chat message, task and content views, rhythm, schedule and market. Chat navigation goes
 * through onChatClick. It uses curTypeRight and the opened chat to choose which right-side prefab
 * to build, then switchPanel and Resize split the canvas width between LeftPanel and RightPanel.
 * Update polls the canvas size to raise OnResize and keeps the coin and money labels in step with
 * Main.User. StartInit binds listeners and records the size; init later shows the panels once the
 * user is logged in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;
using Logic;
using Base;

public class Hud : MonoBehaviour {

	public TMP_Text userName;
	public TMP_Text userStatus;
	public TMP_Text userCoins;
	public TMP_Text userMoney;

	[Header("Panels")]
	public RectTransform TopPanel;
	public RectTransform BottomPanel;
	public RectTransform LeftPanel;
	public RectTransform RightPanel;
	public RectTransform contentPanel;
	public ButtonLongPress btnLeftPanel;
	public HorizontalLayoutGroup ChatPanel;

	[Header("Buttons")]
	public Button btnMain;
	public Button btnLogIn;
	public Button btnUpdateApp;
	public Button btnAdmSett;
	public Button btnFindUser;
	public Button btnSett;
	public Button btnShowDisc;
	public Button btnShowChats;
	public Button btnCalendar;
	public Button btnRitm;
	public Button btnPlan;
	public Button btnTop;
	public Button btnMarket;

	[Header("Buttons Chat")]
	public Button btnChat;
	public Button btnContent;
	public Button btnTasks;
	public Button btnPars;
	public Button btnBalls;

	public GameObject newChat;
	public GameObject newTask;

	[Header("Other")]
	public GameObject menuPanel;
	public GameObject topLogo;
	public SwipeDetector swipeDetector;
	public ImageStreaming imgUser;
	public Sprite imgStudentMan;
	public Sprite imgStudentWoman;
	public Sprite imgPrepodMan;
	public Sprite imgPrepodWoman;

	bool showAdmSett = false;

	public RectTransform HudCanvasRect;
	public CanvasScaler HudCanvasScaler;
	/// <summary>
	/// When true, Resize narrows LeftPanel to the saved chat width and shows RightPanel. When
	/// false, LeftPanel takes the full width and RightPanel is hidden.
	/// </summary>
	public bool minimizeChats = false;

	public GameObject logPanel;
	public TMP_Text log_text;
	
	public ShowMainPanel curMainPanel;
	public ShowChatsPanel curChatPanel;
	public ShowMessPanel curMessPanel;
	ShowContentChatPanel curContentPanel;
	ShowTaskPanel curTaskPanel;
	ShowRitmPanel curRitmPanel;
	ShowShedulePanel curShedulePanel;
	ShowMarketPanel curMarketPanel;
	/// <summary>
	/// Selects which view onChatClick builds for the open chat: messages, tasks or content. onSwap
	/// looks this value up among the strings "mess", "task" and "content".
	/// </summary>
	public string curTypeRight = AllTypes.CHAT_PANEL_MESS;
	public string CurCategoryChats = AllTypes.CATEGORY_CHAT_NULL;
	/// <summary>
	/// The open chat and its list entry are remembered so that the tab buttons can reopen the same
	/// chat in another view.
	/// </summary>
	ChatData curChatOpen = null;
	ShowChat curShowChat = null;

    public delegate void ResizeDelegate();
    public event ResizeDelegate OnResize;

    /// <summary>
    /// Canvas size at the last check; Update compares against it to detect a resize.
    /// </summary>
    Vector2 lastSize;


    /// <summary>
    /// The bottom bar stays hidden until init runs.
    /// </summary>
    private void Awake() {
        BottomPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each button is cleared with RemoveAllListeners before AddListener, so calling this more than
    /// once does not stack handlers. The null-conditional calls let the optional buttons be left
    /// unassigned.
    /// </summary>
    public void StartInit(){

		btnMain.onClick.RemoveAllListeners();
		btnMain.onClick.AddListener(onMainClick);

		btnLogIn.onClick.RemoveAllListeners();
		btnLogIn.onClick.AddListener(onLogIn);

		btnSett.onClick.RemoveAllListeners();
		btnSett.onClick.AddListener(onShowSett);

		btnAdmSett.onClick.RemoveAllListeners();
		btnAdmSett.onClick.AddListener(onShowAdmSett);

		btnShowDisc.onClick.RemoveAllListeners();
		btnShowDisc.onClick.AddListener(onOpenDisc);
		btnShowChats.onClick.RemoveAllListeners();
		btnShowChats.onClick.AddListener(onOpenChats);

		btnChat.onClick.RemoveAllListeners();
		btnChat.onClick.AddListener(onMessClick);
		btnTasks?.onClick.RemoveAllListeners();
		btnTasks?.onClick.AddListener(onTasksClick);
		btnContent?.onClick.RemoveAllListeners();
		btnContent?.onClick.AddListener(onContentClick);
		btnPars?.onClick.RemoveAllListeners();
		btnPars?.onClick.AddListener(onParsClick);
		btnBalls?.onClick.RemoveAllListeners();
		btnBalls?.onClick.AddListener(onBallsClick);

		btnRitm.onClick.RemoveAllListeners();
		btnRitm.onClick.AddListener(onRitmClick);
		btnCalendar.onClick.RemoveAllListeners();
		btnCalendar.onClick.AddListener(onSheduleClick);

		btnUpdateApp?.onClick.RemoveAllListeners();
		btnUpdateApp?.onClick.AddListener(() => { WindowLoadApp.show(true); });

		btnFindUser?.onClick.RemoveAllListeners();
		btnFindUser?.onClick.AddListener(() => {
			WindowFindUser.show(null, GlobalUser.showInfo);
		});


		btnPlan?.onClick.RemoveAllListeners();
		btnPlan?.onClick.AddListener(() => {
			WindowDranovioPdf.show();
		});

		btnTop.onClick.RemoveAllListeners();
		btnTop.onClick.AddListener(() => {
			WindowTopUser.show();
		});

		btnMarket.onClick.RemoveAllListeners();
		btnMarket.onClick.AddListener(() => {
			onMarketClick();
		});


		// The current size is recorded before Resize, so the first Update does not report a resize
		// unless the canvas actually changes afterwards.
		lastSize = new Vector2(HudCanvasRect.rect.width, HudCanvasRect.rect.height);
		Resize();

		// Swipes on the chat area are delivered to onSwap.
		swipeDetector.SwipeDetect = onSwap;
		menuPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the HUD for a logged-in user. The task and content tabs are shown only when the role
	/// allows "task_view" or "cont_view".
	/// </summary>
	public void init(){

		BottomPanel.gameObject.SetActive(true);

		btnAdmSett.gameObject.SetActive(false);
		if (btnTasks != null)
			btnTasks.gameObject.SetActive(Settings.roleAction("task_view"));
		if (btnContent != null)
			btnContent.gameObject.SetActive(Settings.roleAction("cont_view"));

		// onMainClick instantiates MainPanel when it is absent, so it has to run before
		// curMainPanel.init.
		onMainClick();
		TopPanel.gameObject.SetActive(true);
		curMainPanel.init();

		Refresh();

		// Starts in list mode: the per-chat tabs are hidden and the top panel is visible.
		showChatMenu(false, true);
	}
	
	void Update () {

		// Listeners to OnResize run before this HUD's own Resize; lastSize is updated last, so the
		// handler fires once per change.
		if (HudCanvasRect.rect.width != lastSize.x || HudCanvasRect.rect.height != lastSize.y) {
            OnResize?.Invoke();
            Resize();
            lastSize = new Vector2(HudCanvasRect.rect.width, HudCanvasRect.rect.height);
        }

        

		// The label is assigned only when the value changes, rather than being rewritten every
		// frame.
		if (userCoins.text != Main.User.coins.ToString()) {
			userCoins.text = Main.User.coins.ToString();
		}
		if (userMoney.text != Main.User.money.ToString()) {
			userMoney.text = Main.User.money.ToString();
		}
	}

	/// <summary>
	/// A logged-in user gets the user settings window, and the header refreshes when it closes.
	/// Otherwise the login window opens, and users are reloaded after it succeeds.
	/// </summary>
	void onLogIn(){

		if (Main.User.isLogined) {

			WindowUserSett.show(() => {
				Refresh();
			});

		} else {

			WindowLogin.show("", () => {
				Main.Instance.dataLoader.loadUsers();
			});
		}
	}

	void onShowSett(){
		WindowSettings.show();
	}

	/// <summary>
	/// Besides opening a web view, each call flips the log panel between shown and hidden.
	/// </summary>
	void onShowAdmSett(){
		WindowViewUrl.show("https://yandex.ru");
		logPanel.gameObject.SetActive(!logPanel.activeSelf);
	}


	/// <summary>
	/// Tears down every panel. Each reference is set to null even when it was already null.
	/// Chat-related panels use their own Destroy method; the others destroy their GameObject.
	/// </summary>
	public void clearHud(){
		if (curMainPanel != null) Destroy(curMainPanel.gameObject); curMainPanel = null;
		if (curChatPanel != null) curChatPanel.Destroy(); curChatPanel = null;
		if (curMessPanel != null) curMessPanel.Destroy(); curMessPanel = null;
		if (curRitmPanel != null) Destroy(curRitmPanel.gameObject); curRitmPanel = null;
		if (curTaskPanel != null) curTaskPanel.Destroy(); curTaskPanel = null;
		if (curContentPanel != null) curContentPanel.Destroy(); curContentPanel = null;
		if (curShedulePanel != null) Destroy(curShedulePanel.gameObject); curShedulePanel = null;
		
		delMarketPanel();
	}

	/// <summary>
	/// Removes the chat list and every right-side chat view but leaves the main, rhythm, schedule
	/// and market panels alone.
	/// </summary>
	public void delChatPanel(){
		if (curChatPanel != null) curChatPanel.Destroy(); curChatPanel = null;
		if (curMessPanel != null) curMessPanel.Destroy(); curMessPanel = null;
		if (curTaskPanel != null) curTaskPanel.Destroy(); curTaskPanel = null;
		if (curContentPanel != null) curContentPanel.Destroy(); curContentPanel = null;
	}

	// del marketPanel
	void delMarketPanel(){
		if (curMarketPanel != null) Destroy(curMarketPanel.gameObject);	curMarketPanel = null;
	}

	/// <summary>
	/// Switches to the message view. The list is first expanded to full width. onChatClick then
	/// reopens the current chat as messages and shrinks the list again if a view was built. If no
	/// chat is open, it only clears RightPanel and the list stays full width.
	/// </summary>
	public void onMessClick() {
        if (!Main.User.isLogined) return;

		minimizeChats = false;
		Resize();

		LeftPanel?.gameObject.SetActive(true);
		RightPanel?.gameObject.SetActive(true);
		curTypeRight = AllTypes.CHAT_PANEL_MESS;


		curRitmPanel?.gameObject.SetActive(false);
		curShedulePanel?.gameObject.SetActive(false);
		curMainPanel?.gameObject.SetActive(false);
		delMarketPanel();

		onChatClick( curChatOpen, curShowChat);

		showMenuPanel(false);
		newChat.SetActive(false);
	}

	/// <summary>
	/// The first entry of groupList is passed as the group id. An empty string is used when the
	/// list is null or empty.
	/// </summary>
	public void onParsClick() {
        if (!Main.User.isLogined) return;
		if (curChatOpen == null) return;

		string groupId = "";
		if (curChatOpen.groupList != null) 
			if (curChatOpen.groupList.Count > 0) 
				groupId = curChatOpen.groupList[0];

        WindowPars.show(curChatOpen, groupId);
    }

	public void onBallsClick() {
        if (!Main.User.isLogined) return;
		if (curChatOpen == null) return;

		string groupId = "";
		if (curChatOpen.groupList != null)
			if (curChatOpen.groupList.Count > 0)
				groupId = curChatOpen.groupList[0];

        WindowBalls.show(curChatOpen, groupId);
	}

	/// <summary>
	/// Unlike onMessClick, this leaves minimizeChats as it is before reopening the current chat in
	/// the task view.
	/// </summary>
	public void onTasksClick() {
        if (!Main.User.isLogined) return;

		LeftPanel?.gameObject.SetActive(true);
		RightPanel?.gameObject.SetActive(true);
		curTypeRight = AllTypes.CHAT_PANEL_TASK;

		curRitmPanel?.gameObject.SetActive(false);
		curShedulePanel?.gameObject.SetActive(false);
		curMainPanel?.gameObject.SetActive(false);
		delMarketPanel();

		onChatClick( curChatOpen, curShowChat);

		showMenuPanel(false);
		newTask.SetActive(false);
	}

	public void onContentClick() {
        if (!Main.User.isLogined) return;

		LeftPanel?.gameObject.SetActive(true);
		RightPanel?.gameObject.SetActive(true);
		curTypeRight = AllTypes.CHAT_PANEL_CONTENT;

		curRitmPanel?.gameObject.SetActive(false);
		curShedulePanel?.gameObject.SetActive(false);
		curMainPanel?.gameObject.SetActive(false);
		delMarketPanel();

		onChatClick( curChatOpen, curShowChat);

		showMenuPanel(false);
	}

	/// <summary>
	/// After clearing, the list is forced to full width and the right side is hidden.
	/// </summary>
	public void onClearChats(){
		if (curChatPanel != null) {
			curChatPanel.clearChats();
		}
		curChatOpen = null;

		switchPanel(true, false);
	}

	/// <summary>
	/// When Main.User.isPrepod, disciplines open on the task view; otherwise they open on the
	/// content view.
	/// </summary>
	public void onOpenDisc(){
		myFirebaseAnalytics.LogEvent("MainPanel","Disciplines","open");

		Main.Hud.onClearChats();

		if (Main.User.isPrepod){
			Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_TASK;
		} else {
			Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
		}

		Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_DISC;
		Main.Hud.onShowChats(true);
	}

	public void onOpenChats(){
		myFirebaseAnalytics.LogEvent("MainPanel","Chats","open");

		Main.Hud.onClearChats();
		Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_MESS;

		Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_NULL;
		Main.Hud.onShowChats(true);
	}

	/// <summary>
	/// The current list and views are dropped first, so onShowChats builds the events prefab from
	/// scratch.
	/// </summary>
	public void onOpenEvents(){
		myFirebaseAnalytics.LogEvent("MainPanel","Events","open");

		Main.Hud.onClearChats();
		Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_MESS;
		delChatPanel();

		Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_EVENT;
		Main.Hud.onShowChats(true);
	}

	public void onOpenVacancy(){
		myFirebaseAnalytics.LogEvent("MainPanel","Vacancy","open");

		Main.Hud.onClearChats();
		Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_MESS;
		delChatPanel();
		Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_VACANCY;
		Main.Hud.onShowChats(true);
	}

	/// <summary>
	/// Builds or refreshes the left-side list for CurCategoryChats. The prefab path depends on the
	/// category. If the existing panel's name, with "Panels/" in front, differs from that path, all
	/// chat panels are removed and rebuilt. For example, an existing "ChatsPanel" while in the
	/// event category gives "Panels/ChatsPanel", which differs from "Panels/EventsPanel", so the
	/// panel is replaced.
	/// </summary>
	public void onShowChats(bool _switch = true, bool newChats = false) {

		string namePref = "Panels/ChatsPanel";
		if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
			namePref = "Panels/EventsPanel";
		if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
			namePref = "Panels/VacancyPanel";

		if (curChatPanel != null)
			if ("Panels/" + curChatPanel.name != namePref) {
				delChatPanel();
			}

        if (curChatPanel == null) {
            GameObject go = AssetManager.getPrefab(namePref, LeftPanel);
            curChatPanel = go.GetComponent<ShowChatsPanel>();
        }
        if (curChatPanel != null) {
            curChatPanel.Refresh(newChats, Main.Hud.CurCategoryChats);
        }

		// A right-side view whose chat is gone or marked deleted is destroyed and the list goes
		// back to full width. Otherwise the view is refreshed.
		if (curMessPanel != null) {
            if (curMessPanel.chat == null || curMessPanel.chat.status == AllTypes.CHAT_STATUS_DEL) {
				curMessPanel.Destroy();
				curMessPanel = null;
				switchPanel(true, false);
			} else curMessPanel.Refresh();
		}

		if (curTaskPanel != null) {
			if (curTaskPanel.chat == null || curTaskPanel.chat.status == AllTypes.CHAT_STATUS_DEL) {
				curTaskPanel.Destroy();
				curTaskPanel = null;
				switchPanel(true, false);
			} else curTaskPanel.Refresh();
		}

		if (curContentPanel != null) {
			if (curContentPanel.chat == null || curContentPanel.chat.status == AllTypes.CHAT_STATUS_DEL) {
				curContentPanel.Destroy();
				curContentPanel = null;
				switchPanel(true, false);
			} else curContentPanel.Refresh();
		}

		// With _switch set, the chat area is shown and the full-screen panels are hidden or
		// removed.
		if (_switch) {
			LeftPanel?.gameObject.SetActive(true);
			RightPanel?.gameObject.SetActive(true);
			curRitmPanel?.gameObject.SetActive(false);
			curShedulePanel?.gameObject.SetActive(false);
			curMainPanel?.gameObject.SetActive(false);
			delMarketPanel();
		}
	}

	/// <summary>
	/// Removes the chat from the list. Any open view showing that id, or showing no chat, is closed
	/// and the list expands.
	/// </summary>
	public void onDeleteChat(string id) {
		if (curChatPanel != null) {
			curChatPanel.delChatFromList(id);
		}

		if (curMessPanel != null) {
			if (curMessPanel.chat == null || curMessPanel.chat.id == id) {
				curMessPanel.Destroy();
				curMessPanel = null;
				switchPanel(true, false);
			}
		}

		if (curTaskPanel != null) {
			if (curTaskPanel.chat == null || curTaskPanel.chat.id == id) {
				curTaskPanel.Destroy();
				curTaskPanel = null;
				switchPanel(true, false);
			}
		}

		if (curContentPanel != null) {
			if (curContentPanel.chat == null || curContentPanel.chat.id == id) {
				curContentPanel.Destroy();
				curContentPanel = null;
				switchPanel(true, false);
			}
		}
	}

	/// <summary>
	/// newChat is true when a different chat object is passed in. If the category changes between
	/// two non-null chats, the task and content references are cleared so they are not reused
	/// across categories.
	/// </summary>
	public void onChatClick( ChatData chat, ShowChat showChat = null) {

		bool newChat = false;
		if (curChatOpen != chat) {
			newChat = true;
			if (curChatOpen != null)
				if (chat != null)
					if (curChatOpen.category != chat.category) {
						if (curTaskPanel != null)
							curTaskPanel.Destroy(); curTaskPanel = null;
						if (curContentPanel != null)
							curContentPanel.Destroy(); curContentPanel = null;
					}
		}

		curChatOpen = chat;
		curShowChat = showChat;

		// The previous views are removed before a new one is built. A null chat stops here and
		// leaves RightPanel empty.
		RightPanel.RemoveAllChildren();
		if (curChatOpen == null) {
			return;
		}

		// An archived discipline opened for the first time starts on the content view.
		if (newChat) if (curChatOpen.isDisc()) if (curChatOpen.status == AllTypes.CHAT_STATUS_ARCHIV) {
					curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
		}

		// Personal chats are always shown as messages, and the chat category is reset.
		if (curChatOpen.isPersonal) {
			Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_MESS;
			Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_NULL;
		}

		if (newChat) if (curChatOpen.isEvent()) {
			Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
		}

		// The branches are checked in order. A vacancy in task mode gets TaskVacancyPanel. An
		// event builds both a content panel and a task panel. An unread chat or message mode gets
		// MessPanel. Task mode, or a new task on first opening, gets TaskPanel. Content mode gets
		// ContentChatPanel. For example, an unread chat while curTypeRight is task takes the
		// message branch.
		if (curChatOpen.isVacancy() && curTypeRight == AllTypes.CHAT_PANEL_TASK) {
			curTypeRight = AllTypes.CHAT_PANEL_TASK;
			GameObject go = AssetManager.getPrefab("Panels/TaskVacancyPanel", RightPanel);
			curTaskPanel = go.GetComponent<ShowVacancyTaskPanel>();
			if (curTaskPanel != null) {
				curTaskPanel.show(curChatOpen);
				switchPanel(true, true);
			} 
			go.GetComponent<ShowVacancy>().init(curChatOpen);

		} else if (curChatOpen.isEvent()) {
			curTypeRight = AllTypes.CHAT_PANEL_CONTENT;

			GameObject go = AssetManager.getPrefab("Panels/ContentEventPanel", RightPanel);
			curContentPanel = go.GetComponent<ShowContentChatPanel>();
			if (curContentPanel != null) {
				curContentPanel.show( curChatOpen);
				switchPanel(true, true);
			}

			go = AssetManager.getPrefab("Panels/TaskEventPanel", RightPanel);
			curTaskPanel = go.GetComponent<ShowTaskPanel>();
			if (curTaskPanel != null) {
				curTaskPanel.show( curChatOpen);
				switchPanel(true, true);
			}
				
		} else if (chat.notReaded || curTypeRight == AllTypes.CHAT_PANEL_MESS) {
			curTypeRight = AllTypes.CHAT_PANEL_MESS;
			GameObject go = AssetManager.getPrefab("Panels/MessPanel", RightPanel);
			curMessPanel = go.GetComponent<ShowMessPanel>();
			if (curMessPanel != null) {
				curMessPanel.show( curChatOpen, showChat);
				switchPanel(true, true);
			}

		} else if (chat.newTask && newChat || curTypeRight == AllTypes.CHAT_PANEL_TASK) {
			curTypeRight = AllTypes.CHAT_PANEL_TASK;
			GameObject go = AssetManager.getPrefab("Panels/TaskPanel", RightPanel);
			curTaskPanel = go.GetComponent<ShowTaskPanel>();
			if (curTaskPanel != null) {
				curTaskPanel.show( curChatOpen);
				switchPanel(true, true);
			}

		} else if (curTypeRight == AllTypes.CHAT_PANEL_CONTENT) {
			curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
			
			GameObject go = AssetManager.getPrefab("Panels/ContentChatPanel", RightPanel);
			curContentPanel = go.GetComponent<ShowContentChatPanel>();
			if (curContentPanel != null) {
				curContentPanel.show( curChatOpen);
				switchPanel(true, true);
			}
		}

		// Personal chats hide the per-chat tabs; other chats show them.
		if (curChatOpen.isPersonal) {
			showChatMenu(false, false);
		} else {
			showChatMenu(true, false);
		}
	
	}

	/// <summary>
	/// With showChat set, the per-chat tabs are shown and the list-level buttons are hidden. With
	/// showChat clear, the reverse applies. minimizeTop hides the logo, the status line and the top
	/// button.
	/// </summary>
	void showChatMenu(bool showChat, bool showTop, bool minimizeTop = false) {

		btnShowChats.gameObject.SetActive(!showChat);
		btnShowDisc.gameObject.SetActive(!showChat);

		if (CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT) {
			btnChat.gameObject.SetActive(showChat);
			btnContent.gameObject.SetActive(showChat && Settings.roleAction("cont_view"));
			btnTasks.gameObject.SetActive(showChat && Settings.roleAction("task_view"));
		} else {
			btnChat.gameObject.SetActive(showChat);
			btnContent.gameObject.SetActive(showChat && Settings.roleAction("cont_view"));
			btnTasks.gameObject.SetActive(showChat && Settings.roleAction("task_view"));
		}

		btnPars.gameObject.SetActive(showChat);
        btnBalls.gameObject.SetActive(showChat);

		btnCalendar.gameObject.SetActive(!showChat);
		btnSett.gameObject.SetActive(!showChat);

		// A badge shows only when the open chat has unread messages or new tasks and that view is
		// not the one currently shown.
		newChat.SetActive(curChatOpen != null && curChatOpen.notReaded && curTypeRight != AllTypes.CHAT_PANEL_MESS);
		newTask.SetActive(curChatOpen != null && curChatOpen.newTask && curTypeRight != AllTypes.CHAT_PANEL_TASK);

		TopPanel.gameObject.SetActive(showTop);
		topLogo?.SetActive(!minimizeTop);

		userStatus?.gameObject.SetActive(!minimizeTop);
		btnTop?.gameObject.SetActive(!minimizeTop);
	}

	/// <summary>
	/// Fills the header from Main.User, with the role text inside the status label, and loads the
	/// avatar through getImageUser.
	/// </summary>
	public void Refresh() {

		userName.text = Main.User.name;
		userStatus.text = $"Личный кабинет [{AllTypes.getRoleText(Main.User.role)}]";

		getImageUser(imgUser, Main.User.getGlobalUser(Main.User.id));
	}

	public void checkNotReaded() {
		if (curMainPanel != null) {
			curMainPanel.chekNotReaded();
		}
	}

	public void chekNewMess() {
		if (curChatPanel != null) {
			curChatPanel.chekNewMess();
		}
		if (curMessPanel != null) {
			curMessPanel.chekNewMess();
		}
	}

	public void updateNews() {
		if (curMainPanel != null) {
			curMainPanel.updateNews();
		}
	}

	/// <summary>
	/// The canvas is force-updated first so that target.localPosition reflects the current layout.
	/// Only the x coordinate of contentPanel moves.
	/// </summary>
	public void SnapTo(RectTransform target) {
		Canvas.ForceUpdateCanvases();
		contentPanel.localPosition = new Vector2(target.localPosition.x, contentPanel.localPosition.y);
	}

	/// <summary>
	/// With ext false, the list state toggles. With ext true, it is set to extVal. After Resize,
	/// each open view's return button and the list's size toggle are set to match minimizeChats.
	/// </summary>
	public void switchPanel(bool ext = false, bool extVal = false) {

		if (ext) {
			minimizeChats = extVal;
		} else {
			minimizeChats = !minimizeChats;
		}
		Resize();

		if (curMessPanel != null)
			if (curMessPanel.chatMenu.btnReturn != null) curMessPanel.chatMenu.btnReturn.state = minimizeChats;
		if (curTaskPanel != null)
			if (curTaskPanel.chatMenu.btnReturn != null) curTaskPanel.chatMenu.btnReturn.state = minimizeChats;
		if (curContentPanel != null)
			if (curContentPanel.chatMenu.btnReturn != null) curContentPanel.chatMenu.btnReturn.state = minimizeChats;
		if (curChatPanel != null) {
			curChatPanel.btnSizeToggle.state = minimizeChats;
		}
	}

	/// <summary>
	/// MainPanel is created under contentPanel on first use. Showing it hides both chat sides and
	/// the other full-screen panels.
	/// </summary>
	public void onMainClick(){
		if (!Main.User.isLogined) return;

		if (curMainPanel == null) {
            GameObject go = AssetManager.getPrefab("Panels/MainPanel", contentPanel);
            curMainPanel = go.GetComponent<ShowMainPanel>();
        }
        if (curMainPanel != null) {
			curMainPanel.gameObject.SetActive(true);
            curMainPanel.onShedulerShow();

			LeftPanel.gameObject.SetActive(false);
			RightPanel.gameObject.SetActive(false);

			curRitmPanel?.gameObject.SetActive(false);
			curShedulePanel?.gameObject.SetActive(false);
			delMarketPanel();

			checkNotReaded();
			showChatMenu(false, true);
		}
	}

	public void onRitmClick(){
		// The analytics event is logged before the login check, so it is recorded even when the
		// method returns early.
		myFirebaseAnalytics.LogEvent("MainPanel","Ritm","open");

		if (!Main.User.isLogined) return;

		if (curRitmPanel == null) {
            GameObject go = AssetManager.getPrefab("Panels/RitmPanel", contentPanel);
            curRitmPanel = go.GetComponent<ShowRitmPanel>();
        }
        if (curRitmPanel != null) {
			curRitmPanel.init();
			curRitmPanel.gameObject.SetActive(true);

			LeftPanel.gameObject.SetActive(false);
			RightPanel.gameObject.SetActive(false);
			curShedulePanel?.gameObject.SetActive(false);
			delMarketPanel();
			curMainPanel?.gameObject.SetActive(false);
		}

		showChatMenu(false, false);
	}

	public void onSheduleClick(){
		myFirebaseAnalytics.LogEvent("MainPanel","Shedule","open");

		if (!Main.User.isLogined) return;

		if (curShedulePanel == null) {
            GameObject go = AssetManager.getPrefab("Panels/ShedulePanel", contentPanel);
            curShedulePanel = go.GetComponent<ShowShedulePanel>();
        }
        if (curShedulePanel != null) {
			curShedulePanel.init();
			curShedulePanel.gameObject.SetActive(true);

			LeftPanel.gameObject.SetActive(false);
			RightPanel.gameObject.SetActive(false);
			curRitmPanel?.gameObject.SetActive(false);
			delMarketPanel();
			curMainPanel?.gameObject.SetActive(false);
		}

		showChatMenu(false, false);
	}

	/// <summary>
	/// The panel is shown immediately. When the market data arrives, Main.User is updated and the
	/// panel is initialised. The null check covers the panel being removed by delMarketPanel before
	/// the reply comes.
	/// </summary>
	public void onMarketClick(){
		myFirebaseAnalytics.LogEvent("MainPanel","Market","open");

		if (!Main.User.isLogined) return;

		if (curMarketPanel == null) {
			GameObject go = AssetManager.getPrefab("Panels/MarketPanel", contentPanel);
			curMarketPanel = go.GetComponent<ShowMarketPanel>();
		}
		if (curMarketPanel != null) {

            Queries.getMarket(data => {

                Main.User.update(data);
                if (curMarketPanel != null) curMarketPanel.init();
            }, 

            data => {
            });

			curMarketPanel.gameObject.SetActive(true);

			LeftPanel.gameObject.SetActive(false);
			RightPanel.gameObject.SetActive(false);
			curRitmPanel?.gameObject.SetActive(false);
			curShedulePanel?.gameObject.SetActive(false);
			curMainPanel?.gameObject.SetActive(false);
		}

		// Market keeps the top panel but in minimized form.
		showChatMenu(false, true, true);
	}

	void rs(){
		onMarketClick();
	}

	/// <summary>
	/// When minimized, LeftPanel gets the saved "chatsize", clamped to at least 0, and RightPanel
	/// gets the rest. For example, a 1080 wide canvas with chatsize 400 gives 400 and 680.
	/// Otherwise LeftPanel gets the full 1080 and RightPanel gets 0 and is hidden.
	/// </summary>
	void Resize() {
		
		float width_full = HudCanvasRect.rect.width;
		float width_left = 0;
		if (minimizeChats) {
			width_left = Mathf.Max(0, (int)Settings.localSett["chatsize"]);
			RightPanel.gameObject.SetActive(true);
		} else {
			width_left = width_full;
			if (width_left == width_full)
				RightPanel.gameObject.SetActive(false);
		}

		LeftPanel.sizeDelta = new Vector2(width_left, HudCanvasRect.rect.height);
		RightPanel.sizeDelta = new Vector2(HudCanvasRect.rect.width - width_left, HudCanvasRect.rect.height);

		if (curChatPanel != null)
			curChatPanel.changeChatSize();
		if (curMessPanel != null)
			curMessPanel.Refresh();
		if (curMainPanel != null)
			curMainPanel.resize();
	}

	/// <summary>
	/// A square canvas counts as not landscape, because the check is strictly less-than.
	/// </summary>
	public bool isLandscape() {
		if (HudCanvasRect.rect.height < HudCanvasRect.rect.width) {
			return true;
		} return false;
	}

	/// <summary>
	/// Swipes are ignored while a personal chat is open. The tab list holds mess plus the views the
	/// role allows. A left swipe moves forward and a right swipe moves back, both wrapping around.
	/// For example, with mess, task and content and content current, a left swipe goes from index 2
	/// to 3, wraps to 0 and opens messages.
	/// </summary>
	void onSwap(string direction, string type, float delta) {
		if (curChatOpen != null) if (curChatOpen.isPersonal) return;

		List<string> list = new List<string>();
		list.Add("mess");
		if (Settings.roleAction("task_view"))
			list.Add("task");
		if (Settings.roleAction("cont_view"))
			list.Add("content");

		// If curTypeRight is not in the list, index is -1. A left swipe then lands on 0, and a
		// right swipe drops to -2 and wraps to the last tab.
		int index = list.IndexOf(curTypeRight);
		int last = index;

		if (type == "swipe") {
			ChatPanel.spacing = 0;
			if (direction == "left") {
				index++;
				if (index >= list.Count) {
					index = 0;
				}
			} else if (direction == "right") {
				index--;
				if (index < 0) {
					index = list.Count - 1;
				}
			}


			if (index != last) {
				if (list[index] == "mess") {
					onMessClick();
				} else if (list[index] == "task") {
					onTasksClick();
				} else if (list[index] == "content") {
					onContentClick();
				}
			}

		} else
		if (type == "anim") {
			if (direction == "left") {
				ChatPanel.spacing = -delta;
			} else if (direction == "right") {
				ChatPanel.spacing = delta;
			}
		}
	}

	/// <summary>
	/// curChatPanel must exist by this point. The chat's list entry is looked up, or added when
	/// missing, so that the message view can be tied to it.
	/// </summary>
	public void openChat(ChatData chat) {
		curTypeRight = AllTypes.CHAT_PANEL_MESS;
		onMessClick();

		ShowChat show = curChatPanel.getShowChat(chat.id);
		if (show == null) {
			show = curChatPanel.addNewChat(chat, false);
		}

		Main.Hud.onChatClick(chat, show);
	}

	public void showMenuPanel(bool show) {
		menuPanel.gameObject.SetActive(show);
	}

	/// <summary>
	/// Reads the fallback sprites from Main.Hud, so that instance must be set. Nothing happens when
	/// img or its Image is null. A null user clears the URL.
	/// </summary>
	public static void getImageUser(ImageStreaming img, GlobalUser user) {

		if (img == null) return;
		if (img.Image == null) return;

		if (user == null) {
			img.setUrl = "";
			return;
		}

		Sprite sp = Main.Hud.imgStudentMan;

		// The two gender values checked here pick the woman and man sprite sets. Admins share the
		// prepod sprite, and any other combination keeps the student man default.
		if (user.gender == "ж") {
			if (user.role == AllTypes.ROLE_STUDENT)
				sp = Main.Hud.imgStudentWoman;
			if (user.role == AllTypes.ROLE_PREPOD)
				sp = Main.Hud.imgPrepodWoman;
			if (user.role == AllTypes.ROLE_ADMIN)
				sp = Main.Hud.imgPrepodWoman;
		}

		if (user.gender == "м") {
			if (user.role == AllTypes.ROLE_STUDENT)
				sp = Main.Hud.imgStudentMan;
			if (user.role == AllTypes.ROLE_PREPOD)
				sp = Main.Hud.imgPrepodMan;
			if (user.role == AllTypes.ROLE_ADMIN)
				sp = Main.Hud.imgPrepodMan;
		}

		// A non-empty photo is loaded from a media URL and the fallback sprite is not applied.
		// Without a photo, the role sprite is shown.
		if (user.photo != "") {
			img.setUrl = Queries.getMediaUrl(user.photo, "media", "photo", user.id.ToString());
		} else {
			img.Image.sprite = sp;
		}
	}
}
