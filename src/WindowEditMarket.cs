/*
 * Creates or edits a market item through one form and a single editMarket query. show opens at
 * most one instance, found by window name, then stores the item and callback. init fills the
 * inputs from the item, or sets defaults for a new one, wires the image, count and seller buttons,
 * and disables most inputs for non-admins. onOk reads every field back, adding an id only when
 * editing. On success with a callback, it drops the cached image of an existing item before
 * running the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic;
using Base;
using Assets.Scripts.Show.Object;
using Assets.Scripts.Logic;
using System;
using SimpleJSON;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;

public class WindowEditMarket : CommonWindow
{
    [SerializeField]
    public TMP_InputField itemHeader;
    public TMP_InputField text;
    public TMP_InputField adress;
    public TMP_InputField url;
    public TMP_InputField coins;
    public TMP_InputField rub;
    public TMP_InputField rub_id;
    public TMP_InputField count;
    public TMP_InputField uniq;
    public TMP_InputField uniqSaled;
    public TMP_InputField order;

    public GameObject objRubs;

    public TMP_Dropdown itemType;
    public TMP_Dropdown itemStatus;
    public TMP_Dropdown itemGroup;
    public Button btnAddImage;
    public Button btnAddCount;
    public ImageStreaming image;
    public TMP_Text Seller;
    public Button btnSeller;
    public Button btnClearSeller;

    private System.Action callback;
    private MarketItem item;
    /// <summary>
    /// Seller id to send. 0 means untouched and is omitted, -1 comes from the clear button and is
    /// sent as "-1", and any other value is a user picked in the seller search.
    /// </summary>
    private int seller = 0;

    public static void show(MarketItem _item, System.Action callback = null)
    {
        // Setting the window name lets isWindowOpen find this instance, so a second call returns
        // without opening another.
        if (isWindowOpen("WindowEditMarket"))
            return;
        var window = AssetManager.getWindowPrefab("WindowEditMarket", Main.WindowParent);
        window.name = "WindowEditMarket";
        var rt = window.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000f, 0);
        rt.localScale = new Vector3(1f, 1f, 1f);
        var form = window.GetComponent<WindowEditMarket>();
        form.addBack(window);
        WindowsArray.Add(form);
        form.callback = callback;
        form.item = _item;
        form.onShow(false);
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);

        var type = "";
        var status = "";
        var group = "";
        if (item != null)
        {
            // The item image comes from the media path content/market/<item id> and is shown at
            // 200 by 200. onOk clears this same URL from the cache.
            image.url = Queries.getMediaUrl("", "content", "market", item.id.ToString());
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            btnAddImage.gameObject.SetActive(true);
            btnAddImage.onClick.RemoveAllListeners();
            // Uploads through Queries.selectFile with an empty chat id, allowing only jpg and png.
            // No callback is passed, so the form is not updated after an upload.
            btnAddImage.onClick.AddListener(() => {
                string chatId = "";
                string _id = item.id.ToString();
                string _path = "market";
                List<string> _allowedType = new List<string>();
                _allowedType.Add("jpg");
                _allowedType.Add("png");
                Queries.selectFile(chatId, _id, _path, null, _allowedType);
            });

            type = item.type;
            status = item.status;
            group = item.group;
            itemHeader.text = item.header;
            text.text = item.text;
            adress.text = item.adress;
            url.text = item.url;
            coins.text = item.coins.ToString();
            rub.text = item.rub.ToString();
            rub_id.text = item.rub_id.ToString();
            count.text = item.count.ToString();
            uniq.text = item.uniq.ToString();
            uniqSaled.text = item.uniqsaled.ToString();
            order.text = item.order.ToString();
            Seller.text = Main.User.getGlobalUserName(item.seller);
        }
        else
        {
            btnAddImage.gameObject.SetActive(true);
            // A new item gets uniqSaled 999 and empty dropdown keys. No listener is attached to
            // the image button in this case.
            uniqSaled.text = "999";
        }

        if (btnAddCount != null)
        {
            btnAddCount.onClick.RemoveAllListeners();
            btnAddCount.onClick.AddListener(() => {
                // Adds one to the parsed count; for example "4" becomes "5".
                int cnt = count.text.toInt();
                cnt++;
                count.text = cnt.ToString();
            });
        }
        if (itemType != null)
        {
            itemType.value = AllTypes.initDropdown(AllTypes.MARKET_TYPE, itemType, type);
        }
        if (itemStatus != null)
        {
            itemStatus.value = AllTypes.initDropdown(AllTypes.ITEM_STATUS, itemStatus, status);
        }
        if (itemGroup != null)
        {
            itemGroup.value = AllTypes.initDropdown(AllTypes.MARKET_GROUP, itemGroup, group);
        }
        // For non-admins, type, group, coins and the text fields are off, and the price block and
        // seller buttons are hidden. Count and status stay editable.
        btnAddImage.interactable = Main.User.isAdmin;
        itemType.interactable = Main.User.isAdmin;
        itemGroup.interactable = Main.User.isAdmin;
        coins.interactable = Main.User.isAdmin;
        coins.enabled = Main.User.isAdmin;
        objRubs.SetActive(Main.User.isAdmin);
        itemHeader.enabled = Main.User.isAdmin;
        text.enabled = Main.User.isAdmin;
        adress.enabled = Main.User.isAdmin;
        url.enabled = Main.User.isAdmin;
        uniq.enabled = Main.User.isAdmin;
        uniqSaled.enabled = Main.User.isAdmin;
        order.enabled = Main.User.isAdmin;
        btnSeller.gameObject.SetActive(Main.User.isAdmin);
        btnSeller.onClick.RemoveAllListeners();
        var filter = new Dictionary<string, string>();
        // The search is limited to users with ROLE_SELLER. The picked user becomes the seller and
        // the search window closes itself.
        filter.Add("role", AllTypes.ROLE_SELLER);
        btnSeller.onClick.AddListener(() => {
            WindowFindUser.show(filter, (user) => {
                seller = user.id;
                Seller.text = Main.User.getGlobalUserName(seller);
                CommonWindow.closeIfOpen("WindowFindUser");
            }, false);
        });
        btnClearSeller.gameObject.SetActive(Main.User.isAdmin);
        btnClearSeller.onClick.RemoveAllListeners();
        btnClearSeller.onClick.AddListener(() => {
            // Clearing uses -1 rather than 0, so onOk still sends it and the seller can be
            // removed.
            seller = -1;
            Seller.text = "";
        });
    }

    public override void onClose()
    {
        if (!windowShowed)
            return;

        base.onClose();
    }

    public void onOk()
    {
        btn_ok.interactable = false;
        close_callback = null;

        var args = new Dictionary<string, string>();

        // The dropdown indices go straight into the option lists that init passed to initDropdown.
        var itType = AllTypes.MARKET_TYPE[itemType.value];
        var itStat = AllTypes.ITEM_STATUS[itemStatus.value];
        var itGroup = AllTypes.MARKET_GROUP[itemGroup.value];

        // Negative stock becomes 0; for example -5 is sent as cnt=0.
        var cnt = count.text.toInt();
        if (cnt < 0)
            cnt = 0;

        // Creating and editing send the same fields, and editing only adds id. Numeric fields go
        // as raw text, except cnt, which was parsed and clamped.
        if (item == null)
        {
            args.Add("header", itemHeader.text);
            args.Add("text", text.text);
            args.Add("adress", adress.text);
            args.Add("url", url.text);
            args.Add("coins", coins.text);
            args.Add("rub", rub.text);
            args.Add("rub_id", rub_id.text);
            args.Add("cnt", cnt.ToString());
            args.Add("order", order.text);
            args.Add("uniq", uniq.text);
            args.Add("uniqsaled", uniqSaled.text);
            args.Add("type", itType.key);
            args.Add("group", itGroup.key);
            args.Add("status", itStat.key);
            if (seller != 0)
                args.Add("seller", seller.ToString());
        }
        else
        {
            args.Add("id", item.id.ToString());
            args.Add("header", itemHeader.text);
            args.Add("text", text.text);
            args.Add("adress", adress.text);
            args.Add("url", url.text);
            args.Add("coins", coins.text);
            args.Add("rub", rub.text);
            args.Add("rub_id", rub_id.text);
            args.Add("cnt", cnt.ToString());
            args.Add("order", order.text);
            args.Add("uniq", uniq.text);
            args.Add("uniqsaled", uniqSaled.text);
            args.Add("type", itType.key);
            args.Add("group", itGroup.key);
            args.Add("status", itStat.key);
            if (seller != 0)
                args.Add("seller", seller.ToString());
        }
        // On failure the button is re-enabled and the window stays open. On success it closes, and
        // the callback and cache clearing run only when a callback was given.
        Queries.editMarket(args, (data) => {
            Main.User.update(data);
            if (callback != null)
            {
                if (item != null)
                {
                    ImageStreaming.clearCache(Queries.getMediaUrl("", "content", "market", item.id.ToString()));
                }
                callback();
            }
            btn_ok.interactable = true;
            onClose();
        }, (data) => {
            btn_ok.interactable = true;
        });
    }

}
