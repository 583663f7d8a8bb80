/*
 * Drives the context menu shown above an open chat. Start wires each optional button to a HUD
 * action, a window or a chat action. init stores the chat and builds the header text, and
 * setVisible decides which buttons are active for that chat's kind. The chat field is shared by
 * every handler, so init must have stored a chat before any button that dereferences it is
 * clicked. Visibility is recomputed at the end of both Start and init, so whichever of them runs
 * last fixes the final layout.
 */
using Assets.Scripts.Show;
using Base;
using Logic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.Logic;

public class ShowChatMenu : MonoBehaviour
{
    public TMP_Text chatName;
    public Button btnTextClick;
    //список объявленных кнопок
    public Button btnChats;
    public Button btnContent;
    public Button btnTask;
    public Button btnSett;
    public Button btnMenu;
    public Button btnPars;
    public Button btnBalls;
    public Button btnUsers;
    public ShowToggle btnReturn;

    /// <summary>
    /// Chat the menu currently describes. It is set only by init and read by setVisible and every
    /// click handler, including the lambdas created in Start, which read the field at click time
    /// rather than capturing a value.
    /// </summary>
    private ChatData chat;

    /// <summary>
    /// Назначение функций кнопок в контектсном меню
    /// </summary>
    void Start()
    {
        // Clearing runtime listeners before each AddListener keeps a repeated Start from stacking
        // several copies of the same handler on one click.
        btnChats?.onClick.RemoveAllListeners();
        btnChats?.onClick.AddListener(Logic.Main.Hud.onMessClick);
        btnSett?.onClick.RemoveAllListeners();
        btnSett?.onClick.AddListener(OnSettClick);
        btnUsers?.onClick.RemoveAllListeners();
        // The lambda reads chat when clicked, so the users list always follows whichever chat init
        // stored most recently.
        btnUsers?.onClick.AddListener(() => chat.ShowUsers());
        if (btnContent != null)
        {
            btnContent.onClick.RemoveAllListeners();
            btnContent.onClick.AddListener(Logic.Main.Hud.onContentClick);
            // Role check hides the button here, and setVisible at the end of Start checks the
            // role again for event and other chats.
            btnContent.gameObject.SetActive(Settings.roleAction("cont_view"));
        }
        if (btnTask != null)
        {
            btnTask.onClick.RemoveAllListeners();
            btnTask.onClick.AddListener(Logic.Main.Hud.onTasksClick);
            btnTask.gameObject.SetActive(Settings.roleAction("task_view"));
        }
        // btnReturn is a toggle rather than a plain button, so it gets the return handler together
        // with the HUD's current minimizeChats flag.
        btnReturn?.init(OnReturnClick, Logic.Main.Hud.minimizeChats);
        btnMenu?.onClick.RemoveAllListeners();
        btnMenu?.onClick.AddListener(OnMenuClick);
        if (btnPars != null)
        {
            btnPars.onClick.RemoveAllListeners();
            // The participants window is opened for the first entry of chat.groupList. For
            // example, groupList ["g1","g2"] passes "g1", while a null or empty list passes the
            // empty id.
            btnPars.onClick.AddListener(() => { string id = ""; if (chat.groupList != null && chat.groupList.Count > 0) { id = chat.groupList[0]; } WindowPars.show(chat, id); });
        }
        if (btnBalls != null)
        {
            btnBalls.onClick.RemoveAllListeners();
            // The points window uses the same rule as btnPars: only the first group id is passed,
            // or the empty id when there is none.
            btnBalls.onClick.AddListener(() => {string id = ""; if (chat.groupList != null && chat.groupList.Count > 0) { id = chat.groupList[0]; } WindowBalls.show(chat, id); });
        }
        btnTextClick?.onClick.RemoveAllListeners();
        btnTextClick?.onClick.AddListener(OnTextClick);
        // Start may run after init has already stored a chat, so visibility is recalculated here
        // as well, and setVisible's per-kind rules override the role-based SetActive calls made
        // above.
        setVisible();
    }
    // функция инициализации контекста, инициализируется что и где будет написано
    public void init(ChatData _chat, string type)
    {
        chat = _chat;
        if (type == "mess")
        {
            // A null chat gets the generic conversation prefix, and no name is appended below.
            if (chat != null && chat.type == Logic.AllTypes.CHAT_PERSONAL)
            {
                chatName.text = "Личная беседа : ";
            }
            else
            {
                chatName.text = "Беседа : ";
            }
        }
        else if (type == "task")
        {
            // Vacancy chats get no prefix in the task view, so the header shows only the chat
            // name.
            if (chat.isVacancy())
            {
                chatName.text = "";
            }
            else
            {
                chatName.text = "Задачи: ";
            }
        }
        else if (type == "content")
        {
            chatName.text = "Материалы : ";
        }

        if (chat != null)
        {
            // For example, prefix "Беседа : " and name "Math" give "Беседа : Math".
            chatName.text += chat.name;
        }

        setVisible();
    }

