/*
 * Shows the leaderboard of a victorina, split into tabs. init creates the "all" tab, requests the
 * top list and sorts each entry into a tab keyed by calendar and start time. "all" keeps the first
 * 50 entries in the order received. Tabs call selectGroup, which restarts the showUsers coroutine
 * to draw the chosen tab's rows one at a time; onClose stops it.
 */
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowVictorinaTop : CommonWindow
{
    [SerializeField]
    public GameObject userScroll;
    public GameObject menuContent;
    public TMPro.TMP_Text victorinaName;
    private ShowMenuGroup selected;
    private Action callback;
    private Victorina vict;
    /// <summary>
    /// One leaderboard row: the user, the res score and dtime, which is shown through
    /// DeltaTimeToString.
    /// </summary>
    public struct VictTopUser
    {
        public GlobalUser user;
        public int res;
        public int dtime;
    }
    /// <summary>
    /// Maps a tab key to its rows: "all", plus one key per calendar run in the form calendar#stime.
    /// </summary>
    private Dictionary<string, List<VictTopUser>> topList;
    public static WindowVictorinaTop show(Victorina vict, Action callback = null)
    {
        string windowName = "WindowVictorinaTop";
        if (isWindowOpen(windowName))
            return null;

        GameObject prefab = AssetManager.getWindowPrefab(windowName, Main.WindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowVictorinaTop script = prefab.GetComponent<WindowVictorinaTop>();
        script.name = windowName;
        script.addBack(prefab);
        WindowsArray.Add(script);
        script.callback = callback;
        script.vict = vict;
        script.onShow(false, false);
        return script;
    }

    public override void init()
    {
        base.init();
        victorinaName.text = vict.header;
        ShowMenuGroup group = AssetManager.getPrefab("Objects/VictorinaGroup", menuContent.transform).GetComponent<ShowMenuGroup>();
        group.Select(true);
        // "all" is created and selected first, so showUsers has a tab before any data arrives.
        group.init("all", "", "Общий", selectGroup);
        selected = group;

        topList = new Dictionary<string, List<VictTopUser>>();
        topList.Add("all", new List<VictTopUser>());
        Queries.getVictorinaTop(vict, data => {
            if (data != null && data[Model.VICTORINA_TOP] != null)
            {
                JSONNode res = data[Model.VICTORINA_TOP];
                if (res != null)
                {
                    foreach (KeyValuePair<string, JSONNode> par in res)
                    {
                        int uid = BaseUtils.toInt((string)par.Value["uid"]);
                        // The key joins calendar and stime with '#'; calendar 7 and stime
                        // 1700000000 give "7#1700000000", so entries of one run share a list.
                        string time = (string)par.Value["calendar"] + "#" + (string)par.Value["stime"];
                        GlobalUser user = Main.User.getGlobalUser(uid);
                        VictTopUser usr = new VictTopUser { user = user, res = (int)par.Value["res"], dtime = (int)par.Value["dtime"] };
                        if (!topList.ContainsKey(time))
                            topList.Add(time, new List<VictTopUser>());
                        topList[time].Add(usr);
                        // Only the first 50 entries received go into "all"; later ones appear only
                        // in their own tab.
                        if(topList["all"].Count < 50)
                            topList["all"].Add(usr);
                    }
                    
                }

            }
            foreach (KeyValuePair<string, List<VictTopUser>> tim in topList)
            {
                if (tim.Key != "all")
                {
                    group = AssetManager.getPrefab("Objects/VictorinaGroup", menuContent.transform).GetComponent<ShowMenuGroup>();
                    group.Select(true);
                    // The second part of the key is stime, shown as a dd.MM.yyyy label; the
                    // calendar part does not appear in the label.
                    string[] groupSrt = tim.Key.Split("#");
                    group.init(tim.Key, "", BaseUtils.DateTimeToString(BaseUtils.toInt(groupSrt[1]), "dd.MM.yyyy"), selectGroup);
                }
            }
            // Started by name so that StopCoroutine("showUsers") in selectGroup and onClose can
            // stop it.
            StartCoroutine("showUsers");
        }, data => {
        });
    }

    private void selectGroup(ShowMenuGroup group) 
    {
        if (selected != null)
            selected.Select(false);
        selected = group;
        selected.Select(true);
        // Stopping first keeps two runs from filling userScroll at once.
        StopCoroutine("showUsers");
        StartCoroutine("showUsers");
    }

    IEnumerator showUsers()
    {
        BaseUtils.RemoveAllChildren(userScroll.transform);
        if (selected != null)
        {
            string group = selected.group;
            if (topList.ContainsKey(group))
            {
                // Rank starts at 1 in list order; each row waits 0.06 s, so 50 rows take about 3
                // s.
                int i = 1;
                foreach (VictTopUser lstUser in topList[group])
                {
                    ShowUserTop show = AssetManager.getPrefab("Objects/VictorinaTop", userScroll.transform).GetComponent<ShowUserTop>();
                    show.init(i, lstUser.user, lstUser.res);
                    show.initDop(BaseUtils.DeltaTimeToString(lstUser.dtime));
                    i++;
                    yield return new WaitForSeconds(0.06f);
                }
            }
        }
    }

    public override void onClose()
    {
        // The coroutine is stopped before the windowShowed check, so it ends even when base close
        // is skipped.
        StopCoroutine("showUsers");
        if (!windowShowed)
            return;

        base.onClose();
    }
}
