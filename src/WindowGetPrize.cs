/*
 * Shows a prize notice and claims the prize when OK is pressed. show picks the "WindowGetPrizeTop"
 * prefab for prizes of type "top". It stores the prize before the window is shown, because init
 * reads it to fill the sender, text, header and amounts. If the claim reply has a warning, the
 * window stays open; otherwise the user data is refreshed from the reply and the window closes.
 */
using System;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowGetPrize : CommonWindow {
	public TMP_Text    txtHeader;
	public TMP_Text    txtMess;
	public TMP_Text    txtNewMoney;
	public TMP_Text    txtNewCoins;
	public ShowUser    showUser;
	GlobalUser user;
	UserPrizeDrop prize;

	public static void show(UserPrizeDrop _prize, Action callback = null, string pref = "WindowGetPrize") {
		if (_prize.type == "top")
			pref = "WindowGetPrizeTop";
		GameObject      go           = AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
		RectTransform   rTransform   = go.GetComponent<RectTransform>();
		WindowGetPrize winGetPrize   = go.GetComponent<WindowGetPrize>();

		rTransform.localPosition = new Vector3(0, 1000, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);
		winGetPrize.name         = pref;

		winGetPrize.addBack(go);

		winGetPrize.prize = _prize;

		WindowsArray.Add(winGetPrize);
		winGetPrize.onShow(true);
	}

	public override void init() {
		base.init();
		user = Main.User.getGlobalUser(prize.from);
		showUser.init(user);

		string m = prize.text.Replace("_", " ");
		// Underscores have already become spaces. A "top" prize turns every "#" into a line break,
		// and other prizes keep only the text before the first "#", so "a_b#c" shows "a b".
		if (prize.type == "top")
			txtMess.text = m.Replace("#", "\n");
		else {

			var dat = m.Split("#");
			txtMess.text = dat[0];
		}
		// Some prefabs have no header text, so it is checked for null.
		if (txtHeader != null) {
			txtHeader.text = prize.prize;
		}
		txtNewMoney.text = prize.money.ToString();
		txtNewCoins.text = prize.coins.ToString();

		btn_ok.onClick.RemoveAllListeners();
		btn_ok.onClick.AddListener(onOk);
	}

	public void onOk() {

		// The button stays disabled while the request runs and is enabled again on both success
		// and failure.
		btn_ok.interactable = false;
		Queries.getPrizeDrop(prize.id, (data) => {
			if (data["warning"] != null) {
				WindowInfo.showInfo("Ошибка", data["warning"], "Ok");
			}
			else {
				Main.User.update(data);
				onClose();
			}
			btn_ok.interactable = true;
		}, (string data) => {
			btn_ok.interactable = true;
		});
	}

}
