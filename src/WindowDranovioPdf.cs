/*
 * Opens a window of document links. Each preset link row gets a name and URL from a "name|url"
 * settings entry, with the user's profile and course put into the URL template. show does nothing
 * if the window is already open or the user lacks a group or a profile, since init reads both.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Base;
using Logic;
using UnityEngine;
public class WindowDranovioPdf : CommonWindow {
	public List<ShowPdfLink> plans;

	public static void show(string pref = "WindowDranovioPdf") {
		if (isWindowOpen(pref))
			return;
		if (Main.User.group == null)
			return;
		if (Main.User.profile == null)
			return;
		GameObject      go            = AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
		RectTransform   rTransform    = go.GetComponent<RectTransform>();
		WindowDranovioPdf window = go.GetComponent<WindowDranovioPdf>();

		rTransform.localPosition = new Vector3(0, 1000, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);
		window.name          = pref;

		window.addBack(go);

		WindowsArray.Add(window);
		window.onShow(false);
	}

	public override void init() {
		base.init();
		int i = 1;
		foreach (var plan in plans) {
			// The settings index starts at 1, so plans[0] reads oopDocs[1].
			var dat = Settings.oopDocs[i].Split("|");
			plan.name.text = dat[0];
			plan.url  = dat[1];
			var gr = Main.User.group.Split("-");
			string prof = Main.User.profile.Replace(":", "_");
			plan.url = plan.url.Replace("[profile]", prof);
			// Group "2-A" gives course "2", and profile "x:y" becomes "x_y".
			plan.url = plan.url.Replace("[course]", gr[0]);
			plan.init();
			i++;
		}
	}

}
