/*
 * Shows a grid of attendance and marks for one chat, with a list of groups, a header row of
 * lessons, a column of users and a body of per-user cells. init asks the server for lesson data,
 * and only after the reply does initialize build the group buttons and select one. Selecting a
 * group calls drawPars, which rebuilds the rows and columns for that group. Three scroll views are
 * kept in step by listeners. parLines and ballUsers are rebuilt on every draw, and the grading
 * handler (OnSetPar) and the sorting handler (sortLines) both read them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Logic;
using SimpleJSON;
using System;
using ExternalScripts;
using TMPro;

public class ShowParsPanel : MonoBehaviour
{

    public TMP_Text parHeaderText;
    public ScrollRect headerScroll;
    public ScrollRect parsScroll;
    public ScrollRect userScroll;
    public ScrollRect groupScroll;
    public ShowToggle toggleSubgroup;
    public ContentSizeFitter parsSize;
    /// <summary>
    /// Maps each shown user to their name row; sortLines reorders these rows and, through
    /// ShowUser.parLine, the matching grid rows.
    /// </summary>
    Dictionary<AllUser, ShowUser> ballUsers;
    /// <summary>
    /// Keyed by AllUser.setCode(code, role), so a user reached twice during one draw gets only one
    /// row; grading iterates these rows and their parsDays.
    /// </summary>
    Dictionary<string, ShowParLine> parLines;
    /// <summary>
    /// While this is null, drawPars builds no rows and no lesson columns.
    /// </summary>
    ShowMenuGroup selectedGroup = null;
    /// <summary>
    /// The cell last opened in the editor; the editor's send callback reads this field when it
    /// fires, not when the window opens.
    /// </summary>
    ShowParDay selectedParDay = null;
    ChatData chatData;
    static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));
    /// <summary>
    /// When true, the group list has one entry per subgroup and rows and lessons are filtered by
    /// subgroup too; the toggle holds the inverse, so init passes !showSubgr and OnSwitchSubgroup
    /// sets showSubgr from !state.
    /// </summary>
    public bool showSubgr = true;
    public static string selectedMarker = "";

    void Start()
    {

    }

    /// <summary>
    /// Listener wiring runs at once, while the group list waits for the reply; each handler is
    /// removed before it is added, so calling init again does not stack duplicate scroll handlers.
    /// </summary>
    public void init(ChatData chat, string group)
    {
        this.chatData = chat;
        // The group list is built only after the server reply has updated the user data. A failed
        // request leaves the panel empty and says so.
        Queries.getPars(chat.id, (data) =>
        {
            Main.User.update(data, false);
            initialize();
        }, (mess) =>
        {
            WindowInfo.showInfo("Ошибка", "Ошибка получения данных", "Ok", "WindowInfoAlert");
        });
        userScroll.onValueChanged.RemoveAllListeners();
        userScroll.onValueChanged.AddListener(OnUserScroll);
        headerScroll.onValueChanged.RemoveAllListeners();
        headerScroll.onValueChanged.AddListener(OnHeaderScroll);
        parsScroll.onValueChanged.RemoveAllListeners();
        parsScroll.onValueChanged.AddListener(OnParsScroll);
        toggleSubgroup.init(OnSwitchSubgroup, !showSubgr);
    }

    /// <summary>
    /// Clearing selectedGroup lets initialize select the first entry of the rebuilt list; the final
    /// drawPars still clears the grid if the new list selected nothing.
    /// </summary>
    public void OnSwitchSubgroup()
    {
        toggleSubgroup.onSwitch(showSubgr);
        selectedGroup = null;
        // Read after onSwitch so the new toggle state decides the mode.
        showSubgr = !toggleSubgroup.state;
        initialize();
        drawPars();
    }

    /// <summary>
    /// The body follows the user column vertically and the header horizontally, and a drag in the
    /// body is mirrored back to both.
    /// </summary>
    public void OnUserScroll(Vector2 pos)
    {
        parsScroll.verticalNormalizedPosition = userScroll.verticalNormalizedPosition;
    }

    public void OnHeaderScroll(Vector2 pos)
    {
        parsScroll.horizontalNormalizedPosition = headerScroll.horizontalNormalizedPosition;
    }

    public void OnParsScroll(Vector2 pos)
    {
        userScroll.verticalNormalizedPosition = parsScroll.verticalNormalizedPosition;
        headerScroll.horizontalNormalizedPosition = parsScroll.horizontalNormalizedPosition;
    }

    /// <summary>
    /// Admins get an extra entry with empty group and subgroup and see every group; other users see
    /// only the entry or entries for Main.User.group. Without a group scroll nothing is built or
    /// selected, so the grid stays empty.
    /// </summary>
    void initialize()
    {
        if (groupScroll != null)
        {
            BaseUtils.RemoveAllChildren(groupScroll.content.transform);
            ShowMenuGroup group = null;
            // For admins the all-groups entry is built first, but the first selection happens
            // inside the loop, so it is chosen only when groupList is empty.
            if (chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN)
            {
                group = Base.AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                group.init("", "", "Все", onGroupSelect);
            }
            foreach (string gr in chatData.groupList.OrderBy(x => x).ToList())
            {
                if (chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN || Main.User.group == gr)
                {
                    if (showSubgr)
                    {
                        // Subgroup count comes from Main.User.groups, defaulting to 1; for example
                        // "3" builds entries for subgroups "1", "2" and "3".
                        int subCount = 1;
                        if (Main.User.groups.ContainsKey(gr))
                        {
                            subCount = BaseUtils.toInt(Main.User.groups[gr]);
                        }
                        for (int j = 1; j <= subCount; j++)
                        {
                            group = Base.AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                            group.init(gr, j.ToString(), AllTypes.getGroupText(gr, j.ToString()), onGroupSelect);
                        }
                    }
                    else
                    {
                        group = Base.AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                        group.init(gr, "", gr, onGroupSelect);
                    }
                    // Only the first entry built while nothing is selected gets selected: in
                    // subgroup mode that is the last subgroup of the first group, since the inner
                    // loop has already run.
                    if (selectedGroup == null)
                    {
                        onGroupSelect(group);
                    }
                }
            }
            // For a student the last entry built is selected again, so with subgroups 1 to 3 the
            // grid ends on subgroup 3.
            if (group != null && chatData.userStatus(-1) == AllTypes.CHATUSER_STUDENT)
            {
                onGroupSelect(group);
            }
        }
    }

    /// <summary>
    /// Prefills the new lesson with the selected group name, never the subgroup; the all-groups
    /// entry passes an empty group. The grid is redrawn when the edit window calls back.
    /// </summary>
    void onAddPar()
    {
        string gr = "";
        if (selectedGroup != null)
        {
            gr = selectedGroup.group;
        }
        WindowEditPar.show(chatData, null, gr, false, () =>
        {
            drawPars();
        });
    }

    /// <summary>
    /// Expects a non-null entry, since Select is called on it; the previous entry is unmarked
    /// before the new one is marked and drawn.
    /// </summary>
    void onGroupSelect(ShowMenuGroup gr)
    {
        if (selectedGroup != null)
        {
            selectedGroup.Select(false);
        }
        selectedGroup = gr;
        selectedGroup.Select(true);
        drawPars();
    }

    void drawPars()
    {
        // The size fitter is off while children are replaced and back on after
        // ForceUpdateCanvases, so it fits the finished grid.
        if (parsSize != null)
        {
            parsSize.enabled = false;
        }
        BaseUtils.RemoveAllChildren(headerScroll.content.transform);
        BaseUtils.RemoveAllChildren(parsScroll.content.transform);
        BaseUtils.RemoveAllChildren(userScroll.content.transform);
        parLines = new Dictionary<string, ShowParLine>();
        ballUsers = new Dictionary<AllUser, ShowUser>();

        foreach (string gr in chatData.groupList.OrderBy(x => x).ToList())
        {
            if (Main.User.groupUsers.ContainsKey(gr))
            {
                // Rows come out group by group in sorted group order, and by user name within each
                // group.
                foreach (var user in Main.User.groupUsers[gr].OrderBy(x => x.Value.name).ToList())
                {
                    try
                    {
                        if (selectedGroup == null)
                        {
                            continue;
                        }
                        //Если выбрана виртуальная группа и группа подкласса
                        if (selectedGroup != null && selectedGroup.group != "" && selectedGroup.group != user.Value.group)
                        {
                            continue;
                        }
                        // A user with subgroup "0" appears in every subgroup of their group; for
                        // example, with subgroup "2" selected, users in "2" and "0" are shown and
                        // users in "1" are not.
                        if (selectedGroup != null && selectedGroup.group != "" && showSubgr && selectedGroup.subgroup != user.Value.subgroup && user.Value.subgroup != "0")
                        {
                            continue;
                        }
                        string code = AllUser.setCode(user.Value.code, user.Value.role);
                        // The first occurrence of a code wins; later users with the same code add
                        // no row.
                        if (!parLines.ContainsKey(code))
                        {
                            var userLine = Base.AssetManager.getPrefab("Objects/ParLineUser", userScroll.content.transform).GetComponent<ShowUser>();
                            // Clicking a row opens user info only when the row carries a user
                            // object.
                            userLine.init(user.Value, (usr) =>
                            {
                                if (usr != null)
                                {
                                    if (usr.user != null)
                                    {
                                        WindowUserInfo.show(usr.user.id);
                                    }
                                }
                            });
                            ballUsers.Add(user.Value, userLine);
                            var parLine = Base.AssetManager.getPrefab("Objects/ParLine", parsScroll.content.transform).GetComponent<ShowParLine>();
                            parLine.init(user.Value, null);
                            parLines.Add(code, parLine);
                            parLine.parsDays = new List<ShowParDay>();
                            // Linking the rows lets sortLines move the name row and the grid row
                            // together.
                            userLine.parLine = parLine;
                        }
                    }
                    catch
                    {
                        // An exception while building one user's row is logged, and the loop goes
                        // on with the next user.
                        UnityEngine.Debug.Log("Error");
                    }
                }
            }
        }
        //drawing pars header
        foreach (var par in chatData.Pars.OrderBy(x => x.Value.time).ToList())
        {
            // Example: with group A, subgroup 2 selected in subgroup mode, lessons for "A 2" and
            // lessons for "A" with no subgroup show, while "A 1" and "B" do not. With the
            // all-groups entry, whose group is empty, only lessons with an empty group pass.
            if (selectedGroup != null)
            {
                // A lesson with an empty group is shown for every group. Otherwise its group, the
                // part before a space, must match the selected group. In subgroup mode, a lesson
                // that has a subgroup must equal the group name, a space, and the subgroup number.
                if (par.Value.group != "" && ((selectedGroup != null && selectedGroup.group != par.Value.group.Split(" ")[0]) || (selectedGroup != null && selectedGroup.group != "" && showSubgr && par.Value.subgr != "" && selectedGroup.group + " " + selectedGroup.subgroup != par.Value.group)))
                {
                    continue;
                }
            }
            else
            {
                continue;
            }
            // Only lessons with STATUS_ON get a column: one header plus one cell in every row.
            if (par.Value.status == AllTypes.STATUS_ON)
            {
                var parDay = Base.AssetManager.getPrefab("Objects/ParDayHeader", headerScroll.content.transform).GetComponent<ShowParDay>();

                // A graded lesson's header offers sorting and the fill-from-attendance action; any
                // other header opens the lesson editor on click.
                if (par.Value.isBallPar)
                {
                    parDay.initHeader(chatData, par.Value, null, OnSortPar, OnSetPar);
                }
                else
                {
                    parDay.initHeader(chatData, par.Value, OnSelectHeader, null, null);
                }
                // Cells are appended to each row in the same order as the headers, so columns line
                // up; parsDays keeps them for grading.
                foreach (var p in parLines)
                {
                    parDay = Base.AssetManager.getPrefab("Objects/ParDay", p.Value.parDayContainer.transform).GetComponent<ShowParDay>();
                    if (par.Value.isBallPar)
                    {
                        parDay.init(p.Value.user, chatData, par.Value, OnSelectPar, OnChangePar);
                    }
                    else
                    {
                        parDay.init(p.Value.user, chatData, par.Value, OnSelectPar, OnChangePar);
                    }
                    p.Value.parsDays.Add(parDay);
                }
            }
        }
        // The add-lesson column appears only for admins and only when at least one row was built.
        if (parLines.Count > 0 && chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN)
        {
            var parDay = Base.AssetManager.getPrefab("Objects/ParDayHeader", headerScroll.content.transform).GetComponent<ShowParDay>();
            parDay.text.text = "+";
            if (parDay.textTime != null)
            {
                parDay.textTime.gameObject.SetActive(false);
            }
            if (parDay.btnSort != null)
            {
                parDay.btnSort.gameObject.SetActive(false);
            }
            if (parDay.btnSet != null)
            {
                parDay.btnSet.gameObject.SetActive(false);
            }
            var theme = parDay.background.gameObject.GetComponent<ThemeElement>();
            if (theme != null)
            {
                theme.enabled = false;
            }
            parDay.background.color = new Color(0.5f, 1f, 0.5f);
            // Clearing the prefab's click listeners leaves onAddPar as the only action.
            parDay.btnClick.onClick.RemoveAllListeners();
            parDay.btnClick.onClick.AddListener(onAddPar);
        }
        Canvas.ForceUpdateCanvases();
        if (parsSize != null)
        {
            parsSize.enabled = true;
        }
    }

    void OnSetPar(ShowParDay showPar)
    {
        // Without an authorised device nothing is graded; the prompt sets needAuthDevice whether
        // it is accepted or declined, and only acceptance opens user settings.
        if (!Main.User.isAuthDevice)
        {
            WindowInfo.show("Внимание", 
                "В целях безопасности необходимо авторизировать данное устройство",
                "Зайдите в настройки пользователя и нажмите 'Подключить устройство'", "Подключить", "Закрыть",
                 (state) =>
                {
                    Main.User.needAuthDevice = true;
                    if (state)
                    {
                        CommonWindow.CloseAllWindows();
                        WindowUserSett.show();
                    }
                }, "WindowInfoFull");
            return;
        }
        // The period starts at the previous control type in AllTypes.TYPE_CONTROL_PAR. For a type
        // at index 2, prevTime is the earliest lesson of the type at index 1. An index of 0 or -1
        // leaves prevTime at 0, so the period runs from the start.
        int prevTime = 0;
        int curTime = showPar.par.time;
        int typeIndex = AllTypes.TYPE_CONTROL_PAR.IndexOf(showPar.par.type);
        if (typeIndex > 0)
        {
            string prev = AllTypes.TYPE_CONTROL_PAR[typeIndex - 1];
            foreach (var par in chatData.Pars.OrderBy(x => x.Value.time).ToList())
            {
                if (par.Value.type == prev)
                {
                    prevTime = par.Value.time;
                    break;
                }
            }
        }
        string prevDate = "начала семестра";
        if (prevTime > 0)
        {
            prevDate = BaseUtils.TimeToString(prevTime, "dd.MM.yyyy");
        }
        WindowInfo.show("Внимание",
            "Оценки будут выставлены \n в соответсвии с посещаемостью\n занятий за период\n c " + prevDate + " по " + BaseUtils.TimeToString(curTime, "dd.MM.yyyy"),
            "Выставить оценки ?",
            "Да", "Нет",
            (state) =>
            {
                if (state)
                {
                    // markers holds the computed grade per user code, and curMarkers holds the
                    // mark already stored in the graded column.
                    Dictionary<string, string> markers = new Dictionary<string, string>();
                    Dictionary<string, string> curMarkers = new Dictionary<string, string>();
                    foreach (var line in parLines)
                    {
                        float sum = 0;
                        float nv = 0;
                        string userCode = line.Value.user.code;
                        foreach (var par in line.Value.parsDays)
                        {
                            // Both bounds are strict, so the control lesson itself and a lesson
                            // exactly at prevTime are not counted. Only cells drawn for the
                            // current group count, which leaves out hidden and non-STATUS_ON
                            // lessons.
                            if (par.par.time > prevTime && par.par.time < curTime)
                            {
                                // A cell with no record still counts as a lesson attended.
                                if (par.paruser != null)
                                {
                                    // A comment listed in AllTypes.NOT_BALL_TK counts as one
                                    // absence.
                                    if (AllTypes.NOT_BALL_TK.Contains(par.paruser.comment))
                                    {
                                        nv++;
                                    }
                                    else if (par.paruser.comment == "1/2")
                                    {
                                        nv += 0.5f;
                                    }
                                }
                                sum++;
                            }
                            if (par.par == showPar.par)
                            {
                                if (par.paruser != null)
                                {
                                    curMarkers.Add(userCode, par.paruser.ball);
                                }
                            }
                        }
                        // Attendance grade on a 0–5 scale: 5 × (lessons in the period − absences)
                        // / lessons. Example: 10 lessons, 2 entries counted as absent and one
                        // "1/2" give 5 × (10 − 2.5) / 10 = 3.75, written as "3.8". A comma decimal
                        // separator from the current culture is turned into a dot so the value
                        // compares with stored marks as text. With no lessons in the period there
                        // is nothing to grade from, so no mark is set.
                        if (sum > 0) markers.Add(userCode, (5 * (sum - nv) / sum).ToString("0.0").Replace(",", "."));
                    }
                    //set to server pars if markers != curmarkers
                    Dictionary<string, string> setMarkers = new Dictionary<string, string>();
                    // Only new or changed marks are sent; a stored "3.8" that equals the computed
                    // "3.8" is left alone.
                    foreach (var m in markers)
                    {
                        if (!curMarkers.ContainsKey(m.Key))
                        {
                            setMarkers.Add(m.Key, m.Value);
                        }
                        else if (curMarkers[m.Key] != m.Value)
                        {
                            setMarkers.Add(m.Key, m.Value);
                        }
                    }
                    // When nothing changed, no request is made. On success the data is refreshed
                    // and the grid redrawn.
                    if (setMarkers.Count > 0)
                    {
                        Queries.editParList(showPar.chat.id, showPar.par.id.ToString(),
                                setMarkers,
                                (data) =>
                                {
                                    Main.User.update(data, false);
                                    drawPars();
                                    WindowLoading.hide();
                                },
                                (data) =>
                                {
                                    WindowLoading.hide();
                                }
                            );
                    }
                } // if state
            }, "WindowInfo");
    }

    /// <summary>
    /// The header last chosen for sorting; it stays set, so later cell edits re-sort by it.
    /// </summary>
    ShowParDay curSortPar;

    void OnSortPar(ShowParDay showPar)
    {
        curSortPar = showPar;
        sortLines();
    }

    /// <summary>
    /// Re-sorts after a cell change, but only once a sort column has been chosen.
    /// </summary>
    void OnChangePar(ShowParDay showPar)
    {
        if (curSortPar != null)
        {
            sortLines();
        }
    }

    /// <summary>
    /// Each shown user's mark in the chosen lesson is looked up by user code, and an "s_" prefixed
    /// entry takes precedence when both exist. A user with no entry sorts as 0. Users are then
    /// placed in ascending order, so marks 4, none and 3.5 give the order none, 3.5, 4.
    /// </summary>
    void sortLines()
    {
        if (curSortPar != null)
        {
            Dictionary<ShowUser, float> sort = new Dictionary<ShowUser, float>();
            float ball = 0;
            foreach (var user in ballUsers)
            {
                ball = 0;
                string userCode = user.Value.userCode;
                ChatParUser parUser = null;
                if (curSortPar.par.parUser.ContainsKey(userCode))
                {
                    parUser = curSortPar.par.parUser[userCode];
                }
                if (curSortPar.par.parUser.ContainsKey("s_" + userCode))
                {
                    parUser = curSortPar.par.parUser["s_" + userCode];
                }
                if (parUser != null)
                {
                    ball = BaseUtils.toFloat(parUser.ball);
                }
                sort.Add(user.Value, ball);
            }
            sort = sort.OrderBy(obj => obj.Value).ToDictionary(obj => obj.Key, obj => obj.Value);
            int i = 0;
            foreach (var user in sort)
            {
                // The same sibling index goes to the name row and its grid row so the two columns
                // stay aligned; the object name records the rank.
                user.Key.gameObject.name = i.ToString();
                user.Key.gameObject.transform.SetSiblingIndex(i);
                user.Key.parLine.gameObject.transform.SetSiblingIndex(i);
                i++;
            }
        }
    }

    /// <summary>
    /// Only admins can edit cells. Graded lessons also need an authorised device and must still be
    /// open, and they use a separate window with BALL_VALID validation. The editor starts from the
    /// cell's current mark and comment.
    /// </summary>
    void OnSelectPar(ShowParDay par)
    {
        if (chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN)
        {
            if (par.par.isBallPar && !Main.User.isAuthDevice)
            {
                WindowInfo.show("Внимание", 
                    "В целях безопасности необходимо авторизировать данное устройство",
                    "Зайдите в настройки пользователя и нажмите 'Подключить устройство'", "Подключить", "Закрыть",
                    (state) =>
                    {
                        Main.User.needAuthDevice = true;
                        if (state)
                        {
                            CommonWindow.CloseAllWindows();
                            WindowUserSett.show();
                        }
                    }, "WindowInfoFull");
                return;
            }
            selectedParDay = par;
            string marker = "";
            string comment = "";
            if (par.paruser != null)
            {
                marker = par.paruser.ball;
                comment = par.paruser.comment;
            }
            string window = "WindowParString";
            if (par.par.isBallPar)
            {
                if (par.par.status != AllTypes.STATUS_ON)
                {
                    WindowInfo.showInfo("Ведомость", "Данная ведомость закрыта", "Ok", "WindowInfo");
                    return;
                }
                window = "WindowParStringBall";
            }
            var pString = WindowParString.show(marker, comment,
                (marker, comment) =>
                {
                    if (selectedParDay != null)
                    {
                        selectedParDay.onSend(marker, comment);
                    }
                }, window);
            // The editor header shows the user's name and the lesson's date, time and message.
            pString.selectedUserText.text = par.user.name;
            pString.selectedParText.text = BaseUtils.TimeToString(par.par.time, "dd.MM\nHH:mm") + "\n" + par.par.mess;
            if (par.par.isBallPar)
            {
                pString.validation = AllTypes.BALL_VALID;
            }
        }
    }

    /// <summary>
    /// Only admins can open a lesson from its header. The editor gets the lesson's own group, and
    /// the grid is redrawn on its callback.
    /// </summary>
    void OnSelectHeader(ChatPar par)
    {
        if (chatData.userStatus(-1) == AllTypes.CHATUSER_ADMIN)
        {
            WindowEditPar.show(chatData, par, par.group, false, () =>
            {
                drawPars();
            });
        }
    }
}
