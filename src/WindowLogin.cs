/*
 * Shows the sign-in form, sends the entered email and password through Queries.Login and, once the
 * user is logged in, loads account info, refreshes the HUD and runs the caller's callback. show
 * stores the callback and the prefill email before calling onShow, so init can read them. After a
 * successful login the window closes right after requesting info, so the info callbacks run after
 * the window is gone and touch only shared state.
 */
using System;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowLogin : CommonWindow {
    [SerializeField]
    public InputField email;

    public InputField pass;

    public Toggle saveLogin;

    public TMP_Text mess;

    public Button btnReg;

    public Button btnForgot;

    private Action callback;

    private string _email;

    /// <summary>
    /// The prefab starts 1000 units above the parent's centre. With the empty default for _email,
    /// init leaves the email field as the prefab has it.
    /// </summary>
    public static void show(string _email = "", Action callback = null, string pref = "WindowLogin") {
        var go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        var rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0f, 1000f, 0f);
        rect.localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowLogin>();
        window.addBack(go);
        WindowsArray.Add(window);
        window.callback = callback;
        window._email = _email;
        window.onShow();
    }

    public override void init() {
        base.init();

        if (_email != "") {
            email.text = _email;
        }

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        btnReg.onClick.RemoveAllListeners();
        btnReg.onClick.AddListener(delegate {
            WindowAddUser.show(delegate {
                onClose();
                Main.Hud.Refresh();
            });
        });
        btnForgot.onClick.RemoveAllListeners();
        btnForgot.onClick.AddListener(onForgot);
        // The close button shows only for a user who is already logged in, so a first sign-in
        // cannot be dismissed with it.
        btn_close.gameObject.SetActive(Main.User.isLogined);

        // Saving the login is off by default in standalone and editor builds, though the player
        // can still turn the toggle on.
        if (Main.BUILD_STANDALONE) {
            saveLogin.isOn = false;
        }

        if (Main.BUILD_UNITY_EDITOR) {
            saveLogin.isOn = false;
        }
    }

    public override void onClose() {
        // Returns early once the window is no longer shown, so repeated close calls do nothing.
        if (!windowShowed) {
            return;
        }
        base.onClose();
    }

    public void onOk() {
        // The button stays disabled until the server answers, and each reply path turns it back
        // on. close_callback is cleared so that closing after a login does not run it.
        btn_ok.interactable = false;
        close_callback = null;
        WindowLoading.show();
        mess.text = "";

        Queries.Login(email.text, pass.text,
            delegate (JSONNode data) {
                // User state is reset before the response is applied, so fields from a previous
                // account do not carry over into the new one.
                Main.User.reset(true);
                Main.User.update(data);

                if (data["result"] != null) {
                    mess.text = data["result"];
                }

                if (Main.User.isLogined) {
                    if (saveLogin.isOn) {
                        Main.User.setPrefs();
                    }

                    Queries.getInfo(delegate (JSONNode data2) {
                            Main.Hud.init();
                            Main.Hud.Refresh();
                            WindowLoading.hide();
                            Main.User.update(data2);

                            if (callback != null) {
                                callback();
                            }

                            // If login1C is empty, the settings window opens right after the
                            // caller's callback has run.
                            if (Main.User.login1C == "") {
                                WindowUserSett.show();
                            }
                        },
                        delegate {
                            WindowLoading.hide();
                        });

                    onClose();
                } else {
                    WindowLoading.hide();
                }

                btn_ok.interactable = true;
            },
            delegate {
                // A failed request leaves the user reset to a logged-out state.
                Main.User.reset(true);
                btn_ok.interactable = true;
                WindowLoading.hide();
            });
    }

    public void onForgot() {
        WindowForgotUser.show();
    }
}
