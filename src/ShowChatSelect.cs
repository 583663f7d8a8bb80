using System;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A chat row of the chat picker: logo, name and groups. A click hands the row to the picker,
/// which tints backImage to mark the choice.
/// </summary>
public class ShowChatSelect : MonoBehaviour
{
    public ChatData chat;
    public Image backImage;
    public ImageStreaming chatImage;
    public TMP_Text chatName;
    public TMP_Text chatGroup;
    public Button btnClick;

    public void init(ChatData _chat, Action<ShowChatSelect> onClick)
    {
        chat = _chat;

        if (chatImage != null)
            chatImage.setUrl = chat.getImgUrl();
        if (chatName != null)
            chatName.text = chat.name;
        if (chatGroup != null)
            chatGroup.text = chat.groupText();
        // Starts with the picker's colour for a row that is not chosen.
        if (backImage != null)
            backImage.color = new Color(1f, 1f, 1f, 0.5f);

        btnClick.onClick.RemoveAllListeners();
        btnClick.onClick.AddListener(() =>
        {
            if (onClick != null)
                onClick(this);
        });
    }
}
