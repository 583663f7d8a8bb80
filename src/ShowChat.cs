using System.Linq;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the chat list: logo, name, groups, the last message with its time and the unread
/// marker with the count of new messages. A click opens the chat. The row follows its chat's
/// OnUpdate and OnDelete events.
/// </summary>
public class ShowChat : MonoBehaviour
{
    protected ChatData chat;

    public Button btnClick;
    public ImageStreaming chatImage;
    public TMP_Text chatName;
    public TMP_Text chatGroup;
    public TMP_Text lastMess;
    public TMP_Text lastTime;
    public GameObject newMess;
    public TMP_Text newMessCnt;

    // Set by setAsNew and kept until the chat is read, so a refresh does not drop the marker.
    private bool isNew = false;

    public virtual void init(ChatData _chat)
    {
        // A row given another chat stops following the previous one.
        unsubscribe();
        chat = _chat;
        isNew = false;
        chat.OnUpdate += onUpdate;
        chat.OnDelete += onDelete;

        btnClick.onClick.RemoveAllListeners();
        btnClick.onClick.AddListener(onClick);

        onUpdate();
    }

    public void onClick()
    {
        Main.Hud.onChatClick(chat, this);
    }

    public void onUpdate()
    {
        if (this == null || chat == null || chat.Users == null)
            return;

        if (chatName != null)
            chatName.text = chat.name;
        if (chatGroup != null)
            chatGroup.text = chat.isPersonal ? "" : chat.groupText();

        if (chatImage != null)
        {
            // Personal chats show the other user's photo or the sprite for their role.
            if (chat.isPersonal)
                Hud.getImageUser(chatImage, chat.persUser);
            else
                chatImage.setUrl = chat.getImgUrl();
            if (chatImage.Image != null)
                chatImage.Image.color = chat.status == AllTypes.CHAT_STATUS_ARCHIV ? Color.gray : Color.white;
        }

        checkNewMess();
        changeChatSize();
    }

    /// <summary>
    /// The newest message by time and its time; a picture without text shows as "Изображение".
    /// </summary>
    private void showLastMess()
    {
        ChatMess last = chat.Mess.Values.OrderByDescending(m => m.time).FirstOrDefault();
        if (lastMess != null)
        {
            string text = "";
            if (last != null)
            {
                text = last.text;
                if (BaseUtils.isStringEmpty(text) && !BaseUtils.isStringEmpty(last.media))
                    text = Translate.getText("Изображение");
                if (!chat.isPersonal && last.uid != AllTypes.SYSTEM_MESS && !BaseUtils.isStringEmpty(last.name))
                    text = last.name + ": " + text;
            }
            lastMess.text = text;
        }
        if (lastTime != null)
            lastTime.text = chat.time > 0 ? BaseUtils.TimeToString(chat.time, "dd.MM HH:mm") : "";
    }

    /// <summary>
    /// Marks the row as new, for a chat just added or one with unread messages or a new task.
    /// </summary>
    public void setAsNew()
    {
        isNew = true;
        checkNewMess();
    }

    /// <summary>
    /// The count is the number of new messages in User.chats.NewMess; the marker also shows for
    /// unread messages and new tasks without a count. The last message is shown again, since new
    /// messages may have come.
    /// </summary>
    public void checkNewMess()
    {
        if (chat == null || chat.Users == null)
            return;
        showLastMess();
        int cnt = 0;
        Main.User.chats.NewMess.TryGetValue(chat.id, out cnt);

        if (newMess != null)
            newMess.SetActive(isNew || cnt > 0 || chat.notReaded || chat.newTask);
        if (newMessCnt != null)
            newMessCnt.text = cnt > 0 ? cnt.ToString() : "";
    }

    /// <summary>
    /// Called when the chat's messages are opened: the marker and the count are cleared at once,
    /// before the read time comes back from the server.
    /// </summary>
    public void onRead()
    {
        isNew = false;
        if (newMess != null)
            newMess.SetActive(false);
        if (newMessCnt != null)
            newMessCnt.text = "";
    }

    public void showUsers()
    {
        chat.ShowUsers(onUpdate);
    }

    /// <summary>
    /// The minimized list shows only logos, names and markers; the name is hidden too when the
    /// list is narrower than 80 units.
    /// </summary>
    public void changeChatSize()
    {
        bool full = !Main.Hud.minimizeChats;
        bool narrow = Main.Hud.minimizeChats && Main.Hud.LeftPanel.rect.width < 80f;

        if (chatName != null)
            chatName.gameObject.SetActive(!narrow);
        if (chatGroup != null)
            chatGroup.gameObject.SetActive(full);
        if (lastMess != null)
            lastMess.gameObject.SetActive(full);
        if (lastTime != null)
            lastTime.gameObject.SetActive(full);
    }

    private void onDelete()
    {
        string id = chat.id;
        unsubscribe();
        chat = null;
        Main.Hud.onDeleteChat(id);
        Destroy(gameObject);
    }

    private void unsubscribe()
    {
        if (chat != null)
        {
            chat.OnUpdate -= onUpdate;
            chat.OnDelete -= onDelete;
        }
    }

    void OnDestroy()
    {
        unsubscribe();
    }
}
