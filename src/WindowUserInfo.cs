/*
 * Shows a profile window for one user id. The static show spawns and registers the window and
 * stores the id; init wires the chat and rating buttons and starts two queries. The profile
 * query's response is merged into Main.User and passed to show(JSONNode), which fills the labels,
 * admin controls, prize and plan buttons, research list and rewards strip. The rating query and
 * the rating window both end in updateRate, which reads the viewer's own rating back from
 * Main.User.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using UnityEngine.Events;
using SimpleJSON;
using Logic;
using Base;

/**
 * Окно пользователя
 */
public class WindowUserInfo : CommonWindow
{
    public ContentSizeFitter allContent;

    public TMP_Text login;

    public TMP_Text username;

    public TMP_Text role;    

    public TMP_Text group;

    public TMP_Text email;

    public TMP_Text tm;

    public TMP_Text code;

    public TMP_Text status;

    public TMP_Text kaf;

    public TMP_Text profil;

    public TMP_Text id;

    /** Рейтинг звезды */
    public TMP_Text rateVal;

    public Image rateProgress;

    /** Поставленная оценка */
    public TMP_Text myRate;

    public Button btnRate;

    public Button btnSend;

    /** Аватарка */
    public ImageStreaming imgUser;

    public GameObject adminPanel;

    public TMP_Dropdown userRole;

    public Button btnAdminEdit;

    public Button btnPrizeUser;

    public Button btnShowPlan;

    /** Полученные награды */
    public ScrollRect rewardScroll;

    /** Доп. растяжение контента из-За полученных наград */
    public LayoutElement layoutContent;

    public GameObject noRewardMess;

    public Button btnShowNiokr;

    public ScrollRect niokrContent;

    public RectTransform niokrPanel;

    public GameObject noNiokrdMess;

    /// <summary>
    /// Id of the user on display; show sets it before onShow, and init, every query and every
    /// button handler read it.
    /// </summary>
    private int uid;         

    /**
     * Показать окно пользователя
     */
    public static void show(int _uid, string pref = "WindowUserInfo")
    {
        var assetObject = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rectTransform = assetObject.GetComponent<RectTransform>();
        // The window starts 1000 units above the parent's origin, at unit scale.
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);

        var commonWindow = assetObject.GetComponent<WindowUserInfo>();
        commonWindow.addBack(assetObject);
        CommonWindow.WindowsArray.Add(commonWindow);

