/*
 * Confirms the purchase of one market item. show opens the window once and stores the item and an
 * optional callback. init logs an analytics event, fills the item view and wires the buy button.
 * The button either starts a store payment for items priced in rubles or spends coins through a
 * server request, then updates the user, runs the callback and closes.
 */
using Assets.Scripts.Logic;
using Assets.Scripts.Payments;
using Logic;
using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowBuyMarket : CommonWindow
{
  MarketItem item;
  public ShowMarketItem marketItem;
  public Button btnBuy;
  public GameObject marketClose; 
  Action callback;

  public static void show(MarketItem _item, Action callback = null)
  {
    if (isWindowOpen("WindowBuyMarket"))
      return;
    GameObject g = Base.AssetManager.getWindowPrefab("WindowBuyMarket", Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowBuyMarket script = g.GetComponent<WindowBuyMarket>();
    script.name = "WindowBuyMarket";
    script.addBack(g);
    WindowsArray.Add(script);
    script.callback = callback;
    script.item = _item;
    script.onShow();
  }

  public override void init()
  {
    base.init();

    myFirebaseAnalytics.LogEvent("WindowBuyMarket", "open", item.id.ToString() + item.header);
    marketItem.init(item);
    // The buy button and marketClose are shown as opposites, driven by Settings.SHOW_MARKET.
    btnBuy.gameObject.SetActive(Settings.SHOW_MARKET);
    marketClose.SetActive(!Settings.SHOW_MARKET);
    if (btnBuy != null)
    {
      btnBuy.onClick.RemoveAllListeners();
      btnBuy.onClick.AddListener(() =>
      {
        // A positive rub price always goes to the payment flow, even if coins is also set. Coins
        // are used only when rub is zero or less.
        if (item.rub > 0)
        {
          PaymentsController.BuyProduct(item.rub_id);
        }
        else
        {
          // Not enough coins ends the click here, before any loading screen or request.
          if (!Main.User.checkCoins(item.coins))
            return;

          WindowLoading.show();
          // The button stays disabled until the request answers, so a second click cannot send a
          // second purchase. Both answers re-enable it.
          btnBuy.interactable = false;
          Queries.buyItem(item.id, (JSONNode data) =>
          {
            Main.User.update(data);
            btnBuy.interactable = true;
            WindowLoading.hide();
            if (callback != null)
              callback();
            onClose();
            // The warning appears after this window has already closed.
            if (data["warning"] != null)
              WindowInfo.showInfo("Сообщение",
                (string)data["warning"], "Ok");
          },
          (string data) =>
          {
            btnBuy.interactable = true;
            WindowLoading.hide();
          });
        }
      });
    }
  }
}