    /// <summary>
    /// Branches are checked in order: personal, event, vacancy, then everything else, so a chat
    /// matching several predicates gets the first matching layout. btnUsers, btnMenu, btnReturn and
    /// btnTextClick are not touched here.
    /// </summary>
    public void setVisible()
    {
        // если чат личный
        if (chat != null && chat.type == AllTypes.CHAT_PERSONAL)
        {
            //ничего не показываем
            if (btnChats != null)
            {
                // Personal chats hide all six category buttons regardless of role.
                btnChats.gameObject.SetActive(false);
            }
            if (btnContent != null)
            {
                btnContent.gameObject.SetActive(false);
            }
            if (btnTask != null)
            {
                btnTask.gameObject.SetActive(false);
            }
            if (btnSett != null)
            {
                btnSett.gameObject.SetActive(false);
            }
            if (btnPars != null)
            {
                btnPars.gameObject.SetActive(false);
            }
            if (btnBalls != null)
            {
                btnBalls.gameObject.SetActive(false);
            }
        }
        else if (chat.isEvent())
        { //or если это чат -  мероприятие,
            if (btnChats != null)
            {
                btnChats.gameObject.SetActive(true);
            }
            if (btnContent != null)
            {
                // Event chats keep the same role checks for content and tasks as Start, but never
                // show participants or points.
                btnContent.gameObject.SetActive(Settings.roleAction("cont_view"));
            }
            if (btnTask != null)
            {
                btnTask.gameObject.SetActive(Settings.roleAction("task_view"));
            }
            if (btnSett != null)
            {
                btnSett.gameObject.SetActive(true);
            }
            if (btnPars != null)
            {
                btnPars.gameObject.SetActive(false);
            }
            if (btnBalls != null)
            {
                btnBalls.gameObject.SetActive(false);
            }
        }
        else if (chat.isVacancy())
        { //or если это чат -  вакансия,
            if (btnChats != null)
            {
                btnChats.gameObject.SetActive(true);
            }
            if (btnContent != null)
            {
                // Vacancy chats show tasks without any role check and never show content.
                btnContent.gameObject.SetActive(false);
            }
            if (btnTask != null)
            {
                btnTask.gameObject.SetActive(true);
            }
            if (btnSett != null)
            {
                btnSett.gameObject.SetActive(true);
            }
            if (btnPars != null)
            {
                btnPars.gameObject.SetActive(false);
            }
            if (btnBalls != null)
            {
                btnBalls.gameObject.SetActive(false);
            }
        }
        // все прочее
        else
        {
            if (btnChats != null)
            {
                btnChats.gameObject.SetActive(true);
            }
            if (btnContent != null)
            {
                btnContent.gameObject.SetActive(Settings.roleAction("cont_view"));
            }
            if (btnTask != null)
            {
                btnTask.gameObject.SetActive(Settings.roleAction("task_view"));
            }
            if (btnSett != null)
            {
                btnSett.gameObject.SetActive(true);
            }
            //если чат это дисциплина
            if (chat.isDisc())
            {
                // и показываем кнопки управления очками и параметрами
                if (btnPars != null)
                {
                    btnPars.gameObject.SetActive(true);
                }
                if (btnBalls != null)
                {
                    btnBalls.gameObject.SetActive(true);
                }
            } // в противном случае
            else
            {
                // показываем только кнопку параметров
                if (btnPars != null)
                {
                    // btnPars is shown in both sub-branches; only btnBalls depends on isDisc.
                    btnPars.gameObject.SetActive(true);
                }
                if (btnBalls != null)
                {
                    btnBalls.gameObject.SetActive(false);
                }
            }
        }
    }

    // что делать при клике и нажатии на левую панель
    public void OnTextClick()
    {
        // Personal chats open user info keyed by chat._id. Other chats open the chat editor, which
        // is the same action as the settings button.
        if (chat.isPersonal)
        {
            // откроется панель с инфой о пользователе и с кнопками перейти в его профиль, создать с ним личную беседу
            WindowUserInfo.show(chat._id);
        }
        else
        {
            chat.EditChat();
        }

    }
    // если нажать на кнопку настроек
    public void OnSettClick()
    {
         // The settings button never reaches this handler for personal chats, because setVisible
         // hides it for them.
         chat.EditChat();
    }
    // при нажатии на кнопку стрелку в левый нижний угол
    public void OnReturnClick()
    {
        // The chat list's size toggle makes the same switchPanel call with both flags false.
        Logic.Main.Hud.switchPanel(false, false);
    }
    //при нажатии на 3 линии в лев нижнем углу
    public void OnMenuClick()
    {
        Logic.Main.Hud.showMenuPanel(true);
    }
}
