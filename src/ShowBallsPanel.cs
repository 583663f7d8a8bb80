/*
 * Builds a score table for a chat: a column of user rows, a strip of sheet headers and a grid of
 * cells, one cell per user and sheet. init loads data from the server, initialize fills the group
 * menu, and choosing a group runs drawPars, which rebuilds every row, header and cell from
 * chatData and Main.User. Listeners keep the three scroll views in step, and a header's sort
 * button reorders the rows by score on that sheet. Editor windows call drawPars again when they
 * close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Base;
using System.Linq;
using Logic;
using ExternalScripts;

public class ShowBallsPanel: MonoBehaviour {
	private static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(Logic.Model));
	public TMP_Text parHeaderText;
	public ScrollRect headerScroll;
	public ScrollRect parsScroll;
	public ScrollRect userScroll;
	public ScrollRect groupScroll;
	public ShowToggle toggleDop;
	public ShowToggle toggleArchiv;
	public ContentSizeFitter parsSize;

	/// <summary>
	/// Both are rebuilt by drawPars, and each row in ballUsers points to its grid line in parLines,
	/// so sortLines can move the two together.
	/// </summary>
	Dictionary<AllUser, ShowUserBall> ballUsers;
	Dictionary<string, ShowParLine> parLines;
	bool onlyActiveBalls = true;

	public ShowMenuGroup selectedGroup;
	ShowParDay selectedParDay;
	ChatData chatData;

	int cntAddBalls;
	/// <summary>
	/// The header whose sort button was pressed last; while it is null, OnChangePar does not
	/// resort.
	/// </summary>
	ShowParDay curSortPar;

	void Start () {
	}
		
	/// <summary>
	/// initialize runs only from the getPars success callback, after Main.User has been updated.
	/// The listeners are cleared before they are added, so repeated init calls do not stack
	/// handlers.
	/// </summary>
	public void init(ChatData chat, string group) {
		chatData = chat;
		Queries.getPars(chat.id, (data) => {
			Main.User.update(data, false);
			initialize();
		}, (mess) => {
			WindowInfo.showInfo("Ошибка", "Ошибка получения данных", "Ok", "WindowInfoAlert");
		});
		userScroll.onValueChanged.RemoveAllListeners ();
		userScroll.onValueChanged.AddListener (OnUserScroll);

		headerScroll.onValueChanged.RemoveAllListeners ();
		headerScroll.onValueChanged.AddListener (OnHeaderScroll);

		parsScroll.onValueChanged.RemoveAllListeners ();
		parsScroll.onValueChanged.AddListener (OnParsScroll);

		toggleDop.init(OnSwitchDop, Main.User.getIntPref("dopballs") == 1);

		if (toggleArchiv != null)
			toggleArchiv.init(OnSwitchActiveChats, onlyActiveBalls == false);
	}

	/// <summary>
	/// onlyActiveBalls takes the toggle's state, the toggle is then shown with the opposite value,
	/// and the table is redrawn.
	/// </summary>
	public void OnSwitchActiveChats() {
		onlyActiveBalls = toggleArchiv.state;
		toggleArchiv.onSwitch(!onlyActiveBalls);
		drawPars();
	}

	/// <summary>
	/// The preference is written opposite to the toggle's state (on writes 0, off writes 1), and
	/// the toggle is then redrawn from the stored value, so each click flips both; drawPars passes
	/// toggleDop.state to every user row.
	/// </summary>
	public void OnSwitchDop() {
		if (toggleDop.state)
			Main.User.setPref("dopballs", 0);
		else
			Main.User.setPref("dopballs", 1);
		toggleDop.onSwitch(Main.User.getIntPref("dopballs") == 1);
		drawPars();
	}

	/// <summary>
	/// The user column and the grid share a vertical position, and the header and the grid share a
	/// horizontal one; the grid's handler drives both of the others.
	/// </summary>
	public void OnUserScroll(Vector2 pos) {
		parsScroll.verticalNormalizedPosition = userScroll.verticalNormalizedPosition;
	}

	public void OnHeaderScroll(Vector2 pos) {
		parsScroll.horizontalNormalizedPosition = headerScroll.horizontalNormalizedPosition;
	}

	public void OnParsScroll(Vector2 pos) {
		userScroll.verticalNormalizedPosition = parsScroll.verticalNormalizedPosition;
		headerScroll.horizontalNormalizedPosition = parsScroll.horizontalNormalizedPosition;
	}

	/// <summary>
	/// Admins get a menu entry for every group, in sorted order, and other users only for their own
	/// group; the first entry created is selected, which runs drawPars.
	/// </summary>
	void initialize() {
		for (int i=0;i < AllTypes.CATEGORY_BALLS.Count; i++ ){
			if (!chatData.BallPars.ContainsKey(AllTypes.CATEGORY_BALLS[i].key))
				cntAddBalls++;
		}
		if (groupScroll != null) {
			BaseUtils.RemoveAllChildren (groupScroll.content.transform);
			selectedGroup = null;
			ShowMenuGroup firstSelect = null;
			foreach (string key in chatData.groupList.OrderBy(x => x).ToList()) {
				if (chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN || Main.User.group == key) {
					firstSelect = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
					firstSelect.init(key, "", key, onGroupSelect);
					if (selectedGroup == null) {
						onGroupSelect(firstSelect);
					}
				}
			}
			// firstSelect holds the last entry created, so for a student that entry is selected
			// again and the table is drawn a second time.
			if (firstSelect != null && chatData.userStatus(-1) == AllTypes.CHATUSER_STUDENT) {
				onGroupSelect (firstSelect);
			}
		}
	}

	void onAddPar() {
		var group = "";
		if (selectedGroup != null) {
			group = selectedGroup.group;
		}
		WindowEditPar.show(chatData, null, group, true, () => {
			drawPars();
		}, "WindowEditBallPar");
	}

	void onGroupSelect(ShowMenuGroup gr) {
		if (selectedGroup != null)
			selectedGroup.Select(false);
		selectedGroup = gr;
		selectedGroup.Select(true);
		drawPars ();
	}

    public static string selectedMarker = "";

    /// <summary>
    /// The size fitter stays off while children are destroyed and recreated; a forced canvas update
    /// before it is re-enabled lets the content resize once for the finished table.
    /// </summary>
    void drawPars() {
		if (parsSize != null)
			parsSize.enabled = false;
		
		BaseUtils.RemoveAllChildren(headerScroll.content.transform);
		BaseUtils.RemoveAllChildren(parsScroll.content.transform);
		BaseUtils.RemoveAllChildren(userScroll.content.transform);
		parLines = new Dictionary<string, ShowParLine>();
		ballUsers = new Dictionary<AllUser, ShowUserBall>();

		// With no selected group no rows are made; an empty group name takes users from every
		// group.
		foreach (var key in chatData.groupList.OrderBy(x => x).ToList()) {
			if (Main.User.groupUsers.ContainsKey(key)) {
				foreach (var pair in Main.User.groupUsers[key].OrderBy(x => x.Value.name).ToList()) {
					try {
						if (selectedGroup == null) {
							continue;
						}
						if (selectedGroup != null && selectedGroup.group != "" && selectedGroup.group != pair.Value.group) {
							continue;
						}
						// Rows are keyed by a code built from the user code and role, so a user
						// met twice gets only one row; an exception while building a row is logged
						// and that user is skipped.
						var code = AllUser.setCode(pair.Value.code, pair.Value.role);
						if (!parLines.ContainsKey(code)) {
							var ballUser = AssetManager.getPrefab("Objects/ParLineUserBall", userScroll.content.transform).GetComponent<ShowUserBall>();
							ballUser.init(pair.Value, toggleDop.state, (usr) => {
								if (usr != null && usr.user != null)
									WindowUserInfo.show(usr.user.id, "WindowUserInfo");
							});
							ballUsers.Add(pair.Value, ballUser);
							var parLine = AssetManager.getPrefab("Objects/ParLine", parsScroll.content.transform).GetComponent<ShowParLine>();
							parLine.init(pair.Value, null);
							parLines.Add(code, parLine);
							ballUser.parLine = parLine;
						}
					} catch {
						Debug.Log("Error");
					}
				}
			} 
		}
		// Sheets are drawn oldest first. curCaterories starts with every ball category and loses
		// each category that gets drawn, so it ends holding the categories that have no visible
		// sheet.
		var parsList = chatData.Pars.OrderBy(x => x.Value.time).ToList();
		var cnt = 0;
		List<string> curCaterories = new List<string>();
		for (int i=0; i < AllTypes.CATEGORY_BALLS.Count; i++) {
			curCaterories.Add(AllTypes.CATEGORY_BALLS[i].key);
		}
		foreach (var par in parsList) {
			if (selectedGroup == null || !par.Value.isBallPar)
				continue;
			if (onlyActiveBalls && par.Value.status != AllTypes.STATUS_ON)
				continue;
			cnt++;
			if (selectedGroup != null && selectedGroup.group != par.Value.group)
				continue;

			var showPar = AssetManager.getPrefab("Objects/ParDayHeader", headerScroll.content.transform).GetComponent<ShowParDay>();
			showPar.initHeader (chatData, par.Value, OnSelectHeader, OnSortPar, null);

            // isPrepod users get a cell prefab chosen by whether the sheet is on; other users get
            // the plain cell.
            var prefHeaderName = "ParDay";
			if (Main.User.isPrepod) {
                if (par.Value.status == AllTypes.STATUS_ON)
                    prefHeaderName = "ParDayPrep";
                else
                    prefHeaderName = "ParDayPrepOff";
			}
            // Each sheet adds one cell to every user row and registers the sheet on that row.
            foreach (var line in parLines) {
                showPar = AssetManager.getPrefab("Objects/" + prefHeaderName, line.Value.parDayContainer.transform).GetComponent<ShowParDay>();
                showPar.init(line.Value.user, chatData, par.Value, OnSelectPar, OnChangePar);
                if (ballUsers.ContainsKey(line.Value.user)) {
                    ballUsers[line.Value.user].setPar(par.Value);
                    showPar.setParBall(ballUsers[line.Value.user]);
                }
            }

			if (par.Value.isBallPar && curCaterories.Contains(par.Value.type))
				curCaterories.Remove(par.Value.type);
		}
		// Admins get an extra green "+" header when rows exist and a ball category still lacks a
		// sheet. Its time, sort and settings controls are hidden, and its theme is disabled so the
		// color holds; a click opens the new-sheet editor.
		if (parLines.Count > 0 && chatData.userStatus (-1) == AllTypes.CHATUSER_ADMIN && curCaterories.Count > 0) {
			var showPar = AssetManager.getPrefab ("Objects/ParDayHeader", headerScroll.content.transform).GetComponent<ShowParDay> ();
			showPar.text.text = "+";
			if (showPar.textTime != null)
				showPar.textTime.gameObject.SetActive(false);
			if (showPar.btnSort != null)
				showPar.btnSort.gameObject.SetActive(false);
			if (showPar.btnSet != null)
				showPar.btnSet.gameObject.SetActive(false);
			var theme = showPar.background.gameObject.GetComponent<ThemeElement> ();
			if (theme != null)
				theme.enabled = false;
			showPar.background.color = new Color (0.5f, 1f, 0.5f, 1.0f);
			showPar.btnClick.onClick.RemoveAllListeners ();
			showPar.btnClick.onClick.AddListener (onAddPar);
		}

		Canvas.ForceUpdateCanvases();
		if (parsSize != null)
			parsSize.enabled = true;
	}

	void OnSortPar(ShowParDay showPar) {
		curSortPar = showPar;
		sortLines();
	}
	void OnChangePar(ShowParDay showPar) {
		if (curSortPar != null)
			sortLines();
	}

	/// <summary>
	/// A user's score comes from parUser under the user code, is replaced by the "s_"-prefixed
	/// entry if that exists, and is 0 otherwise. Rows are placed in ascending order, with each user
	/// row and its grid line moved to the same sibling index. Example: scores 5, none and 3 are
	/// ordered none (0), 3, 5.
	/// </summary>
	void sortLines() {
		if (curSortPar != null) {
			Dictionary<ShowUserBall, float> sorted = new Dictionary<ShowUserBall, float>();
			var ball = 0f;
			foreach (var pair in ballUsers) {
				ball = 0f;
				var userC = pair.Value.userCode;
				ChatParUser pu = null;
				if (curSortPar.par.parUser.ContainsKey(userC))
					pu = curSortPar.par.parUser [userC];
				if (curSortPar.par.parUser.ContainsKey("s_" + userC))
					pu = curSortPar.par.parUser ["s_" + userC];
				if (pu != null)
					ball = BaseUtils.toFloat (pu.ball);
				sorted.Add (pair.Value, ball);
			}
			sorted = sorted.OrderBy (obj => obj.Value).ToDictionary (obj => obj.Key, obj => obj.Value);
			int i = 0;
			foreach (var pair in sorted) {
				pair.Key.gameObject.name = i.ToString ();
				pair.Key.gameObject.transform.SetSiblingIndex (i);
				pair.Key.parLine.gameObject.transform.SetSiblingIndex (i);
				i++;
			}
		}
	}

	/// <summary>
	/// Only admins edit cells. A closed ball sheet shows a notice instead. An unauthorized device
	/// gets a prompt that sets needAuthDevice whichever button is pressed, and it opens user
	/// settings on confirm.
	/// </summary>
	void OnSelectPar(ShowParDay par) {
		if (chatData.userStatus (-1) == AllTypes.CHATUSER_ADMIN) {
			if (par.par.isBallPar && par.par.status != AllTypes.STATUS_ON) {
				WindowInfo.showInfo("Ведомость", "Данная ведомость закрыта", "Ok", "WindowInfo", null);
				return;
			}
			if (!Main.User.isAuthDevice) {
				WindowInfo.show("Внимание", "В целях безопасности необходимо авторизировать данное устройство", "Зайдите в настройки пользователя и нажмите 'Подключить устройство'", "Подключить", "Закрыть", (state) => {
					Main.User.needAuthDevice = true;
					if (state) {
						CommonWindow.CloseAllWindows();
						WindowUserSett.show(null, "WindowUserSett");
					}
				}, "WindowInfoFull", "", "");
				return;
			}

			// The window's callback sends the mark and comment to whichever cell selectedParDay
			// holds when the callback runs.
			selectedParDay = par;
			var marker = "";
			var comment = "";

            if (par.paruser != null)
            {
                marker = par.paruser.ball;
                comment = par.paruser.comment;
            }
			var win = WindowParString.show(marker, comment, (markerW, commentW) => {
				if (selectedParDay != null) {
					selectedParDay.onSend(markerW, commentW);
				}
			}, "WindowParStringBall");
			win.selectedUserText.text = par.user.name;
			win.selectedParText.text = AllTypes.TYPE_PAR[par.par.type];
			if (par.par.isBallPar)
				win.validation = AllTypes.BALL_VALID;
		}
	}

	/// <summary>
	/// Admins open the sheet editor unless the sheet is a closed ball sheet; saving redraws the
	/// table.
	/// </summary>
	void OnSelectHeader(ChatPar par) {
		if (chatData.userStatus (-1) == AllTypes.CHATUSER_ADMIN) {
			if (par.isBallPar && par.status != AllTypes.STATUS_ON) {
				WindowInfo.showInfo("Ведомость", "Данная ведомость закрыта", "Ok", "WindowInfo", null);
				return;
			}
			WindowEditPar.show(chatData, par, par.group, true, () => {
				drawPars();
			}, "WindowEditBallPar");
		}
	}

}
