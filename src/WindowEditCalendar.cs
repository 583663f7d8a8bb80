/*
 * Creates or edits a calendar entry; only admins can open it. With no calData, init fills defaults
 * and onOk sends every field as a new entry. With calData, init copies its fields in and onOk
 * sends the id plus only the fields that changed. Groups are chosen through WindowChatGroups. A
 * successful save updates Main.User, runs the callback and closes the window.
 */
using Assets.Scripts.Show.Object;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowEditCalendar : CommonWindow
{
  [SerializeField]
  public TMP_InputField text;
  public TMP_InputField room;
  public TMP_InputField prep;
  public TMP_InputField type;
  public TMP_InputField dTime;
  public Button btnAddGroup;
  public TMP_Text listGroup;
  public TMP_Dropdown calStatus;

  private Action callback;
  private CalendarData calData;
  private DateTime time;
  /// <summary>
  /// Working copy of the groups, replaced as a whole when the group picker returns.
  /// </summary>
  private List<string> groupList;
  public static void show(CalendarData _calData, DateTime _time, Action callback = null)
  {
    if (!Main.User.isAdmin)
      return;
    if (isWindowOpen("WindowEditCalendar"))
      return;
    GameObject g = Base.AssetManager.getWindowPrefab("WindowEditCalendar", Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowEditCalendar script = g.GetComponent<WindowEditCalendar>();
    script.name = "WindowEditCalendar";
    script.addBack(g);
    WindowsArray.Add(script);
    script.callback = callback;
    script.calData = _calData;
    script.time = _time;
    script.onShow();
  }

  public override void init()
  {
    base.init();

    btn_ok.onClick.RemoveAllListeners();
    btn_ok.onClick.AddListener(onOk);

    string calStatusStr = "";
    if (calData != null)
    {
      groupList = new List<string>(calData.groupList);
      calStatusStr = calData.status;
      text.text = calData.text;
      type.text = calData.type;
      room.text = calData.room;
      prep.text = calData.prep;
      dTime.text = calData.dtime.ToString();
      // When editing, the stored date replaces the time given to show.
      time = calData.date;
    }
    else
    {
      // A new entry defaults prep to the current user's name and starts with no groups.
      prep.text = Main.User.name;
      groupList = new List<string>();
    }
    if (calStatus != null)
    {
      // initDropdown fills the list, and its result becomes the selected index. A new entry passes
      // an empty status string.
      calStatus.value = AllTypes.initDropdown(AllTypes.CALENDAR_STATUS, calStatus, calStatusStr);
    }
    btnAddGroup.onClick.RemoveAllListeners();
    btnAddGroup.onClick.AddListener(AddGroup);

    updateGroup();
  }

  void updateGroup()
  {
    listGroup.text = ChatData.groupText(groupList, ", ", false);
  }

  public void AddGroup()
  {

    // The picker opens unqueued, with extra groups listed, and its result replaces groupList.
    WindowChatGroups.show(groupList, false, true, (List<string> gr) =>
    {
      groupList = gr;
      updateGroup();
    });
  }

  public override void onClose()
  {
    if (!windowShowed) return;
    base.onClose();
  }

  public void onOk()
  {
    btn_ok.interactable = false;
    close_callback = null;
    var datas = new Dictionary<string, string>();
    DropDownItem status = AllTypes.CALENDAR_STATUS[calStatus.value];
    if (calData == null)
    {
      datas.Add("text", text.text);
      datas.Add("room", room.text);
      datas.Add("prep", prep.text);
      datas.Add("type", type.text);
      datas.Add("status", status.key);
      // The start is sent as a timestamp of time. The group field is sent only when at least one
      // group is chosen.
      datas.Add("stime", BaseUtils.DateToTimestamp(time).ToString());
      datas.Add("dtime", dTime.text);
      if (groupList.Count > 0)
        datas.Add("group", ChatData.groupText(groupList, "#", true));

    }
    else
    {
      datas.Add("id", calData.id.ToString());
      if (calData.text != text.text)
        datas.Add("text", text.text);
      if (calData.room != room.text)
        datas.Add("room", room.text);
      if (calData.prep != prep.text)
        datas.Add("prep", prep.text);
      if (calData.status != status.key)
        datas.Add("status", status.key);
      if (calData.type != type.text)
        datas.Add("type", type.text);
      if (calData.dtime.ToString() != dTime.text)
        datas.Add("dtime", dTime.text);
      // Groups are compared as the text groupText builds with #, against calData.group.
      string gr = ChatData.groupText(groupList, "#", true);
      if (calData.group != gr)
        datas.Add("group", gr);
    }

    Queries.editCalendar(datas, (JSONNode data) =>
    {
      Main.User.update(data);
      if (callback != null)
        callback();
      btn_ok.interactable = true;
      onClose();
    }, (string data) =>
    {
      btn_ok.interactable = true;
      return;
    });
  }

}
