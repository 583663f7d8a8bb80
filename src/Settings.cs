using System;
using System.Collections.Generic;
using Logic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// App-wide settings: the server addresses, the cache file names, the values that Model reads from
/// data.json ("roles", "sett", "ver") and the user's local settings (localSett), which are kept in
/// PlayerPrefs.
/// </summary>
public static class Settings
{
    #region server

    /// <summary>
    /// The server in use, as last given to setServerUrl; always ends with '/'.
    /// </summary>
    public static string _serverurl = "http://localhost:8080/";

    /// <summary>
    /// Protocol of the server address. setServerUrl takes it from the url.
    /// </summary>
    public static string http = "http://";

    /// <summary>
    /// Path of the API under the server address.
    /// </summary>
    public static string entryPoint = "api";

    /// <summary>
    /// The server address with the protocol from http.
    /// </summary>
    public static string serverurl
    {
        get
        {
            int p = _serverurl.IndexOf("://");
            return http + (p >= 0 ? _serverurl.Substring(p + 3) : _serverurl);
        }
    }

    /// <summary>
    /// Mobile builds talk to the same server.
    /// </summary>
    public static string serverurlMobile
    {
        get { return serverurl; }
    }

    /// <summary>
    /// Downloads (images, app packages) are served under "assets/" of the server.
    /// </summary>
    public static string asseturl
    {
        get { return serverurl + "assets/"; }
    }

    /// <summary>
    /// Base url of the stock images (chat, task and reward logos). forBuild picks the server of the
    /// running build (mobile or desktop); false always gives asseturl.
    /// </summary>
    public static string assetUrl(bool forBuild = true)
    {
        if (forBuild && Main.BUILD_MOBILE)
            return serverurlMobile + "assets/";
        return asseturl;
    }

    /// <summary>
    /// Points every server address at url; a missing final '/' is added.
    /// </summary>
    public static void setServerUrl(string url)
    {
        if (!url.EndsWith("/"))
            url += "/";
        int p = url.IndexOf("://");
        if (p >= 0)
            http = url.Substring(0, p + 3);
        _serverurl = url;
    }

    #endregion

    #region local files

    /// <summary>
    /// Prefix of the saved server replies (a folder: localFiles + "getInfo" is one file in it).
    /// </summary>
    public static string localFiles = "/local/";
    /// <summary>
    /// Folder of the saved schedules, one subfolder per group or teacher code.
    /// </summary>
    public static string shedulerFiles = "/shedule/";
    /// <summary>
    /// Folder of the downloaded images.
    /// </summary>
    public static string imgFiles = "/img/";
    /// <summary>
    /// Data files; User.ClearCache deletes "ritm.dat.bin" by name, so they keep that form.
    /// </summary>
    public static string allusersFile = "/allusers.dat.bin";
    public static string globalusersFile = "/globalusers.dat.bin";
    public static string groupFile = "/group.dat.bin";
    public static string ritmFile = "/ritm.dat.bin";
    public static string gradesFile = "/grades.dat.bin";

    /// <summary>
    /// Cache version from data.json ("sett"."cache").
    /// </summary>
    public static int cacheVer = 0;

    #endregion

    #region app

    /// <summary>
    /// This build's version; a greater "verwin" ("ver" on Android, "verios" on iOS) in data.json
    /// offers the update.
    /// </summary>
    public static int version = 1;
    public static int serverVersion = 0;

    /// <summary>
    /// The client's name, sent with getInfo.
    /// </summary>
    public static string name = Application.productName;

    /// <summary>
    /// Push provider: AllTypes.MESS_ONESIGNAL or AllTypes.MESS_FIREBASE.
    /// </summary>
    public static string MessType = AllTypes.MESS_ONESIGNAL;

    /// <summary>
    /// Chat messages also go gzip-packed ("zmess") when that is shorter.
    /// </summary>
    public static bool useZip = true;

    /// <summary>
    /// Seconds between polls for news (getNewChat); data.json "sett"."dt", at least 5.
    /// </summary>
    public static int refreshTime = 10;

    public static bool SHOW_DEBUG = false;
    /// <summary>
    /// Also shows the debug lines of Main.showLog.
    /// </summary>
    public static bool SHOW_LOG = false;
    public static bool SHOW_MARKET = false;
    public static bool SOUND = true;
    public static string LANG = "ru";
    /// <summary>
    /// "light" or "dark".
    /// </summary>
    public static string theme = "light";

    /// <summary>
    /// Group keys carry the subgroup ("group:subgroup").
    /// </summary>
    public static bool USE_SUBGROUP = false;

    #endregion

    #region data.json