        commonWindow.uid = _uid;
        commonWindow.onShow();
    }
   
    /**
     * Развернуть окно пользователя
     */
    public override void init()
    {
        base.init();

        // Each button is cleared before a listener is added so that another init on the same
        // object does not stack duplicate handlers.
        btnSend.onClick.RemoveAllListeners();
        btnSend.onClick.AddListener(addPersonChat);

        btnRate.onClick.RemoveAllListeners();
        btnRate.onClick.AddListener(() => {
            // updateRate is handed to the rating window, which stores it as its close callback, so
            // the "you rated" text can refresh after a new rating.
            WindowUserRate.show(uid, updateRate, "WindowUserRate");
        });

        // Error handlers are empty, so on a failed query the labels keep whatever the prefab
        // holds.
        Queries.UserInfo(uid, (data) => {
            Main.User.update(data);
            show(data);
        }, (err) => {});

        Queries.ratingGet(uid, 
            AllTypes.RATING_RATE, 
            (data) => {
                Main.User.update(data);
                updateRate();
            }, (err) => {});

       
        // Admin controls follow the viewer's role, not the role of the user on display.
        adminPanel.gameObject.SetActive(Main.User.isAdmin);
        btnAdminEdit.gameObject.SetActive(Main.User.isAdmin);
        userRole.gameObject.SetActive(Main.User.isAdmin);
    }

    /// <summary>
    /// Kept in a field so the plan button's handler reads the plan of the latest show call.
    /// </summary>
    private string userPlan = "";
    public void show(JSONNode data)
    {
        // Returns early when the response has no users map or no entry for this uid; nothing below
        // runs, so buttons keep any earlier handlers.
        if (data["m_users"] == null) return;
        if (data["m_users"][uid.ToString()] == null) return;
        
        var user = data["m_users"][uid.ToString()];

        // Every label is null-checked because the prefab name is a parameter, and a variant can
        // leave out any of these fields.
        if (login != null) login.text = user["login"];
        if (username != null) username.text = user["name"];
        if (role != null) role.text = AllTypes.getRoleText(user["role"]);    
        if (group != null) group.text = AllTypes.getGroupText(user["group"], user["sgr"]);
        if (email != null) email.text = user["email"];
        if (tm != null) tm.text = BaseUtils.TimeToString(user["tm"]);
        if (code != null) code.text = user["code"];
        if (status != null) status.text = user["status"];
        if (kaf != null) kaf.text = user["kaf"];
        if (profil != null) profil.text = user["profil"];
        if (rateVal != null) rateVal.text = user["rating"];
        // The star bar's fill comes from the same rating value through Rating.getProgress.
        if (rateProgress != null) rateProgress.fillAmount = Rating.getProgress(user["rating"]);
        if (id != null) 
        {
            id.text = "#" + user["id"];
            // The "#id" label is filled for everyone but shown only to admins.
            id.gameObject.SetActive(Main.User.isAdmin);
        }
        var globalUser = Main.User.getGlobalUser(uid);
        Hud.getImageUser(imgUser, globalUser);

        if (Main.User.isAdmin)
        {
            // For an admin viewer, the role dropdown is filled from ROLE_TYPE and its value set to
            // the displayed user's role; the edit button then saves through onSet.
            email.gameObject.SetActive(true);
            var roleKey = user["role"];

            if (userRole != null)
            {
                userRole.value = AllTypes.initDropdown(AllTypes.ROLE_TYPE, userRole, roleKey);
            }

            btnAdminEdit.onClick.RemoveAllListeners();
            btnAdminEdit.onClick.AddListener(onSet);
        }
        if (btnPrizeUser != null)
        {
            if (globalUser != null)
            {
                // The prize button shows only for students. It is greyed out when the viewer has
                // both c_prize and m_prize at zero.
                btnPrizeUser.gameObject.SetActive(globalUser.isStudent);
                if (Main.User.c_prize == 0 && Main.User.m_prize == 0)
                {
                    btnPrizeUser.interactable = false;
                }
                btnPrizeUser.onClick.RemoveAllListeners();
                btnPrizeUser.onClick.AddListener(() =>
                {
                    WindowSendPrize.show("", globalUser, "WindowSendPrizeSelect");
                });
            }
            else {
                btnPrizeUser.gameObject.SetActive(false);
            }
        }


        userPlan = user["plan"];
        // Pressing the button fetches the plan named by userPlan, merges it into Main.User, and
        // only then opens WindowPlan.
        btnShowPlan.onClick.RemoveAllListeners();
        btnShowPlan.onClick.AddListener(() =>
        {
            Queries.get1cPlan(userPlan, (planData) => {
                Main.User.update(planData);
                WindowPlan.show(userPlan);
            }, (err) => { }); ;
            
        });

        // The string form of the id is the key into the Niokr.NiokrList cache.
        var suid = uid.ToString();
        btnShowNiokr.onClick.RemoveAllListeners();
        btnShowNiokr.onClick.AddListener(() => {
            // The reload button hides itself, loads the list again, and stores the result through
            // updateNiokrs.
            btnShowNiokr.gameObject.SetActive(false);
            Niokr.showNiokr(suid, niokrContent.content.transform, (niokrs) => {
                updateNiokrs(suid, niokrs);
            }); 
        });

        // A cached list is drawn at once; otherwise it is loaded and, once loaded, cached via
        // updateNiokrs.
        if (Niokr.NiokrList.ContainsKey(suid))
        {
            Niokr.showNiokr(Niokr.NiokrList[suid], niokrContent.content.transform);
        }
        else
        {
            Niokr.showNiokr(suid, niokrContent.content.transform, (niokrs) => {
                updateNiokrs(suid, niokrs);
            });
        }
        
        // Makes the rewards layout at least as wide as the window's content rect.
        layoutContent.minWidth = content.GetComponent<RectTransform>().rect.width;
        
        var userPrizeItems = PrizeList.getReward(data);
        // Old reward items are removed first, so a repeated show does not duplicate them.
        BaseUtils.RemoveAllChildren(rewardScroll.content.transform);
        foreach (var prize in userPrizeItems)
        {
            var prefab = AssetManager.getPrefab("Objects/UserReward", rewardScroll.content.transform);                
            var item = prefab.GetComponent<ShowReward>();
            item.init(prize.Value);
        }
        // The reward strip starts scrolled to its middle.
        rewardScroll.horizontalNormalizedPosition = 0.5f;

        // The "no rewards" message shows exactly when PrizeList.getReward returns nothing.
        noRewardMess.SetActive((userPrizeItems.Count == 0));
    }

    /**
     * Обновить инфо о нио настроенных на других студентов
     */
    private void updateNiokrs(string suid, List<Niokr> niokrs)
    {
        // The load callback can arrive after the window was destroyed; then nothing is touched.
        if (BaseUtils.IsNullOrDestroyed(this)) return;

        // Replaces any cached list for this user with the fresh one.
        if (Niokr.NiokrList.ContainsKey(suid))
        {
            Niokr.NiokrList.Remove(suid);
        }
        Niokr.NiokrList.Add(suid, niokrs);
        
        noNiokrdMess.gameObject.SetActive(niokrs.Count == 0);

        // With more than three entries the panel height doubles, e.g. 150 to 300. Each such call
        // doubles it again.
        if (niokrs.Count > 3) //mod: По окончанию загрузки ниокров расширяем родительское окно т.к. список ниокров выходит за границу окна, что бы они не были маленькими
        {
            //Слегка расширяем окно
            niokrPanel.sizeDelta =
                new Vector2(niokrPanel.sizeDelta.x, niokrPanel.sizeDelta.y * 2);
            // Switching verticalFit away and back marks the fitter for a new layout pass, so the
            // whole window grows with the panel.
            allContent.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            allContent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }

    /** Обновление инфо о поставленноц оценке */
    public void updateRate()
    {
        // A null result means the viewer has not rated this user; otherwise "@1" in the text is
        // replaced by the stored value.
        var rate = Main.User.rating.getMyRating(uid, AllTypes.RATING_RATE);
        if (rate != null)
        {
            myRate.text = Translate.getText("вы оценили на @1", rate.val.ToString());
        }
        else
        {
            myRate.text = Translate.getText("без оценки");
        }
    }

    private void addPersonChat()
    {
        // Gets the private chat with this user, switches the HUD's right panel to messages with no
        // category, and opens the chat. It then closes every window after 0.2 seconds.
        var chatData = Main.User.chats.addPersonChat(uid);

        Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_MESS;
        Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_NULL;
        Main.Hud.onShowChats();
        Main.Hud.openChat(chatData);


        Main.Instance.Delay(0.2f, () =>
        {
            CommonWindow.CloseAllWindows();
        });

    }

    public void onSet()
    {
        // The dropdown index maps straight to ROLE_TYPE, which holds because show fills the
        // dropdown from that list. On success the response is merged and the window closes.
        if (!Main.User.isAdmin) return;

        var args = new Dictionary<string, string>();
        var newRole = AllTypes.ROLE_TYPE[userRole.value];
        
        args.Add("id", uid.ToString());
        args.Add("role", newRole.key);
        
        Queries.UserUpd(args, (data) => {
            Main.User.update(data);
            onClose();
        }, (err) => {});
    }
}
