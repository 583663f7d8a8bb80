/*
 * Shows one news item with its header, short text, full text and an image loaded from a media URL
 * built from the item's id. show stores the item and an optional callback on the window before
 * onShow, and init fills whichever text fields the prefab provides. Clicking the news opens its
 * external link, or calls show again with the same item when it has none. Both closing and
 * cancelling run the callback after the window closes.
 */
using Logic;
using SimpleJSON;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Logic.Main;

public class WindowShowNews : CommonWindow
{
#pragma warning disable 0649
    [SerializeField]
    public TMP_Text newsHeader;
    public TMP_Text text;
    public TMP_Text fulltext;
    public ImageStreaming image;
    public Button clickNews;
    public GameObject btnLink;
#pragma warning restore 0649
    private System.Action callback;
    private NewsData newsData;
    public static void show(NewsData newsData, System.Action callback = null)
    {
        string pref = "WindowShowNews";
        if (isWindowOpen(pref))
            return;

        GameObject windowObj = Base.AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);

        WindowShowNews win = windowObj.GetComponent<WindowShowNews>();
        win.name = pref;
        win.addBack(windowObj);
        WindowsArray.Add(win);
        // newsData is what init reads, and callback runs when the window is closed or cancelled.
        win.callback = callback;
        win.newsData = newsData;

        win.onShow();
    }

    public override void init()
    {
        base.init();
        if (newsData != null)
        {
            if (clickNews != null)
            {
                clickNews.onClick.RemoveAllListeners();
                // A null link and an empty link are treated alike, and only a non-empty link
                // reveals the link marker.
                if (newsData.url != null && newsData.url != "")
                {
                    clickNews.onClick.AddListener(() =>
                    {
                        Application.OpenURL(newsData.url);
                    });
                    btnLink.SetActive(true);
                }
                else
                {
                    clickNews.onClick.AddListener(() =>
                    {
                        show(newsData);
                    });
                    btnLink.SetActive(false);
                }
            }
            image.url = Queries.getMediaUrl("", "content", "news", newsData.id);
            // The image rect is forced to 200 by 200 whatever the prefab sets.
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            if (newsHeader != null)
            {
                newsHeader.text = newsData.header;
            }
            if (text != null)
            {
                text.text = newsData.text;
            }
            if (fulltext != null)
            {
                // When the item has no full text, the short text fills that field too.
                if (BaseUtils.isStringEmpty(newsData.fulltext))
                {
                    fulltext.text = newsData.text;
                }
                else
                {
                    fulltext.text = newsData.fulltext;
                }
            }
        }
    }

    public override void onClose()
    {
        // Calls on a window that is not showing neither close it nor fire the callback.
        if (!windowShowed)
            return;
        base.onClose();
        callback?.Invoke();
    }

    public override void onCancel()
    {
        if (!windowShowed)
            return;

        // Cancel takes the same path as close, so the callback runs however the window is
        // dismissed.
        base.onClose();
        callback?.Invoke();
    }
}
