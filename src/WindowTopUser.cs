/*
 * Shows a ranked list of top users and their coins, with faculty buttons that narrow the request.
 * Selecting a faculty marks it, unmarks the previous one and calls onUpdateTop, which asks the
 * server for 50 users overall or 20 for a specific faculty. The reply is decompressed into
 * topList, and the showUsers coroutine adds one row at a time with ranks from 1. Running
 * coroutines are stopped before each request, on each reply and on close, so rows from an older
 * list are not added alongside a newer one.
 */
using Assets.Scripts.Show.Object;
using Assets.Scripts.Utility;
using Logic;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Logic.Main;

public class WindowTopUser : CommonWindow
{
#pragma warning disable 0649
    [SerializeField]
    public GameObject userScroll;
    public GameObject fakultContent;
#pragma warning restore 0649

    private ShowMenuGroup selected;
    private System.Action callback;
    public struct TopUser
    {
        public GlobalUser user;
        public int coins;
    }
    private List<TopUser> topList;

    public static WindowTopUser show(System.Action callback = null)
    {
        string pref = "WindowTopUser";
        if (isWindowOpen(pref))
            return null;

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowTopUser win = windowObj.GetComponent<WindowTopUser>();
        win.addBack(windowObj);
        win.name = pref;
        WindowsArray.Add(win);
        win.callback = callback;

        win.onShow();
        return win;
    }

    public override void init()
    {
        base.init();

        int n = 1;
        foreach (DropDownItem item in AllTypes.FAKULT)
        {
            ShowMenuGroup group = Base.AssetManager.getPrefab("Objects/MarketGroup", fakultContent.transform).GetComponent<ShowMenuGroup>();
            // The empty-key entry stands for all faculties; it is preselected and its label is set
            // to 'Все'.
            if (item.key == "")
            {
                group.Select();
                selected = group;
                item.text = "Все";
            }
            group.init(item, selectGroup);
            // Only the first faculty item is selected here, which also triggers a request.
            if (n == 1)
            {
                selectGroup(group);
            }
            n++;
        }
        // This starts a further request after the one started by selecting the first item.
        onUpdateTop();
    }

    private void selectGroup(ShowMenuGroup group)
    {
        if (selected != null)
        {
            selected.Select(false);
        }
        selected = group;
        selected.Select(true);
        onUpdateTop();
    }

    public void onUpdateTop()
    {
        // Asks for 50 rows for the all-faculties entry and 20 for any other group.
        int cnt = 50;
        if (selected != null)
        {
            if (selected.group != "")
            {
                cnt = 20;
            }
        }
        StopAllCoroutines();
        // The selected group is passed to the server, so each faculty gets its own list.
        Queries.getTop(0, cnt, selected.group,
            (data) =>
            {
                if (data != null)
                {
                    if (data[Model.USER_TOP] != null)
                    {
                        // Stops a half-drawn earlier list before topList is replaced.
                        StopAllCoroutines();
                        topList = new List<TopUser>();
                        JSONNode top = JSONNode.Parse(GZip.GZipDecompressString(data[Model.USER_TOP].Value));
                        if (top != null)
                        {
                            foreach (var item in top)
                            {
                                if (item.Key != "")
                                {
                                    int id = BaseUtils.toInt(item.Value["id"]);
                                    int coins = item.Value["coins"];
                                    Logic.GlobalUser u = Logic.Main.User.getGlobalUser(id);
                                    // Users that getGlobalUser cannot find are skipped, so ranks
                                    // count only the users kept.
                                    if (u != null)
                                    {
                                        topList.Add(new TopUser() { user = u, coins = coins });
                                    }
                                }
                            }
                        }
                        StartCoroutine("showUsers");
                    }
                }
            },
            (data) =>
            {
            }
        );
    }

    IEnumerator showUsers()
    {
        BaseUtils.RemoveAllChildren(userScroll.transform);
        int i = 1;
        
        foreach (var item in topList)
        {
            // Ranks follow reply order, with one row every 0.03 seconds, so 50 rows take about 1.5
            // seconds.
            Base.AssetManager.getPrefab("Objects/UserTop", userScroll.transform).GetComponent<ShowUserTop>().init(i, item.user, item.coins);
            i++;
            yield return new WaitForSeconds(0.03f);
        }
    }

    public override void onClose()
    {
        // Stopped before the shown check, so no row is added once closing starts.
        StopCoroutine("showUsers");
        if (!windowShowed)
            return;
        base.onClose();
    }
}
