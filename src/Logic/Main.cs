/*
 * Sets up the application as one Unity component. Awake hooks the exception handler and sets the
 * frame rate. Start then claims the singleton slot and builds, in order, the asset manager,
 * networking, model, data loader, notifications, the AR return button and payments. Static
 * properties expose those services and the canvases through that one instance, so they depend on
 * Start having run first. Each frame, Update polls for new chat data while the user is logged in
 * and routes Escape to the open window or the hud.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Payments;
using Assets.Scripts.Push;
using Base;
using Base.DataLoader;
using ExternalScripts;
using Newtonsoft.Json;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Основной класс программы, все важные системные контроллеры запускаются в нем.
//В нем же находится много вспомогательных методов и таких как инстансы апислужб

namespace Logic
{
    public class Main : MonoBehaviour
    {
        public Camera mainCamera;
        public GameObject HudCanvas;
        public GameObject MainCanvas;
        public GameObject WinCanvas;
        public CanvasScaler WinCanvasScaler;
        public GameObject SystemCanvas;
        public Hud hud;
        public OneSignalUtility oneSignal;
        public FireBaseUtility fireBase;
        public AllTypes allTypes;
        public ThemeController themeController;
        public static bool modelInited = false;
        public static bool useCache = false;

        public Texture2D cursorHand;
        /// <summary>
        /// Set only in Start by the first instance. Every static accessor below reads through it,
        /// so calling them before that throws a NullReferenceException.
        /// </summary>
        static Main _instance;

        /// <summary>
        /// Seconds gathered since the last chat poll. It only advances while the user is logged in.
        /// </summary>
        float curTimer;


        private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Main));

        /// <summary>
        /// Recent log lines shown in the hud. showLog trims it so it never holds more than 21
        /// entries.
        /// </summary>
        private List<string> logs = new List<string>();


        public static Main Instance
        {
            get
            {
                return _instance;
            }
        }


        private AssetManager _assetManager { get; set; }
        public static AssetManager AssetManager
        {
            get
            {
                return _instance._assetManager;
            }
        }
        private Networking _networking { get; set; }
        public static Networking Networking
        {
            get
            {
                return _instance._networking;
            }
        }
        private Model staticData { get; set; }
        public static Model Static
        {
            get
            {
                return _instance.staticData;
            }
        }
        public static User User
        {
            get
            {
                return User.instance;
            }
        }
        public static Hud Hud
        {
            get
            {
                return _instance.hud;
            }
        }
        public DataLoader dataLoader { get; set; }
        public static DataLoader DataLoader
        {
            get
            {
                return _instance.dataLoader;
            }
        }
        public static OneSignalUtility OneSignal
        {
            get
            {
                return _instance.oneSignal;
            }
        }

        void OnStart()
        {
            // With the build flags defined below, BUILD_STANDALONE is true, so windowed mode is
            // forced on every run.
            if (Main.BUILD_STANDALONE || Main.BUILD_MOBILE)
            {
                Screen.fullScreen = false;
            }
            SetupAndroidTheme(ToARGB(Color.black), ToARGB(Color.black));
        }
        public void SetupAndroidTheme(int primaryARGB, int darkARGB, string label = null)
        {
        }

        /// <summary>
        /// Packs the colour's bytes in b, g, r, a order and reads them back as one int. On a
        /// little-endian machine alpha lands in the top byte, so opaque black (0,0,0,255) becomes
        /// 0xFF000000, which is -16777216.
        /// </summary>
        public int ToARGB(Color color)
        {
            Color32 c = color;
            return BitConverter.ToInt32(new byte[4] { c.b, c.g, c.r, c.a }, 0);
        }
        void Start()
        {
            OnStart();

            // Only the first Main to reach this point keeps the singleton slot. Any later one
            // destroys its own GameObject and skips all setup below.
            if (Instance == null)
            {

                _instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            hud.StartInit();
            Utils.setMainContainer(this);

            _assetManager = new AssetManager(this);
            // Mobile builds use a separate server address. BUILD_MOBILE is false with the flags as
            // defined here, so the standalone address is used.
            var serverUrl = Settings.serverurl;
            if (BUILD_MOBILE)
                serverUrl = Settings.serverurlMobile;
            _networking = new Networking(serverUrl, Settings.entryPoint, "NETWORKING_SECRET_PLACEHOLDER");
            staticData = new Model();
            // Runs after Networking and Model exist. On the WebGL path the loader is assigned
            // later from a callback, so dataLoader can stay null for a while.
            startDataLoader();
            if (BUILD_MOBILE && !BUILD_UNITY_EDITOR)
            {
                GameNotification.ClearAllNotify();
                GameNotification.InitChanel();
                PushNotification.InitMessenger();
            }


            // The AR camera starts hidden. RemoveAllListeners drops any handlers assigned
            // elsewhere, such as in the inspector, so the button only calls returnBarCode.
            ArCamera.gameObject.SetActive(false);
            btnArReturn.onClick.RemoveAllListeners();
            btnArReturn.onClick.AddListener(
                    () => { SimpleBarcodeScanner.returnBarCode();
                    }
                );

            PaymentsController.Init();

        }

        void Awake()
        {
            // Awake runs before any Start, so exceptions thrown during Start's setup already reach
            // HandleException.
            Application.logMessageReceived += HandleException;
            if (BUILD_STANDALONE)
            {
                // 64-bit systems get 60 fps. Others are capped at 30, with vsync switched back on.
                if (SystemInfo.operatingSystem.IndexOf("64bit") >= 0)
                {
                    Application.targetFrameRate = 60;
                }
                else
                {
                    // Camera components e.t.c for some reason automaticly switches off
                    // vsync on 32-bit x86 Windows
                    QualitySettings.vSyncCount = 1;
                    Application.targetFrameRate = 30;
                }
            }
            else
            {
                Application.targetFrameRate = 60;
            }
        }

        /// <summary>
        /// These build flags are fixed constants. Only BUILD_STANDALONE returns true, so
        /// BUILD_MOBILE is false and every mobile or WebGL branch in this class is skipped.
        /// </summary>
        public static bool BUILD_WEBGL
        {
           get
           {
               return false;
           }
       }
        public static bool BUILD_IOS
        {
            get
            {
                return false;
            }
        }
        public static bool BUILD_ANDROID
        {
            get
            {
                return false;
            }
        }
        public static bool BUILD_STANDALONE
        {
            get
            {
                return true;
            }
        }
        public static bool BUILD_UNITY_EDITOR
        {
            get
            {
                return false;
            }
        }
        public static bool BUILD_MOBILE
        {
            get
            {
                return BUILD_IOS || BUILD_ANDROID;
            }
        }


        void startDataLoader()
        {
            // The fake init object from Settings seeds the loader. A WebGL player waits for
            // onGameLoaded to hand it back; the editor passes it straight to afterIframeInit.
            JSONObject result = Settings.getFakeInitObject();
            if (Main.BUILD_WEBGL)
            {
                if (Main.BUILD_UNITY_EDITOR)
                {
                    afterIframeInit(result);
                }
                else
                {
                    ExternalInterface.onGameLoaded(afterIframeInit);
                }
            }
            else
            {
                dataLoader = new DataLoaderMobile(result);
            }
        }

        /// <summary>
        /// width, height and scale read WinCanvas's RectTransform on each call, so they need
        /// WinCanvas assigned.
        /// </summary>
        public static float width
        {
            get
            {
                return Main.Instance.WinCanvas.GetComponent<RectTransform>().rect.width;
            }
        }

        public static float height
        {
            get
            {
                return Main.Instance.WinCanvas.GetComponent<RectTransform>().rect.height;
            }
        }

        public static Vector3 scale
        {
            get
            {
                return Main.Instance.WinCanvas.GetComponent<RectTransform>().localScale;
            }
        }

        public static bool isLandscape
        {
            get
            {
                // The test is strictly greater, so a square canvas counts as portrait.
                return width > height;
            }
        }

        public static Transform WindowParent
        {
            get
            {
                // Returns null instead of throwing when the canvas is not assigned, so callers
                // must check before parenting windows to it.
                if (_instance.WinCanvas == null)
                {
                    return null;
                }

                return _instance.WinCanvas.transform;
            }
        }
        public static Transform SystemWindowParent
        {
            get
            {
                if (_instance.SystemCanvas == null)
                {
                    return null;
                }

                return _instance.SystemCanvas.transform;
            }
        }

        /// <summary>
        /// The signature matches the callback taken by onGameLoaded. The return value is always
        /// null.
        /// </summary>
        private object afterIframeInit(object initObject)
        {            
            JSONObject result = (JSONObject)initObject;
            dataLoader = new DataLoaderSocial(result);
            return null;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // Notifications are only touched after the user model is initialised: cleared when
            // focus returns, sent when the app pauses.
            if(Model.userInited && hasFocus)
                GameNotification.ClearAllNotify();
        }
        private void OnApplicationPause(bool pauseStatus)
        {
            if (Model.userInited && pauseStatus)
                GameNotification.SendNotify();
        }

        private void OnApplicationQuit()
        {
            
        }

        public void HandleException(string logString, string stackTrace, LogType type)
        {
            // Only LogType.Exception is handled. Errors, warnings and plain logs pass through
            // untouched.
            if (type == LogType.Exception)
            {
                var mess = "***** ERROR ***** : (UID =" + Main.User.id + ", " + Application.version + ", " + SystemInfo.operatingSystem + ")" + logString + "  \n" + stackTrace + "\n";
                WindowLoading.showClose();
                // Admins or debug builds also see the full report in an info window. Everyone else
                // only sees the loading window's close state.
                if (User.isAdmin || Settings.SHOW_DEBUG)
                {
                    WindowInfo.showInfo("Ошибка", mess, "Ok", "WindowInfoError");
                    WindowLoading.hide();
                }

                if (Instance != null)
                {
                    Instance.showLog(mess);
                }
                // BUILD_UNITY_EDITOR always returns false here, so every exception is sent to the
                // server.
                if (!Main.BUILD_UNITY_EDITOR)
                {                
                    Queries.sendLog(mess, "error", null, null);
                }
            }
        }
        void OnGUI()
        {
            if (Settings.SHOW_DEBUG)
            {

                // The group starts at 70% of the screen width, so x = 1344 on a 1920-pixel screen.
                // fps is only refreshed while this overlay is on, from the last frame time: 0.02 s
                // gives 50.
                GUI.BeginGroup(new Rect(0.7f * Screen.width, 0, 100, 100));
                GUI.contentColor = Color.black;
                fps = (1f / Time.deltaTime);
                GUILayout.Label("FPS: " + ((int)fps));
                GUI.EndGroup();
            }
        }

        public static float fps = 0;

        void Update()
        {
            // The canvas is searched for by name every frame until it is found.
            if(WinCanvas == null)
            {
                WinCanvas = GameObject.Find("WindowsCanvas");
            }
            if (User.isLogined)
            {
                curTimer += Time.deltaTime;
                // With a refresh time of 5 s at 60 fps, the poll fires on about the 301st frame,
                // because the test is strictly greater. Resetting to 0 drops the overshoot, and
                // the empty error callback ignores failed polls.
                if (curTimer > Settings.refreshTime)
                {
                    curTimer = 0;
                    Queries.getNewChat(data =>
                    {
                        User.update(data);
                    }, data => { });
                }
            }

            // GetKeyDown is true only on the frame the key goes down, so a held Escape acts once.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The open window's cancel gets Escape first. Only when no window is open does it
                // fall back to the hud's main click.
                if (CommonWindow.curentOpenedWindow != null)
                {
                    CommonWindow.curentOpenedWindow.onCancel();
                }
                else
                    hud.onMainClick();
            }
        }

        public void showLog(string mess, bool debug = false)
        {
            // Debug messages are dropped unless SHOW_LOG is on. Other messages are always
            // timestamped and written to the logger.
            if (debug & !Settings.SHOW_LOG)
                return;
            mess = DateTime.Now.ToString() + " : " + mess;
            log.info(mess);
            // Trimming to 20 before the add keeps at most 21 lines. At 21 entries, one is removed
            // and one added.
            if (logs.Count > 20)
            {
                logs.RemoveRange(0, logs.Count - 20);
            }
            logs.Add(mess);
            // The hud text is rebuilt from the whole list on each call, with entries separated by
            // "\n\r".
            Hud.log_text.text = "";
            foreach (var item in logs)
            {
                Hud.log_text.text += item + "\n\r";
            }
        }

        public void StopSceneCoroutine(Coroutine corutine)
        {
            // Null is ignored, so callers may pass a handle that was never started, such as the
            // null Delay returns for a zero timeout.
            if (corutine != null)
                StopCoroutine(corutine);
        }


        public void StopGameCoroutine(List<Coroutine> listCoroutine)
        {
            // A null list is ignored. Otherwise each coroutine in it is stopped on this component.
            if (listCoroutine != null)
                foreach (Coroutine item in listCoroutine)
                {
                    StopCoroutine(item);
                }

        }

        /// <summary>
        /// Задержка выполнения какого либо метода на количество секунд
        /// </summary>
        /// <param name="timeout">Таймаут задержки в секундах</param>
        /// <param name="after">делегат какую функцию выполнить после таймаута</param>
        /// <returns></returns>
        public Coroutine Delay(float timeout, Action after)
        {
            // A zero timeout runs the callback at once, inside this call, and returns null. Any
            // other value schedules it and returns the coroutine handle, which StopSceneCoroutine
            // can cancel.
            if (timeout == 0)
            {
                if (after != null)
                    after();
            }
            else
                return StartCoroutine(DelayCoroutine(timeout, after));
            return null;
        }


        public IEnumerator DelayCoroutine(float timeout, Action after)
        {
            // WaitForSeconds counts scaled game time, so the delay stretches when Time.timeScale
            // is lowered.
            yield return new WaitForSeconds(timeout);
            if (after != null)
                after();
        }

        //ARCamera controls
        public Camera ArCamera;
        public Button btnArReturn;

        public SideLoadFromWeb FromWeb;

        public Transform ArTargets;

        public void loadFileFromServer(string fromUrl, string savePath, Action callback)
        {
            object[] parms = new object[]{
            fromUrl,
            savePath,
            callback
            };
            // The string overload of StartCoroutine takes only one argument. The URL, path and
            // callback therefore travel in an object array, which downLoadFromServer unpacks in
            // the same order.
            StartCoroutine("downLoadFromServer", parms);
        }
        IEnumerator downLoadFromServer(object[] parms)
        {

            string fromUrl = (string)parms[0];
            string savePath = (string)parms[1];
            Action callback = (Action)parms[2];

            Dictionary<string, string> headers = new Dictionary<string, string>();
            string Head_UserAgent_Value_WidnowGoogleChrome64Bit = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/55.0.2883.87 Safari/537.36";
            headers.Add("User-Agent", Head_UserAgent_Value_WidnowGoogleChrome64Bit);

            WWW www = new WWW(fromUrl, null, headers);
            // Progress goes to the loading window once per frame until the request finishes.
            while (!www.isDone)
            {
                WindowLoading.updateProgress(www.progress);
                yield return null;
            }
            // A failed request writes nothing and skips the callback; the loading window is closed.
            if (!string.IsNullOrEmpty(www.error))
            {
                WindowLoading.hide("WindowLoading");
                yield break;
            }
            byte[] results = www.bytes;
            try
            {
                // Missing folders on the save path are created first. A failed write is only
                // logged as a warning, and the callback still runs afterwards.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(savePath)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(savePath));
                }
                System.IO.File.WriteAllBytes(savePath, results);
                Debug.Log(("Saved Data to: " + savePath.Replace("/", "\\")));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed To Save Data to: " + savePath.Replace("/", "\\"));
                Debug.LogWarning("Error: " + e.Message);
            }
            
            if (callback != null)
                callback(); 
        }

    }
}
