/*
 * Builds the main screen. init wires each module button and shows or hides it by the user's role
 * and by how many active chats exist, then refreshes the unread markers and the news.
 * chekNotReaded sets the markers and calls resize, which fills the schedule strip through
 * onShedulerShow once the user model is ready and picks grid column counts from the build type and
 * screen shape. updateNews creates, updates or destroys news widgets and counts those placed at
 * the top and bottom; resize reads these counts. Because init calls chekNotReaded before
 * updateNews, that resize sees only the counts from earlier news passes. Schedule data is
 * requested from the server only when no local folder exists for the user's key.
 */
using Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts.Logic;
using Assets.Scripts.Show.Object;
using Assets.Scripts.Show.UI;
using Base;
using TMPro;

public class ShowMainPanel : MonoBehaviour
{

    /// <summary>
    /// Unread markers, toggled by chekNotReaded per chat category.
    /// </summary>
    public GameObject newMessDisc;
    public GameObject newMessChats;
    public GameObject newVacancyChats;

    public Button btnDisc;
    public Button btnChats;
    public Button btnCalendar;
    public Button btnRitm;
    public Button btnOPOP;
    public Button btnPlan;
    public Button btnMarket;
    public Button btnVictorina;
    public Button btnEvents;
    public Button btnTop;
    public Button btnVacancy;
    public Button btnLibrary;
    public Button btnContent;
    public Button btnStudents;

    public Button btnImpulse;
    public Button btnFzvo;
    public Button btnBumerang;

    /// <summary>
    /// Grids whose column count resize sets.
    /// </summary>
    public AutoSizeGrid sizeNewsTop;
    public AutoSizeGrid sizeNewsBottm;
    public AutoSizeGrid sizeButton;

    public ScrollRect ParsScroll;
    public LayoutElement ParsScrollSize;
    /// <summary>
    /// Replaced with a new list each time updateSheduler rebuilds the days.
    /// </summary>
    [SerializeField]
    private List<ShowSheduleDay> SheduleDays;

    public GameObject AdminPanel;

    public GameObject NewsTop;
    public GameObject NewsBottom;

    public Button btnAddNews;
    public Button btnAddMarket;
    public Button btnCodeMarket;
    /// <summary>
    /// News widgets keyed by news id, so a later pass can update one in place or destroy it when
    /// its news is switched off.
    /// </summary>
    Dictionary<string, ShowNews> newsList = new Dictionary<string, ShowNews>();

    /// <summary>
    /// Widgets created at the top and at the bottom; they only grow, and destroying a widget does
    /// not lower them.
    /// </summary>
    int topcnt = 0;
    int bottcnt = 0;


    // Use this for initialization
    void Start()
    {


    }

