/*
 * Edits a content task in a chat, or creates one, and lets an admin attach one item to it: a local
 * file, content that was already uploaded, or a library book. show assigns chatData, chatTask, the
 * task's first result and the callback before it calls onShow, and the init and onShowed overrides
 * read those fields. Each picker handler clears the other two selections, so only one attachment
 * is pending. onOk sends an add or edit query, then checkSaveFile sends the pending attachment.
 * The window follows the chat's OnDelete event from show until OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logic;
using Base;
using Assets.Scripts.Show.Object;
using Assets.Scripts.Logic;
using System;
using SimpleJSON;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;

public class WindowEditContent : CommonWindow
{
    [SerializeField]
    public TMP_InputField name;
    public TMP_InputField desc;
    public TMP_InputField link;

    public TMP_Text statusTaskRes;
    public TMP_Dropdown category;
    public TMP_Dropdown TaskStatus;

    public Button btnAddContent;
    public GameObject addContentPanel;
    public Button btnSaveFile;
    public Button btnLoadFile;
    public Button btnLinkContent;
    public Button btnLibrary;
    public Button btnDelTask;
    public Button btnDelTaskContent;
    public Button btnImage;
    public ImageStreaming img;
    public GameObject contentScroll;

    /// <summary>
    /// Role of the current user in this chat, set in init. Only CHATUSER_ADMIN makes the text
    /// fields editable and lets onOk send a request.
    /// </summary>
    private int userStatus = AllTypes.CHATUSER_UNKNOWN;

    /// <summary>
    /// Logo image id sent as "img". It starts from the task's image in init and is replaced by
    /// onImageSelect.
    /// </summary>
    private int imgId = 0;
    
    private System.Action callback;
    private ChatTask chatTask;
    private ChatData chatData;
    /// <summary>
    /// Holds the first value of the task's TaskRes dictionary, or null when there is none. It
    /// drives the file status and is the target passed to the link queries.
    /// </summary>
    private ChatTaskRes chatTaskRes;
    /// <summary>
    /// Pending attachment. After a picker callback at most one of selectedFile, selectedContent and
    /// selectedBook is non-null, and checkSaveFile tests them in that order.
    /// </summary>
    private string selectedFile;
    private Content selectedContent;
    private BookLan _selectedBook;
    private BookLan selectedBook { get { return _selectedBook; } set { _selectedBook = value; } }

    public static WindowEditContent show(ChatData chatData, ChatTask chatTask, System.Action callback = null, bool needQuere = true, string prefab = "WindowEditContent")
    {
        var window = AssetManager.getWindowPrefab(prefab, Main.WindowParent);
        var rt = window.GetComponent<RectTransform>();
        // The window starts at local y 1000 with unit scale. The prefab parameter lets another
        // layout reuse this class.
        rt.localPosition = new Vector3(0, 1000f, 0);
        rt.localScale = new Vector3(1f, 1f, 1f);
        var form = window.GetComponent<WindowEditContent>();
        form.addBack(window);
        WindowsArray.Add(form);
        form.callback = callback;
        form.chatData = chatData;
        form.chatTask = chatTask;
        // Only the first entry in the dictionary's enumeration order is kept. A task without
        // results leaves chatTaskRes null.
        if (form.chatTask != null && chatTask.TaskRes != null && chatTask.TaskRes.Count > 0)
            form.chatTaskRes = chatTask.TaskRes.First().Value;
        form.onShow(needQuere);
        // Subscribes to chatData.OnDelete with no null check, so a chat is expected here.
        // OnDestroy removes the handler.
        form.chatData.OnDelete += form.chatDelete;

        return form;
    }

    public override void init()
    {
        base.init();

        // Listeners are removed before they are added, so running init again does not stack
        // duplicate handlers.
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);

        if (btnAddContent != null)
        {
            btnAddContent.onClick.RemoveAllListeners();
            btnAddContent.onClick.AddListener(() => {
                // Toggles the picker panel and always hides the load button, whatever the panel's
                // new state.
                addContentPanel.SetActive(!addContentPanel.activeSelf);
                btnLoadFile.gameObject.SetActive(false);
            });
        }
        if (addContentPanel != null)
            addContentPanel.SetActive(false);

        if (btnImage != null)
        {
            btnImage.onClick.RemoveAllListeners();
            btnImage.onClick.AddListener(() =>
            {
                WindowGetImage.show(AllTypes.IMG_TASK_LOGO, onImageSelect);
            });
        }
        if (btnDelTask != null)
        {
            btnDelTask.onClick.RemoveAllListeners();
            btnDelTask.onClick.AddListener(DelTask);
            // The delete, link and library buttons are shown only when the window has a chat.
            if (chatData != null)
                btnDelTask.gameObject.SetActive(true);
            else
                btnDelTask.gameObject.SetActive(false);
        }
        if (btnDelTaskContent != null)
        {
            btnDelTaskContent.onClick.RemoveAllListeners();
            btnDelTaskContent.onClick.AddListener(DelTaskContent);
            if (chatData != null)
                btnDelTaskContent.gameObject.SetActive(true);
            else
                btnDelTaskContent.gameObject.SetActive(false);
        }
        if (btnLinkContent != null)
        {
            btnLinkContent.onClick.RemoveAllListeners();
            btnLinkContent.onClick.AddListener(onLinkClick);
            if (chatData != null)
                btnLinkContent.gameObject.SetActive(true);
            else
                btnLinkContent.gameObject.SetActive(false);
        }
        if (btnLibrary != null)
        {
            btnLibrary.onClick.RemoveAllListeners();
            btnLibrary.onClick.AddListener(onLibraryClick);
            if (chatData != null)
                btnLibrary.gameObject.SetActive(true);
            else
                btnLibrary.gameObject.SetActive(false);
        }
        // Without a chat the rest is skipped: no role, dropdown values, save or load wiring, or
        // file status. userStatus then stays CHATUSER_UNKNOWN, so onOk sends nothing.
        if (chatData == null) return;

        userStatus = chatData.userStatus(Main.User.id);
        var initCat = "";
        var initSt = AllTypes.STATUS_ON;
        if (chatTask != null)
        {
            imgId = chatTask.img;
            img.setUrl = chatTask.getImgUrl(imgId);
            initCat = chatTask.category;
            initSt = chatTask.status;
            // Adds one ShowTaskRes row under contentScroll for each task result.
            foreach (var res in chatTask.TaskRes)
            {
                var resObj = AssetManager.getPrefab("Objects/TaskRes", contentScroll.transform).GetComponent<ShowTaskRes>();
                resObj.init(res.Value, chatTask);
            }
        }
        else
        {
            // A new task has nothing to delete, so the delete buttons shown by the chatData checks
            // above are hidden again.
            if (btnDelTask != null)
                btnDelTask.gameObject.SetActive(false);
            if (btnDelTaskContent != null)
                btnDelTaskContent.gameObject.SetActive(false);
        }

        if (btnSaveFile != null)
        {
            btnSaveFile.onClick.RemoveAllListeners();
            btnSaveFile.onClick.AddListener(onSaveClick);
        }
        if (btnLoadFile != null)
        {
            btnLoadFile.onClick.RemoveAllListeners();
            btnLoadFile.onClick.AddListener(onLoadClick);
        }
        if (category != null)
        {
            // initDropdown gets the option list and the current key, and its return value becomes
            // the selected index. A new task starts with an empty category and STATUS_ON.
            category.value = AllTypes.initDropdown(AllTypes.CATEGORY_DISC, category, initCat);
        }
        if (TaskStatus != null)
        {
            TaskStatus.value = AllTypes.initDropdown(AllTypes.BASE_STATUS, TaskStatus, initSt);
        }

        updateFile();
    }

    public void initByBook(BookLan book)
    {
        // Fills the name and description from a book, falling back to biblioRecord when the
        // description is null or empty. Other pending selections are not cleared, and
        // checkSaveFile checks selectedFile and selectedContent before the book.
        selectedBook = book;
        name.text = book.title;
        if (book.description != null && book.description != "")
            desc.text = book.description;
        else
            desc.text = book.biblioRecord;
    }

    public void onSaveClick()
    {
        // Picks a local file path for later upload. Nothing is sent until onOk passes it to
        // checkSaveFile.
        ChatTask.selectFile((val) => {
            selectedBook = null;
            selectedContent = null;
            selectedFile = val;
            addContentPanel.SetActive(false);
            statusTaskRes.text = Translate.getText("Выбран файл для загрузки \n" + selectedFile);
        });
    }

    public void onLoadClick()
    {
        // Works only when the first task result already has a file. updateFile hides this button
        // otherwise.
        if (chatTaskRes != null && chatTaskRes.file != null)
        {
            chatTask.LoadFromServerFile(chatTaskRes);
        }
    }

    public void onLinkClick()
    {
        // The content search gets showdel=false as an extra filter. The picked content replaces
        // the other selections.
        var additionalFilter = new Dictionary<string, string>();
        additionalFilter.Add("showdel", "false");
        WindowFindContent.show(additionalFilter, (cont) => {
            selectedFile = null;
            selectedBook = null;
            selectedContent = cont;
            addContentPanel.SetActive(false);
            statusTaskRes.text = Translate.getText("Выбран загруженный материал \n" + selectedContent.name);
        }, true);
    }

    public void onLibraryClick()
    {
        WindowLibrary.show((book) => {
            selectedFile = null;
            selectedContent = null;
            selectedBook = book;
            addContentPanel.SetActive(false);
            statusTaskRes.text = Translate.getText("Выбрана книга из библиотеки \n" + selectedBook.getDescr());
        });
    }

    void updateFile()
    {
        // Without a stored file, the load button is hidden and a fixed status text is shown. With
        // a file, the result's status text is shown with the task's time converted from its
        // timestamp.
        if (chatTaskRes == null || chatTaskRes.file == null)
        {
            if (btnLoadFile != null)
                btnLoadFile.gameObject.SetActive(false);
            if (statusTaskRes != null)
                statusTaskRes.text = "Материал не загружен";
        }
        if (chatTaskRes != null && chatTaskRes.file != null && statusTaskRes != null)
        {
            if (btnLoadFile != null)
                btnLoadFile.gameObject.SetActive(true);
            if (statusTaskRes != null)
                statusTaskRes.text = chatTaskRes.getStatusText() + "<br>[" + BaseUtils.TimestampToDate(chatTask.time).ToString() + "]";
        }
    }
    public override void onShowed()
    {
        if (chatTask != null)
        {
            name.text = chatTask.name;
            // Name, description and link become read-only for anyone but a chat admin. Without a
            // task these fields keep their prefab state.
            name.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
            desc.text = chatTask.desc;
            desc.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
            if (link != null)
            {
                link.text = chatTask.link;
                link.readOnly = !(userStatus == AllTypes.CHATUSER_ADMIN);
            }
        }
        base.onShowed();
    }

    public void onImageSelect(int id)
    {
        imgId = id;
        // Builds the URL with the static getTaskImgUrl, while init uses the task's own getImgUrl.
        img.setUrl = ChatTask.getTaskImgUrl(imgId);
    }

    public override void onClose()
    {
        // Returns early when the window is not showing, so several onClose calls (after a query,
        // on chat deletion) close it only once.
        if (!windowShowed)
            return;

        base.onClose();
    }

    public void onOk()
    {
        // The button stays disabled until a reply arrives, and close_callback is cleared before
        // the window closes.
        btn_ok.interactable = false;
        close_callback = null;

        // The dropdown indices go straight into the option lists, so the lists must keep the order
        // initDropdown used.
        var categoryItem = AllTypes.CATEGORY_DISC[category.value];
        var taskStatus = AllTypes.BASE_STATUS[TaskStatus.value];

        // A non-admin gets no request and btn_ok stays disabled.
        if (userStatus == AllTypes.CHATUSER_ADMIN)
        {
            var args = new Dictionary<string, string>();
            if (chatTask != null)
                args.Add("id", chatTask.id.ToString());
            // A new task sends every field with type TASK_CONTENT. chatTaskRes is still null on
            // this path, so any link query made later receives null for it.
            if (chatTask == null)
            {
                args.Add("chat", chatData.id.ToString());
                args.Add("name", name.text);
                args.Add("desc", desc.text);
                if (link != null)
                    args.Add("link", link.text);
                args.Add("category", categoryItem.key);
                args.Add("img", imgId.ToString());
                args.Add("type", AllTypes.TASK_CONTENT);
                args.Add("status", taskStatus.key);
                Queries.addTask(args, (JSONNode data) => {
                    Main.User.update(data);
                    // The reply's new_task key is looked up in chatData.Tasks after
                    // Main.User.update(data). When found it becomes chatTask so the attachment can
                    // be sent; when not found the callback runs directly and the attachment is
                    // dropped.
                    if (data["new_task"] != null && chatData.Tasks.ContainsKey(data["new_task"]))
                    {
                        chatTask = chatData.Tasks[data["new_task"]];
                        checkSaveFile(callback);
                    }
                    else
                    {
                        if (callback != null)
                            callback();
                    }
                    btn_ok.interactable = true;
                    onClose();
                    Main.Hud.Refresh();
                }, (string data) => {
                    btn_ok.interactable = true;
                });
            }
            else
            {
                // Only changed fields are added. Because id is always present, args.Count > 1
                // means there is at least one change; for example, a rename alone gives {id,
                // name}, which is 2, and then chat is added.
                if (chatTask.name != name.text)
                    args.Add("name", name.text);
                if (chatTask.desc != desc.text)
                    args.Add("desc", desc.text);
                if (link != null && chatTask.link != link.text)
                    args.Add("link", link.text);
                if (chatTask.img != imgId)
                    args.Add("img", imgId.ToString());
                if (chatTask.category != categoryItem.key)
                    args.Add("category", categoryItem.key);
                if (chatTask.status != taskStatus.key)
                    args.Add("status", taskStatus.key);
                if (args.Count > 1)
                {
                    args.Add("chat", chatData.id.ToString());
                    Queries.editTask(args, (JSONNode data) => {
                        Main.User.update(data);
                        // The callback is not run here. checkSaveFile passes it on, so with no
                        // pending attachment it never runs on this path.
                        checkSaveFile(callback);
                        btn_ok.interactable = true;
                        onClose();
                        Main.Hud.Refresh();
                    }, (string data) => {
                        btn_ok.interactable = true;
                    });
                }
                else
                {
                    // With no edits the attachment is still sent and the window closes, without a
                    // Hud refresh.
                    checkSaveFile(callback);
                    onClose();
                }
            }
        }
    }
    /// <summary>
    /// Sends the one chosen attachment for an existing task; the callback runs once the upload or
    /// the link succeeds. Failures of a link are silently ignored.
    /// </summary>
    private void checkSaveFile(System.Action callback)
    {
        if (chatTask != null)
        {
            if (selectedFile != null)
            {
                chatTask.SaveToServerFile(selectedFile, "content", "", 0, callback);
            }
            else if (selectedContent != null)
            {
                Queries.linkTaskContent(chatTaskRes, chatTask, selectedContent, (data) => {
                    Main.User.update(data);
                    if (callback != null)
                        callback();
                }, (data) => {

                });
            }
            else if (selectedBook != null)
            {
                // A book is linked as a URL record of type CHAT_BOOK, with the book id as its
                // value, its description, and a JSON object that holds only the cover URL.
                JSONNode fileData = JSONNode.Parse("{}");
                fileData["cover"] = selectedBook.coverUrl;
                Queries.linkTaskUrl(chatTaskRes, chatTask, AllTypes.CHAT_BOOK, selectedBook.id.ToString(), selectedBook.getDescr(), fileData, (data) => {
                    Main.User.update(data);
                    if (callback != null)
                        callback();
                }, (data) => {

                });
            }
        }

    }

    private void chatDelete()
    {
        // Closes the editor when its chat is deleted.
        onClose();
    }

    public void DelTask()
    {
        // Asks for confirmation and names the chat, then calls delTaskContent with 0.
        // DelTaskContent below runs the same flow with 1 and a dialog without the chat name.
        WindowInfo.show(Translate.getText("Удалить материалы"), Translate.getText("Вы точно хотите удалить эти материалы из " + chatData.name + " ? "), "", Translate.getText("Да"), Translate.getText("Heт"), (val) =>
        {
            if (val)
            {
                Queries.delTaskContent(chatTask.id, 0, (data) => { Main.User.update(data); if (callback != null) callback(); onClose(); }, (data) => { });
            }
        });
    }
    public void DelTaskContent()
    {
        WindowInfo.show(Translate.getText("Полностью удалить материалы"), Translate.getText("Вы точно хотите полностью удалить эти материалы?"), "", Translate.getText("Да"), Translate.getText("Heт"), (val) =>
        {
            if (val)
            {
                Queries.delTaskContent(chatTask.id, 1, (data) => { Main.User.update(data); if (callback != null) callback(); onClose(); }, (data) => { });
            }
        });
    }

    private void OnDestroy()
    {
        // Removes the handler added in show. The check skips this for a window that has no chat.
        if (chatData == null)
            return;
        chatData.OnDelete -= chatDelete;
    }
}
