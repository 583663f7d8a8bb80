/*
 * Shows one loading indicator that other code drives through static methods. show creates it and
 * records it in curWind. updateProgress and setText write to that instance, and hide closes it and
 * clears curWind, so calls made while no window is open do nothing.
 */
using Base;
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowLoading : CommonWindow
{
    /// <summary>
    /// curWind is the only handle the static methods use; show sets it and hide clears it.
    /// </summary>
    static WindowLoading curWind;

    public TMPro.TMP_Text textload;
    public Image progress;


    public static void show(string pref = "WindowLoading")
    {
        if (CommonWindow.isWindowOpen(pref))
            return;

        GameObject wind_GO = AssetManager.getWindowPrefab(pref, Main.SystemWindowParent, true);
        RectTransform rect = wind_GO.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowLoading window = wind_GO.GetComponent<WindowLoading>();
        window.name = pref;
        WindowsArray.Add(window);
        // Only admins get a close button at first; showClose can reveal it later.
        window.btn_close.gameObject.SetActive(Main.User.isAdmin);
        window.onShow(false);

        curWind = window;
    }

    public static void hide(string pref = "WindowLoading")
    {
        if (curWind != null)
        {
            // hide calls onShowed and then onClose on the instance.
            curWind.onShowed();
            curWind.onClose();
        }
        curWind = null;
    }

    public static void showClose()
    {
        if (Main.User.isAdmin && curWind != null)
        {
            curWind.btn_close.gameObject.SetActive(true);
        }
    }

    public static void updateProgress(float progress)
    {
        if (curWind != null)
        {
            // Progress is a 0–1 fraction. For example, 0.5 shows "50" in the label and fills the
            // image halfway.
            curWind.textload.text = Translate.getText("Загрузка : @1 %", (progress * 100).ToString("0"));
            curWind.progress.fillAmount = progress;
        }
    }

    public static void setText(string mess)
    {
        if (curWind != null)
        {
            curWind.textload.text = mess;
        }
    }
}
