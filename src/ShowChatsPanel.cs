using Assets.Scripts.Logic;
using Assets.Scripts.Show.UI;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Список чатов на форме мессенджера
/// </summary>
public class ShowChatsPanel : MonoBehaviour
{
    /// <summary>
    /// Список отображаемых чатов
    /// </summary>
    protected Dictionary<string, ShowChat> chatList = new Dictionary<string, ShowChat>();
    /// <summary>
    /// Сообщение если нет доступных чатов
    /// </summary>
    public GameObject mess;
    /// <summary>
    /// Текст сообщения если нет доступных чатов
    /// </summary>
    public TMP_Text messText;
    /// <summary>
    /// Сообщение для гостя
    /// </summary>
    public GameObject auth;
    /// <summary>
    /// Кнопка линк 1С
    /// </summary>
    public Button btnLink1C;
    /// <summary>
    /// Кнопка добавления чата
    /// </summary>
    public Button btnAddChat;
    /// <summary>
    /// Кнопка поиска пользователя
    /// </summary>
    public Button btnFindUser;
    /// <summary>
    /// Текст кнопки добавления чата
    /// </summary>
    public TMP_Text textAddChat;
    /// <summary>
    /// Заголовок чата
    /// </summary>
    public GameObject Title;
    /// <summary>
    /// Заголовок чата
    /// </summary>
    public TMP_Text textTitle;
    /// <summary>
    /// Список всех чатов
    /// </summary>
    public GameObject ChatsList;
    /// <summary>
    /// Размер чата
    /// </summary>
    public AutoSizeGrid sizeChatsList;
    /// <summary>
    /// переключатель размера чатов
    /// </summary>
    public ShowToggle btnSizeToggle;
    /// <summary>
    /// переключатель активных чатов
    /// </summary>
    public ShowToggle toggleActive;
    /// <summary>
    /// поле для ввода для поиска чата
    /// </summary>
    public TMP_InputField searchField;
    /// <summary>
    /// окно чата для поиска
    /// </summary>
    public ScrollRect searchContainer;
    /// <summary>
    /// Для отображения категории чата выбранного 
    /// </summary>
    public string CurCategoryChats;

