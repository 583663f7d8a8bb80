/*
 * Lets the user pick one global user who is not yet in a given chat. show stores the chat data and
 * callback, then subscribes to the chat's delete event so the window closes if the chat goes away;
 * OnDestroy removes that handler. When the window is shown, and again after the refresh button
 * reloads users from the server, rows are added only for new candidates. Picking a row passes that
 * user to the callback and closes the window.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowGetUser : CommonWindow {
	[SerializeField]
	public  GameObject                   userScroll;
	public  Button                       updateUsers;
	private Action<GlobalUser>           callback;
	private Dictionary<int, ShowUser>    listUser;
	private ChatData chatData;


	public static WindowGetUser show(ChatData _chatData, bool needQuere, Action<GlobalUser> callback = null) {
		GameObject      go              = AssetManager.getWindowPrefab("WindowGetUser", Main.WindowParent, true);
		RectTransform   rTransform      = go.GetComponent<RectTransform>();
		WindowGetUser   winGetGlobalUser = go.GetComponent<WindowGetUser>();

		rTransform.localPosition = new Vector3(0, 1000, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);

		winGetGlobalUser.addBack(go);

		WindowsArray.Add(winGetGlobalUser);
		winGetGlobalUser.callback = callback;
		winGetGlobalUser.chatData = _chatData;

		winGetGlobalUser.onShow(needQuere);
		winGetGlobalUser.chatData.OnDelete += winGetGlobalUser.chatDelete;
		return winGetGlobalUser;
	}

	public override void init() {
		base.init();
		listUser = new Dictionary<int, ShowUser>();

		updateUsers.onClick.RemoveAllListeners();
		updateUsers.onClick.AddListener(onUpdateUsers);
	}

	public override void onShowed() {
		showUsers();
		base.onShowed();
	}

	public void onUpdateUsers() {
		// Reloads the global users, saves them to storage and redraws the list; a failed request
		// does nothing.
		Queries.getUsers(0, 10000, (data) => {
			Main.User.updateGlobalUsers(data);
			GlobalUser.saveAllUsers();
			showUsers();
		}, (data) => {
		});
	}

	private void showUsers() {
		foreach (var usr in Main.User.globalUsers) {
			// A user is skipped if they are the current user, already in the chat, or already have
			// a row. Repeated calls therefore add only users who appeared since the last call.
			if (usr.Value.id != Main.User.id && !chatData.Users.ContainsKey(usr.Value.id) && !listUser.ContainsKey(usr.Value.id)) {
				ShowUser userRow = AssetManager.getPrefab("Objects/GlobalUserAdd", userScroll.transform).GetComponent<ShowUser>();
				userRow.init(usr.Value, onOk);
				listUser.Add(usr.Value.id, userRow);
			}
		}
	}

	public override void onClose() {
		// A close request while the window is not shown does nothing, so onOk and chatDelete can
		// both call it harmlessly.
		if (!windowShowed)
			return;
		base.onClose();
	}

	public void onOk(GlobalUser user) {
		// close_callback is cleared, so closing after a pick runs without it.
		close_callback = null;
		if (callback != null)
			callback(user);
		onClose();
	}

	private void chatDelete() {
		onClose();
	}

	private void OnDestroy() {
		if (chatData == null)
			return;
		chatData.OnDelete -= chatDelete;
	}

}
