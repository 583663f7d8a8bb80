using System;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chat message: sender, text or picture, time, and with showChat the chat it belongs to.
/// The owner positions it through mainRect after initSize has given its height.
/// </summary>
public class ShowChatMess : MonoBehaviour
{
    public ChatMess mess;

    public Image backImage;
    public ImageStreaming userImage;
    public TMP_Text chatName;
    public TMP_Text messName;
    public TMP_Text messText;
    public TMP_Text messTime;
    public ShowMessMedia media;
    public Button btnClick;
    public Button btnEdit;

    public float padding = 10f;
    /// <summary>
    /// Part of the available width a message may take.
    /// </summary>
    public float maxWidth = 0.8f;

    private float mediaWidth = -1f;

    public RectTransform mainRect
    {
        get { return (RectTransform)transform; }
    }

    /// <summary>
    /// Prefab for a message kind: system notices, own messages and messages of others, each with
    /// a picture variant.
    /// </summary>
    public static string getNamePrefab(ChatMess _mess)
    {
        if (_mess.uid == AllTypes.SYSTEM_MESS)
            return "Objects/ChatMessSystem";
        string name = _mess.uid == Main.User.id ? "Objects/ChatMessMy" : "Objects/ChatMess";
        if (!BaseUtils.isStringEmpty(_mess.media))
            name += "Media";
        return name;
    }

    /// <summary>
    /// The edit button is offered only for the user's own messages and only when onEdit is given.
    /// A message that is still new gets its background highlighted.
    /// </summary>
    public void init(ChatMess _mess, bool showChat, Action<ChatMess> onClick, Action<ShowChatMess> onEdit = null)
    {
        mess = _mess;
        bool isSystem = mess.uid == AllTypes.SYSTEM_MESS;
        bool isMy = mess.uid == Main.User.id;

        if (chatName != null)
        {
            chatName.gameObject.SetActive(showChat && mess.chat != null);
            if (showChat && mess.chat != null)
                chatName.text = mess.chat.name;
        }
        if (messName != null)
        {
            // Own and system messages carry no sender line.
            messName.gameObject.SetActive(!isSystem && !isMy);
            messName.text = BaseUtils.isStringEmpty(mess.name) ? Main.User.getGlobalUserName(mess.uid) : mess.name;
        }
        if (userImage != null)
        {
            userImage.gameObject.SetActive(!isSystem);
            if (!isSystem)
                Hud.getImageUser(userImage, Main.User.getGlobalUser(mess.uid));
        }
        if (messText != null)
        {
            messText.gameObject.SetActive(!BaseUtils.isStringEmpty(mess.text));
            messText.text = mess.text;
        }
        if (messTime != null)
            messTime.text = BaseUtils.TimeToString(mess.time, "dd.MM.yyyy HH:mm");
        if (media != null)
            media.gameObject.SetActive(!BaseUtils.isStringEmpty(mess.media));
        mediaWidth = -1f;
        if (backImage != null)
            backImage.enabled = mess.isNew;

        if (btnClick != null)
        {
            btnClick.onClick.RemoveAllListeners();
            btnClick.onClick.AddListener(() =>
            {
                if (onClick != null)
                    onClick(mess);
            });
        }
        if (btnEdit != null)
        {
            btnEdit.gameObject.SetActive(onEdit != null && isMy);
            btnEdit.onClick.RemoveAllListeners();
            btnEdit.onClick.AddListener(() =>
            {
                if (onEdit != null)
                    onEdit(this);
            });
        }
    }

    /// <summary>
    /// Lays the message out for the given width, stacking its lines from the top, and returns its
    /// height. The picture is square and as wide as the text.
    /// </summary>
    public float initSize(float width)
    {
        float w = width * maxWidth;
        float inner = Mathf.Max(0f, w - 2 * padding);
        float h = padding;

        h += lineHeight(chatName, inner);
        h += lineHeight(messName, inner);
        h += lineHeight(messText, inner);
        if (media != null && media.gameObject.activeSelf)
        {
            // The picture is loaded again only when the message or the width has changed.
            if (inner != mediaWidth)
            {
                media.init(mess, inner);
                mediaWidth = inner;
            }
            h += inner;
        }
        h += lineHeight(messTime, inner);
        h += padding;

        mainRect.sizeDelta = new Vector2(w, h);
        return h;
    }

    private float lineHeight(TMP_Text text, float width)
    {
        if (text == null || !text.gameObject.activeSelf)
            return 0f;
        float height = text.preferredHeight;
        text.rectTransform.sizeDelta = new Vector2(width, height);
        return height;
    }
}
