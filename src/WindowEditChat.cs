using Assets.Scripts.Show.Object;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class WindowEditChat : CommonWindow
{
    [SerializeField]
    public TMP_InputField name; // название
    public TMP_InputField name_pars; // параллельные классы
    public TMP_InputField desc; // описание

    public Button btnImage;
    public Image addImage;
    public ImageStreaming img; // картинка
    public TMP_Text imgHelp= null;

    public Button btnUsers;
    public Button btnAddUser; // добавить пользователя
    public Button btnAddUsers;
    public Button btnAddGroup; // добавить группу
    public List<TMP_InputField> Profiles;
    public TMP_InputField yearProfile = null;


    public Button btnDelete; // удалить беседу
    public Button btnClearChat = null; // очистить
    public Button btnClearStudent = null; // удалить пользователей
    public Button btnExitChat = null; // покинуть беседу
    public TMP_Text cntUsers; // сколько участников

    public TMP_Dropdown chatStatus;

    public TMP_Text txtChatStatus;
    public TMP_Text txtStatus;

    public ShowToggle toggleMess = null;
    public ShowToggle toggleMessTask = null;

    public TMP_Text listGroup;

    int imgId; // id используемой картинки
    int userStatus = Logic.AllTypes.CHATUSER_UNKNOWN; // тип пользователя в беседе
    System.Action callback; // запускаемый по OK
    string category = Logic.AllTypes.CATEGORY_CHAT_NULL; // категория

    ChatData chatData;
    ChatDataBlank chatDataBlank;
    List<string> groupList; // дозволенные группы

    public GameObject eventConfig;
    public TMP_InputField contSize = null;
    public TMP_InputField taskSize = null;

    /// <summary>
    /// Показать окно 
    /// </summary>
    /// <param name="chatData">для какой беседа</param>
    /// <param name="_chatBlank">шаблон для новых бесед</param>
    public static void show(ChatData chatData, ChatDataBlank _chatBlank = null, System.Action callback = null)
    {
        GameObject obj = Base.AssetManager.getWindowPrefab("WindowEditChat", Main.WindowParent, true);
        RectTransform trans = obj.GetComponent<RectTransform>();
        trans.localPosition = new Vector3(0, 1000, 0);
        trans.localScale = new Vector3(1, 1, 1);
        var window = obj.GetComponent<WindowEditChat>();
        window.addBack(obj, false);
        WindowsArray.Add(window);

        window.callback = callback;
        window.chatData = chatData;
        window.chatDataBlank = _chatBlank;
        window.onShow(true, false);
    }

    public override void init()
    {
        base.init();

        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);

        string status = AllTypes.STATUS_ON;

        addImage.gameObject.SetActive(false);

        if (chatData != null)
        {
            ChatUser chatUser = chatData.chatUser(Main.User.id);

            // This subscription is removed in OnDestroy. Without that, a deleted chat would call
            // onClose on a window that has already been destroyed.
            chatData.OnDelete += chatDelete;
            
            userStatus = chatData.userStatus(Main.User.id);
            // Admin-only listeners are attached only for admins. For everyone else the same
            // buttons are hidden further down, so no click handler is ever left active for them.
            if (userStatus == AllTypes.CHATUSER_ADMIN)
            {
                btnImage.onClick.RemoveAllListeners();
                btnImage.onClick.AddListener(onAddImage);
                addImage.gameObject.SetActive(true);
                btnAddUser.onClick.RemoveAllListeners();
                btnAddUser.onClick.AddListener(()=> {
                    chatData.AddUser(updateUsers);
                });
                btnAddUsers.onClick.RemoveAllListeners();
                btnAddUsers.onClick.AddListener(() => {
                    chatData.AddUsersByGroup(updateUsers);
                });
            }
            btnAddUser.interactable = (userStatus == AllTypes.CHATUSER_ADMIN);
            btnAddUsers.interactable = (userStatus == AllTypes.CHATUSER_ADMIN);
            btnUsers.onClick.RemoveAllListeners();
            btnUsers.onClick.AddListener(() => {
                chatData.ShowUsers(updateUsers);
            });
           // Users.Count is read directly here, so this needs chatData.
           updateUsers();

            imgId = chatData.img;
            img.setUrl = chatData.getImgUrl(-1);
            toggleMess.onSwitch(chatData.needMess(Main.User.id));
            toggleMessTask.onSwitch(chatData.needMessTask(Main.User.id));

            status = chatData.status.ToString();
            category = chatData.category;

            if (userStatus == AllTypes.CHATUSER_ADMIN)
            {
                btnDelete.onClick.RemoveAllListeners();
                btnDelete.onClick.AddListener(() => {
                    chatData.DeleteChat();
                    onClose();
                });
                btnClearChat.onClick.RemoveAllListeners();
                btnClearChat.onClick.AddListener(() => {
                    chatData.ClearChat();
                    onClose();
                });
                btnClearStudent.onClick.RemoveAllListeners();
                btnClearStudent.onClick.AddListener(() => {
                    chatData.ClearChatUsers();
                    onClose();
                });
            }
            else
            {
                btnDelete.gameObject.SetActive(false);
                btnClearChat.gameObject.SetActive(false);
                btnClearStudent.gameObject.SetActive(false);
                btnAddUser.gameObject.SetActive(false);
                btnAddUsers.gameObject.SetActive(false);
                btnAddGroup.gameObject.SetActive(false);
                foreach (TMP_InputField profile in Profiles)
                {
                    profile.readOnly = true;
                }
                yearProfile.readOnly = true;
                // Someone with no ChatUser record for this chat only views it. There are no
                // notification settings to store for them, so the toggles and OK are hidden.
                if (chatUser == null)
                {
                    toggleMess.gameObject.SetActive(false);
                    toggleMessTask.gameObject.SetActive(false);
                    btn_ok.gameObject.SetActive(false);
                }
            }

            if (chatData.year>0)
            {
                yearProfile.text = chatData.year.ToString();
            }
            else
            {
                yearProfile.text = "";
            }

            txtStatus.text = Translate.getText("в этой беседе (#@1) ваш статус @2", chatData.id, ChatUser.getStatusText(userStatus));
            groupList = new List<string>(chatData.groupList);

            if (chatData.profiles != null)
            {
                int index = 0;
                // Profiles are stored joined by "#". Any parts beyond the number of input boxes
                // are ignored. For example, "A#B#C" with two boxes fills only "A" and "B".
                foreach (string profile in chatData.profiles.Split("#"))
                {
                    if (index < Profiles.Count)
                    {
                        Profiles[index].text = profile;
                    }
                    index++;
                }
            }

            if (chatData.isEvent())
            {
                eventConfig?.SetActive(true);
                // For event chats, the size fields are read from the chat's JSON data under the
                // csz and tsz keys. onOk writes them back under the same keys.
                contSize.text = (string)chatData.dataJSON["csz"];
                taskSize.text = (string)chatData.dataJSON["tsz"];
            }
            else
            {
                eventConfig?.SetActive(false);
            }

            if (btnExitChat != null)
            {
                // Only teachers see the exit button. A click handler is attached only if they are
                // a member, so for a teacher who is not a member the button does nothing.
                btnExitChat.gameObject.SetActive(Main.User.isPrepod);
                if (chatUser!=null)
                {
                    btnExitChat.onClick.RemoveAllListeners();
                    btnExitChat.onClick.AddListener(userExit);
                }
            }
        }
        else // создание новой беседы 
        {
            // Whoever creates a chat is treated as its admin, so every field can be edited and
            // onOk takes the create branch.
            userStatus = AllTypes.CHATUSER_ADMIN;
            
            groupList = new List<string>();
            if (chatDataBlank != null)
            {
                name.text = chatDataBlank.name;
                category = chatDataBlank.category;
                // The template's group string is split on ",". A single value with no comma
                // becomes a list of one entry.
                foreach (string g in chatDataBlank.group.Split(","))
                {
                    groupList.Add(g);
                }
            }
            else
            {
                category = Main.Hud.CurCategoryChats;
            }


            cntUsers.gameObject.SetActive(false);
            btnDelete.gameObject.SetActive(false);
            btnAddUser.interactable = false;

            if (btnExitChat != null)
            {
                btnExitChat.gameObject.SetActive(false);
            }
            if (category != AllTypes.CATEGORY_CHAT_EVENT)
            {
                eventConfig?.SetActive(false);
            }
        }

        // The dropdown index is needed even when the dropdown itself is hidden: non-admins get the
        // status text built from it.
        int statusIndex = AllTypes.initDropdown(AllTypes.CHAT_STATUS, chatStatus, status);
        
        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            btnAddGroup.onClick.RemoveAllListeners();
            btnAddGroup.onClick.AddListener(AddGroup);

            txtChatStatus.text = "Статус";
        } 
        else
        {
            txtChatStatus.text = "Статус : " + AllTypes.CHAT_STATUS[statusIndex].text;
        }

        btnAddGroup.interactable = (userStatus == AllTypes.CHATUSER_ADMIN);
        updateGroup();

        if (chatStatus != null)
        {
            chatStatus.value = statusIndex;
            chatStatus.gameObject.SetActive(userStatus == AllTypes.CHATUSER_ADMIN);
        }
        // Only the disc category is checked on the chat itself. The other headers depend on the
        // category currently selected in the HUD, and for the vacancy category imgHelp keeps its
        // prefab text.
        if (category == AllTypes.CATEGORY_CHAT_DISC)
        {
            header.text = Translate.getText("Дисциплина");
            imgHelp.text = "";
        }
        else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_NULL)
        {
            header.text = Translate.getText("Беседа");
            imgHelp.text = "";
        }
        else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
        {
            header.text = Translate.getText("Мероприятие");
            imgHelp.text = Translate.getText("изображение\n300x200");
        }
        else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
        {
            header.text = Translate.getText("Вакансия");
        }
    }
    private void onAddImage()
    {
        // Event images are uploaded as files into an "event" folder named after the chat id.
        // Clearing the cached media URL makes the new picture show up instead of the old cached
        // one. For other categories a logo is picked by id through onImageSelect.
        if (category == AllTypes.CATEGORY_CHAT_EVENT)
        {
            string id = "";
            string ownerid = chatData.id;
            string folder = "event";
            List<string> extensions = new List<string>();
            extensions.Add("jpg");
            extensions.Add("png");

            Queries.selectFile(id, ownerid, folder, null, extensions);
            ImageStreaming.clearCache(Queries.getMediaUrl("", "content", folder, ownerid));
        }
        else
        {
                WindowGetImage.show(AllTypes.IMG_CHAT_LOGO, onImageSelect);
        }
    }

    // обновляем группы
    private void updateGroup()
    {
        listGroup.text = ChatData.groupText(groupList, ", ", false);
    }

    // обновляем кол-во пользователей
    private void updateUsers()
    {
        cntUsers.text = "Активных участников : " + chatData.Users.Count.ToString();
    }
    private void userExit() {
        // A result of 0 from checkAdmin stops the user from leaving, with the message that the
        // chat would be left without an admin.
        if (chatData.checkAdmin(Main.User.id) == 0)
        {
            WindowInfo.showInfo("Сообщение", this.header.text + "\n Если вы выйдите, то не будет администратора", "Ok", "WindowInfo");
            return;
        }

        WindowInfo.show("Выход из беседы", "Вы точно хотите покинуть беседу?", "", "Да", "Heт", result => {
            if (result)
            {
                Queries.delChatUser(
                  chatData.chatUser(Main.User.id),
                   (JSONNode data) => {
                       Main.User.update(data);
                       onClose();
                   },
                   (string data) => { });
            }
        });
    }

    public void AddGroup() {
        // The selection window returns a full replacement list, so groupList is swapped out rather
        // than merged.
        WindowChatGroups.show( groupList, false, false, (List<string> gr)=> {
            groupList = gr;
            updateGroup();
        });
    }

    public override void onShowed()
    {
        if (chatData != null)
        {
            name.text = chatData.name;
            // Names of discipline chats can never be edited, even by an admin.
            name.readOnly = (category == AllTypes.CATEGORY_CHAT_DISC || userStatus != AllTypes.CHATUSER_ADMIN);
            name_pars.text = chatData.name_pars;
            name_pars.readOnly = (userStatus != AllTypes.CHATUSER_ADMIN);
            desc.text = chatData.desc;
            desc.readOnly = (userStatus != AllTypes.CHATUSER_ADMIN);
        }
        else
        {
            name.readOnly = (category == AllTypes.CATEGORY_CHAT_DISC);
        }


        // The parallel-classes field is only shown for discipline chats, but it is still sent when
        // a chat is created.
        name_pars.gameObject.SetActive(category == AllTypes.CATEGORY_CHAT_DISC);
        base.onShowed();
    }


    public void onImageSelect(int id)
    {
        imgId = id;
        img.setUrl = chatData.getImgUrl(imgId);
    }

    public override void onClose()
    {
        // This guard makes closing safe to call more than once: by a button handler, a query
        // callback and the OnDelete event.
        if (!windowShowed) return;
        base.onClose();
    }

    /// <summary>
    /// Runs for both paths. Admins send create or edit arguments; everyone else only saves their
    /// own notification settings. btn_ok stays disabled until the request succeeds or fails, so a
    /// double click cannot send the same request twice.
    /// </summary>
    public void onOk()
    {
        btn_ok.interactable = false;
        // Clearing close_callback here, before any request starts, means that closing after a save
        // does not run the cancel path.
        close_callback = null;
        DropDownItem currentStatus = AllTypes.CHAT_STATUS[chatStatus.value];

        if (userStatus == AllTypes.CHATUSER_ADMIN)  // изменяем беседу
        {
            Dictionary <string, string> args = new Dictionary<string, string>();
            if (chatData != null)
            {
                args.Add("id", chatData.id.ToString());
            }

            if (chatData == null)
            {
                args.Add("category", category);
                args.Add("name", name.text);
                args.Add("name_pars", name_pars.text);
                args.Add("desc", desc.text);
                args.Add("img", imgId.ToString());

                args.Add("status", currentStatus.key);
                if (groupList.Count > 0)
                {
                    args.Add("group", ChatData.groupText(groupList, "#", true));
                }

                List<string> newProfiles = new List<string>();
                foreach (TMP_InputField profile in Profiles)
                {
                    if (profile.text != "")
                    {
                        newProfiles.Add(profile.text);
                    }
                }

                if (newProfiles.Count >0 )
                {
                    args.Add("profiles", String.Join("#", newProfiles));
                }

                if (yearProfile.text!="")
                {
                    // The year is parsed before sending, so non-numeric text goes out as whatever
                    // BaseUtils.toInt returns.
                    args.Add("year", BaseUtils.toInt(yearProfile.text).ToString());
                }

                // An event's size fields go into its JSON data under csz and tsz, as an edit sends them.
                if (category == AllTypes.CATEGORY_CHAT_EVENT)
                {
                    JSONNode js = JSONNode.Parse("{}");
                    js["csz"] = contSize.text;
                    js["tsz"] = taskSize.text;
                    args.Add("data", js.ToString());
                }

                Queries.addChat(args,
                    toggleMess.state ? "1" : "0",
                    toggleMessTask.state ? "1" : "0",
                    (JSONNode data) => {
                        Main.User.update(data);
                        if (callback != null) callback();
                        btn_ok.interactable = true;
                        onClose();
                        Main.Hud.Refresh();
                    },
                    (string data) => {
                        btn_ok.interactable = true;
                    });
                return;
            }
            else // заполняем не пустую
            {
                if (chatData.name != name.text)
                {
                    args.Add("name", name.text);
                }
                if (chatData.name_pars != name_pars.text)
                {
                    args.Add("name_pars", name_pars.text);
                }
                if (chatData.desc != desc.text)
                {
                    args.Add("desc", desc.text);
                }
                if (chatData.img != imgId)
                {
                    args.Add("img", imgId.ToString());
                }

                if (chatData.status.ToString() != currentStatus.key)
                {
                    args.Add("status", currentStatus.key);
                }
                // The group string is rebuilt with the same "#" separator and flag used when the
                // chat was created, so an unchanged list compares equal to chatData.group and is
                // left out of the request.
                string groups = ChatData.groupText(groupList, "#", true);
                if (chatData.group != groups)
                {
                    args.Add("group", groups);
                }
            }

            // Profiles and year are sent on every edit, even when unchanged, unlike the fields
            // above. Empty profile boxes are dropped, so the list is packed together. For example,
            // "A", "", "B" is sent as "A#B".
            List<string> profiles = new List<string>();
            foreach (TMP_InputField profile in Profiles)
            {
                if (profile.text != "")
                {
                    profiles.Add(profile.text);
                }
            }

            if (profiles.Count > 0)
            {
                args.Add("profiles", String.Join("#", profiles));
            }

            if (yearProfile.text != "")
            {
                args.Add("year", BaseUtils.toInt(yearProfile.text).ToString());
            }

            // The csz and tsz values are first written into chatData's own JSON and then compared
            // as text with chatData.data. So "data" is sent only when the serialized result
            // differs. The in-memory object changes either way.
            if (chatData.isEvent())
            {
                chatData.setDataKey("csz", contSize.text);
                chatData.setDataKey("tsz", taskSize.text);

                string new_data = chatData.dataJSON.ToString();
                if (chatData.data != new_data)
                {
                    args.Add("data", new_data);
                }
            }

            {
                ChatUser chatUser = chatData.chatUser(Main.User.id);
                Queries.editChat(args,
                    chatUser,
                    toggleMess.state? "1" : "0",
                    toggleMessTask.state? "1": "0",
                    (JSONNode data) => {
                        Main.User.update(data);
                        if (callback != null) callback();
                        btn_ok.interactable = true;
                        onClose();
                        Main.Hud.Refresh();
                    },
                    (string data) => {
                        btn_ok.interactable = true;
                    });
                return;
            }
        }
        {
            ChatUser chatUser = chatData.chatUser(Main.User.id);
            if (chatUser != null)
            {
                // Only the two toggles are sent; the role is passed as an empty string on this path.
                Queries.updChatUser(chatUser, toggleMess.state ? "1" : "0", "",
                    (JSONNode data) => {
                        Main.User.update(data);
                        if (callback != null) callback();
                        btn_ok.interactable = true;
                        onClose();
                    },
                    (string data) => {
                        btn_ok.interactable = true;
                    }, toggleMessTask.state ? "1" : "0");
            }
            else
            {
                onClose();
            }
        }
    }

    private void chatDelete() {
        onClose();
    }

    private void OnDestroy()
    {
        if (chatData == null) return;
        chatData.OnDelete -= chatDelete;
    }
}
