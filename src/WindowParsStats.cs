/*
 * Shows per-student statistics for a chat: a list of groups to pick from and, for the picked
 * group, one line per student with their marks, comments and average mark. init builds the group
 * list and selects a default, which triggers a first draw. It then loads the chat's pars from the
 * server if none are cached, and draws again. drawPars gathers each student's marks across the
 * pars in time order, then goes through each group's users alphabetically and keeps only the
 * students that match the selected group.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Logic;
using UnityEngine;
using UnityEngine.UI;

public class WindowParsStats : CommonWindow {
    /// <summary>
    /// Marks and comments for one student, keyed by user code in drawPars and kept in the time
    /// order of the pars.
    /// </summary>
    public class userStats {
        public List<string> balls;

        public List<string> comment;
    }

    public ScrollRect parsScroll;

    /// <summary>
    /// Rebuilt on each drawPars and keyed by user code, so a student listed in several groups gets
    /// only one line.
    /// </summary>
    private Dictionary<string, ShowParLine> parLines;

    public ScrollRect groupScroll;

    public ShowToggle toggleSubgroup;

    private ShowMenuGroup selectedGroup;

    private ShowParDay selectedParDay;

    protected ChatData chatData;

    /// <summary>
    /// When true, each group is split into subgroup entries and users are also filtered by
    /// subgroup.
    /// </summary>
    private bool showSubgr;

    public static void show(ChatData _chat, System.Action _close, string pref = "WindowParsStats") {
        if (Main.useCache) {
            return;
        }
        
        if (isWindowOpen(pref)) {
            return;
        }
        
        var go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 0f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowParsStats>();
        window.name = pref;
        window.addBack(go);
        window.chatData = _chat;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }

    public override void init() {
        base.init();

        if (groupScroll != null) {
            BaseUtils.RemoveAllChildren(groupScroll.content.transform);
            ShowMenuGroup showMenuGroup = null;

            // Chat admins get an extra "Все" entry with an empty group, which drawPars treats as
            // covering every group.
            if (chatData.userStatus() == AllTypes.CHATUSER_ADMIN) {
                showMenuGroup = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                showMenuGroup.init("", "", "Все", onGroupSelect);
            }

            foreach (string gr in (from x in chatData.groupList
                orderby x
                select x).ToList()) {
                // Users who are not chat admins see only the group that matches their own.
                if (chatData.userStatus() != AllTypes.CHATUSER_ADMIN && Main.User.group != gr) {
                    continue;
                }

                if (showSubgr) {
                    int subCount = 1;

                    // The number of subgroups comes from Main.User.groups and defaults to 1. For
                    // example, a value of "2" gives entries for subgroups 1 and 2.
                    if (Main.User.groups.ContainsKey(gr)) {
                        subCount = BaseUtils.toInt(Main.User.groups[gr]);
                    }

                    for (int i = 1; i <= subCount; i++) {
                        showMenuGroup = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                        showMenuGroup.init(gr, i.ToString(), AllTypes.getGroupText(gr, i.ToString()), onGroupSelect);
                    }
                } else {
                    showMenuGroup = AssetManager.getPrefab("Objects/SimpleGroup", groupScroll.content.transform).GetComponent<ShowMenuGroup>();
                    showMenuGroup.init(gr, "", gr, onGroupSelect);
                }

                // The first entry built in the loop becomes the default selection. For admins that
                // is the first real group, not the all-groups entry.
                if (selectedGroup == null) {
                    onGroupSelect(showMenuGroup);
                }
            }

            // Students instead get the last entry built selected, which is their own group or its
            // last subgroup.
            if (showMenuGroup != null && chatData.userStatus() == AllTypes.CHATUSER_STUDENT) {
                onGroupSelect(showMenuGroup);
            }
        }

        // An empty Pars means nothing is cached yet, so drawPars runs again once the reply has
        // updated the user data.
        if (chatData.Pars.Count == 0) {
            Queries.getPars(chatData.id,
                delegate (SimpleJSON.JSONNode data) {
                    Main.User.update(data);
                    drawPars();
                },
                delegate (string mess) {
                    WindowInfo.showInfo("Ошибка", "Ошибка получения данных", "Ok", "WindowInfoAlert");
                });
        } else {
            drawPars();
        }
    }

    private void onGroupSelect(ShowMenuGroup gr) {
        // Only one entry is marked as selected at a time, and every selection redraws the lines.
        if (selectedGroup != null) {
            selectedGroup.Select(set: false);
        }

        selectedGroup = gr;
        selectedGroup.Select(set: true);
        drawPars();
    }

    private void drawPars() {
        BaseUtils.RemoveAllChildren(parsScroll.content.transform);
        Dictionary<string, userStats> stats = new Dictionary<string, userStats>();

        foreach (var par in chatData.Pars.OrderBy((KeyValuePair<int, ChatPar> x) => x.Value.time).ToList()) {
            foreach (var mark in par.Value.parUser) {
                // Pars with isBallPar set are skipped, as are marks whose ball and comment are
                // both empty.
                if (!par.Value.isBallPar && !BaseUtils.isStringEmpty(mark.Value.ball + mark.Value.comment)) {
                    string ucode = mark.Value.ucode;

                    if (!stats.ContainsKey(ucode)) {
                        stats[ucode] = new userStats {
                            balls = new List<string>(),
                            comment = new List<string>()
                        };
                    }

                    // A mark equal to BALL_PLUS still creates the student's stats entry but is
                    // neither listed nor averaged. The same value in the comment is dropped as
                    // well.
                    if (!BaseUtils.isStringEmpty(mark.Value.ball) && mark.Value.ball != AllTypes.BALL_PLUS) {
                        stats[ucode].balls.Add(mark.Value.ball);
                    }

                    if (!BaseUtils.isStringEmpty(mark.Value.comment) && mark.Value.comment != AllTypes.BALL_PLUS) {
                        stats[ucode].comment.Add(mark.Value.comment);
                    }
                }
            }
        }

        parLines = new Dictionary<string, ShowParLine>();

        foreach (var gr in (from x in chatData.groupList
            orderby x
            select x).ToList()) {
            if (!Main.User.groupUsers.ContainsKey(gr)) {
                continue;
            }

            var sortedUsers = (from x in Main.User.groupUsers[gr]
                orderby x.Value.name
                select x).ToList();

            int num = 1;

            foreach (var groupUser in sortedUsers) {
                try {
                    // With no group selected, no lines are drawn.
                    if (selectedGroup == null) {
                        continue;
                    }

                    if (selectedGroup != null && selectedGroup.group != "" && selectedGroup.group != groupUser.Value.group) {
                        continue;
                    }

                    // With subgroups on, a user outside the selected subgroup is skipped unless
                    // their subgroup is "0", which shows in every subgroup.
                    if (selectedGroup != null && selectedGroup.group != "" && showSubgr && selectedGroup.subgroup != groupUser.Value.subgroup && groupUser.Value.subgroup != "0") {
                        continue;
                    }

                    if (groupUser.Value.role != AllTypes.ROLE_STUDENT) {
                        continue;
                    }

                    string code = groupUser.Value.code;

                    if (!parLines.ContainsKey(code)) {
                        var parLine = AssetManager.getPrefab("Objects/ParLineUserStats", parsScroll.content.transform).GetComponent<ShowParLine>();

                        parLine.init(groupUser.Value, delegate (AllUser usr) {
                            if (usr != null && usr.user != null) {
                                WindowUserInfo.show(usr.user.id);
                            }
                        });

                        // num restarts at 1 for each group and advances for every user that passes
                        // the filters. That includes a user already drawn from an earlier group,
                        // so the numbering can skip.
                        parLine.showUser.setNum(num);

                        if (stats.ContainsKey(groupUser.Value.code)) {
                            // The average uses only the listed marks. For "4" and "5" the sum is 9
                            // over 2, which shows "4.5". With no marks the count becomes 1, so the
                            // average shows "0.0" instead of dividing by zero.
                            float ballSum = 0f;
                            float ballCount = 0f;

                            foreach (string ball in stats[code].balls) {
                                if (!BaseUtils.isStringEmpty(ball)) {
                                    ballSum += BaseUtils.toFloat(ball);
                                    ballCount += 1f;
                                }
                            }

                            if (ballCount == 0f) {
                                ballCount = 1f;
                            }

                            parLine.setStats(string.Join(", ", stats[code].balls.ToArray()), string.Join(", ", stats[code].comment.ToArray()), (ballSum / ballCount).ToString("0.0"));
                        } else {
                            // A student with no marks or comments gets empty fields.
                            parLine.setStats("", "", "");
                        }

                        parLines.Add(code, parLine);
                    }
                } catch {
                    Debug.Log("Error");
                }

                num++;
            }
        }
    }
}
