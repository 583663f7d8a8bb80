/*
 * Shows a 1С grade sheet for one chat's discipline and group. show opens the window once per
 * prefab name and stores the chat and group. init clears the list, sets the header and calls
 * getControls. getControls requests the grades and groups the records for the discipline by their
 * НЗК key. drawControls then builds one line per key, sorted by the user's sort name.
 */
using Assets.Scripts.Show.Object;
using Logic;
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowBalls1C : CommonWindow
{
  public ScrollRect userScroll;
  Dictionary<string, ShowControlLine> parLines = null;
  string group;
  protected ChatData chat;
  JSONNode disc_data;
  string discName = "";

  public static void show(ChatData _chat, string _group, System.Action _close = null, string pref = "WindowBalls1C")
  {

    // If a window with this prefab name is already open, the call does nothing and the existing
    // window stays as it is.
    if (isWindowOpen(pref))
    {
      return;
    }
    GameObject g = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 0, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowBalls1C script = g.GetComponent<WindowBalls1C>();
    script.name = pref;
    script.addBack(g);
    script.chat = _chat;
    script.group = _group;
    WindowsArray.Add(script);
    script.onShow();
  }

  public override void init()
  {
    base.init();

    BaseUtils.RemoveAllChildren(userScroll.content.transform);
    // The title prefers name_pars, with name in brackets. getControls picks the discipline name
    // the same way, so the title and the filter agree.
    if (!BaseUtils.isStringEmpty(chat.name_pars))
      header.text = "Ведомость 1С: " + chat.name_pars + "(" + chat.name + ")";
    else
      header.text = "Ведомость 1С: " + chat.name;
    getControls();
  }

  Dictionary<string, RITMDiscipline> controls;


  private void getControls()
  {
    // Without a group no request is sent and the list stays empty, because drawControls only runs
    // from the response.
    if (BaseUtils.isStringEmpty(group))
      return;
    if (!BaseUtils.isStringEmpty(chat.name_pars))
      discName = chat.name_pars;
    else
      discName = chat.name;
    controls = new Dictionary<string, RITMDiscipline>();
    Queries.get1Control(group, discName, (JSONNode data) =>
    {
      disc_data = data;
      if (data["1c_control"] != null && data["1c_control"]["Оценки"] != null)
      {
        foreach (var c in data["1c_control"]["Оценки"])
        {
          // Only records whose Дис equals discName count. Two НЗК keys for this discipline give
          // two entries, and a second record with an existing key is merged by setControl into the
          // same RITMDiscipline.
          if (c.Value["Дис"].Value == discName)
          {
            if (!controls.ContainsKey((string)c.Value["НЗК"]))
              controls.Add((string)c.Value["НЗК"], new RITMDiscipline());
            RITMDiscipline.setControl(c.Value, controls[(string)c.Value["НЗК"]]);
          }
        }
      }
      drawControls();
      return;
    }, (string err) =>
    {
      return;
    });
  }

  private void drawControls()
  {
    BaseUtils.RemoveAllChildren(userScroll.content.transform);
    parLines = new Dictionary<string, ShowControlLine>();
    int cnt = 0;
    foreach (var c in controls)
    {
      var p = Base.AssetManager.getPrefab("Objects/ParControlUser", userScroll.content.transform).GetComponent<ShowControlLine>();
      p.init(c.Key, c.Value);
      parLines.Add(c.Key, p);
      cnt++;
    }
    // Rows are created in dictionary order, then moved to sibling positions 0, 1, 2 and so on in
    // userSortName order, so the scroll shows them sorted.
    var sortedLines = parLines.OrderBy(x => x.Value.user.userSortName).ToList();
    int i = 0;
    foreach (KeyValuePair<string, ShowControlLine> item in sortedLines)
    {
      item.Value.gameObject.transform.SetSiblingIndex(i);
      i++;
    }
  }
}
