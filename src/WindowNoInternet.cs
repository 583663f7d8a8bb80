/*
 * Offers a switch between cached offline mode and the server when there is no connection. The
 * button flips Main.useCache and relabels itself. Switching back to the server closes the window
 * and requests user info. An "Auth key error" reply logs the user out, clears saved prefs and
 * opens the login window, whose callback reloads users.
 */
using Base;
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowNoInternet : CommonWindow {
    public Button btnCache;
    public Text btnText;

    public static void hide(string pref = "WindowNoInternet") {
        closeIfOpen(pref);
    }
    
    public static void show(string pref = "WindowNoInternet") {
        if (isWindowOpen(pref)) {
            return;
        }

        var go = AssetManager.getWindowPrefab(pref, Main.SystemWindowParent);
        // Only the scale is reset here, so the position stays as the prefab sets it.
        go.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        var window = go.GetComponent<WindowNoInternet>();
        window.name = pref;
        WindowsArray.Add(window);
        window.onShow(animate: false);
    }
    public override void init() {
       base.init();
       showMess();
       
       btnCache.onClick.RemoveAllListeners();
       btnCache.onClick.AddListener(delegate {
           Main.useCache = !Main.useCache;
           showMess();
           
           // Only the switch to online mode closes the window. Turning the cache on leaves the
           // window open with the new label.
           if (!Main.useCache) {
               onClose();
               Queries.getInfo(delegate (JSONNode data) {
                   Main.User.update(data);
               }, delegate (string data) {
                   if (data == "Auth key error") {
                       Main.User.reset(true);
                       Main.User.clearPrefs();
                       
                       WindowLogin.show("", delegate {
                           Main.Instance.dataLoader.loadUsers();
                       });
                   }
               });
           }
       });
    }
    
    private void showMess() {
       // The label names the mode the button will switch to, not the current one.
       if (Main.useCache) {
           btnText.text = Translate.getText("Подключиться\n к серверу");
       } else {
           btnText.text = Translate.getText("Автономный режим");
       }
   }
}
