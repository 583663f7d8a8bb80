/*
 * Lets an admin edit an existing news item or create a new one. show builds the window from a
 * prefab and stores the item and a callback. init fills the inputs from that item when there is
 * one and wires the buttons. Group choices live in groupList, are changed through WindowChatGroups
 * and are shown by updateGroup. onOk sends a form through Queries.editNews: every field for a new
 * item, but for an existing one only its id and the fields whose values differ from the stored
 * ones.
 */
using Base;
using Logic;
using SimpleJSON;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class WindowEditNews : CommonWindow
{
    [SerializeField]
    public TMP_InputField newsHeader;
    public TMP_InputField text, fulltext, url, pos, popup;
    public Button btnAddGroup, btnAddImage;
    public RadioButtonGroup btnWidget;
    public ImageStreaming image;
    public TMP_Text listGroup;
    public TMP_Dropdown newsStatus;
    /// <summary>
    /// Invoked only after the server accepts the edit, before the window closes.
    /// </summary>
    System.Action callback;
    NewsData newsData;
    /// <summary>
    /// Working copy of the selected groups, so picking groups never alters newsData itself; it is
    /// only sent in onOk.
    /// </summary>
    List<string> groupList;

    public static void show(NewsData newsData, System.Action callback = null)
    {
        // Users who are not admins get no window at all, and no message either.
        if (!Main.User.isAdmin)
        {
            return;
        }
        // Only one news editor can be open; a second call does nothing while the first is shown.
        if (isWindowOpen("WindowEditNews")) return;

        var gb = AssetManager.getWindowPrefab("WindowEditNews", Main.WindowParent);
        var rt = gb.GetComponent<RectTransform>();
        rt.localPosition = new Vector3(0, 1000, 0);
        rt.localScale = new Vector3(1, 1, 1);
        var win = gb.GetComponent<WindowEditNews>();
        win.name = "WindowEditNews";
        win.addBack(gb);
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.newsData = newsData;
        win.onShow(false,false);
    }

    public override void init()
    {
        base.init();
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        string _newsStatus = "";
        if (newsData != null)
        {
            // The preview image is addressed by the item's id, so it is only set up when editing
            // an existing item.
            image.url = Queries.getMediaUrl("", "content", "news", newsData.id);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            btnAddImage.gameObject.SetActive(true);
            btnAddImage.onClick.RemoveAllListeners();
            btnAddImage.onClick.AddListener(
                                            () =>
                                            {
                                                List<string> filter = new List<string> { "jpg", "png" };
                                                Queries.selectFile("", newsData.id, "news", null, filter);
                                                // The cached image for this URL is dropped so a
                                                // later load fetches the file again instead of the
                                                // old picture.
                                                ImageStreaming.clearCache(Queries.getMediaUrl("", "content", "news", newsData.id));
                                            });

            groupList = new List<string>(newsData.groupList);
            _newsStatus = newsData.status;
            newsHeader.text = newsData.header;
            text.text = newsData.text;
            fulltext.text = newsData.fulltext;
            pos.text = newsData.pos;
            url.text = newsData.url;
            popup.text = newsData.popup.ToString();
            // The widget value is the name of a child object of the radio group; if no child has
            // that name, the current selection stays.
            if (newsData.widget != null)
            {
                var rad = btnWidget.transform.Find(newsData.widget);
                if (rad != null) btnWidget.SelectRadioButton(rad.GetComponent<Toggle>());
            }
        }
        else
        {
            btnAddImage.gameObject.SetActive(true);
            groupList = new List<string>();
        }

        if (newsStatus != null)
        {
            // For a new item _newsStatus is empty; initDropdown fills the options and returns the
            // index to select.
            newsStatus.value = AllTypes.initDropdown(AllTypes.NEWS_STATUS, newsStatus, _newsStatus);
        }

        btnAddGroup.onClick.RemoveAllListeners();
        btnAddGroup.onClick.AddListener(AddGroup);
        updateGroup();
    }

    void updateGroup()
    {
        // Display form of the groups, joined with ", "; onOk builds a different form with "#" and
        // true for the server.
        listGroup.text = ChatData.groupText(groupList, ", ", false);
    }

    public void AddGroup()
    {
        WindowChatGroups.show(groupList, false, true, (gr) =>
        {
            groupList = gr;
            updateGroup();
        });
    }

    public override void onClose()
    {
        // Stops a second close, for example when the success handler calls onClose on a window
        // that is already closed.
        if (!windowShowed) return;
        base.onClose();
    }

    public void onOk()
    {
        // Blocks double submission; both the success and the error handler turn the button back
        // on.
        btn_ok.interactable = false;

        close_callback = null;
        Dictionary<string, string> form = new Dictionary<string, string>();
        // The dropdown index selects an entry of NEWS_STATUS, whose key is what gets sent.
        var _newsStatus = AllTypes.NEWS_STATUS[newsStatus.value];
        if (newsData == null)
        {
            form.Add("header", newsHeader.text);
            form.Add("text", text.text);
            form.Add("fulltext", fulltext.text);
            form.Add("url", url.text);
            form.Add("pos", pos.text);
            form.Add("status", _newsStatus.key);
            form.Add("widget", btnWidget.selectedRadioButton.name);
            form.Add("popup", popup.text);

            // For a new item the group field is left out entirely when no group was picked.
            if (groupList.Count > 0) form.Add("group", ChatData.groupText(groupList, "#", true));
        }
        else
        {
            form.Add("id", newsData.id.ToString());
            // Only changed fields are sent: editing just the header yields id and header, plus
            // group if the built group string differs from the stored one.
            if (newsData.header != newsHeader.text) form.Add("header", newsHeader.text);

            if (newsData.text != text.text) form.Add("text", text.text);
            if (newsData.fulltext != fulltext.text) form.Add("fulltext", fulltext.text);
            if (newsData.url != url.text) form.Add("url", url.text);
            if (newsData.pos != pos.text) form.Add("pos", pos.text);
            if (newsData.status != _newsStatus.key) form.Add("status", _newsStatus.key);
            if (newsData.widget != btnWidget.selectedRadioButton.name) form.Add("widget", btnWidget.selectedRadioButton.name);
            if (newsData.popup.ToString() != popup.text) form.Add("popup", popup.text);
            // Always built and compared, so clearing all groups still sends group when the stored
            // value was not the same string.
            string groups = ChatData.groupText(groupList, "#", true);
            if (newsData.group != groups) form.Add("group", groups);
        }
        Queries.editNews(form,
        (data) =>
        {
            // The response updates the user's data, then the caller's callback runs, the window
            // closes and the HUD is redrawn.
            Main.User.update(data);
            if (callback != null) callback();
            btn_ok.interactable = true;
            onClose();
            Main.Hud.Refresh();
        },
        (data) =>
        {
            btn_ok.interactable = true;
        });
    }
}
