// Stand-in for the engine's asset and device types: Sprite, Texture2D, AudioClip, AudioSource, Camera,
// Animator, Canvas, WWW (a real HTTP GET), GUI and the Android bridge. Art and sound are blank placeholders;
// nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public byte[] data { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        Texture2D() { }
        /// <summary>Keeps the bytes: an image is not decoded.</summary>
        public bool LoadImage(byte[] bytes) { data = bytes; return bytes != null && bytes.Length > 0; }
        /// <summary>
        /// Gives back the bytes LoadImage kept, unchanged, unlike Unity, which encodes the
        /// texture's pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() { return data ?? new byte[0]; }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public class AudioClip : Object
    {
        AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public AudioClip lastPlayed { get; private set; }
        public void PlayOneShot(AudioClip c) { lastPlayed = c; }
        public void Play() { lastPlayed = clip; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera found counts here; Unity takes the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
        /// <summary>The image file the device camera sees (the Player's camera command).</summary>
        public static string seenImage;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }
        /// <summary>
        /// The trigger is dropped in this stub, unlike Unity, which sets it until a transition uses
        /// it.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This stub only subtracts the rect's position and ignores cam, pivot, rotation and
            // scale. Unity maps the point through the camera into the rect's local space.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    /// <summary>An HTTP GET run in the background; a coroutine waits on isDone.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<HttpResponseMessage> task;
        byte[] _bytes;
        string _error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            if (headers != null) foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
            task = client.SendAsync(req);
        }

        public string url { get; }
        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// Only 0 or 1 here, while Unity reports partial progress during the download.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { finish(); return _error; } }
        public byte[] bytes { get { finish(); return _bytes ?? new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        void finish()
        {
            if (!isDone || _bytes != null || _error != null) return;
            try
            {
                var res = task.Result;
                _bytes = res.Content.ReadAsByteArrayAsync().Result;
                if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
            }
            catch (Exception e) { _error = (e.InnerException ?? e).Message; }
        }

        public void Dispose() { }
    }

    public static class GUI
    {
        public static Color contentColor { get; set; }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
    }

    public static class GUILayout
    {
        public static void Label(string text) { }
    }

    /// <summary>The Android bridge: there is no Java runtime, so calls do nothing and return defaults.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
