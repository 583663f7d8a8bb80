/*
 * User picker over Main.User.globalUsers and, when the toggle is on, Main.User.allUsers. showUsers
 * filters by the filter's "role", by the saved group list, by the selected group chip and by a
 * name search, then orders the rows by userSort. The filter's "showgroup" and "showall" values of
 * "1" turn on the group controls and the all-users toggle. Groups are kept as a "#"-joined user
 * preference under "mygr", and updateGroup rebuilds groupList and the chips from it. Picking a
 * global user calls the callback; picking from allUsers only closes the window.
 */
using System;
using System.Collections.Generic;
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Show.UI;
using System.Linq;
using SimpleJSON;

public class WindowFindUser : CommonWindow
{
    [SerializeField] public GameObject userScroll;

    public AutoSizeGrid userAutoGrid;

    public Button updateUsers;
    public Button search;
    public TMP_InputField searchField;
    public ScrollRect searchContainer;
    public ScrollRect groupScroll;
    /// <summary>
    /// The chip whose group is empty places no group restriction.
    /// </summary>
    private ShowMenuGroup selectedGroup = null;
    public Button btnSelectGroup;

    private Action<GlobalUser> callback;
    private Dictionary<string, string> filter;
    private bool closeAfterSelect;
    public ShowToggle toggleAll;
    /// <summary>
    /// When non-empty, only users whose group is in this list are shown.
    /// </summary>
    List<string> groupList;
    bool showgroup = false, showall = false;
    public GameObject groupView;
    public TMP_Text groupField;


