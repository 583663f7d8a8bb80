/*
 * Builds the settings window where the user picks interface scale, chat and schedule sizes, theme,
 * debug and sound flags, clears cached data and opens the app update window. show creates and
 * registers the window, and init wires every control and then calls refresh to load current values
 * into the sliders. Each slider change or size preset goes through setSettings. setSettings writes
 * all five numeric values into Settings.localSett, saves them, applies them and calls refresh so
 * the controls show the applied state. Toggles write their own key straight into
 * Settings.localSett and save at once.
 */
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Logic.Main;

public class WindowSettings : CommonWindow
{
#pragma warning disable 0649
    public Button minSize;
    public Button mediumSize;
    public Button maxSize;
    public ShowSettVal allSize;
    public ShowSettVal winSize;
    public ShowSettVal chatSize;
    public ShowSettVal shedulerSize;
    public ShowSettVal shedulerDaysCnt;
    public TMP_Text verText;
    public ShowToggle toggleTheme;
    public ShowToggle toggleDebug;
    public ShowToggle toggleSound;
#pragma warning restore 0649
    private float size;
    public Button btnClearCahce;
    public Button btnUpdateApp;
    private float dSize = 0.1f;

    /// <summary>
    /// Returns at once when a window with this name is already open, so repeated taps do not stack
    /// copies. Otherwise the prefab is created under the shared window parent, placed at y=1000,
    /// registered in WindowsArray under pref and shown.
    /// </summary>
    public static void show(string pref = "WindowSettings")
    {
        if (isWindowOpen(pref))
            return;

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowSettings win = windowObj.GetComponent<WindowSettings>();
        win.addBack(windowObj);
        win.name = pref;
        WindowsArray.Add(win);

        win.onShow();
    }

    public override void init()
    {
        base.init();
        // Made visible here; its visibility is decided again at the end of init from admin,
        // version and debug state.
        btnUpdateApp.gameObject.SetActive(true);

        btn_ok.onClick.AddListener(onOk);

        minSize.onClick.RemoveAllListeners();
        // Presets overwrite only the global and window scales, and setSettings then saves them
        // with the unchanged chat and schedule values. For example, medium stores size 1.8 and
        // sizewin 1.6.
        minSize.onClick.AddListener(() =>
        {
            allSize.val = 1f;
            winSize.val = 1f;
            setSettings();
        });
        mediumSize.onClick.RemoveAllListeners();
        mediumSize.onClick.AddListener(() =>
        {
            allSize.val = 1.8f;
            winSize.val = 1.6f;
            setSettings();
        });
        maxSize.onClick.RemoveAllListeners();
        maxSize.onClick.AddListener(() =>
        {
            allSize.val = 2.6f;
            winSize.val = 2.4f;
            setSettings();
        });

        // Each toggle callback flips its own state first, then copies it into Settings and the
        // matching localSett key and saves. The stored value then matches what the toggle shows
        // after the click. The second argument is the initial state.
        toggleTheme.init(() =>
        {
            toggleTheme.state = !toggleTheme.state;
            if (toggleTheme.state)
            {
                Settings.theme = "dark";
            }
            else
            {
                Settings.theme = "light";
            }
            Settings.localSett["theme"] = Settings.theme;
            Settings.saveSett();
        }, Settings.theme == "dark");

        toggleDebug.init(() =>
        {
            toggleDebug.state = !toggleDebug.state;
            Settings.SHOW_DEBUG = toggleDebug.state;
            Settings.localSett["debug"] = Settings.SHOW_DEBUG;
            Settings.saveSett();
        }, Settings.SHOW_DEBUG);
        toggleSound.init(() =>
        {
            toggleSound.state = !toggleSound.state;
            Settings.SOUND = toggleSound.state;
            Settings.localSett["sound"] = Settings.SOUND;
            Settings.saveSett();
        }, Settings.SOUND);

        // On mobile builds the lower limits of both scale sliders are raised, and they are set
        // before refresh initializes those sliders.
        if (Main.BUILD_MOBILE)
        {
            winSize.valMin = 1.2f;
            allSize.valMin = 1.6f;
        }

        btnClearCahce.onClick.RemoveAllListeners();
        btnClearCahce.onClick.AddListener(ClearCahce);

        btnUpdateApp.onClick.RemoveAllListeners();
        btnUpdateApp.onClick.AddListener(() =>
        {
            WindowLoadApp.show(true);
        });
        // The update button stays visible for admins, when the server reports a higher version
        // than the local one, or while debug is on. For example, local 5 and server 6 shows it.
        btnUpdateApp.gameObject.SetActive(Main.User.isAdmin || Settings.serverVersion > Settings.version || toggleDebug.state);
        refresh();
    }

    private void refresh()
    {
        // The scale sliders read back the scale factors the canvases are using, not the saved
        // numbers. The other three come from localSett cast to float.
        allSize.init(Main.Hud.HudCanvasScaler.scaleFactor, setSettings);
        winSize.init(Main.Instance.WinCanvasScaler.scaleFactor, setSettings);
        chatSize.init((float)Settings.localSett["chatsize"], setSettings);
        shedulerSize.init((float)Settings.localSett["shedmain"], setSettings);
        shedulerDaysCnt.init((float)Settings.localSett["sheddaycnt"], setSettings);
        verText.text = "b." + Application.version + " v." + Settings.version.ToString();
    }

    private void ClearCahce()
    {
        // Removes the local file and image folders, the cached data sets and the user cache, then
        // disables the button so this window cannot start a second clear.
        BaseUtils.DeleteDirectory(Settings.localFiles);
        BaseUtils.DeleteDirectory(Settings.imgFiles);
        BaseUtils.DeleteData(Settings.ritmFile);
        BaseUtils.DeleteData(Settings.gradesFile);
        BaseUtils.DeleteData(Settings.groupFile);
        BaseUtils.DeleteData(Settings.shedulerFiles);
        BaseUtils.DeleteData(Settings.allusersFile);
        BaseUtils.DeleteData(Settings.globalusersFile);
        Main.User.ClearCache();

        BaseUtils.DeleteDirectory("media");
        BaseUtils.DeleteDirectory("plans");
        btnClearCahce.interactable = false;
    }

    private void setSettings()
    {
        RectTransform canrect = content.GetComponent<RectTransform>();

        // All five values are written every time, whichever control changed, so localSett holds a
        // full set before saving.
        Settings.localSett["size"] = allSize.val;
        Settings.localSett["sizewin"] = winSize.val;
        Settings.localSett["chatsize"] = chatSize.val;
        Settings.localSett["shedmain"] = shedulerSize.val;
        Settings.localSett["sheddaycnt"] = shedulerDaysCnt.val;
        Settings.saveSett();
        // Saving comes before Settings.setSettings applies the values, and refresh then reloads
        // the controls from the result.
        Settings.setSettings();
        Main.Hud.checkNotReaded();
        refresh();
    }

    public void onOk()
    {
        // OK stores the current values once more and reinitializes the HUD before closing.
        setSettings();
        Main.Hud.init();
        onClose();
    }
}