    /// <summary>
    /// data.json "roles": role name to its node of allowed actions, e.g.
    /// "stud": {"task_view": 1, "cont_view": 1, "chat_add": 0}.
    /// </summary>
    public static Dictionary<string, JSONNode> role_settings = new Dictionary<string, JSONNode>();

    /// <summary>
    /// Deadline of each control (TK1...Exam) by "course-grouptype" key, e.g. "2-b".
    /// </summary>
    public static Dictionary<string, Dictionary<string, DateTime>> RitmTime = new Dictionary<string, Dictionary<string, DateTime>>();

    /// <summary>
    /// Prize slot 1..7 (TK1, TK2, PK1, TK3, TK4, PK2, Exam) to the server time from which its prize
    /// can be claimed.
    /// </summary>
    public static Dictionary<int, int> prizeRitmTime = new Dictionary<int, int>();

    /// <summary>
    /// Most coins and money a teacher sends as one prize.
    /// </summary>
    public static int PrizeCoins = 0;
    public static int PrizeMoney = 0;

    /// <summary>
    /// Daily bonus: the day markers to light and the coins given.
    /// </summary>
    public static int day = 0;
    public static int daycoins = 0;

    /// <summary>
    /// A week in seconds.
    /// </summary>
    public static int day7 = 7 * 24 * 3600;

    /// <summary>
    /// Personal chats quiet for more days than this are hidden with only active chats shown.
    /// </summary>
    public static int ArchivePersonalDay = 30;

    /// <summary>
    /// Programme documents 1..6 as "name|url"; the url may hold [profile] and [course].
    /// </summary>
    public static Dictionary<int, string> oopDocs = new Dictionary<int, string>();

    /// <summary>
    /// Whether the current user's role may do the action: its node in role_settings holds the
    /// action with a true value (1 or true). Unknown roles and actions may not.
    /// </summary>
    public static bool roleAction(string action)
    {
        JSONNode role;
        if (!role_settings.TryGetValue(Main.User.role, out role) || role == null)
            return false;
        return role[action];
    }

    #endregion

    #region local settings

    private const string SETT_PREF = "settings";

    /// <summary>
    /// The user's local settings: "size" and "sizewin" (scale of the hud and of the windows),
    /// "chatsize" (width of the chat list beside an open chat), "shedmain" (height of the main
    /// panel's schedule, 0 hides it), "sheddaycnt" (days it shows), "theme", "sound", "debug", and
    /// flags such as "tutormarket".
    /// </summary>
    public static JSONNode localSett = defaultSett();

    private static JSONNode defaultSett()
    {
        JSONObject sett = new JSONObject();
        sett["size"] = Main.BUILD_MOBILE ? 1.8f : 1f;
        sett["sizewin"] = Main.BUILD_MOBILE ? 1.6f : 1f;
        sett["chatsize"] = 400;
        sett["shedmain"] = 300;
        sett["sheddaycnt"] = 3;
        sett["theme"] = "light";
        sett["sound"] = true;
        sett["debug"] = false;
        return sett;
    }

    /// <summary>
    /// Reads localSett from PlayerPrefs; missing values get their defaults. setSettings applies
    /// them.
    /// </summary>
    public static void loadSett()
    {
        JSONNode sett = null;
        try
        {
            sett = JSON.Parse(PlayerPrefs.GetString(SETT_PREF, ""));
        }
        catch (FormatException)
        {
        }
        if (sett == null || !sett.IsObject)
            sett = new JSONObject();
        foreach (KeyValuePair<string, JSONNode> item in defaultSett())
        {
            if (sett[item.Key] == null)
                sett[item.Key] = item.Value;
        }
        localSett = sett;
    }

    public static void saveSett()
    {
        PlayerPrefs.SetString(SETT_PREF, localSett.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Applies localSett: theme, sound, debug, and the scale of the hud and window canvases.
    /// </summary>
    public static void setSettings()
    {
        theme = localSett["theme"];
        SOUND = localSett["sound"];
        SHOW_DEBUG = localSett["debug"];
        if (Main.Instance == null)
            return;
        if (Main.Hud != null && Main.Hud.HudCanvasScaler != null)
            Main.Hud.HudCanvasScaler.scaleFactor = localSett["size"];
        if (Main.Instance.WinCanvasScaler != null)
            Main.Instance.WinCanvasScaler.scaleFactor = localSett["sizewin"];
    }

    #endregion

    /// <summary>
    /// The start parameters that a hosting page would hand over (see DataLoaderSocial); a desktop
    /// build makes them up here.
    /// </summary>
    public static JSONObject getFakeInitObject()
    {
        JSONObject result = new JSONObject();
        result["platform"] = Application.platform.ToString();
        result["server"] = serverurl;
        result["lang"] = LANG;
        result["version"] = version;
        return result;
    }
}
