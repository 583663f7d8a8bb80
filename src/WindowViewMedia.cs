/*
 * Opens a full-window viewer for an image or video and runs a callback when it closes. One show
 * overload moves an existing GameObject into imageContainer. The other picks the video prefab for
 * .mp4 URLs and hands the URL to whichever of image and video the prefab has. isVideo and isMedia
 * judge a URL by its extension alone.
 */
using Base;
using System;
using System.IO;
using UnityEngine;

public class WindowViewMedia : CommonWindow
{
    public GameObject imageContainer;
    private Action onCloseCallback;
    public ImageStreaming image;
    public OnlineVideoLoader video;
    public static void show(GameObject img, Action _close, string pref = "WindowViewMedia")
    {
        // While Main.useCache is set, no viewer opens and _close is not called.
        if (Logic.Main.useCache)
            return;
        if (isWindowOpen(pref))
            return;
        GameObject prefab = AssetManager.getWindowPrefab(pref, Logic.Main.SystemWindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 0, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowViewMedia script = prefab.GetComponent<WindowViewMedia>();
        script.name = pref;
        script.addBack(prefab);
        script.onCloseCallback = _close;
        WindowsArray.Add(script);
        // The passed object is reparented into the window, so it leaves its previous parent.
        img.transform.SetParent(script.imageContainer.transform);
        script.onShow(false, false);
    }

    public static void show(string url, Action _close, string pref = "WindowViewMedia")
    {
        if (Logic.Main.useCache)
            return;
        if (isWindowOpen(isVideo(url) ? "WindowViewVideo" : pref))
            return;
        // Video URLs switch to a separate video prefab, whose name the open check above uses.
        if(isVideo(url))
            pref = "WindowViewVideo";
        GameObject prefab = AssetManager.getWindowPrefab(pref, Logic.Main.SystemWindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 0, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowViewMedia script = prefab.GetComponent<WindowViewMedia>();
        script.name = pref;
        script.addBack(prefab);
        script.onCloseCallback = _close;
        WindowsArray.Add(script);
        // A prefab may hold only one of the two players, and the null checks skip the missing one.
        if(script.image != null)
            script.image.url = url;
        if (script.video != null)
            script.video.url = url;

        script.onShow(false, false);
    }

    public static bool isVideo(string url)
    {
        // The comparison is exact, so ".MP4", or "clip.mp4?x=1" whose extension is ".mp4?x=1",
        // does not count as video.
        string ext = Path.GetExtension(url);
        if (ext == ".mp4")
            return true;
        return false;
    }

    public static bool isMedia(string url)
    {
        // Only .png, .jpg and .mp4 count; for example, "photo.jpeg" returns false.
        string ext = Path.GetExtension(url);
        if (ext == ".png")
            return true;
        if (ext == ".jpg")
            return true;
        if (isVideo(url))
            return true;
        return false;
    }

    public override void init()
    {
        base.init();
    }

    public override void onClose()
    {
        // The callback runs before base close.
        if (onCloseCallback != null)
            onCloseCallback();
        base.onClose();
    }
}
