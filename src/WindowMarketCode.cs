/*
 * Lets the user enter a market code and sends it with Queries.codeMarket. On success the input is
 * swapped for a coupon view showing the returned code and the matching item's header and text.
 * After one success, the OK button just closes the window.
 */
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;

public class WindowMarketCode : CommonWindow {
    public GameObject cupon;

    public TMP_Text item_header;

    public TMP_Text item_text;

    public TMP_Text mess;

    public TMP_InputField code;

    private bool selled;

    /// <summary>
    /// Does nothing when a window with this name is already open.
    /// </summary>
    public static void show(System.Action _close = null, string pref = "WindowMarketCode") {
        if (isWindowOpen(pref)) {
            return;
        }
        var go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 0f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowMarketCode>();
        window.name = pref;
        window.addBack(go);
        window.close_callback = _close;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }

    public override void init() {
        base.init();
        cupon.gameObject.SetActive(value: false);
        btn_ok.onClick.AddListener(onOk);
    }

    public void onOk() {
        // selled is set only after a code was accepted, so the next press closes the window
        // instead of sending again.
        if (selled) {
            onClose();
            return;
        }

        btn_ok.interactable = false;
        close_callback = null;

        Queries.codeMarket(code.text,
            delegate (JSONNode data) {
                // A warning in the reply takes priority over a code and is shown in a popup,
                // leaving the form as it was.
                if (data["warning"] != null) {
                    WindowInfo.showInfo("Ошибка", data["warning"], "Ok");
                } else if (data["code"] != null) {
                    cupon.gameObject.SetActive(value: true);
                    code.gameObject.SetActive(value: false);
                    mess.text = data["code"];
                    // If code_id matches no item in the user's list, the coupon keeps whatever
                    // header and text the prefab held.
                    int itemId = data["code_id"];
                    var marketItem = Main.User.items.getItem(itemId);

                    if (marketItem != null) {
                        item_header.text = marketItem.header;
                        item_text.text = marketItem.text;
                    }

                    selled = true;
                }

                btn_ok.interactable = true;
            },
            delegate {
                btn_ok.interactable = true;
            });
    }
}
