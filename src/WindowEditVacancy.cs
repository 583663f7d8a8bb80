/*
 * Creates a vacancy, which is a chat of the vacancy category, or shows and edits an existing one.
 * When chatData is null the window is in creation mode and the creator is treated as admin. init
 * sets the role, wires the image and user-list buttons, sets the notification toggles and status
 * control, and subscribes to the chat's OnDelete so the window closes if the chat is removed.
 * onShowed fills the fields from the chat or from the user's saved data and locks them for
 * non-admins. onOk creates the chat, sends only changed fields of an existing one, or updates just
 * a member's toggles.
 */
using Base;
using Logic;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowEditVacancy : CommonWindow
{
    /// <summary>
    /// Viewer's role. It is forced to admin in creation mode and decides editability in onShowed
    /// and the branch taken in onOk.
    /// </summary>
    private int userStatus = AllTypes.CHATUSER_UNKNOWN;
    /// <summary>
    /// Image id for the vacancy. It starts from chatData.img and is changed by onImageSelect, and
    /// onOk sends it only if it differs from the chat's image.
    /// </summary>
    private int imgId = 0;

    [SerializeField]
    public TMP_InputField name;
    public TMP_InputField desc;
    public TMP_InputField trebovan;
    public TMP_InputField condition;
    public TMP_InputField obazan;
    public TMP_InputField organization;
    public TMP_InputField link;
    public TMP_InputField contact;
    public Button btnImage;
    public Image addImage;
    public ImageStreaming img;
    public TMP_Text imgHelp;
    public Button btnUsers;
    public TMP_Text cntUsers;
    public TMP_Dropdown chatStatus;
    public TMP_Text txtChatStatus;
    public TMP_Text txtStatus;

    public ShowToggle toggleMess;
    public ShowToggle toggleMessTask;
    private System.Action callback;
    private ChatData chatData;
    /// <summary>
    /// Category value sent only when a new vacancy is created.
    /// </summary>
    private string category = AllTypes.CATEGORY_CHAT_VACANCY;

    public static void show(ChatData chatData, System.Action callback = null)
    {
        GameObject contentObj = AssetManager.getWindowPrefab("WindowEditVacancy", Main.WindowParent);
        RectTransform rect = contentObj.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000f, 0);
        rect.localScale = new Vector3(1f, 1f, 1f);

        WindowEditVacancy view = contentObj.GetComponent<WindowEditVacancy>();

        view.addBack(contentObj);
        CommonWindow.WindowsArray.Add(view);

        view.callback = callback;
        view.chatData = chatData;
        view.onShow(true);
    }

    public override void init()
    {
        base.init();
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);

        string status = AllTypes.STATUS_ON;

        // The add-image marker is hidden by default and shown only to the admin of an existing
        // chat.
        addImage.gameObject.SetActive(false);

        if (chatData != null)
        {
            // Subscribing here is paired with the removal in OnDestroy, so a deleted chat does not
            // call into a destroyed window.
            chatData.OnDelete += chatDelete;
            userStatus = chatData.userStatus(Main.User.id);
            if (userStatus == AllTypes.CHATUSER_ADMIN)
            {
                btnImage.onClick.RemoveAllListeners();
                btnImage.onClick.AddListener(onAddImage);
                addImage.gameObject.SetActive(true);
            }


            if (btnUsers != null)
            {
                btnUsers.onClick.RemoveAllListeners();
                btnUsers.onClick.AddListener(() =>
                {
                    chatData.ShowUsers(updateUsers);
                });
            }
            // The member count is shown now and again whenever ShowUsers calls back updateUsers.
            updateUsers();


            imgId = chatData.img;
            img.setUrl = chatData.getImgUrl(-1);
            toggleMess.onSwitch(chatData.needMess(Main.User.id));
            toggleMessTask.onSwitch(chatData.needMessTask(Main.User.id));
            status = chatData.status.ToString();
            // A non-admin who is not a member of the chat has nothing to change, so both toggles
            // and OK are hidden.
            if(userStatus != AllTypes.CHATUSER_ADMIN)
            {
                if(chatData.chatUser(Main.User.id)==null)
                {
                    toggleMess.gameObject.SetActive(false);
                    toggleMessTask.gameObject.SetActive(false);
                    btn_ok.gameObject.SetActive(false);
                }
            }
            txtStatus.text = Translate.getText("в этой беседе (#@1) ваш статус @2", chatData.id, ChatUser.getStatusText(userStatus));
        }
        else
        {
            // There is no chat yet in creation mode, so there is no member count and no image
            // button; onAddImage needs the chat id as the file owner.
            userStatus = AllTypes.CHATUSER_ADMIN;
            if (cntUsers != null) cntUsers.gameObject.SetActive(false);
            btnImage.gameObject.SetActive(false);
        }

        // initDropdown returns the position of the current status in CHAT_STATUS; a new vacancy
        // starts with STATUS_ON. Admins get the dropdown, while others see a label holding the
        // status text.
        int index = AllTypes.initDropdown(AllTypes.CHAT_STATUS, chatStatus, status);
        if(userStatus == AllTypes.CHATUSER_ADMIN)
        {
            txtChatStatus.text = "Статус";
        }
        else
        {
            txtChatStatus.text = "Статус : " + AllTypes.CHAT_STATUS[index].text;
        }
        if(chatStatus!=null) chatStatus.value = index;
        if (chatStatus != null) chatStatus.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN);

        header.text = Translate.getText("Вакансия");
        imgHelp.text = Translate.getText("изображение\n300x200");

    }

    /// <summary>
    /// Opens a picker for jpg or png files in the vacancy folder, owned by this chat's id. It then
    /// clears the cached image at the vacancy's media URL so the preview reloads.
    /// </summary>
    private void onAddImage()
    {

        string id = "";
        string ownerid = chatData.id;
        string folder = "vacancy";
        List<string> exts = new List<string>();
        exts.Add("jpg");
        exts.Add("png");
        Queries.selectFile(id, ownerid, folder, null, exts);

        ImageStreaming.clearCache(Queries.getMediaUrl("", "content", "vacancy", chatData.id));
    }

    private void updateUsers()
    {
        if (cntUsers != null)
        {
            // Counts every entry in chatData.Users.
            cntUsers.text = "Активных участников : " + chatData.Users.Count.ToString();
        }
    }

    /// <summary>
    /// Fields are filled before base.onShowed runs. The keys cnd, treb, obaz, org, link and cont
    /// match those that onOk writes.
    /// </summary>
    public override void onShowed()
    {
        if (chatData!=null)
        {
            name.text = chatData.name;
            desc.text = chatData.desc;

            condition.text = (string) chatData.dataJSON["cnd"];
            trebovan.text = (string)chatData.dataJSON["treb"];
            obazan.text = (string)chatData.dataJSON["obaz"];
            organization.text = (string)chatData.dataJSON["org"];
            link.text = (string)chatData.dataJSON["link"];
            contact.text = (string)chatData.dataJSON["cont"];

        }
        else
        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            // A new vacancy prefills organization, link and contact from the user's own stored
            // data.
            organization.text = Main.User.getDataKey("org");
            link.text = Main.User.getDataKey("link");
            contact.text = Main.User.getDataKey("cont");
        }
        
        // All eight text fields are editable only by an admin.
        name.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        desc.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        condition.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        trebovan.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        obazan.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        organization.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        link.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
        contact.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);


        base.onShowed();
    }

    /// <summary>
    /// Records the chosen image id and shows its preview. The id is sent in onOk when it differs
    /// from the chat's image.
    /// </summary>
    public void onImageSelect(int id)
    {
        imgId = id;
        img.setUrl = chatData.getImgUrl(imgId);
    }

    /// <summary>
    /// Closes only while the window is shown; otherwise the call does nothing.
    /// </summary>
    public override void onClose()
    {
        if (!windowShowed) return;
        base.onClose();
    }

    public void onOk()
    {
        btn_ok.interactable = false;
        close_callback = null;

        // The selected status item supplies the status key for both creating and editing.
        Assets.Scripts.Show.Object.DropDownItem currentStatus = AllTypes.CHAT_STATUS[chatStatus.value];

        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if(chatData!=null)
                data.Add("id", chatData.id.ToString());

            // Creation sends every field. The six extra texts are serialized into one JSON string
            // under "data", for example condition "remote" yields "cnd":"remote".
            if (chatData == null)
            {
                data.Add("category", category);
                data.Add("name", name.text);
                data.Add("desc", desc.text);
                data.Add("img", imgId.ToString());
                data.Add("status", currentStatus.key);


                SimpleJSON.JSONNode js = SimpleJSON.JSONNode.Parse("{}");

                js["cnd"] = condition.text;
                js["treb"] = trebovan.text;
                js["obaz"] = obazan.text;
                js["org"] = organization.text;
                js["link"] = link.text;
                js["cont"] = contact.text;

                data.Add("data", js.ToString());

                // The two toggles travel as "1" or "0".
                Queries.addChat(data,
                                toggleMess.state ? "1" : "0",
                                toggleMessTask.state ? "1" : "0",
                (SimpleJSON.JSONNode res) =>
                {
                    Main.User.update(res);

                    if (callback != null) callback();
                    btn_ok.interactable = true;

                    onClose();
                    Main.Hud.Refresh();
                },
                    (string err) =>
                    {
                        btn_ok.interactable = true;
                    }
    );
            }
            else
            {
                // When editing, the id is always sent, while name, description, image and status
                // are added only when they differ from chatData.
                if (chatData.name != name.text) data.Add("name", name.text);
                if (chatData.desc != desc.text) data.Add("desc", desc.text);
                if (chatData.img != imgId) data.Add("img", imgId.ToString());
                if (chatData.status.ToString() != currentStatus.key) data.Add("status", currentStatus.key);

                // The six texts are written into chatData's JSON locally before the request. The
                // serialized JSON is then added as "data" only when it differs from chatData.data.
                chatData.setDataKey("cnd", condition.text);
                chatData.setDataKey("treb", trebovan.text);
                chatData.setDataKey("obaz", obazan.text);
                chatData.setDataKey("org", organization.text);
                chatData.setDataKey("link", link.text);
                chatData.setDataKey("cont", contact.text);

                string chat_data = chatData.dataJSON.ToString();
                if (chatData.data != chat_data) data.Add("data", chat_data);

                ChatUser user = chatData.chatUser(Main.User.id);



                Queries.editChat(data,
                                 user,
                                 toggleMess.state ? "1" : "0",
                                 toggleMessTask.state ? "1" : "0",
                (SimpleJSON.JSONNode res) =>
                {
                    Main.User.update(res);
                    if (callback != null) callback();
                    btn_ok.interactable = true;
                    onClose();
                    Main.Hud.Refresh();
                },
                    (string err) =>
                    {
                        btn_ok.interactable = true;
                    }
    );
            }
        }
        else
        {
            // A non-admin member only updates the two notification toggles, and the third argument
            // is passed empty. A non-member just closes the window.
            ChatUser user = chatData.chatUser(Main.User.id);
            if (user != null)
            {
                // A non-admin can only update their message and task-message toggles.
                Queries.updChatUser(user, toggleMess.state ? "1" : "0",  "",
                (SimpleJSON.JSONNode data) => {
                    Main.User.update(data);
                    if (callback != null) callback();
                    btn_ok.interactable = true;
                    onClose();
                }
                      ,
                (string data) => {
                    btn_ok.interactable = true;
                }
                      , toggleMessTask.state ? "1" : "0");
            }
            else
            {
                onClose();
            }
        }
    }

    /// <summary>
    /// OnDelete handler: the window closes when its chat is deleted.
    /// </summary>
    private void chatDelete()
    {
        onClose();
    }

    /// <summary>
    /// Creation mode never subscribed, so there is nothing to remove.
    /// </summary>
    private void OnDestroy()
    {
        if (chatData == null) return;
        chatData.OnDelete -= chatDelete;
    }
}
