/*
 * Offers an app update and carries it out in a platform-specific way. On Android it downloads an
 * APK to persistent storage and starts the system installer. On desktop it downloads a zip,
 * extracts it into a tmp folder and launches update.bat. On other platforms it opens a download
 * page in the browser. Downloads run in the downLoadFromServer coroutine, which reports progress
 * on the status text and the progress image and then hands control to a completion callback.
 * TextDebug and InputDebug always receive the same text, and init shows only one of them per
 * platform.
 */
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class WindowLoadApp : CommonWindow
{
    /// <summary>
    /// Defaults to "64"; on desktop builds init replaces it from the operating system description.
    /// </summary>
    private string OS_Bits = "64";
    /// <summary>
    /// Local file name every downloaded zip is saved under, whichever server variant onOk requests.
    /// UpdateSelf reads the zip back by this name.
    /// </summary>
    private string winzipname = "ispupulse_win.zip";

    public Button btnUpload, btnRuStore;
    public TMPro.TMP_Text TextDebug;
    public TMPro.TMP_InputField InputDebug;
    public Image progress;
    public Button btnAdminUpload;

    /// <summary>
    /// Static link targets that onUpload opens in the browser, chosen by build platform.
    /// </summary>
    public static string IOS_upload = "https://testflight.apple.com/join/YOUR_TESTFLIGHT_CODE";
    public static string HTTP_upload = "http://app-site.example/index.php/home/prilozhenie-pulse";
    public static string uploadName = "ispupulse";

    public static void show(bool needClose, string pref = "WindowLoadApp")
    {
        // iOS builds only show an info dialog and never create this window.
        if (Main.BUILD_IOS)
        {
            WindowInfo.showInfo("Обновление", "Вышла новая версия приложения\nобновите приложение через TestFlight", "OK", "WindowInfo");
            return;
        }

        // When Main.useCache is set, no update window is shown.
        if (Main.useCache)
            return;

        // Guards against a second copy. window.name is set to pref below, the same string this
        // check receives.
        if (isWindowOpen(pref))
            return;

        GameObject wind_GO = AssetManager.getWindowPrefab(pref, Main.SystemWindowParent, true);
        RectTransform rect = wind_GO.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowLoadApp window = wind_GO.GetComponent<WindowLoadApp>();
        window.name = pref;
        window.addBack(wind_GO, false);
        // needClose decides whether the user may dismiss the update window.
        window.btn_close.gameObject.SetActive(needClose);
        WindowsArray.Add(window);

        window.onShow(false);
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.AddListener(onOk);
        progress.gameObject.SetActive(false);

        btnUpload.gameObject.SetActive(false);
        btnUpload.onClick.AddListener(onUpload);
        btnRuStore.onClick.AddListener(onRuStore);

        // The beta download button appears only on Android, and only for admins or when
        // Settings.SHOW_DEBUG is on.
        btnAdminUpload.gameObject.SetActive(Main.BUILD_ANDROID && (Main.User.isAdmin || Settings.SHOW_DEBUG));
        btnAdminUpload.onClick.AddListener(onAdminUpload);

        btnRuStore.gameObject.SetActive(Main.BUILD_ANDROID);

        // Any exception here is swallowed, leaving the text set so far.
        try
        {
            if (Main.BUILD_ANDROID)
            {
                TextDebug.gameObject.SetActive(true);
                InputDebug.gameObject.SetActive(false);
                // Android shows the current version, and appends the server version only when it
                // is positive.
                TextDebug.text = "Версия \n текущая: " + Settings.version;
                if (Settings.serverVersion > 0)
                    TextDebug.text += "\n сервер: " + Settings.serverVersion;
                InputDebug.text = "";
            }
            else if (Main.BUILD_STANDALONE)
            {
                TextDebug.gameObject.SetActive(false);
                InputDebug.gameObject.SetActive(true);
                TextDebug.text = Translate.getText("Если приложение автоматически не обновляется\nскачайте версию с сайта");
                InputDebug.text = Translate.getText("Если приложение автоматически не обновляется\nскачайте версию с сайта");
                // Bitness is read from the OS description: any string containing "64bit" gives
                // "64", anything else gives "32".
                if (SystemInfo.operatingSystem.IndexOf("64bit") >= 0)
                {
                    OS_Bits = "64";
                }
                else
                {
                    OS_Bits = "32";
                }

                TextDebug.text += "\n\nРазрядность x" + OS_Bits;
                InputDebug.text += "\n\nРазрядность x" + OS_Bits;

                if (BaseUtils.isOldWindows())
                {
                    TextDebug.text += "\n\nWindows 7 или 8";
                    InputDebug.text += "\n\nWindows 7 или 8";
                }
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Downloads the beta APK on Android and installs it. Other platforms do nothing here.
    /// </summary>
    public void onAdminUpload()
    {
        string savePath;

        if (Main.BUILD_ANDROID)
        {
            savePath = Path.Combine(Application.persistentDataPath, "data");
            savePath = Path.Combine(savePath, uploadName + ".apk");

            // The beta file is saved under the same local name as the regular APK, overwriting it.
            loadFileFromServer(Settings.asseturl + uploadName + "_beta.apk", savePath, () =>
            {
                // SDK level 24 and up takes the FileProvider path; older levels pass a plain file
                // URI.
                if (GetSDKLevel() >= 24)
                {
                    installApp24(savePath);
                }
                else
                {
                    installApp(savePath);
                }
            });
        }
    }

    /// <summary>
    /// Opens the platform's download page in the browser and then closes through the base onOk.
    /// </summary>
    public void onUpload()
    {
        if (Main.BUILD_ANDROID)
        {
            Application.OpenURL(Settings.asseturl + uploadName + ".apk");
        }
        else if (Main.BUILD_IOS)
        {
            Application.OpenURL(IOS_upload);
        }
        else if (Main.BUILD_STANDALONE)
        {
            Application.OpenURL(HTTP_upload);
        }
        base.onOk();
    }

    /// <summary>
    /// Opens the store page only on Android builds; elsewhere the button does nothing.
    /// </summary>
    public void onRuStore()
    {
        if (Main.BUILD_ANDROID)
        {
            Application.OpenURL("https://apps.rustore.ru/app/YOUR_APP_ID");
            base.onOk();
        }
    }

    public override void onOk()
    {
        if (Main.BUILD_ANDROID)
        {
            // OK is disabled so a second tap cannot start a parallel download of the same file.
            btn_ok.interactable = false;
            string savePath = Path.Combine(Application.persistentDataPath, "data");
            savePath = Path.Combine(savePath, uploadName + ".apk");

            loadFileFromServer(Settings.asseturl + uploadName + ".apk", savePath, () =>
            {
                if (GetSDKLevel() >= 24)
                {
                    installApp24(savePath);
                }
                else
                {
                    installApp(savePath);
                }
            });
        }
        else if (Main.BUILD_STANDALONE)
        {
            // Picks the server zip. Old Windows always gets the win7 package regardless of
            // bitness; otherwise "32" gets the win32 package, and 64-bit keeps the default. For
            // example, 32-bit on a newer Windows downloads ispupulse_win32.zip.
            string winzip = "ispupulse_win.zip";
            if (BaseUtils.isOldWindows())
                winzip = "ispupulse_win7.zip";
            else
                if (OS_Bits == "32")
                winzip = "ispupulse_win32.zip";
            // The zip is saved under winzipname in the current working directory, not under the
            // variant name it was downloaded as.
            string savePath = Path.Combine(Directory.GetCurrentDirectory(), winzipname);
            loadFileFromServer(Settings.asseturl + winzip, savePath, () =>
            {
                TextDebug.text = Translate.getText("Файл загружен @1", savePath);
                InputDebug.text = Translate.getText("Файл загружен @1", savePath);
                UpdateSelf();
            });
        }
        else
        {
            // Other platforms fall back to the browser download and then close.
            onUpload();
            base.onOk();
        }
    }

    /// <summary>
    /// Extracts the downloaded zip into a fresh tmp folder and then launches update.bat from the
    /// working directory. Exceptions from the file operations are not caught here.
    /// </summary>
    public void UpdateSelf()
    {
        TextDebug.text = Translate.getText("Распаковка файла");
        InputDebug.text = Translate.getText("Распаковка файла");

        string zipPath = Path.Combine(Directory.GetCurrentDirectory(), winzipname);
        string extractPath = Path.Combine(Directory.GetCurrentDirectory(), "tmp");

        // tmp is deleted and recreated because the two-argument ExtractToDirectory throws when a
        // destination file already exists.
        if (Directory.Exists(extractPath))
        {
            Directory.Delete(extractPath, true);
        }
        Directory.CreateDirectory(extractPath);

        System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, extractPath);

        // OpenURL with a local path hands the batch file to the OS shell to run.
        Application.OpenURL(Directory.GetCurrentDirectory() + "\\update.bat");
    }

    /// <summary>
    /// The three arguments are packed into an object array because StartCoroutine by method name
    /// passes a single object parameter.
    /// </summary>
    public void loadFileFromServer(string fromUrl, string savePath, Action callback)
    {
        object[] args = new object[3]
       {
            fromUrl,
            savePath,
            callback
       };
        StartCoroutine("downLoadFromServer", args);
    }

    private IEnumerator downLoadFromServer(object[] parms)
    {
        string fromUrl = (string)parms[0];
        string savePath = (string)parms[1];
        Action callback = (Action)parms[2];

        // fileloaded is only the last URL segment, used as the label under the percentage.
        progress.gameObject.SetActive(true);

        string fileloaded = Path.GetFileName(fromUrl);

        // A browser-style User-Agent header is sent with the request.
        Dictionary<string, string> headers = new Dictionary<string, string>();
        string agent = @"Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/55.0.2883.87 Safari/537.36";
        headers.Add("User-Agent", agent);

        // With null post data, WWW issues a GET carrying the headers above.
        var www = new WWW(fromUrl, null, headers);

        // Polls once per frame until the request ends. Progress runs from 0 to 1, so 0.374 is
        // shown as "37 %" and fills the image 37.4%.
        while (!www.isDone)
        {
            TextDebug.text = "Загрузка : " + (www.progress * 100).ToString("0") + " %\n" + fileloaded;
            InputDebug.text = "Загрузка : " + (www.progress * 100).ToString("0") + " %\n" + fileloaded;
            progress.fillAmount = www.progress;
            yield return null;
        }

        // A download error hides the progress image and ends the coroutine without running
        // callback.
        if (!string.IsNullOrEmpty(www.error))
        {
            TextDebug.text = Translate.getText("Ошибка загрузки файла");
            InputDebug.text = Translate.getText("Ошибка загрузки файла");
            progress.gameObject.SetActive(false);
            yield break;
        }
        byte[] results = www.bytes;
        TextDebug.text = Translate.getText("Файл загружен");
        InputDebug.text = Translate.getText("Файл загружен");

        // Creates the target folder first, such as the "data" folder under persistentDataPath on
        // Android.
        if (!Directory.Exists(Path.GetDirectoryName(savePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(savePath));
            TextDebug.text = Translate.getText("Создана директория");
            InputDebug.text = Translate.getText("Создана директория");
        }

        // A write failure shows the error text, but the callback below still runs. Only a download
        // error skips it.
        try
        {
            File.WriteAllBytes(savePath, results);
            TextDebug.text = Translate.getText("Файл загружен");
            InputDebug.text = Translate.getText("Файл загружен");
        }
        catch (Exception)
        {
            TextDebug.text = Translate.getText("Ошибка загрузки файла");
            InputDebug.text = Translate.getText("Ошибка загрузки файла");
        }

        progress.gameObject.SetActive(false);
        if (callback != null)
            callback();
        yield break;
    }

    /// <summary>
    /// Reads android.os.Build.VERSION.SDK_INT through JNI; this only works on Android.
    /// </summary>
    public int GetSDKLevel()
    {
        var clazz = AndroidJNI.FindClass("android/os/Build$VERSION");
        var fieldID = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
        return AndroidJNI.GetStaticIntField(clazz, fieldID);
    }

    /// <summary>
    /// Installs the APK on Android 7 and later, which reject plain file URIs shared with other
    /// apps. Builds a content URI through the androidx FileProvider under the authority package
    /// name plus ".fileprovider", so a provider must be registered under that authority. Grants the
    /// installer read access and starts an ACTION_VIEW intent as a new task. Returns false and
    /// shows the exception message on any failure.
    /// </summary>
    bool installApp24(string apkPath)
    {
        bool ret = true;
        TextDebug.text = Translate.getText("Установка приложения");
        InputDebug.text = Translate.getText("Установка приложения");
        try
        {
            AndroidJavaObject UnityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject unityContext = UnityActivity.Call<AndroidJavaObject>("getApplicationContext");

            string fileproviderString = unityContext.Call<string>("getPackageName") + ".fileprovider";

            AndroidJavaClass intentObj = new AndroidJavaClass("android.content.Intent");
            string ACTION_VIEW = intentObj.GetStatic<string>("ACTION_VIEW");

            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);

            int FLAG_ACTIVITY_NEW_TASK = intentObj.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
            int FLAG_GRANT_READ_URI_PERMISSION = intentObj.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");

            AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", apkPath);

            AndroidJavaClass FileProvider = new AndroidJavaClass("androidx.core.content.FileProvider");

            AndroidJavaObject FileUri = FileProvider.CallStatic<AndroidJavaObject>("getUriForFile", new object[3] { unityContext, fileproviderString, fileObject });

            // The package-archive MIME type makes the system route the intent to the package
            // installer.
            intent.Call<AndroidJavaObject>("setDataAndType", FileUri, "application/vnd.android.package-archive");

            intent.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
            intent.Call<AndroidJavaObject>("addFlags", FLAG_GRANT_READ_URI_PERMISSION);

            UnityActivity.Call("startActivity", intent);

            TextDebug.text = Translate.getText("Установка приложения");
            InputDebug.text = Translate.getText("Установка приложения");
        }
        catch (Exception e)
        {
            TextDebug.text = Translate.getText("Ошибка : ") + e.Message;
            InputDebug.text = Translate.getText("Ошибка : ") + e.Message;
            ret = false;
        }

        return ret;
    }
    /// <summary>
    /// Installs the APK on pre-24 Android using a file URI. It targets the stock package installer
    /// activity by class name. On failure it shows the exception and reveals btnUpload so the user
    /// can download through the browser instead.
    /// </summary>
    public bool installApp(string apkPath)
    {
        try
        {
            AndroidJavaClass intentObj = new AndroidJavaClass("android.content.Intent");
            string ACTION_VIEW = intentObj.GetStatic<string>("ACTION_VIEW");
            int FLAG_ACTIVITY_NEW_TASK = intentObj.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
            var intent = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);
            var file = new AndroidJavaObject("java.io.File", apkPath);
            var uriObject = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("fromFile", file);

            intent.Call<AndroidJavaObject>("setDataAndType", uriObject, "application/vnd.android.package-archive");
            intent.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
            intent.Call<AndroidJavaObject>("setClassName", "com.android.packageinstaller", "com.android.packageinstaller.PackageInstallerActivity");

            var currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("startActivity", intent);

            TextDebug.text = Translate.getText("Установка приложения");
            InputDebug.text = Translate.getText("Установка приложения");

            return true;
        }
        catch (Exception e)
        {
            TextDebug.text = Translate.getText("Ошибка : ") + e.Message;
            InputDebug.text = Translate.getText("Ошибка : ") + e.Message;
            btnUpload.gameObject.SetActive(true);
        }

        return false;
    }
}
