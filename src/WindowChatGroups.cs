/*
 * Lets the user choose a set of groups. show copies the given list into selectedGroup, so edits do
 * not touch the caller's list until onOk passes the result to callback. showGroups rebuilds both
 * scrolls on every change. The available scroll lists unchosen groups filtered by the search text,
 * and the active scroll lists the chosen ones. onAdd and onRemove change selectedGroup and redraw
 * with the current search.
 */
using Assets.Scripts.Show.Object;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowChatGroups : CommonWindow
{
  [SerializeField]
  public TMP_InputField Search;
  public GameObject activeScroll;
  public GameObject groupScroll;
  private List<string> selectedGroup;
  private Action<List<string>> callback;
  private CommonWindow winInfo;
  private bool showExtraGroups;

  public static void show(List<string> groupList, bool needQuere, bool showExtraGroups, Action<List<string>> callback = null)
  {

    GameObject g = Base.AssetManager.getWindowPrefab("WindowChatGroups", Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowChatGroups script = g.GetComponent<WindowChatGroups>();
    script.addBack(g);
    WindowsArray.Add(script);
    script.callback = callback;
    script.selectedGroup = new List<string>(groupList);
    script.showExtraGroups = showExtraGroups;
    script.onShow(needQuere);

  }

  public override void init()
  {
    base.init();

    btn_ok.onClick.RemoveAllListeners();
    btn_ok.onClick.AddListener(onOk);
  }

  public override void onShowed()
  {
    showGroups("");
    if (Search != null)
    {
      Search.onValueChanged.AddListener(showGroups);
    }
    base.onShowed();
  }


  void showGroups(string val)
  {
    BaseUtils.RemoveAllChildren(groupScroll.transform);
    // Extra groups are listed before the user's own groups and ignore the search text.
    if (showExtraGroups)
    {
      foreach (var p in Main.User.extraGroups)
      {
        if (!selectedGroup.Contains(p.Key))
        {
          Base.AssetManager.getPrefab("Objects/ShowGroup", groupScroll.transform).GetComponent<ShowGroup>().init(p.Key, onAdd);
        }
      }
    }

    var groupKeys = new List<string>(Main.User.groups.Keys);
    // Sorting the keys lists the user's groups in alphabetical order.
    groupKeys.Sort();
    foreach (string key in groupKeys)
    {
      if (!selectedGroup.Contains(key))
      {
        // The filter is a case-sensitive substring match: search AB shows AB-21 but not ab-21. An
        // empty search shows all unselected groups.
        if (val == "" || (val != "" && key.IndexOf(val) > -1))
        {
          Base.AssetManager.getPrefab("Objects/ShowGroup", groupScroll.transform).GetComponent<ShowGroup>().init(key, onAdd);
        }
      }
    }
    BaseUtils.RemoveAllChildren(activeScroll.transform);
    foreach (var p in selectedGroup)
    {
      Base.AssetManager.getPrefab("Objects/ShowGroup", activeScroll.transform).GetComponent<ShowGroup>().init(p, onRemove);
    }
  }

  public override void onClose()
  {
    // Closing before the window has finished showing is ignored.
    if (!windowShowed) return;
    base.onClose();
  }

  public void onAdd(string group)
  {
    selectedGroup.Add(group);
    showGroups(Search.text);
  }

  public void onRemove(string group)
  {
    selectedGroup.Remove(group);
    showGroups(Search.text);
  }

  public void onOk()
  {
    close_callback = null;
    // The callback gets selectedGroup itself, with groups in the order they were added.
    if (callback != null)
      callback(selectedGroup);
    onClose();
  }

  void chatDelete()
  {
    // Closes any open info window together with this one.
    if (winInfo != null)
      winInfo.onClose();
    onClose();
  }

}
