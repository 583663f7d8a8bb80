/*
 * Shows a history of top users and their prizes, with faculty buttons that filter it. init builds
 * one button per entry of AllTypes.FAKULT and requests the list. onUpdateTop decompresses the
 * reply, groups entries by user id into topList and calls showUsers. showUsers draws only the
 * users whose prizes mention the selected faculty. The request carries no faculty, so choosing
 * another faculty repeats the same request and filtering happens locally.
 */
using Assets.Scripts.Logic;
using Assets.Scripts.Show.Object;
using Assets.Scripts.Show.UI;
using Assets.Scripts.Utility;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Logic.Main;

public class WindowTopHistory : CommonWindow
{
#pragma warning disable 0649
    [SerializeField]
    public GameObject userScroll;
    public GameObject fakultContent;
    public AutoSizeGrid autoSize;
#pragma warning restore 0649

    private ShowMenuGroup selected;
    private System.Action callback;
    /// <summary>
    /// This is a struct, but its lists are references. topList[id].rewards.Add therefore changes
    /// the stored lists even though the indexer returns a copy.
    /// </summary>
    public struct TopHystoryUser
    {
        public Logic.GlobalUser user;
        public List<string> fakult;
        public List<UserPrizeDrop> rewards;
    }
    /// <summary>
    /// Keyed by user id, it holds the grouped reply of the latest successful request.
    /// </summary>
    private Dictionary<int, TopHystoryUser> topList;

    public static WindowTopHistory show(System.Action callback = null)
    {
        // The open check and the window name use the same name as WindowTopUser, while the prefab
        // loaded is WindowTopHistory.
        string pref = "WindowTopUser";
        if (isWindowOpen(pref))
            return null;

        GameObject windowObj = Base.AssetManager.getWindowPrefab("WindowTopHistory", Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowTopHistory win = windowObj.GetComponent<WindowTopHistory>();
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

        foreach (DropDownItem item in AllTypes.FAKULT)
        {
            ShowMenuGroup group = Base.AssetManager.getPrefab("Objects/MarketGroup", fakultContent.transform).GetComponent<ShowMenuGroup>();
            // The empty-key faculty entry is selected by default and shown with its own key and
            // text, so filtering uses that key; the shared faculty list stays as it is.
            DropDownItem groupItem = item;
            if (item.key == "")
            {
                group.Select();
                selected = group;
                groupItem = new DropDownItem("OBTARO", "OBTARO");
            }
            group.init(groupItem, selectGroup);
        }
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
        // Always asks for the first 100 entries with an empty group argument, whatever faculty is
        // selected.
        int cnt = 100;
        Queries.getTopHistory(0, cnt, "",
            (data) =>
            {
                if (data != null)
                {
                    // A fresh dictionary per reply keeps results from earlier requests from mixing in.
                    topList = new Dictionary<int, TopHystoryUser>();
                    if (data[Model.USER_TOP_HISTORY] != null)
                    {
                        // The field holds a gzip-compressed JSON string, which is decompressed and
                        // parsed before use.
                        JSONNode top = JSONNode.Parse(GZip.GZipDecompressString(data[Model.USER_TOP_HISTORY].Value));
                        if (top != null)
                        {
                            foreach (var item in top)
                            {
                                if (item.Key != "")
                                {
                                    int id = BaseUtils.toInt(item.Value["uid"]);
                                    string prize = item.Value["prize"];
                                    // A repeat entry for a known user appends one reward and its
                                    // faculty. For example, three entries with uid 7 yield one
                                    // user with three rewards.
                                    if (topList.ContainsKey(id))
                                    {
                                        topList[id].rewards.Add(new UserPrizeDrop(item.Value));
                                        topList[id].fakult.Add(getFakult(prize));

                                    } else
                                    {
                                        // A user is added only if getGlobalUser finds them.
                                        // Otherwise the entry is dropped, and later entries with
                                        // that uid try the lookup again.
                                        Logic.GlobalUser u = Logic.Main.User.getGlobalUser(id);
                                        if (u != null)
                                        {
                                            TopHystoryUser th = new TopHystoryUser();
                                            th.user = u;

                                            th.rewards = new List<UserPrizeDrop>();
                                            th.rewards.Add(new UserPrizeDrop(item.Value));

                                            th.fakult = new List<string>();
                                            th.fakult.Add(getFakult(prize));

                                            topList.Add(id, th);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    showUsers();
                }
            },
            (data) =>
            {
            }
        );
    }

    /// <summary>
    /// Returns the text between the first '(' and the next ')'. 'Gold (X)' gives 'X', 'Gold' gives
    /// an empty string, and 'a(b' gives 'b'.
    /// </summary>
    private string getFakult(string prize)
    {
        string[] prz = prize.Split("(");
        if (prz.Length > 1)
        {
            return prz[1].Split(")")[0];
        }
        else
        {
            return "";
        }
    }

    private void showUsers()
    {
        // Old rows are removed before the filtered set is rebuilt.
        BaseUtils.RemoveAllChildren(userScroll.transform);
        int i = 1;

        foreach (var item in topList)
        {
            // With no selection every user is shown. Otherwise a user qualifies if any of their
            // prizes names the selected group.
            if (selected == null || item.Value.fakult.Contains(selected.group))
            {
                ShowUserTopHistory userItem = Base.AssetManager.getPrefab("Objects/UserTopHistory", userScroll.transform).GetComponent<ShowUserTopHistory>();
                userItem.init(item.Value.user);
                foreach (var pr in item.Value.rewards)
                {
                    userItem.addPrize(pr);
                }
                i++;
            }
        }
    }

    public override void onResize()
    {
        // The column count is the aspect ratio times 3, with a floor of 2. A 1920 by 1080 canvas
        // gives about 5.33, and a portrait 1080 by 1920 gives 1.69, which becomes 2.
        autoSize.cntWidth = Math.Max(2, Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height * 3);
    }
    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }
}
