using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a remote image on the Image of its object. Setting url loads it on the next frame,
/// setUrl loads it at once (again, even for the same url, so a cleared cache is fetched anew).
/// Downloaded bytes are kept in a file per url under Settings.imgFiles and the sprites in memory,
/// so lists showing the same picture download it once. An empty url loads nothing and leaves the
/// sprite as it is.
/// </summary>
public class ImageStreaming : MonoBehaviour
{
    public string url = "";
    public Button btnClick;

    private Image image;
    // The url whose loading was started last; Update loads url when it differs.
    private string loadedUrl = "";
    private bool loading = false;

    private static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public Image Image
    {
        get
        {
            if (image == null)
                image = GetComponent<Image>();
            return image;
        }
    }

    public string setUrl
    {
        set
        {
            url = value;
            load();
        }
    }

    void Update()
    {
        if ((url ?? "") != loadedUrl)
            load();
    }

    void OnDisable()
    {
        // A coroutine stops with its object, so an unfinished load starts again when shown.
        if (loading)
        {
            loading = false;
            loadedUrl = "";
        }
    }

    private void load()
    {
        string _url = url ?? "";
        if (_url == "")
        {
            loadedUrl = "";
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            // Update loads it once the object is shown.
            loadedUrl = "";
            return;
        }
        loadedUrl = _url;
        StartCoroutine(loadImage(_url));
    }

    private IEnumerator loadImage(string _url)
    {
        Sprite sprite;
        if (!sprites.TryGetValue(_url, out sprite) || sprite == null)
        {
            loading = true;
            byte[] bytes = null;
            string file = cacheFile(_url);
            if (File.Exists(file))
            {
                bytes = File.ReadAllBytes(file);
            }
            else
            {
                WWW www = new WWW(_url);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("ImageStreaming: " + _url + " : " + www.error);
                    loading = false;
                    yield break;
                }
                bytes = www.bytes;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, bytes);
            }
            loading = false;

            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes))
                yield break;
            texture.name = _url;
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprites[_url] = sprite;
        }
        // A newer url may have been set while this one was downloading.
        if (_url == url && Image != null)
            Image.sprite = sprite;
    }

    /// <summary>
    /// Fits the image into its parent's rect while keeping the picture's proportions.
    /// </summary>
    public void resize()
    {
        if (Image == null)
            return;
        Image.preserveAspect = true;
        RectTransform rect = GetComponent<RectTransform>();
        RectTransform parent = transform.parent as RectTransform;
        if (rect == null || parent == null || Image.sprite == null || Image.sprite.texture == null)
            return;
        float w = Image.sprite.texture.width;
        float h = Image.sprite.texture.height;
        Vector2 size = parent.rect.size;
        if (w <= 0 || h <= 0 || size.x <= 0 || size.y <= 0)
            return;
        float scale = Mathf.Min(size.x / w, size.y / h);
        rect.sizeDelta = new Vector2(w * scale, h * scale);
    }

    public void setTypeFilled(Image.Type type)
    {
        if (Image != null)
            Image.type = type;
    }

    /// <summary>
    /// Drops the cached picture of one url; the next load downloads it again.
    /// </summary>
    public static void clearCache(string url)
    {
        if (url == null)
            return;
        sprites.Remove(url);
        BaseUtils.DeleteFile(cacheFile(url));
    }

    public static void clearAllCache()
    {
        sprites.Clear();
        BaseUtils.DeleteDirectory(Settings.imgFiles);
    }

    // One file per url, named by the MD5 of the url.
    private static string cacheFile(string url)
    {
        return BaseUtils.FullFileName(Settings.imgFiles + BaseUtils.GetMD5Hash(url), "");
    }
}
