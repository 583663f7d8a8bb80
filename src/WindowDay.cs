/*
 * Shows the daily login reward. init turns on one day marker per day reached and shows the daily
 * coin amount. onShowed then plays the coin animation when new coins were granted and plays each
 * reached day's animation in turn.
 */
using Logic;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowDay : CommonWindow
{
  public List<GameObject> days;
  public TMP_Text txtNewCoins;
  public Animator animCoins;
  public GameObject objNewCoins;
  int newcoins;

  public static void show(int _newcoins, Action callback = null, string pref = "WindowDay")
  {
    if (isWindowOpen("WindowDay"))
      return;
    GameObject g = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowDay script = g.GetComponent<WindowDay>();
    script.name = pref;
    script.addBack(g);
    script.newcoins = _newcoins;
    WindowsArray.Add(script);
    script.onShow(true);
  }

  public override void init()
  {
    base.init();

    // Markers are counted from 1: with Settings.day = 3, days[0] to days[2] are active and the
    // rest are hidden.
    int i = 1;
    foreach (var p in days)
    {
      if (i <= Settings.day)
        p.SetActive(true);
      else
        p.SetActive(false);
      i++;
    }

    objNewCoins.SetActive(true);
    txtNewCoins.text = Settings.daycoins.ToString();
  }
  public override void onShowed()
 {
    
    base.onShowed();
    int day = Main.User.day;

    // With new coins, the shown amount comes from newcoins and the day count from Settings.day
    // instead of Main.User.day.
    if (newcoins>0)
    {
      txtNewCoins.text = newcoins.ToString();
      day = Settings.day;
      Main.Instance.Delay(0.7f, () =>
      {
        animCoins.SetBool("new", true);
      });
    }

    for (int i = 0; i < days.Count; i++)
    {
      if (i < day)
      {
        Animator anim = days[i].GetComponent<Animator>();
        // Each day starts 0.2 s after the one before: 0, 0.2 and 0.4 s for the first three. anim
        // is a new local in each loop pass, so each delayed call animates its own day.
        float time = i * 0.2f;

        Main.Instance.Delay(time, () =>
        {
          anim.SetBool("new", true);
        });
      }
    }
  }
}
