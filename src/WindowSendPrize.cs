/*
 * Sends a prize of coins and money from the current user's free pool to another user. show stores
 * the message and the recipient. init fills both amounts with the lesser of the user's free
 * balance and the Settings limit, and hides a section when its limit is not positive. When the
 * message is empty and a PrizeType dropdown exists, the dropdown and preset buttons are enabled
 * and onOk builds the message from the chosen type. onOk posts the prize through addPrizeDrop,
 * then closes on success or shows the warning.
 */
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowSendPrize : CommonWindow
{
    public GameObject objCoins;
    public TMP_InputField coins;

    public GameObject objMoney;
    public TMP_InputField money;

    public ShowUser showUser;

    public TMP_Dropdown PrizeType;

    public TMP_Text messText;

    public Button btn3;
    public Button btn4;
    public Button btn5;

    [SerializeField] public bool addDayText = false;

    private GlobalUser user;
    private string mess;

    public static void show(string _mess, GlobalUser _user, string pref = "WindowSendPrize")
    {
        if (CommonWindow.isWindowOpen(pref)) {
            return;
        }

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Logic.Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();

        rt.localPosition = new UnityEngine.Vector3(0, 1000, 0);
        rt.localScale = new UnityEngine.Vector3(1, 1, 1);


        WindowSendPrize newWindow;
        newWindow = windowObj.GetComponent<WindowSendPrize>();
        newWindow.name = pref;

        newWindow.addBack(windowObj);

        newWindow.user = _user;
        newWindow.mess = _mess;

        CommonWindow.WindowsArray.Add(newWindow);

        newWindow.onShow(false);
    }


    public override void init()
    {
        base.init();

        // Only admins can edit the amounts. Everyone else sends the prefilled values.
        coins.interactable = Main.User.isAdmin;
        money.interactable = Main.User.isAdmin;


        if (mess == "" && PrizeType != null) {
            PrizeType.gameObject.SetActive(true);
            AllTypes.initDropdown(AllTypes.PRIZE_TYPE, PrizeType);
            btn3?.onClick.RemoveAllListeners();
            // btn3 gives money only, btn4 one limit and btn5 double limits, each capped by the
            // free balance. For example, c_prize 150 and PrizeCoins 100 give 100 on btn4 and 150
            // on btn5.
            btn3?.onClick.AddListener(() => {
                coins.text = "0";
                money.text = Mathf.Min(Main.User.m_prize, Settings.PrizeMoney).ToString();
            });

            btn4?.onClick.RemoveAllListeners();
            btn4?.onClick.AddListener(() => {
                coins.text = Mathf.Min(Main.User.c_prize, Settings.PrizeCoins).ToString();
                money.text = Mathf.Min(Main.User.m_prize, Settings.PrizeMoney).ToString();
            });

            btn5?.onClick.RemoveAllListeners();
            btn5?.onClick.AddListener(() => {
                coins.text = Mathf.Min(Main.User.c_prize, Settings.PrizeCoins*2).ToString();
                money.text = Mathf.Min(Main.User.m_prize, Settings.PrizeMoney*2).ToString();
            });
        }


        // These defaults match the btn4 preset.
        coins.text = Mathf.Min(Main.User.c_prize,Settings.PrizeCoins).ToString();
        money.text = Mathf.Min(Main.User.m_prize, Settings.PrizeMoney).ToString();

        objCoins.SetActive(Settings.PrizeCoins > 0);
        objMoney.SetActive(Settings.PrizeMoney > 0);


        showUser.init(user, null);

        // With no free coins or money, OK is hidden and only the notice is shown.
        if(Main.User.c_prize == 0 && Main.User.m_prize == 0) {
            messText.text = Translate.getText("Свободные Звезды и Пульсики отсутвуют");
            messText.gameObject.SetActive(true);
            btn_ok.gameObject.SetActive(false);
        } else {
            messText.gameObject.SetActive(false);
            btn_ok.gameObject.SetActive(true);
        }

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
    }


    public void onOk() {

        string mes = mess;

        if (mess == "" && PrizeType != null) {
            // The dropdown value indexes AllTypes.PRIZE_TYPE, the same list initDropdown used to
            // fill it.
            mes = AllTypes.PRIZE_TYPE[PrizeType.value].text;

            if (addDayText) {
                // This appends today's date as dd.MM.yyyy in brackets, then "#" and the sender's
                // id.
                mes += " ("+System.DateTime.Now.ToString("dd.MM.yyyy") + ") #" + Main.User.id;
            }
        }

        // An empty message closes the window without sending anything.
        if (mes == "") {
            onClose();
            return;
        }

        btn_ok.interactable = false;

        Logic.Queries.addPrizeDrop(mes, user.id, coins.text, money.text, (data) => {
            // On a warning, the window stays open and shows a dialog. The OK button is re-enabled
            // on every outcome.
            if (data["warning"] != null) {
                WindowInfo.showInfo("Ошибка", data["warning"], "Ok");
            } else {
                Main.User.update(data);
                onClose();
            }

            btn_ok.interactable = true;

        }, (data) => {
            btn_ok.interactable = true;
        });
    }


}
