/*
 * Opens the library chat window and, in init, shows the user's library chat from the chat list in
 * the content panel. show returns null instead of opening a second copy when a window of this name
 * is already open.
 */
using System;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Scroll = UnityEngine.UI.ScrollRect;

///Окно Чата библиотеки
public class WindowLibraryBook : CommonWindow {
	[SerializeField]
	public  ShowContentBookPanel curContentPanel;
	public static WindowLibraryBook show(Action<BookLan> callback = null) {
		string pref = "WindowLibraryBook";
		if (isWindowOpen(pref))
			return null;
		GameObject    go            = AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
		RectTransform rTransform    = go.GetComponent<RectTransform>();
		WindowLibraryBook winLibrary = go.GetComponent<WindowLibraryBook>();

		rTransform.localPosition = new Vector3(0, 1000, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);
		winLibrary.addBack(go);
		winLibrary.name = pref;

		WindowsArray.Add(winLibrary);
		winLibrary.onShow(false);
		return winLibrary;
	}

	public override void init() {
		base.init();
		curContentPanel.show(Main.User.chats.All[AllTypes.LIBRARY_CHAT]);
	}

	public override void onClose() {
		// Closing when the window is not shown does nothing, so repeated close calls are harmless.
		if (!windowShowed)
			return;
		base.onClose();
	}
}
