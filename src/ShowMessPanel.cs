/*
 * Shows one chat's messages and sends new or edited ones, optionally with an image and emoji. show
 * binds the chat, resets the message views and loads the chat text, then lays it out through
 * updateMess. updateMess reuses a view per message key, creating views for new keys. It then
 * stacks all views by descending id with spacing and sizes the scroll content to fit. onSend
 * uploads any chosen file first, then sendMess posts the text. In edit mode, sendMess keeps the
 * edited message's original media.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowMessPanel : MonoBehaviour
{
    public float spacing = 25;
    public GameObject ChatsText;
    public Button btnChatUsers;

    public GameObject bottomPanel;
    public TMP_InputField messText;
    public Button btnSend;
    public Button btnMedia;
    /// <summary>
    /// An empty string means no attachment. The media button's alpha mirrors this: full when a file
    /// is chosen, 0.3 when none.
    /// </summary>
    private string mediaFile = "";

    public GameObject EmojiPanel;
    public TMP_SpriteAsset EmojiAsset;
    public Button btnEmoji;

    public ChatData chat;
    ShowChat chatShow;
    RectTransform panel;
    RectTransform parent;
    /// <summary>
    /// Running vertical offset while laying out message views.
    /// </summary>
    float height;

    public ShowChatMenu chatMenu;

    /// <summary>
    /// When set, the next send edits this message instead of posting a new one.
    /// </summary>
    ShowChatMess editMess;


    private void Start()
    {
        init();
        btnChatUsers.onClick.RemoveAllListeners();
        btnChatUsers.onClick.AddListener(OnUserClick);

        btnMedia.onClick.RemoveAllListeners();
        btnMedia.onClick.AddListener(onMediaSelect);
        btnMedia.gameObject.SetActive(Settings.roleAction("chat_file"));

        btnEmoji.onClick.RemoveAllListeners();
        btnEmoji.onClick.AddListener(onShowEmoji);
        emojiInit();
    }

    /// <summary>
    /// Caches the content rect and its parent. Called from both Start and show, so show works even
    /// if it runs before Start.
    /// </summary>
    void init()
    {
        panel = ChatsText.gameObject.GetComponent<RectTransform>();
        parent = ChatsText.gameObject.transform.parent.GetComponent<RectTransform>();
    }

    Dictionary<string, ShowChatMess> listMess;

    public void show(ChatData _chat,ShowChat _showChat)
    {
        init();

        chat = _chat;
        chatShow = _showChat;
        chatMenu.init(chat, "mess");

        // Starts the key-to-view map fresh for the newly shown chat.
        listMess =  new Dictionary<string, ShowChatMess>();

        height = spacing;

        Main.User.chats.getChatText(_chat, () =>
      {

          updateMess(_chat);


      });

        Main.User.chats.NewMess.Remove("" + chat.id);
        if (chatShow!=null)
        {
            chatShow.onRead();
        }


        btnSend.onClick.RemoveAllListeners();
        btnSend.onClick.AddListener(onSend);

        // Re-enables sending in case a previous send left the button disabled.
        btnSend.interactable = true;
    }

    public void chekNewMess()
    {
        updateMess(chat);
    }

    void emojiInit()
    {

        foreach (var item in EmojiAsset.spriteCharacterTable)
        {
            Base.AssetManager.getPrefab("Objects/EmojiButton", EmojiPanel.transform).GetComponent<ShowEmojiButton>().init(item.glyphIndex, onEmojiClick);
        }

    }

    void onEmojiClick(string emoji)
    {
        messText.text += emoji;
    }

    void onShowEmoji()
    {
        EmojiPanel.SetActive(!EmojiPanel.activeSelf);
    }


    void onMediaSelect()
    {
        Media.onMediaSelect(500, (string path) =>
        {

            mediaFile = path;
            btnMedia.image.color = new Color(1, 1, 1, 1);

        }, () =>
        {

            mediaFile = "";
            btnMedia.image.color = new Color(1, 1, 1, 0.3f);

        });
    }

    void onSend()
    {
        // Disabled to block double sends. Every path re-enables it: upload failure, empty text and
        // both sendMess callbacks.
        btnSend.interactable = false;

        if (mediaFile != "")
        {

            // The image is uploaded first; only its returned id is attached to the message.
            Media.onSend(mediaFile, "img", chat.id, (string mediaId) =>
            {
                sendMess(mediaId);
            }, () =>
            {

                WindowInfo.showInfo("Сообщение", "Ошибка загрузки фала", "Ok", "WindowInfo");
                btnSend.interactable = true;


            });


        }
        else if (messText.text != "")
        {
            sendMess("");
        }
        else
        {
            btnSend.interactable = true;
        }
    }

    void sendMess(string media)
    {
        if (editMess != null)
        {
            // Editing keeps the message's existing media, so any newly uploaded id is dropped.
            media = editMess.mess.media;
        }

        Main.User.chats.sendChatText(editMess, chat, messText.text, media, () =>
          {
              updateMess(chat);
              messText.text = "";

              btnSend.interactable = true;

              mediaFile = "";
              btnMedia.image.color = new Color(1, 1, 1, 0.3f);


          }, () =>
          {
              btnSend.interactable = true;
          });

        // Cleared as soon as the request starts, not in its callbacks.
        editMess = null;
    }


    void onMessClick(ChatMess mess)
    {

    }


    void onEditClick(ShowChatMess mess)
    {
        editMess = mess;
        messText.text = editMess.mess.text;
    }

    void updateMess(ChatData _chat = null)
    {

        // Unity's overloaded equality makes a destroyed component compare equal to null. This
        // guards callbacks that arrive after the panel is gone.
        if (this == null)
        {
            return;
        }

        if (_chat!=null)
        {
            chat = _chat;
        }

        Main.User.chats.NewMess.Remove(chat.id);

        // Newest first by time. Each new view is moved to first sibling as it is created.
        var byTime = chat.Mess.OrderByDescending(x => x.Value.time).ToDictionary(x => x.Key, y => y.Value);

        int i = 0;
        foreach (var item in byTime)
        {
            i++;
            // Existing views are re-initialised with the message's current data rather than
            // recreated.
            if (listMess.ContainsKey(item.Value.id))
            {             
                listMess[item.Value.id].init(item.Value, false, onMessClick, onEditClick);
            }
            else
            {
                

                GameObject m = Base.AssetManager.getPrefab(ShowChatMess.getNamePrefab(item.Value), ChatsText.transform);
                m.transform.SetAsFirstSibling();
               
                ShowChatMess mess = m.GetComponent<ShowChatMess>();                
                mess.init(item.Value, false, onMessClick, onEditClick);
                item.Value.isNew = false;
                listMess.Add(item.Key, mess);
            }
        }

        // Forces a layout pass so initSize measures current sizes.
        Canvas.ForceUpdateCanvases();
        height = spacing;


        // Message ids must parse as integers, or int.Parse throws here.
        var byId = listMess.OrderByDescending(x => int.Parse(x.Value.mess.id)).ToDictionary(x => x.Key, y => y.Value);

        foreach (var item in byId)
        {

            item.Value.mainRect.anchoredPosition = new Vector2(0, height);

            // With spacing 25 and views 40 and 60 high, they sit at 25 and 90, height ends at 175
            // and resize is 200.
            height += item.Value.initSize(parent.rect.width)+spacing;

        }

        float resize = height + spacing;

        // The content never shrinks below the visible parent height.
        if (height <= parent.rect.height)
        {
            panel.sizeDelta = new Vector2(parent.rect.width, parent.rect.height);
        }
        else
        {
            panel.sizeDelta = new Vector2(parent.rect.width, resize);
        }

        panel.anchoredPosition = new Vector2(0, resize);

    }


    public void Refresh()
    {
        updateMess(null);
    }



    public void OnUserClick()
    {
        if (chatShow!=null)
        {
            chatShow.showUsers();
        }
        
    }

    public void OnReturnClick()
    {
        Main.Hud.switchPanel(false, false);
    }


    public void Destroy()
    {
        Destroy(gameObject);
    }

}
