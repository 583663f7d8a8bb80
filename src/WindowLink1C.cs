/*
 * Runs the window that links a user account through a Link1C request. A start page chooses the
 * student or teacher role, and that role's page chooses login-and-password or email-plus-number
 * entry. setType stores the choice in curType, refresh shows the matching input fields, and onOk
 * sends Link1CLogin or Link1CEmail and reacts to the reply. A successful login link updates the
 * user, reinitialises the HUD and reloads user info. A successful email link reveals btnGoToLogin,
 * which switches to the login mode for the same role.
 */
using Logic;
using System;
using Base;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#region 1C
public class WindowLink1C : CommonWindow
{
    [SerializeField]
    public GameObject startPage, studentPage, prepodPage, formPage;
    public Button btnBack;

    public Button btnStudent, btnPrepod;
    public Button btnSt1Login, btnSt1Email;
    public Button btnPr1Login, btnPr1Email;

    public Button btnGoToLogin;
    /// <summary>
    /// refresh decides which of these fields are visible: login mode shows login and pass, email
    /// mode shows email, name and code.
    /// </summary>
    public TMPro.TMP_InputField email, login, pass, name, code;
    public TMPro.TMP_Text messUser, emailHint;
    public Text mess;
    /// <summary>
    /// curType is 0 until setType runs. If it matches none of the four AllTypes REG_ constants,
    /// refresh only clears the labels and onOk does nothing.
    /// </summary>
    int curType;
    Action callback;

    /// <summary>
    /// Instantiates the prefab under Main.WindowParent, places it 1000 units up at unit scale,
    /// registers it in WindowsArray and stores callback, all before onShow runs.
    /// </summary>
    public static void show(Action callback = null)
    {
        GameObject wind_GO = AssetManager.getWindowPrefab("WindowLink1C", Main.WindowParent, true);
        RectTransform rect = wind_GO.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowLink1C window = wind_GO.GetComponent<WindowLink1C>();
        window.addBack(wind_GO, false);
        WindowsArray.Add(window);
        window.callback = callback;
        window.onShow(false);
    }