    #region Методы, переопределяемые в потомках
    /// <summary>
    /// Add-chat visibility depends on the category: events need admin, vacancies need employer, the
    /// rest need the "chat_add" role.
    /// </summary>
    public void Start()
    {
        //Подключение кнопок к функциям
        btnAddChat.onClick.RemoveAllListeners();
        btnAddChat.onClick.AddListener(onAddChat);
        // Показ кнопки добавления чата если это не вакансии или мероприятия и если принадлежишь к определенной роли
        if (CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
        {
            btnAddChat.gameObject.SetActive(Main.User.isAdmin);
        } else if (CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
        {
            btnAddChat.gameObject.SetActive(Main.User.isEmployer);
        } else
        {
            btnAddChat.gameObject.SetActive(Settings.roleAction("chat_add"));
        }
        

        // The title shows only when the add button, which holds its own caption, is not available
        // through the role.
        Title.gameObject.SetActive(!(Settings.roleAction("chat_add")));
        //Сворачивание и разворачивание чата при клике
        btnSizeToggle.init(() => Logic.Main.Hud.switchPanel(false, false), Logic.Main.Hud.minimizeChats);
        //Поиск чата в списке
        if (searchField != null)
        {
            searchField.onValueChanged.RemoveAllListeners();
            searchField.onValueChanged.AddListener(OnValueChanged);
        }

        if (btnLink1C != null)
        {
            btnLink1C.onClick.RemoveAllListeners();
            btnLink1C.onClick.AddListener(() => { WindowLink1C.show(); });
        }
        if (btnFindUser != null)
        {
            btnFindUser.onClick.RemoveAllListeners();
            btnFindUser.onClick.AddListener(() => { WindowFindUser.show(null, Logic.GlobalUser.showInfo); });
        }

        //показ кнопки АКТИВНЫХ
        if (toggleActive != null)
        {
            // The toggle's state is the opposite of the "only active" flag.
            toggleActive.init(OnSwitchActiveChats, !Main.User.onlyActiveChats);
        }
        resize();
    }

    #endregion

    #region Фильтр на активные чаты
    /// <summary>
    /// при переключении кнопки вызов функции
    /// </summary>
    public void OnSwitchActiveChats()
    {
        // The flag is read from the toggle, then the toggle is set back to its inverse so both
        // stay in step.
        Main.User.onlyActiveChats = toggleActive.state;
        toggleActive.onSwitch(!Main.User.onlyActiveChats);
        // The list is cleared first because Refresh only adds chats that are missing; those
        // already shown would stay even if the new filter now hides them.
        clearChats();
        Refresh(false, CurCategoryChats);
    }

    /// <summary>
    /// Очистка чатов и новый лист с чатами
    /// </summary>
    public void clearChats()
    {
        // Both the child objects and the dictionary must be reset together, or stale keys would
        // stop Refresh from recreating chats.
        BaseUtils.RemoveAllChildren(ChatsList.transform); // удаление чата
        chatList = new Dictionary<string, ShowChat>(); // новый лист с чатами
    }

    #endregion

    #region Поиск в чатах

    /// <summary>
    /// при изменении текста в поиске, вызов функции
    /// </summary>
    /// <param name="val"></param>
    private void OnValueChanged(string val)
    {
        // The search container is shown on every change, even for empty text, and only its
        // children are cleared.
        searchContainer.gameObject.SetActive(true);
        redrawSearch(val);
    }
    
    /// <summary>
    /// для отображения в строке поиска
    /// </summary>
    /// <param name="_val"></param>
    private void redrawSearch(string _val)
    {
        _val = _val.ToLower(); 
        BaseUtils.RemoveAllChildren(searchContainer.content.transform);
        // Чаты текущей категории, в названии которых есть искомый текст; клик открывает чат
        foreach (ChatData chat in Main.User.chats.All.Values)
        {
            if (_val != "" && chat.id != AllTypes.LIBRARY_CHAT && chat.status != AllTypes.CHAT_STATUS_DEL && chat.category == Main.Hud.CurCategoryChats && chat.name.ToLower().Contains(_val))
            {
                Base.AssetManager.getPrefab("Objects/ChatSelect", searchContainer.content.transform).GetComponent<ShowChatSelect>().init(chat, (ShowChatSelect found) => { Main.Hud.onChatClick(found.chat, getShowChat(found.chat.id)); });
            }
        }
    }

    #endregion

    #region Добавление чата и обновление

    /// <summary>
    /// Функция добавления чата
    /// </summary>
    public void onAddChat()
    {
        // Guests cannot add chats; disciplines are not created here, only an instruction is shown.
        if (!Main.User.isLogined)
        {
            return;
        }

        if (CurCategoryChats == AllTypes.CATEGORY_CHAT_DISC)
        {
            WindowInfo.showInfo("Добавление дисциплины", "Для добавления дисциплины\n\n1. Перейдите в Расписание\n2.Выберите лекцию\n3. Нажмите +");
        }
        else
        {
            // After the chat is made the list is refreshed with newChats true, so entries added
            // then are marked as new.
            Logic.Chats.AddChat(CurCategoryChats, null, () => { Refresh(true, CurCategoryChats); });
        }
    }

    /// <summary>
    /// Обновление Список чатов
    /// </summary>
    /// <param name="_CurCategoryChats">Определение категории чата</param>
    public void Refresh(bool newChats, string _CurCategoryChats)
    {
        CurCategoryChats = _CurCategoryChats;
        // если чат категории дисциплина то будет выведен соответствующий заголовок и кнопка
        if (CurCategoryChats == AllTypes.CATEGORY_CHAT_DISC)
        {
            textTitle.text = Translate.getText("Дисциплины");
            textAddChat.text = Translate.getText("Новая дисциплина");
        }
        // если чат категории беседа будет выведен соответствующий заголовок и кнопка
        else if (CurCategoryChats == AllTypes.CATEGORY_CHAT_NULL)
        {
            textTitle.text = Translate.getText("Беседы");
            textAddChat.text = Translate.getText("Новая беседа");
        }
        // если чат категории мероприятие будет выведен соответствующий заголовок и кнопка
        else if (CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
        {
            textTitle.text = Translate.getText("Мероприятия");
            textAddChat.text = Translate.getText("Новое мероприятие");
        }
        // если чат категории  вакансия будет выведен соответствующий заголовок и кнопка
        else if (CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
        {
            textTitle.text = Translate.getText("Вакансии");
            textAddChat.text = Translate.getText("Новая вакансия");
        }
        //список чатов, отсортированный по времени
        Dictionary<string, ChatData> newChatList = Main.User.chats.All.OrderByDescending(x => x.Value.time).ToDictionary(x => x.Key, x => x.Value);
        int index = 0;
        foreach (KeyValuePair<string, ChatData> c in newChatList)
        {// чат с такимже id уже есть в списке, то обновляем поля
            // The library chat is never listed and does not advance index.
            if (c.Value.id != AllTypes.LIBRARY_CHAT)
            {
                if (chatList.ContainsKey(c.Value.id))
                {
                    chatList[c.Value.id].onUpdate();
                    // An existing entry is updated in place and moved to its sorted position; it
                    // is not filtered again.
                    chatList[c.Value.id].transform.SetSiblingIndex(index);
                }
                else
                {
                    int status = c.Value.userStatus(Main.User.id);

                    // Skipped: with the active-only filter, chats not on or on-registration, and
                    // personal chats with nothing unread or new that are older than
                    // ArchivePersonalDay days (for example 30 days gives 2,592,000 seconds);
                    // always skipped, off chats unless the user is chat admin or a tester.
                    if (Main.User.onlyActiveChats && c.Value.status.ToString() != AllTypes.STATUS_ON && c.Value.status.ToString() != AllTypes.STATUS_ONREG
                        || Main.User.onlyActiveChats && !c.Value.notReaded && !c.Value.newTask && c.Value.isPersonal && c.Value.time < GameTimer.get() - (Settings.ArchivePersonalDay * 24 * 3600)
                        || (c.Value.status.ToString() == AllTypes.STATUS_OFF && status != AllTypes.CHATUSER_ADMIN && !Main.User.isTester))
                    {
                        continue; //неактивные и архивные чаты пропускаются
                    }
                    // The category is compared with the Hud's category, not the one passed in;
                    // index still advances for chats of other categories.
                    if (c.Value.category == Main.Hud.CurCategoryChats)
                    {
                        addNewChat(c.Value, newChats, index);    
                    }
                }
                // Every non-library chat that is not skipped advances index, including those of
                // other categories, so sibling indexes can run ahead of the actual child count.
                index++;
            }         
        }
        //кнопка поиска пользователя отображается только на беседах
        btnFindUser?.gameObject.SetActive(Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_NULL);

        refreshMess();
    }
    
    /// <summary>
    /// Only the dictionary entry is removed; the shown object is left to the caller.
    /// </summary>
    public void delChatFromList(string id)
    {
        chatList.Remove(id);
    }
    
    #endregion

    #region добавление чата в список чатов
    /// <summary>
    /// Добавление чата в список чатов
    /// </summary>
    /// <param name="chat">Создание чата</param>
    /// <param name="newChats">Проверка наличия чата для  создания</param>
    /// <returns></returns>
    public ShowChat addNewChat(ChatData chat, bool newChats = false, int index = 0)
    {
        // шаблон чата по классу
        string templ = "Chat";

        // Проверка чата
        if (chat.isPersonal == true)
        {
            // если чат личный то соответствующий шаблон чата 
            templ = "ChatPersonal";
        }

        // если мероприятия
        if (CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
        {
            // то соответствующий шаблон
            templ = "ChatEvent";
        }

        // если вакансии
        if (CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
        {
            // то соответствующий шаблон
            templ = "ChatVacancy";
        }

        // загрузка чата по шаблону
        GameObject t = AssetManager.getPrefab("Objects/" + templ, ChatsList.transform);
        // The prefab is put at the sorted position given by Refresh.
        t.transform.SetSiblingIndex(index);
        
        // изменения размера чат при запуске
        if (sizeChatsList != null && sizeChatsList.setScale) 
        {
            t.GetComponent<RectTransform>().localScale = sizeChatsList.childScale; 
        }

        // добавление чата в список и если чат новый отображение
        ShowChat showChat = t.GetComponent<ShowChat>();
        showChat.init(chat);
        // Dictionary.Add throws if the id is already listed, so callers must check chatList first
        // as Refresh does.
        chatList.Add(chat.id, showChat);
        if (newChats)
        {
            showChat.setAsNew();
        }

        // Unread messages or a new task mark the entry as new even when newChats is false.
        if (chat.notReaded || chat.newTask)
        {
            showChat.setAsNew();
        }

        return showChat;
    }
    /// <summary>
    /// Проверка непрочитанных сообщений в чате, обновление 
    /// </summary>
    public void chekNewMess()
    {
        // Only chats present in the list are checked; NewMess keys for hidden chats are ignored.
        foreach (KeyValuePair<string, int> k in Main.User.chats.NewMess)
        {
            if (chatList.ContainsKey(k.Key))
            {
                chatList[k.Key].checkNewMess();
            }
        }
    }
    #endregion

    #region изменения размера чата
    /// <summary>
    /// Изменение размера чата при клике на линии
    /// </summary>
    public void changeChatSize()
    {
        resize();
        if (Logic.Main.Hud.minimizeChats)
        {
            // The add caption is hidden only when minimized and the left panel is under 80 units
            // wide.
            if (Logic.Main.Hud.LeftPanel.rect.width < 80f)
            {
                textAddChat.gameObject.SetActive(false);
            }
        }
        else
        {
            textAddChat.gameObject.SetActive(true);
        }

        foreach(KeyValuePair<string, ShowChat> k in chatList)
        {
            k.Value.changeChatSize();
        }

    }
    /// <summary>
    /// Если чат с определенным id был в списке, то он возвращает этот чат
    /// </summary>
    /// <param name="id"> id чата</param>
    /// <returns></returns>
    public ShowChat getShowChat(string id)
    {
        if (chatList.ContainsKey(id))
        {
            return chatList[id];
        }
        return null;
    }
    /// <summary>
    /// если чат пустой то отображается соответствующий текст
    /// </summary>
    private void refreshMess()
    {
        if (mess != null)
        {
            mess.SetActive(chatList.Count == 0);
        }

        if (auth != null)
        {
            auth.SetActive(chatList.Count == 0 && Main.User.isGuest);
        }


        if (messText != null)
        {
            if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_DISC)
            {
                messText.text = Translate.getText("Дисциплины отсутствуют.\n У вас нет доступных дисциплин");
            }
            else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_NULL)
            {
                messText.text = Translate.getText("Беседы отсутствуют.\n У вас нет доступных бесед");
            }
            else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_EVENT)
            {
                messText.text = Translate.getText("Мероприятия отсутствуют");
            }
            else if (Main.Hud.CurCategoryChats == AllTypes.CATEGORY_CHAT_VACANCY)
            {
                messText.text = Translate.getText("Список вакансий пуст");
            }
        }
    }

    /// <summary>
    /// Расчёт количества столбцов в списке чатов по соотношению сторон экрана
    /// </summary>
    public void resize()
    {

        // On standalone and editor builds in landscape the columns are width/height × 2, rounded
        // up: for 1920×1080 that is ceil(3.56) = 4. Portrait and all other builds use one column.
        if (Main.BUILD_STANDALONE || Main.BUILD_UNITY_EDITOR)
        {
            if (Main.Hud.HudCanvasRect.rect.height > Main.Hud.HudCanvasRect.rect.width)
            {
                if (sizeChatsList != null)
                {
                    sizeChatsList.cntWidth = 1;
                }
            }
            else
            {
                if (sizeChatsList != null)
                {
                    sizeChatsList.cntWidth = Mathf.CeilToInt(Main.Hud.HudCanvasRect.rect.width / Main.Hud.HudCanvasRect.rect.height * 2f);
                }
            }
        }
        else
        {
            if (sizeChatsList != null)
            {
                sizeChatsList.cntWidth = 1;
            }
        }
    }

    /// <summary>
    /// Функция удаления 
    /// </summary>
    public void Destroy()
    {
        // Destroys the whole panel object, not only this component.
        Destroy(gameObject);
    }

    #endregion

}