    public void init()
    {
        btnDisc.onClick.RemoveAllListeners();
        btnDisc.onClick.AddListener(Main.Hud.onOpenDisc);
        // Shown to non-guests or when cntDisc is non-zero; for guests this is overridden further
        // down by the active chat count.
        btnDisc.gameObject.SetActive(Main.User.chats.cntDisc != 0 || !Main.User.isGuest);

        btnChats.onClick.RemoveAllListeners();
        btnChats.onClick.AddListener(Main.Hud.onOpenChats);
        btnChats.gameObject.SetActive(true);

        btnEvents.onClick.RemoveAllListeners();
        btnEvents.onClick.AddListener(Main.Hud.onOpenEvents);
        btnEvents.gameObject.SetActive(Main.User.chats.cntEvents != 0 || !Main.User.isGuest);

        btnCalendar.onClick.RemoveAllListeners();
        btnCalendar.onClick.AddListener(Main.Hud.onSheduleClick);
        btnCalendar.gameObject.SetActive(true);

        btnRitm.onClick.RemoveAllListeners();
        btnRitm.onClick.AddListener(Main.Hud.onRitmClick);
        btnRitm.gameObject.SetActive(Main.User.isStudent);

        btnOPOP.gameObject.SetActive(Main.User.isStudent);
        btnPlan.gameObject.SetActive(Main.User.isStudent);

        btnOPOP.onClick.RemoveAllListeners();
        btnOPOP.onClick.AddListener(() =>
        {
            WindowDranovioPdf.show("WindowDranovioPdf");
        });

        btnPlan.onClick.RemoveAllListeners();
        btnPlan.onClick.AddListener(() =>
        {
            // A plan found locally is shown at once; otherwise it is fetched and merged first, and
            // the loading window is hidden on both success and failure.
            if (Main.User.plans.loadPlan(Main.User.plan) == null)
            {
                Queries.get1cPlan(Main.User.plan, delegate (SimpleJSON.JSONNode data)
                {
                    Main.User.update(data, false);
                    WindowLoading.hide("WindowLoading");
                    WindowPlan.show(Main.User.plan, null, "WindowPlan");
                }, delegate (string data)
                {
                    WindowLoading.hide("WindowLoading");
                });
            }
            else
            {
                WindowPlan.show(Main.User.plan, null, "WindowPlan");
            }
        });


        btnImpulse.onClick.RemoveAllListeners();
        btnImpulse.onClick.AddListener(() =>
        {
            Queries.getImpulse(delegate (SimpleJSON.JSONNode data)
            {
                if (data["impulse"] != null)
                {
                    // Shown only when the reply has an "impulse" field; confirming opens the
                    // external site.
                    WindowInfo.showInfo("Вход в Импульс", data["impulse"].Value, "Перейти на сайт Импульс", "WindowInfoGoUrl", delegate (bool res)
                    {
                        if (res)
                        {
                            // Each query part is appended only if its field is in the reply, and
                            // the second always starts with "&".
                            var link = "https://ur.university.example/user/login?";
                            if (data["iname"] != null)
                            {
                                link += "login=" + data["iname"].Value;
                            }

                            if (data["ipass"] != null)
                            {
                                link += "&pass=" + data["ipass"].Value;
                            }
                            Application.OpenURL(link);
                        }
                    });
                }
                else
                {
                    WindowInfo.showInfo("Ошибка", "Ошибка получения данных", "Ok", "WindowInfoAlert");
                }
            }, delegate (string data)
            {
            });
        });
        btnImpulse.gameObject.SetActive(Main.User.isStudent);

        btnFzvo.onClick.RemoveAllListeners();
        btnFzvo.onClick.AddListener(() =>
        {
            WindowInfo.showInfo("Сайт ФЗВО", "Интернет портал факультета заочного и вечернего обучения ВУЗа", "Перейти на сайт ФЗВО", "WindowInfoGoUrl", delegate (bool res)
            {
                if (res)
                {
                    // The user's code and stored token go into the query string.
                    Application.OpenURL("https://fzvo.university.example/user?pulse=1&code=" + Main.User.code + "&uauth=" + Main.User.fzvo);
                }
            });
        });
        btnFzvo.gameObject.SetActive(Main.User.isFzvoStudent);

        btnBumerang.onClick.RemoveAllListeners();
        btnBumerang.onClick.AddListener(() =>
        {
            WindowInfo.showInfo("Бумеранг", "Электронная информационно-образовательная среда ВУЗа", "Перейти на сайт Бумеранг", "WindowInfoGoUrl", delegate (bool res)
            {
                if (res)
                {
                    Application.OpenURL("https://bumerang.university.example/index.cfm?pulse=" + Main.User.bumerang);
                }
            });
        });
        // Needs both student status and a non-empty bumerang value.
        btnBumerang.gameObject.SetActive(Main.User.isStudent && !BaseUtils.isStringEmpty(Main.User.bumerang));

        // Runs before updateNews, so the resize inside it uses the news counts from earlier
        // passes.
        chekNotReaded();
        updateNews();

        btnMarket.onClick.RemoveAllListeners();
        btnMarket.onClick.AddListener(() =>
        {
            Main.Hud.onMarketClick();
        });

        btnVictorina.onClick.RemoveAllListeners();
        btnVictorina.onClick.AddListener(() =>
        {
            myFirebaseAnalytics.LogEvent("MainPanel", "Victorina", "open");
            WindowVictorina.show();
        });

        // Shown to admins and sellers; the null check lets the panel be left unassigned.
        AdminPanel?.gameObject.SetActive((Main.User.isAdmin || Main.User.isSeller));

        btnAddNews.gameObject.SetActive(Main.User.isAdmin);
        btnAddNews.onClick.RemoveAllListeners();
        btnAddNews.onClick.AddListener(() =>
        {
            WindowAllNews.show();
        });

        btnAddMarket.gameObject.SetActive(Main.User.isSeller);
        btnAddMarket.onClick.RemoveAllListeners();
        btnAddMarket.onClick.AddListener(() =>
        {
            WindowMarketSeller.show();
        });
        btnCodeMarket.gameObject.SetActive(Main.User.isSeller);
        btnCodeMarket.onClick.RemoveAllListeners();
        btnCodeMarket.onClick.AddListener(() =>
        {
            WindowMarketCode.show();
        });

        // Counts chats that are not STATUS_OFF per category; only guests use these counts.
        int cntDisc = 0;
        int cntNull = 0;
        foreach (KeyValuePair<string, ChatData> keyPair in Main.User.chats.All)
        {
            if (keyPair.Value.status.ToString() != AllTypes.STATUS_OFF)
            {
                if (keyPair.Value.category == AllTypes.CATEGORY_CHAT_DISC)
                {
                    cntDisc++;
                }

                if (keyPair.Value.category == AllTypes.CATEGORY_CHAT_NULL)
                {
                    cntNull++;
                }
            }
        }

        // For guests the earlier rule is replaced: each button appears only if at least one active
        // chat of its category exists.
        if (Main.User.isGuest)
        {
            btnDisc.gameObject.SetActive(cntDisc > 0);
            btnChats.gameObject.SetActive(cntNull > 0);
        }

        btnTop.onClick.RemoveAllListeners();
        btnTop.onClick.AddListener(() =>
        {
            WindowTopHistory.show();
        });

        btnVacancy.onClick.RemoveAllListeners();
        btnVacancy.onClick.AddListener(() =>
        {
            Main.Hud.onOpenVacancy();
        });

        btnLibrary.onClick.RemoveAllListeners();
        btnLibrary.onClick.AddListener(() =>
        {
            WindowLibraryBook.show();
        });
        //acc_cont - материалы
        btnContent.gameObject.SetActive(Main.User.isPrepod);
        btnContent.onClick.RemoveAllListeners();
        btnContent.onClick.AddListener(() =>
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Opens the content search with "showselect" set to "false".
            param.Add("showselect", "false");
            WindowFindContent.show(param);
        });