    /// <summary>
    /// _filter may be null. Only the exact value "1" turns the showgroup or showall flags on.
    /// </summary>
    public static WindowFindUser show(Dictionary<string, string> _filter, Action<GlobalUser> callback = null, bool closeAfterSelect = false)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowFindUser", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowFindUser win = go.GetComponent<WindowFindUser>();
        win.addBack(go);
        win.name = "WindowFindUser";
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.filter = _filter;
        if (_filter != null)
        {
            if (_filter.ContainsKey("showgroup"))
                win.showgroup = _filter["showgroup"] == "1";
            if (_filter.ContainsKey("showall"))
                win.showall = _filter["showall"] == "1";

        }
        win.closeAfterSelect = closeAfterSelect;
        win.onShow();
        return win;
    }


    public override void init()
    {
        base.init();

        groupList = new List<string>();

        updateUsers.onClick.RemoveAllListeners();
        updateUsers.onClick.AddListener(onUpdateUsers);
        
        if (search != null)
        {
            search.onClick.RemoveAllListeners();
            search.onClick.AddListener(()=>showUsers(searchField.text));
        }
        searchField.onValueChanged.RemoveAllListeners();
        // Typing refilters only past two characters: "ab" does nothing, "abc" searches. Deleting
        // back to two characters leaves the last results in place.
        searchField.onValueChanged.AddListener((str) =>
        {
            if(str.Length>2)
                showUsers(searchField.text);
        });
        // The group picker and chips are set up only when both isPrepod and showgroup hold.
        if (Main.User.isPrepod && showgroup)
        {
            if (btnSelectGroup != null)
            {
                btnSelectGroup.onClick.RemoveAllListeners();
                btnSelectGroup.onClick.AddListener(() =>
                {
                    // The picked list is saved to the "mygr" preference, and updateGroup then
                    // rebuilds groupList from that preference.
                    WindowChatGroups.show(groupList, false, false, (gr) =>
                    {
                        groupList = gr;
                        Main.User.setPref("mygr", ChatData.groupText(groupList, "#", true));
                        updateGroup();
                        showUsers();
                    });
                });
            }
            updateGroup();
        }
        if (groupView != null)
            groupView.SetActive(Main.User.isPrepod && showgroup);
        if (groupScroll != null)
            groupScroll.gameObject.SetActive(Main.User.isPrepod && showgroup);
        if (userAutoGrid != null)
            userAutoGrid.cntWidth = Mathf.Round(Main.width / 250f);
        
        if (toggleAll != null)
        {
            toggleAll.gameObject.SetActive(showall);
            // The toggle starts off, so only global users are listed at first.
            toggleAll.init(OnSwitchAll, false);
        }
    }


    public void OnSwitchAll()
    {
        // The state is flipped before redrawing, because showUsers reads toggleAll.state.
        toggleAll.onSwitch(!toggleAll.state);
        showUsers();
    }

    
    private void updateGroup()
    {
        // groupList is rebuilt from the stored preference on every call, not kept from the
        // previous call.
        groupList = new List<string>();

        if (groupScroll != null)
        {
            BaseUtils.RemoveAllChildren(groupScroll.content.transform);
        }
        ShowMenuGroup itemGroup = null;
        // The first chip has an empty group and so shows users from every allowed group.
        if (showgroup)
        {
            itemGroup = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
            itemGroup.init("", "", "Все", onGroupSelect);
        }
        // For example, "a#b#" splits into "a", "b" and an empty string, and the empty part is
        // skipped.
        string[] allgr = Main.User.getStringPref("mygr").Split("#");
        foreach (string gr in allgr)
        {
            if (gr != "")
            {
                groupList.Add(gr);
            }
            if (gr != "" && groupScroll != null && showgroup)
            {
                itemGroup = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                itemGroup.init(gr, "", gr, onGroupSelect);
                // When no chip has been chosen yet, the first saved group is selected
                // automatically, which also redraws the user list.
                if (selectedGroup == null)
                    onGroupSelect(itemGroup);
            }
        }

        if (groupField!=null)
        {
            groupField.text = ChatData.groupText(groupList);
        }

    }



    public override void onShowed()
    {
        // This first draw may show nothing: showUsers returns early when there are no groups, no
        // filter and no search text.
        showUsers();
        base.onShowed();
    }


    public void onUpdateUsers()
    {
        Main.Instance.dataLoader.loadUsers(null);
        
        Queries.getUsers(0, 10000, (data) =>
        {
            // The reply replaces the cached global users, saves them, and redraws with an empty
            // search.
            Main.User.updateGlobalUsers(data);
            GlobalUser.saveAllUsers();
            showUsers();
            
        },
        (data) =>
        {

        });

    }

    private void onGroupSelect(ShowMenuGroup gr)
    {
        if (selectedGroup != null)
        {
            selectedGroup.Select(false);
        }
        selectedGroup = gr;
        selectedGroup.Select(true);
        showUsers();
    }

    private void showUsers(string _val="")
    {
        bool isgroup = false;
        if (groupList.Count > 0)
            isgroup = true;
        // This returns before the scroll is cleared, so the earlier rows stay on screen.
        if(!isgroup && filter == null && _val.Length<1)
            return;
        // Global users are keyed by id string and allUsers entries by code. Dictionary.Add throws
        // if the same key comes up twice across both passes.
        Dictionary<string, ShowUser> sortKey = new Dictionary<string, ShowUser>();
        List<string> allUserCode = new List<string>();
        string search = _val.ToLower();

        BaseUtils.RemoveAllChildren(userScroll.transform);

        int count = 0;
        
        
        foreach (var _user in Main.User.globalUsers)
        {
            if (filter != null && filter.ContainsKey("role") && _user.Value.role != filter["role"])
                continue;
            if (groupList.Count > 0 && !groupList.Contains(_user.Value.group))
                continue;
            // For global users the search matches name or email, separated by a space. The
            // allUsers pass matches name only.
            string name = _user.Value.name.ToLower()+" "+ _user.Value.email.ToLower();

            if (selectedGroup != null && selectedGroup.group != "" && selectedGroup.group != _user.Value.group)
                continue;
            if (search == "" || (search != "" && name.IndexOf(search) > -1))
            {
                ShowUser item = AssetManager.getPrefab("Objects/GlobalUserFind", userScroll.transform).GetComponent<ShowUser>();
                item.init(_user.Value, onOk);
                sortKey.Add(_user.Value.id.ToString(), item);
                // The shown user's code is recorded so that the allUsers pass skips the same
                // person.
                allUserCode.Add(AllUser.setCode(_user.Value.code, _user.Value.role));
                count++;
            }

            // Stops after 301 rows. The allUsers pass resets count and adds at most 151 more.
            if (count > 300)
                break;
        }
        if (toggleAll.state)
        {
            count = 0;
            foreach (var _user in Main.User.allUsers)
            {
                if (allUserCode.Contains(_user.Value.code))
                    continue;
                if (filter != null && filter.ContainsKey("role") && _user.Value.role != filter["role"])
                    continue;
                if (groupList.Count > 0 && !groupList.Contains(_user.Value.group))
                    continue;
                string name = _user.Value.name.ToLower();

                if (selectedGroup != null && selectedGroup.group != "" && selectedGroup.group != _user.Value.group)
                    continue;
                if (search == "" || (search != "" && name.IndexOf(search) > -1))
                {
                    ShowUser item = AssetManager.getPrefab("Objects/GlobalUserFind", userScroll.transform).GetComponent<ShowUser>();
                    item.init(_user.Value, onOkAll);
                    sortKey.Add(_user.Value.code, item);
                    count++;
                }

                if (count > 150)
                    break;
            }
        }
        var siblingIndex = 0;
        // The rows are reordered by ascending userSort, with sibling indices counted from 0.
        foreach (var sortedUser in sortKey.OrderBy(x => x.Value.userSort).ToDictionary(x => x.Key, x => x.Value))
        {
            sortedUser.Value.transform.SetSiblingIndex(siblingIndex);
            siblingIndex++;
        }

    }

    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }



    public void onOk(GlobalUser user)
    {
        close_callback = null;
        if (callback != null) {
            callback(user);
        }
        if (closeAfterSelect)
            onClose();
    }

    /// <summary>
    /// Rows from allUsers do not call the callback; they only close the window, and only when
    /// closeAfterSelect is set.
    /// </summary>
    public void onOkAll(AllUser user)
    {
        close_callback = null;
        if (closeAfterSelect)
            onClose();
    }
}
