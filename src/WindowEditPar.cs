/*
 * Edits an existing par of a chat, or creates a new one, for a given group. show builds the window
 * from a prefab, stores the chat, par, group and ball-mode flag, and subscribes to the chat's
 * OnDelete so the window closes when the chat is deleted; OnDestroy removes that handler. init
 * loads the date, check time, message, type, status and size from the par, or uses defaults, and
 * in ball mode builds the type list from CATEGORY_BALLS with droplistKey kept parallel to it. onOk
 * needs an authorized device and sends a form through Queries.editPar only for chat admins;
 * everyone else just closes the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Show.Object;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class WindowEditPar : CommonWindow
{
    [SerializeField]
    public Button btnCalendartime, btnFindControl;
    public TMP_Text groupText, Calendartime, Checktime;
    public TMP_InputField mess;
    public Button btnAddChecktime;
    public TMP_Dropdown type, parStatus;
    public TMP_InputField sizePar;
    /// <summary>
    /// time is the par's date and chktime its check time; both are sent as timestamps and shown by
    /// updateTime.
    /// </summary>
    DateTime time, chktime;
    /// <summary>
    /// discName and examType stay empty unless ball mode fills them, but onOk always sends both.
    /// </summary>
    private string group, discName = "", examType = "";
    private bool isBalls;
    /// <summary>
    /// Stays unknown until init reads the user's role from chatData; onOk saves only when it equals
    /// CHATUSER_ADMIN.
    /// </summary>
    private int userStatus = AllTypes.CHATUSER_UNKNOWN;
    private Action callback;
    private ChatPar chatPar;
    private ChatData chatData;
    /// <summary>
    /// Built only in ball mode: entry i is the category key of type option i, so the selected key
    /// is droplistKey[type.value].
    /// </summary>
    private List<string> droplistKey;

    /// <summary>
    /// prefab lets another layout reuse this component; init and onOk null-check the optional
    /// widgets for that reason.
    /// </summary>
    public static void show(ChatData chatData, ChatPar chatPar, string _group, bool _balls, Action callback = null, string prefab = "WindowEditPar")
    {
        var gb = AssetManager.getWindowPrefab(prefab, Main.WindowParent);
        var rt = gb.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);
        var win = gb.GetComponent<WindowEditPar>();
        win.addBack(gb);
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.chatData = chatData;
        win.chatPar = chatPar;
        win.group = _group;
        win.isBalls = _balls;
        win.onShow();
        // Subscribed here and removed in OnDestroy, so a deleted chat closes this window through
        // chatDelete.
        win.chatData.OnDelete += win.chatDelete;
    }

    public override void init()
    {
        base.init();
        if (btn_ok != null)
        {
            this.btn_ok .onClick.RemoveAllListeners();
            btn_ok.onClick.AddListener(onOk);
        }
        if (btnCalendartime != null)
        {
            btnCalendartime.onClick.RemoveAllListeners();
            btnCalendartime.onClick.AddListener(() =>
            {
                // The picker opens on the current date, and the chosen day replaces time and
                // refreshes the labels.
                WindowSelectDay.show(time, ((curtime) =>
                {
                    this.time = curtime;
                    updateTime();
                }));
            });
        }

        if (btnFindControl != null)
        {
            btnFindControl.gameObject.SetActive(isBalls);
            btnFindControl.onClick.RemoveAllListeners();
            btnFindControl.onClick.AddListener(() =>
            {
                // Resets the date to the control day for the group and the selected type key; the
                // button is visible only in ball mode, where droplistKey exists.
                time = Model.getDayOfControl(group, droplistKey[type.value]);
                updateTime();
            });
        }

        if (btnAddChecktime != null)
        {
            btnAddChecktime.onClick.RemoveAllListeners();
            btnAddChecktime.onClick.AddListener(() =>
            {
                // Each press moves the check time to at least now and then adds a minute: with a
                // past chktime at 10:00:00 now it becomes 10:01:00, and a second press gives
                // 10:02:00.
                if (chktime < DateTime.Now) chktime = DateTime.Now;
                chktime = chktime.AddSeconds(60);
                updateTime();
            });
        }
        // Without a chat nothing is loaded, and the widgets keep their prefab values.
        if (chatData == null) return;
        userStatus = chatData.userStatus(Main.User.id);
        // Defaults for a new par: no type and status STATUS_ON.
        string _parType = "", _parStatus = AllTypes.STATUS_ON;
        // показать окошко редактирования
        if (chatPar != null)
        {
            time = BaseUtils.TimestampToDate(chatPar.time);
            chktime = BaseUtils.TimestampToDate(chatPar.chktime);
            mess.text = chatPar.mess;
            _parType = chatPar.type;

            // The type of an existing ball par cannot be changed.
            if (chatPar.isBallPar) type.interactable = false;

            _parStatus = chatPar.status.ToString();
            // Size is kept under the psz key of the par's data; a new par starts at "100".
            if (sizePar != null) sizePar.text = chatPar.getDataKey("psz");
        }
        else
        {
            // если данной пары нет
            time = DateTime.Now;
            if (sizePar != null) sizePar.text = "100";
        }

        if (isBalls)
        {
            // The discipline name comes from name_pars when that is set, otherwise from the chat's
            // name.
            if (!BaseUtils.isStringEmpty(chatData.name_pars)) discName = chatData.name_pars; else discName = chatData.name;
        }

        if (parStatus != null)
        {
            parStatus.value = AllTypes.initDropdown(AllTypes.BASE_STATUS, parStatus, _parStatus);
            // The status choice is shown only to chat admins.
            parStatus.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN);
        }
        if (group != "") groupText.text = group; else groupText.text = "Все группы";
        if (isBalls)
        {
            int df = 0;
            type.ClearOptions();
            droplistKey = new List<string>();
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            // For a new par, categories that already have an active ball par in this group are
            // skipped, so each type can be created only once per group.
            for (var i = 0; i < AllTypes.CATEGORY_BALLS.Count; i++)
            {
                if (chatPar == null && chatData.BallPars.ContainsKey(group) &&
                   (chatData.BallPars[group].ContainsKey(AllTypes.CATEGORY_BALLS[i].key) && chatData.BallPars[group][AllTypes.CATEGORY_BALLS[i].key].status == AllTypes.STATUS_ON))
                {
                    // не выводить если создано пар такого типа
                }
                else
                {
                    var op = new TMP_Dropdown.OptionData();
                    op.text = AllTypes.CATEGORY_BALLS[i].text;
                    options.Add(op);
                    droplistKey.Add(AllTypes.CATEGORY_BALLS[i].key);
                    if (AllTypes.CATEGORY_BALLS[i].key == _parType)
                    {
                        df = i;
                    }
                }
            }
            type.AddOptions(options);
            type.value = df;
            if (btn_ok != null)
            {
                // With every category already taken there is nothing to create, so saving is
                // disabled.
                if (options.Count == 0) btn_ok.interactable = false;
                // When only the exam category is left, the course type is fetched to fill
                // examType; a failed request is ignored and examType stays empty.
                if (options.Count == 1 && options.First().text == AllTypes.TYPE_PAR[AllTypes.BALL_Exam])
                {
                    Queries.getCourseType(group, discName,
                    (data) =>
                    {
                        if (data["1c_disc"] != null && data["1c_disc"]["Дисциплины"] != null)
                        {
                            foreach (KeyValuePair<string, JSONNode> dis_node in data["1c_disc"]["Дисциплины"])
                            {
                                if (dis_node.Value["Дисциплина"] == discName)
                                {
                                    // The flags are checked in turn and later ones overwrite
                                    // earlier ones, so TYPE_EXAM wins when several are set.
                                    if (dis_node.Value["Зачет"]) examType = AllTypes.TYPE_ZACH;
                                    // Зачет с оценкой
                                    if (dis_node.Value["ЗачетСОценкой"]) examType = AllTypes.TYPE_ZACH_BALL;
                                    // Экзамен 
                                    if (dis_node.Value["Экзамен"]) examType = AllTypes.TYPE_EXAM;
                                }
                            }
                        }
                    }, (err) => { });
                }
            }
            // A new par starts on the control day of the selected category instead of today.
            if (chatPar == null && droplistKey.Count > 0)
                time = Model.getDayOfControl(group, droplistKey[type.value]);
        }
        else
        {
            // Outside ball mode the types come from CATEGORY_DISC, indexed directly by the
            // dropdown value.
            type.value = AllTypes.initDropdown(AllTypes.CATEGORY_DISC, type, _parType);
        }
        updateTime();
    }

    void updateTime()
    {
        if (Calendartime != null)
        {
            Calendartime.text = BaseUtils.DateTimeToString(time, "");
        }
        if (Checktime != null)
        {
            // The check time is shown with the current culture's long time pattern, and the date
            // with an empty format string.
            Checktime.text = BaseUtils.DateTimeToString(chktime,
                System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
        }
    }

    public override void onClose()
    {
        if (!windowShowed) return;
        base.onClose();
    }

    public void onOk()
    {
        // On a device that is not authorized nothing is sent; needAuthDevice is set whatever the
        // user picks, and confirming closes all windows and opens the user settings.
        if (!Main.User.isAuthDevice)
        {
            WindowInfo.show("Внимание", "В целях безопасности необходимо авторизировать данное устройство", "Зайдите в настройки пользователя и нажмите 'Подключить устройство'", "Подключить", "Закрыть", ((state) =>
            {
                Main.User.needAuthDevice = true;
                if (state)
                {
                    CloseAllWindows();
                    WindowUserSett.show(null, "WindowUserSett");
                }
            }), "WindowInfoFull");
            return;
        }

        btn_ok.interactable = false;
        close_callback = null;
        // Only chat admins send the form; for anyone else the OK button just closes the window.
        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // The id is added only when editing an existing par.
            if (chatPar != null) form.Add("id", chatPar.id.ToString());
            form.Add("chat", chatData.id.ToString());
            if (mess != null) form.Add("mess", mess.text);
            if (Calendartime != null) form.Add("time", BaseUtils.DateToTimestamp(time).ToString());
            if (Checktime != null) form.Add("chktime", BaseUtils.DateToTimestamp(chktime).ToString());
            if (parStatus != null)
            {
                form.Add("status", AllTypes.BASE_STATUS[parStatus.value].key);
            }
            else form.Add("status", AllTypes.STATUS_ON);
            form.Add("disc", discName);
            form.Add("exam", examType);
            // In ball mode the key comes from droplistKey, otherwise from CATEGORY_DISC at the
            // same index.
            if (type != null) if (isBalls) form.Add("type", droplistKey[type.value]); else
                {
                    form.Add("type", AllTypes.CATEGORY_DISC[type.value].key);
                }
            if (group != null) form.Add("group", group);
            if (sizePar != null)
            {
                string pdata = "";
                if (chatPar != null)
                {
                    // The existing par's data is changed in place first, then its serialized JSON
                    // is compared with the stored data string, and data is sent only when they
                    // differ.
                    chatPar.setDataKey("psz", sizePar.text);
                    pdata = chatPar.dataJSON.ToString();
                    if (chatPar.data != pdata)
                    {
                        form.Add("data", pdata);
                    }
                }
                else
                {
                    // A new par's data holds only the size.
                    JSONNode json = JSONNode.Parse("{}");
                    json["psz"] = sizePar.text;
                    form.Add("data", json.ToString());
                }
            }
            Queries.editPar(form, (data) =>
            {
                // When the reply has a message, it is shown with the global user name for the
                // returned prep id appended.
                if (data["mess"])
                {
                    var txt = (string)data["mess"];
                    txt += Main.User.getGlobalUserName((int)data["prep"]);
                    WindowInfo.showInfo("Внимание", txt, "OK", "WindowInfo");
                }

                Main.User.update(data);
                if (callback != null) callback();
                btn_ok.interactable = true;
                onClose();
            },
            (data) =>
            {
                btn_ok.interactable = true;
            });
        }
        else onClose();
    }

    /// <summary>
    /// Handler for the chat's OnDelete event; the window closes because the chat it edits no longer
    /// exists.
    /// </summary>
    void chatDelete()
    {
        onClose();
    }

    void OnDestroy()
    {
        if (chatData == null) return;
        // Removes the handler added in show, so a destroyed window is no longer called when the
        // chat is deleted.
        chatData.OnDelete -= chatDelete;
    }

}
