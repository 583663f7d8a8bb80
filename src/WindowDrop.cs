/*
 * Shows money and coins dropped for the user. show reads dropmoney and dropcoins from the server
 * data. init writes both numbers to their labels, and onShowed starts the animation for each
 * amount above zero.
 */
using Logic;
using System;
using SimpleJSON;
using UnityEngine;
using TMPro;

public class WindowDrop : CommonWindow
{
  public TMP_Text txtNewMoney;
  public Animator animMoney;
  public TMP_Text txtNewCoins;
  public Animator animCoins;
  private int newcoins;
  private int newmoney;

  public static void show(JSONNode data, Action callback = null, string pref = "WindowDrop")
  {
    if (isWindowOpen("WindowDrop"))
      return;
    GameObject g = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowDrop script = g.GetComponent<WindowDrop>();
    script.name = pref;
    script.addBack(g);
    script.newmoney = (int)data["dropmoney"];
    script.newcoins = (int)data["dropcoins"];
    WindowsArray.Add(script);
    script.onShow();
  }

  public override void init()
  {
    base.init();
    txtNewMoney.text = newmoney.ToString();
    txtNewCoins.text = newcoins.ToString();
  }

  public override void onShowed()
  {
    
    base.onShowed();

    // A zero amount still shows its label with 0 but plays no animation.
    if (newmoney > 0)
    {
      animMoney.SetBool("new", true);
    }

    if (newcoins > 0)
    {
      animCoins.SetBool("new", true);
    }
  }
}