    public override void init()
    {
        base.init();
        // init always starts at the role choice with the back button hidden. The back handler
        // below repeats the same reset and also clears the role label.
        startPage.SetActive(true);
        studentPage.SetActive(false);
        prepodPage.SetActive(false);
        formPage.SetActive(false);
        btnBack.gameObject.SetActive(false);

        // Each RemoveAllListeners before AddListener keeps handlers from stacking if init runs
        // more than once on the same instance.
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        btnBack.onClick.RemoveAllListeners();
        btnBack.onClick.AddListener(() =>
        {
            startPage.SetActive(true);
            studentPage.SetActive(false);
            prepodPage.SetActive(false);
            formPage.SetActive(false);
            btnBack.gameObject.SetActive(false);
            messUser.text = "";
        });

        btnStudent.onClick.RemoveAllListeners();
        btnStudent.onClick.AddListener(() =>
        {
            startPage.SetActive(false);
            btnBack.gameObject.SetActive(true);
            studentPage.SetActive(true);
            // This role label is temporary; refresh rewrites messUser when a mode is chosen.
            messUser.text = "Студент";
        });

        btnPrepod.onClick.RemoveAllListeners();
        btnPrepod.onClick.AddListener(() =>
        {
            startPage.SetActive(false);
            btnBack.gameObject.SetActive(true);
            prepodPage.SetActive(true);
            messUser.text = "Преподаватель";
        });

        // The four mode buttons differ only in the AllTypes constant they pass to setType.
        btnSt1Login.onClick.RemoveAllListeners();
        btnSt1Login.onClick.AddListener(() =>
        {
            setType(AllTypes.REG_STUDENT_1C_LOGIN);
        });

        btnSt1Email.onClick.RemoveAllListeners();
        btnSt1Email.onClick.AddListener(() =>
        {
            setType(AllTypes.REG_STUDENT_1C_EMAIL);
        });

        btnPr1Login.onClick.RemoveAllListeners();
        btnPr1Login.onClick.AddListener(() =>
        {
            setType(AllTypes.REG_PREPOD_1C_LOGIN);
        });

        btnPr1Email.onClick.RemoveAllListeners();
        btnPr1Email.onClick.AddListener(() =>
        {
            setType(AllTypes.REG_PREPOD_1C_EMAIL);
        });

        // btnGoToLogin stays hidden until an email link succeeds. The cancel button stays hidden
        // until a login link succeeds.
        btnGoToLogin.gameObject.SetActive(false);
        refresh();
        btn_cancel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes OK visible and clickable again and clears the previous reply text before refresh
    /// redraws the fields. This lets a user retry or switch mode after an earlier attempt.
    /// </summary>
    void setType(int type)
    {
        curType = type;
        btn_ok.gameObject.SetActive(true);
        btn_ok.interactable = true;
        mess.text = "";
        refresh();
    }

    void refresh()
    {
        // Both labels are cleared first so that a login mode, which sets no hint, never keeps the
        // hint from an email mode.
        emailHint.text = "";
        messUser.text = "";

        if (curType == AllTypes.REG_STUDENT_1C_LOGIN)
        {
            messUser.text = "Студент";
            email.gameObject.SetActive(false);
            login.gameObject.SetActive(true);
            pass.gameObject.SetActive(true);
            name.gameObject.SetActive(false);
            code.gameObject.SetActive(false);
        }
        else if (curType == AllTypes.REG_STUDENT_1C_EMAIL)
        {
            messUser.text = "Студент";
            email.gameObject.SetActive(true);
            login.gameObject.SetActive(false);
            pass.gameObject.SetActive(false);
            name.gameObject.SetActive(true);
            code.gameObject.SetActive(true);

            (code.placeholder as TMPro.TMP_Text).text = Translate.getText("Номер зачетки");
            emailHint.text = Translate.getText("Укажите почту,\n с которой вы регистрировались в OBTARO");
        }
        else if (curType == AllTypes.REG_PREPOD_1C_LOGIN)
        {
            messUser.text = Translate.getText("Преподаватель");
            email.gameObject.SetActive(false);
            login.gameObject.SetActive(true);
            pass.gameObject.SetActive(true);
            name.gameObject.SetActive(false);
            code.gameObject.SetActive(false);
        }
        else if (curType == AllTypes.REG_PREPOD_1C_EMAIL)
        {
            messUser.text = Translate.getText("Преподаватель");
            email.gameObject.SetActive(true);
            login.gameObject.SetActive(false);
            pass.gameObject.SetActive(false);
            name.gameObject.SetActive(true);
            code.gameObject.SetActive(true);

            (code.placeholder as TMPro.TMP_Text).text = Translate.getText("Табельный номер");
            emailHint.text = Translate.getText("Укажите почту, которая указана\n на сайте OBTARO или в отделе кадров");
        }
    }

    public override void onClose()
    {
        // Returns without closing while the base flag windowShowed is false.
        if (!windowShowed)
            return;
        base.onClose();
    }

    public void onOk()
    {
        mess.text = "";

        if (curType == AllTypes.REG_STUDENT_1C_LOGIN || curType == AllTypes.REG_PREPOD_1C_LOGIN)
        {
            // close_callback is cleared before the request in both branches.
            close_callback = null;

            // Empty input returns silently with no message and OK left enabled.
            if (login.text == "" || pass.text == "")
                return;
            // OK is disabled while the request is pending so a second tap cannot send a duplicate.
            // The err1c reply and the failure callback re-enable it.
            btn_ok.interactable = false;

            // curType + "" sends the mode constant as its decimal string.
            Queries.Link1CLogin(login.text, pass.text, curType + "", (data) =>
            {
                // err1c and result are checked independently. If a reply carries both, the blue
                // result text is written last and wins.
                if (data["err1c"] != null)
                {
                    mess.text = data["err1c"];
                    mess.color = Color.red;
                    btn_ok.interactable = true;
                }

                if (data["result"] != null)
                {
                    mess.text = data["result"];
                    mess.color = Color.blue;
                    // After success, OK and Back are hidden so the link cannot be resubmitted or
                    // abandoned mid-state, and the cancel button becomes the way out.
                    btn_ok.gameObject.SetActive(false);
                    btnBack.gameObject.SetActive(false);
                    Main.User.update(data, false);
                    Main.Hud.init();
                    btn_cancel.gameObject.SetActive(true);

                    // A follow-up getInfo updates the user again, this time passing true. Its
                    // failure callback does nothing, so a failed refresh is silent.
                    Queries.getInfo((a) =>
                    {
                        Main.User.update(a, true);

                    }, (b) =>
                    {

                    });
                }
            }, (data) =>
            {
                // The failure callback shows the error string in whatever colour mess last had and
                // lets the user try again.
                mess.text = data;
                btn_ok.interactable = true;
            });
            return;
        }
        else if (curType == AllTypes.REG_STUDENT_1C_EMAIL || curType == AllTypes.REG_PREPOD_1C_EMAIL)
        {
            close_callback = null;

            // Email mode needs all three of name, code and email; any empty one returns silently.
            if (name.text == "" || code.text == "" || email.text == "")
                return;
            btn_ok.interactable = false;

            Queries.Link1CEmail(name.text, email.text, code.text, curType + "", (data) =>
            {
                if (data["err1c"] != null)
                {
                    mess.text = data["err1c"];
                    mess.color = Color.red;
                    btn_ok.interactable = true;
                }

                if (data["result"] != null)
                {
                    mess.text = data["result"];
                    mess.color = Color.blue;
                    btn_ok.gameObject.SetActive(false);
                    Main.User.update(data, false);
                    btnGoToLogin.gameObject.SetActive(true);

                    // Listeners are cleared first because this success handler can run again after
                    // a later email attempt.
                    btnGoToLogin.onClick.RemoveAllListeners();
                    // The go-to-login button switches to the login mode of the same role and then
                    // hides itself.
                    if (curType == AllTypes.REG_STUDENT_1C_EMAIL)
                    {
                        btnGoToLogin.onClick.AddListener(() =>
                        {
                            setType(AllTypes.REG_STUDENT_1C_LOGIN);
                            btnGoToLogin.gameObject.SetActive(false);
                        });
                    }
                    else if (curType == AllTypes.REG_PREPOD_1C_EMAIL)
                    {
                        btnGoToLogin.onClick.AddListener(() =>
                        {
                            setType(AllTypes.REG_PREPOD_1C_LOGIN);
                            btnGoToLogin.gameObject.SetActive(false);
                        });
                    }
                }
            }, (data) =>
            {
                mess.text = data;
                btn_ok.interactable = true;
            });
        }
    }
}

#endregion
