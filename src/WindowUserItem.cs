/*
 * Shows one owned item. show does nothing if a window named "WindowUserItem" is already open, and
 * names the new one so that check finds it. It stores the item and callback before onShow, and
 * init then fills the market item view and the item's code.
 */
using UnityEngine;
using System;
using TMPro;
using Assets.Scripts.Logic;

public class WindowUserItem : CommonWindow
{
    UserItem item;
    public ShowMarketItem marketItem;
    public TMP_Text code;

    private Action callback;

    public static void show(UserItem _item, Action callback = null)
    {
        if (isWindowOpen("WindowUserItem")) return;

        var assetObject = Base.AssetManager.getWindowPrefab("WindowUserItem", Logic.Main.WindowParent);
        var rectTransform = assetObject.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);

        var commonWindow = assetObject.GetComponent<WindowUserItem>();
        commonWindow.name = "WindowUserItem";
        commonWindow.addBack(assetObject);
        CommonWindow.WindowsArray.Add(commonWindow);
        commonWindow.callback = callback;
        commonWindow.item = _item;
        commonWindow.onShow();
    }

    /**
    * Развернуть окно предмета
    */
    public override void init()
    {
        base.init();

        marketItem.init(item.market_item);
        code.text = item.code;
    }
}