        //acc - контингент
        btnStudents.gameObject.SetActive(Main.User.isPrepod);
        btnStudents.onClick.RemoveAllListeners();
        btnStudents.onClick.AddListener(() =>
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Searches students with group shown and "showall" on; choosing one opens that user's
            // info.
            param.Add("showgroup", "1");
            param.Add("role", AllTypes.ROLE_STUDENT);
            param.Add("showall", "1");
            WindowFindUser.show(param, delegate (GlobalUser user)
            {
                GlobalUser.showInfo(user);
            });
        });
    }


    public void chekNotReaded()
    {
        newMessDisc.gameObject.SetActive(Main.User.chats.hasNotReaded(AllTypes.CATEGORY_CHAT_DISC));
        newMessChats.gameObject.SetActive(Main.User.chats.hasNotReaded(AllTypes.CATEGORY_CHAT_NULL));
        newVacancyChats.gameObject.SetActive(Main.User.chats.hasNotReaded(AllTypes.CATEGORY_CHAT_VACANCY));


        resize();
    }

    public void resize()
    {
        if (Model.userInited)
        {
            //Расписание 
            ParsScrollSize.minHeight = Math.Max(300f, (float)Settings.localSett["shedmain"]);
            onShedulerShow();
        }


        ///Размер кнопок модулей
        if (Main.BUILD_STANDALONE || Main.BUILD_UNITY_EDITOR)
        {
            // Portrait gives 4 columns; landscape gives width over height times 5, so 1920 by 1080
            // gives about 8.9.
            if (Main.Hud.HudCanvasRect.rect.height > Main.Hud.HudCanvasRect.rect.width)
            {
                sizeButton.cntWidth = 4;
            }
            else
            {
                sizeButton.cntWidth = Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height * 5;
            }


            if (topcnt == 1)
            {
                sizeNewsTop.cntWidth = 1;
            }
            else
            {
                // Width over height is rounded and then doubled: 1920 by 1080 is 1.78, which
                // rounds to 2, giving 4 columns; 1080 by 1920 is 0.56, which gives 2; a ratio
                // under 0.5 rounds to 0, and Max keeps it at 1.
                sizeNewsTop.cntWidth = Mathf.Max(1, 2f * Mathf.Round(Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height));
            }

            if (bottcnt == 1)
            {
                sizeNewsBottm.cntWidth = 1;
            }
            else
            {
                sizeNewsBottm.cntWidth = Mathf.Max(1, 2f * Mathf.Round(Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height));
            }

        }
        else if (Main.BUILD_MOBILE && Settings.localSett != null &&
              Settings.localSett["size"] != null && (double)Settings.localSett["size"] < 2.2)
        {
            // Mobile builds with a stored size under 2.2 get 3 button columns; news grids are
            // forced to 1 only when they hold a single item, or else keep their current value.
            sizeButton.cntWidth = 3;

            if (topcnt == 1)
            {
                sizeNewsTop.cntWidth = 1;
            }

            if (bottcnt == 1)
            {
                sizeNewsBottm.cntWidth = 1;
            }
        }
        else
        {
            // Every other case gets 2 button columns.
            sizeButton.cntWidth = 2;

            if (topcnt == 1)
            {
                sizeNewsTop.cntWidth = 1;
            }

            if (bottcnt == 1)
            {
                sizeNewsBottm.cntWidth = 1;
            }

        }

    }

    public void onShedulerShow()
    {
        // A "shedmain" value of 0 hides the strip and loads nothing.
        if (Settings.localSett["shedmain"] == 0)
        {
            ParsScrollSize.gameObject.SetActive(false);
            return;
        }
        ParsScrollSize.gameObject.SetActive(true);
        DateTime selectedDate = DateTime.Now;
        string code = "";
        string ostCode = "";
        string gr = "";
        // Teachers are keyed by the code from AllUser.getCode, sent as ostCode; others by "group
        // subgroup", sent as gr; the unused one stays empty.
        if (Main.User.isPrepod)
        {
            code = AllUser.getCode(Main.User.code);
            ostCode = code;
        }
        else
        {
            code = Main.User.group + " " + Main.User.subgroup;
            gr = code;
        }

        // Without a local folder for the key, today's schedule is requested and the days are built
        // in the reply callback; "sheduletime" is stored as soon as the request is sent, not when
        // it answers.
        if (!BaseUtils.DirExists(Settings.shedulerFiles + code + "/"))
        {
            Queries.get1cShedule(gr, DateTime.Now, ostCode, delegate (SimpleJSON.JSONNode data)
            {
                Main.User.update(data, false);
                updateSheduler();
            }, delegate (string data)
            {

            });
            Main.User.setPref("sheduletime", BaseUtils.DateToTimestamp(DateTime.UtcNow));

        }
        else
        {
            updateSheduler();
        }

        // A local function, so it shares code and selectedDate with the enclosing method.
        void updateSheduler()
        {
            SheduleDays = new List<ShowSheduleDay>();
            // Old day objects are removed before "sheddaycnt" new prefabs are created.
            BaseUtils.RemoveAllChildren(ParsScroll.content.transform);

            for (int cnt = 0; cnt < (int)Settings.localSett["sheddaycnt"]; cnt++)
            {
                ShowSheduleDay day = AssetManager
                                        .getPrefab("Objects/ShowSheduleMainDay", ParsScroll.content.transform)
                                        .GetComponent<ShowSheduleDay>();

                SheduleDays.Add(day);
            }

            for (int cnt = 0; cnt < (int)Settings.localSett["sheddaycnt"]; cnt++)
            {
                ShowSheduleDay day = SheduleDays[cnt];
                // Day n is today at midnight plus n days, so a count of 3 shows today and the next
                // two days; the format puts day.month above the weekday name.
                day.init(code, new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day).AddDays(cnt), true, "Main", "dd.MM\ndddd");
                day.setMinSize(100);
            }
        }
    }

    public void updateNews()
    {
        // News is sorted by pos parsed as an integer before it is processed.
        foreach (KeyValuePair<string, NewsData> keyPair in Main.User.news.All.OrderBy(x => BaseUtils.toInt(x.Value.pos)).ToDictionary(x => x.Key, y => y.Value))
        {
            // News that is switched off loses its widget, if it has one, and is skipped.
            if (keyPair.Value.status == AllTypes.NEWS_OFF)
            {
                if (newsList.ContainsKey(keyPair.Value.id))
                {
                    Destroy(newsList[keyPair.Value.id].gameObject);
                    newsList.Remove(keyPair.Value.id);
                }
                continue;
            }

            // Shown when its group list has "*", the user's group or the user's role, or when the
            // user is an admin.
            if (keyPair.Value.groupList.Contains("*") || keyPair.Value.groupList.Contains(Main.User.group)
               || keyPair.Value.groupList.Contains(Main.User.role) || Main.User.isAdmin)
            {
                if (newsList.ContainsKey(keyPair.Value.id))
                {
                    // An existing widget is only re-initialised; its top or bottom parent stays
                    // the same even if the status has changed.
                    newsList[keyPair.Value.id].init(keyPair.Value);
                }
                else
                {
                    Transform parent = NewsTop.transform;
                    if (keyPair.Value.status == AllTypes.NEWS_BOTTOM)
                    {
                        parent = NewsBottom.transform;
                        bottcnt++;
                    }
                    else
                    {
                        topcnt++;
                    }

                    // The prefab is "Objects/News" plus the widget value, and "1" is used when
                    // that value is null or empty.
                    string widg = "1";
                    if (keyPair.Value.widget != null && keyPair.Value.widget != "")
                    {
                        widg = keyPair.Value.widget;
                    }

                    ShowNews news = AssetManager
                                    .getPrefab("Objects/News" + widg, parent)
                                    .GetComponent<ShowNews>();
                    news.init(keyPair.Value);
                    newsList.Add(keyPair.Value.id, news);
                }
            }
        }
    }


}
