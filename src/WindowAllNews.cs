/*
 * News list window for admins. show returns at once for other users, and unlike the other windows
 * it does not check whether one is already open. init wires Add to open an empty news editor and
 * Update to rebuild the list, then builds the list once. Each news item gets a row prefab chosen
 * by its widget field and filled by ShowNews.init.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using System.Linq;
using SimpleJSON;
using UnityEngine.Events;
using System.Runtime.CompilerServices;
public class WindowAllNews : CommonWindow
{
    public static void show(Action callback = null)
    {
        // Non-admin users get no window and no message.
        if (!Logic.Main.User.isAdmin) return;
        string pref = "WindowAllNews";
        GameObject window_obj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent, true);
        RectTransform win_tr = window_obj.GetComponent<RectTransform>();
        win_tr.localPosition = new Vector3(0, 1000, 0);
        win_tr.localScale = new Vector3(1, 1, 1);

        WindowAllNews win_sc = window_obj.GetComponent<WindowAllNews>();
        win_sc.addBack(window_obj);

        WindowsArray.Add(win_sc);
        win_sc.callback = callback;
        win_sc.onShow(true);
    }

    public override void init()
    {
        base.init();

        btnAdd.onClick.RemoveAllListeners();
        btnAdd.onClick.AddListener(() =>
        {
            WindowEditNews.show(null);
        });

        btnUpdate.onClick.RemoveAllListeners();
        btnUpdate.onClick.AddListener(UpdateNews);

        UpdateNews();
    }

    public void UpdateNews()
    {
        // Old rows are removed first, so pressing Update rebuilds the list instead of adding
        // duplicate rows.
        BaseUtils.RemoveAllChildren(NewsList.transform);
        // Ordered by the text status, then by the position as a number.
        foreach (var pair in Logic.Main.User.news.All.OrderBy(x => x.Value.status).ThenBy(x => BaseUtils.toInt(x.Value.pos)).ToDictionary(x => x.Key, y => y.Value))
        {
            Transform parent = NewsList.transform;
            // A null or empty widget falls back to "1", which loads Objects/News1. A widget of "2"
            // would load Objects/News2.
            string widget = "1";
            if(pair.Value.widget != null && pair.Value.widget != "")
            {
                widget = pair.Value.widget;
            }
            GameObject row = Base.AssetManager.getPrefab("Objects/News" + widget, parent);
            ShowNews showNews = row.GetComponent<ShowNews>();
            showNews.init(pair.Value);
        }
    }

    [SerializeField]
    public UnityEngine.GameObject NewsList;
    public Button btnAdd;
    public Button btnUpdate;
    Action callback;

}
