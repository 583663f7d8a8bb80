using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads the image target of the AR camera from a URL: the picture is downloaded and kept as a
/// Texture2D in target; nothing is tracked in this build.
/// </summary>
public class SideLoadFromWeb : MonoBehaviour
{
    public string url = "";
    public Texture2D target;

    public bool isLoaded
    {
        get { return target != null; }
    }

    /// <summary>
    /// Replaces the target with the image at _url; callback runs once it is loaded, and not on a
    /// failed download (the previous target is dropped either way).
    /// </summary>
    public void load(string _url, Action callback = null)
    {
        url = _url;
        target = null;
        StartCoroutine(loadTarget(_url, callback));
    }

    private IEnumerator loadTarget(string _url, Action callback)
    {
        WWW www = new WWW(_url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("SideLoadFromWeb: " + _url + " : " + www.error);
            yield break;
        }
        // A newer load may have started meanwhile.
        if (_url != url)
            yield break;
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(www.bytes))
            yield break;
        texture.name = _url;
        target = texture;
        if (callback != null)
            callback();
    }
}
