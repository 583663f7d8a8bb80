/*
 * Holds the shared codes the app compares against stored values: string and int keys for chats,
 * roles, statuses, tasks, shop items and grade checkpoints, plus DropDownItem lists that pair each
 * key with a Russian label. The static helpers turn a key back into display text, either through
 * fixed if-chains or by scanning a DropDownItem list. They also fill TMP_Dropdown controls from
 * those lists and return the index of the selected key. The colour fields are per-instance and are
 * read through Main.Instance.allTypes, so the colour helpers need that component assigned before
 * they are called.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Assets.Scripts.Show.Object;

namespace Logic
{
    /// <summary>
    /// The static members work without an instance; only the Color fields and the helpers that read
    /// them depend on the component placed in a scene.
    /// </summary>
    public class AllTypes : MonoBehaviour
    {
        /// <summary>
        /// The library chat ID is the string "-1", so it must be compared with chat IDs as strings,
        /// not parsed to int.
        /// </summary>
        public static string LIBRARY_CHAT = "-1";//ID канала библиотека
        public static string CATEGORY_CHAT_NULL = "";
        public static string CATEGORY_CHAT_DISC = "disc";//Категория канала дисциплина
        public static string CATEGORY_CHAT_EVENT = "evnt";//Категория канала мероприятие
        public static string CATEGORY_CHAT_VACANCY = "vacn";//Категория канала вакансии
        public static string CHAT_PANEL_MESS = "mess";
        public static string CHAT_PANEL_TASK = "task";
        public static string CHAT_PANEL_CONTENT = "content";
        public static string CHAT_BOOK = "book";
        /// <summary>
        /// These chat status codes are ints, while STATUS_DEL and STATUS_ARCHIV below use the same
        /// digits as strings; an int code never equals the string code, so each comparison must use
        /// the matching type.
        /// </summary>
        public static int CHAT_STATUS_OK = 1;
        public static int CHAT_STATUS_DEL = -1;
        public static int CHAT_STATUS_ARCHIV = 99;

        public static string ROLE_GUEST =  "guest";
        public static string ROLE_ADMIN = "admin";
        public static string ROLE_STUDENT =  "stud";
        /// <summary>
        /// The graduate role is the student code with a leading minus, and getRoleText maps it to
        /// its own label.
        /// </summary>
        public static string ROLE_OLDSTUDENT =  "-stud";
        public static string ROLE_PREPOD = "prep";
        public static string ROLE_SECRETAR = "secr";
        public static string ROLE_SELLER = "sell";
        public static string ROLE_EMPLOYER = "emplr";
        public static string RATING_RATE = "rate";

        /// <summary>
        /// SYSTEM_MESS, CHATUSER_DEL and CHAT_STATUS_DEL all equal -1, so only the field being
        /// compared tells which meaning applies.
        /// </summary>
        public static int SYSTEM_MESS = -1;
        public static int CHATUSER_DEL = -1;
        public static int CHATUSER_UNKNOWN = 0;
        /// <summary>
        /// Chat member levels are ordered numerically: deleted -1, unknown 0, student 30, main
        /// student 40, guest 50, admin 100. getChatRoleText has labels only for -1, 30, 50 and 100,
        /// so 0 and 40 get the default text.
        /// </summary>
        public static int CHATUSER_STUDENT = 30;
        public static int CHAT_MAINSTUDENT = 40;
        public static int CHATUSER_GUEST = 50;
        public static int CHATUSER_ADMIN = 100;
        public static int CHAT_PERSONAL = 1;

        /// <summary>
        /// Message delivery states are single-letter codes stored as strings.
        /// </summary>
        public static string MESS_STATUS_READ = "r";
        public static string MESS_STATUS_SEND = "s";
        public static string MESS_STATUS_GET = "g";

        public static string MESS_FIREBASE = "FireBase";
        public static string MESS_ONESIGNAL = "OneSignal";

        public static string IMG_CHAT_LOGO = "chatslogo";
        public static string IMG_TASK_LOGO = "tasklogo";
        public static string IMG_REWARD_LOGO = "rewardlogo";

        /// <summary>
        /// Registration modes are numbered from 2 upward.
        /// </summary>
        public static int REG_STUDENT_1C_LOGIN = 2;
        public static int REG_STUDENT_1C_EMAIL = 3;
        public static int REG_PREPOD_1C_LOGIN = 4;
        public static int REG_PREPOD_1C_EMAIL = 5;


        /// <summary>
        /// TASK_CONTENT has the same value as CHAT_PANEL_CONTENT, "content", so a bare "content"
        /// string matches both.
        /// </summary>
        public static string TASK_CONTENT = "content";
        public static string TASK_RES_FILE = "file";
        public static string TASK_RES_QR = "qr";
        public static string TASK_RES_QUESTION = "qst";
        public static string TASK_RES_ENTER = "entr";
        public static string TASK_TESTS = "tst";

        /// <summary>
        /// The use-type keys "1" and "2" are the same strings as the view-type keys below, so the
        /// value alone does not say which setting it came from.
        /// </summary>
        public static string TASK_TYPEUSE_STANDART = "1";
        public static string TASK_TYPEUSE_CHAIN = "2";

        public static string TASK_VIEW_STANDART = "1";
        public static string TASK_VIEW_DIALOG = "2";
        public static string TASK_VIEW_MEDIA = "3";


        /// <summary>
        /// General status codes are strings. CHAT_STATUS offers all five, while BASE_STATUS leaves
        /// out STATUS_ONREG.
        /// </summary>
        public static string STATUS_DEL = "-1";
        public static string STATUS_ARCHIV = "99";
        public static string STATUS_OFF = "0";
        public static string STATUS_ON = "1";
        public static string STATUS_ONREG = "2";

        /// <summary>
        /// News placement: off, top or bottom.
        /// </summary>
        public static string NEWS_OFF = "0";
        public static string NEWS_TOP = "1";
        public static string NEWS_BOTTOM = "2";

        /// <summary>
        /// Shop item kinds. MARKET_TYPE lists only the first three, so ITEM_SERVICE has no entry in
        /// that dropdown.
        /// </summary>
        public static string ITEM_OFF = "0";
        public static string ITEM_PREMIUM = "1";//Премиум
        public static string ITEM_PROD = "2";//Простой товар
        public static string ITEM_SERVICE = "3";//Услуга

        public static string SHEDULE_PAR = "shed";
        public static string SHEDULE_PAR_CALENDAR = "cal";
        /// <summary>
        /// Checkpoint keys shared by PRIZE_CNT, TYPE_PAR, CATEGORY_BALLS and TYPE_CONTROL_PAR.
        /// </summary>
        public static string BALL_TK1 = "TK1";
        public static string BALL_TK2 = "TK2";
        public static string BALL_TK3 = "TK3";
        public static string BALL_TK4 = "TK4";
        public static string BALL_PK1 = "PK1";
        public static string BALL_PK2 = "PK2";
        public static string BALL_Exam = "Exam";
        public static string TYPE_EXAM = "exam";
        public static string TYPE_ZACH = "zach";
        public static string TYPE_ZACH_BALL = "zball";
        public static int BALL_VALID = 1;
        public static string BALL_PLUS = "+";


        /// <summary>
        /// Holds one Latin and one Cyrillic letter that look the same, so both spellings of that
        /// mark are matched.
        /// </summary>
        public static List<string> NOT_BALL_TK = new List<string>() { "H", "Н" };
        //Список пар для приза и их вес
        public static Dictionary<string, float> PRIZE_CNT = new Dictionary<string, float>()
        {
            {BALL_TK1, 1.0f },
            { BALL_TK2,1.0f },
            { BALL_TK3,1.0f },
            { BALL_TK4,1.0f },
            { BALL_PK1,3.0f },
            { BALL_PK2,3.0f },
            { BALL_Exam, 6.0f },
        };

        //Список пар для приза и ввод
        public static Dictionary<string, string> TYPE_PAR = new Dictionary<string, string>()
        {
            {BALL_TK1, "TK1" },
            {BALL_TK2, "TK2" },
            {BALL_TK3, "TK3" },
            {BALL_TK4, "TK4" },
            {BALL_PK1, "ПK1" },
            {BALL_PK2, "ПK2" },
            { BALL_Exam, "Итоговая" },
        };

        /// <summary>
        /// Contains only the four TK checkpoints; PK1, PK2 and Exam are not part of this list.
        /// </summary>
        public static List<string> TYPE_CONTROL_PAR = new List<string>()
        {
            BALL_TK1, BALL_TK2, BALL_TK3, BALL_TK4
        };

        /// <summary>
        /// Quiz kinds use Russian words as their key values, so incoming values must match these
        /// exact strings.
        /// </summary>
        public static string VICTORINA_SELECT = "выбор";
        public static string VICTORINA_SEQUENCE = "последовательность";
        public static string VICTORINA_EQUAL = "соответствие";
        public static string VICTORINA_WRITE = "ввод";

        /// <summary>
        /// Admin and graduate roles are not offered here. getDropdownNum with ROLE_ADMIN therefore
        /// returns 0, which is the guest entry.
        /// </summary>
        public static List<DropDownItem> ROLE_TYPE = new List<DropDownItem>()
        {
            new DropDownItem(ROLE_GUEST,"Гость"),
            new DropDownItem(ROLE_STUDENT,"Студент"),
            new DropDownItem(ROLE_PREPOD,"Преподаватель"),
            new DropDownItem(ROLE_SECRETAR,"Секретарь"),
            new DropDownItem(ROLE_SELLER,"Продавец"),
            new DropDownItem(ROLE_EMPLOYER,"Работодатель"),
        };

        /// <summary>
        /// With ITEM_SERVICE ("3") as the key, getDropdownNum returns 0 and initDropdown reports 0,
        /// which is the "inactive" entry.
        /// </summary>
        public static List<DropDownItem> MARKET_TYPE = new List<DropDownItem>()
        {
            new DropDownItem(ITEM_OFF,"Не активен"),
            new DropDownItem(ITEM_PREMIUM,"Премиум"),
            new DropDownItem(ITEM_PROD,"Товар"),

        };

        /// <summary>
        /// The first entry has an empty key, so a blank group selects index 0, the same index the
        /// lookup helpers fall back to when no key matches.
        /// </summary>
        public static List<DropDownItem> MARKET_GROUP = new List<DropDownItem>()
        {
            new DropDownItem("","Не выбрано"),
            new DropDownItem("sport","Спорт"),
            new DropDownItem("eat","Еда"),
            new DropDownItem("cupon","Пульс"),
            new DropDownItem("fun","Отдых"),
            new DropDownItem("gift","Сувениры"),
        };


        /// <summary>
        /// TASK_CONTENT is not offered, so a task with that key shows the first option, file
        /// upload, in a dropdown filled from this list.
        /// </summary>
        public static List<DropDownItem> TASK_TYPES = new List<DropDownItem>(){ new DropDownItem(TASK_RES_FILE, "Загрузить файл"),
                                                                    new DropDownItem(TASK_RES_QR, "Сканировать фото"),
                                                                    new DropDownItem(TASK_RES_QUESTION, "Ввести текст"),
                                                                    new DropDownItem(TASK_RES_ENTER, "Нажать кнопку"),
                                                                    new DropDownItem(TASK_TESTS, "Пройти тест")
        };
        /// <summary>
        /// View-type options in the order of their keys "1" to "3".
        /// </summary>
        public static List<DropDownItem> TASK_VIEWTYPE = new List<DropDownItem>() { new DropDownItem(TASK_VIEW_STANDART, "Стандартный"),
                                                                     new DropDownItem(TASK_VIEW_DIALOG, "Диалог"),
                                                                     new DropDownItem(TASK_VIEW_MEDIA, "Просмотр медиа") };

        /// <summary>
        /// Use-type options: standard or sequential chain.
        /// </summary>
        public static List<DropDownItem> TASK_USETYPE = new List<DropDownItem>() { new DropDownItem(TASK_TYPEUSE_STANDART, "Стандартный"),
                                                                     new DropDownItem(TASK_TYPEUSE_CHAIN, "Последовательно") };


        //Категории для ball
        public static List<DropDownItem> CATEGORY_DISC = new List<DropDownItem>()
        {
            new DropDownItem("lect","Лекции"),
            new DropDownItem("labs","Лабораторные"),
            new DropDownItem("sem","Семинары"),
            new DropDownItem("cur","Курс. проект."),
            new DropDownItem("oth","Разное"),
        };

        //Типы для ball
        public static List<DropDownItem> CATEGORY_BALLS = new List<DropDownItem>()
        {
            new DropDownItem(BALL_TK1,TYPE_PAR[BALL_TK1]),
            new DropDownItem(BALL_TK2,TYPE_PAR[BALL_TK2]),
            new DropDownItem(BALL_PK1,TYPE_PAR[BALL_PK1]),
            new DropDownItem(BALL_TK3,TYPE_PAR[BALL_TK3]),
            new DropDownItem(BALL_TK4,TYPE_PAR[BALL_TK4]),
            new DropDownItem(BALL_PK2,TYPE_PAR[BALL_PK2]),
            new DropDownItem(BALL_Exam,TYPE_PAR[BALL_Exam]),
        };

        //Типы для Prize
        public static List<DropDownItem> PRIZE_TYPE = new List<DropDownItem>()
        {
            new DropDownItem("lect","Работа на лекции"),
            new DropDownItem("labs","Работа на лабораторной"),
            new DropDownItem("sem","Работа на семинаре"),
            new DropDownItem("oth","Разное"),
        };


        /// <summary>
        /// A dropdown index is not the status value. For example, STATUS_ARCHIV "99" sits at index
        /// 4 here, but at index 3 in BASE_STATUS.
        /// </summary>
        public static List<DropDownItem> CHAT_STATUS = new List<DropDownItem>(){ new DropDownItem(STATUS_DEL, "Удалить"),new DropDownItem(STATUS_OFF, "Не активен"),
                                                                          new DropDownItem(STATUS_ON, "Активен с регистрацией"),new DropDownItem(STATUS_ONREG, "Активен без регистрации"),
                                                                new DropDownItem(STATUS_ARCHIV, "Архив")};
        /// <summary>
        /// Same codes as CHAT_STATUS without STATUS_ONREG; archive is index 3.
        /// </summary>
        public static List<DropDownItem> BASE_STATUS = new List<DropDownItem>(){ new DropDownItem(STATUS_DEL, "Удалить"),
                                                                                    new DropDownItem(STATUS_OFF, "Не активен"),
                                                                                    new DropDownItem(STATUS_ON, "Активен"),
                                                                                    new DropDownItem(STATUS_ARCHIV, "Архив")};

        /// <summary>
        /// News placement options, in key order 0 to 2.
        /// </summary>
        public static List<DropDownItem> NEWS_STATUS = new List<DropDownItem>() { new DropDownItem(NEWS_OFF, "Не активна"), new DropDownItem(NEWS_TOP, "Сверху"),
                                                                          new DropDownItem(NEWS_BOTTOM, "Снизу")};

        /// <summary>
        /// ITEM_STATUS and CALENDAR_STATUS hold the same two entries but are separate lists.
        /// </summary>
        public static List<DropDownItem> ITEM_STATUS = new List<DropDownItem>() { new DropDownItem(STATUS_OFF, "Не активен"), new DropDownItem(STATUS_ON, "Активен") };
        public static List<DropDownItem> CALENDAR_STATUS = new List<DropDownItem>() { new DropDownItem(STATUS_OFF, "Не активен"), new DropDownItem(STATUS_ON, "Активен") };


        /// <summary>
        /// The faculty keys equal their labels; the first entry, with an empty key, is the "all"
        /// option.
        /// </summary>
        public static List<DropDownItem> FAKULT = new List<DropDownItem>()
        {
            new DropDownItem("","Все"),
            new DropDownItem("ИВТФ","ИВТФ"),
            new DropDownItem("ИФФ","ИФФ"),
            new DropDownItem("ТЭФ","ТЭФ"),
            new DropDownItem("ФЭУ","ФЭУ"),
            new DropDownItem("ЭМФ","ЭМФ"),
            new DropDownItem("ЭЭФ","ЭЭФ"),
            new DropDownItem("ФЗВО","ФЗВО"),
        };

        //Цвета для расписания
        public Color LectionParColor;
        /// <summary>
        /// Unity serializes these public colours, so they are set on the component. getColorPar and
        /// getColorTypePar read them through Main.Instance.allTypes.
        /// </summary>
        public Color SeminarParColor;
        public Color LabsParColor;
        public Color EkzParColor;
        public Color DefaultParColor;

        //Цвета для ball
        public Color DefaultBallColor;
        public Color WarningBallColor;
        public Color NormalBallColor;
        public Color AlertBallColor;

    

        //По статусу - получить текст
        public static string getStatusText(string status)
        {
            // STATUS_ONREG ("2") has no branch here and returns the undefined label.
            if (status == STATUS_ON)
                return "Активен";
            if (status == STATUS_OFF)
                return "Не активен";
            if (status == STATUS_DEL)
                return "Удалить";
            if (status == STATUS_ARCHIV)
                return "Архив";
            return "Не определен";
        }

        //По роли - получить текст
        public static string getRoleText(string role)
        {
            // Guest, secretary and employer roles have no branch and return the undefined label,
            // even though ROLE_TYPE lists them.
            if (role == ROLE_ADMIN)
                return "Администратор";
            if(role == ROLE_STUDENT)
                return "Студент";
            if(role == ROLE_PREPOD)
                return "Преподаватель";
            if (role == ROLE_SELLER)
                return "Продавец";
            if (role == ROLE_OLDSTUDENT)
                return "Выпускник";
            return "Не определен";
        }

        //По статусу участника чата - получить текст
        public static string getChatRoleText(int status)
        {
            // Member levels 0 (unknown) and 40 (main student) fall through to the undefined label.
            if (status == CHATUSER_STUDENT)
                return "Студент";
            if (status == CHATUSER_ADMIN)
                return "Администратор";
            if (status == CHATUSER_GUEST)
                return "Гость";
            if (status == CHATUSER_DEL)
                return "Удален";
            return "Не определен";
        }

        //По категория + подкатегория- получить полный текст
        public static string getGroupText(string group, string subgroup)
        {
            // Codes "1" to "3" become one to three x characters; any other subgroup is kept as
            // given. For example, ("A", "2") gives "A xx" and ("A", "4") gives "A 4".
            string _subgroup = subgroup;
            if (subgroup == "1")
                _subgroup = "x";
            if (subgroup == "2")
                _subgroup = "xx";
            if (subgroup == "3")
                _subgroup = "xxx";

            return group + " " + _subgroup;
        }

        //Прозрачность цвета для темной темы
        public static Color getAlphaTheme(Color _color, float darkAlpha)
        {
            // Color converts implicitly to Vector4, where w is alpha. Only the dark theme changes
            // alpha; other themes return the colour unchanged.
            Vector4 _temp = _color;
            if (Settings.theme == "dark")
            {
                // Values below 2 are used directly, so 0.7 gives alpha 0.7. A value of 2 or more
                // is replaced by 0.4, so callers can pass a large number to ask for the standard
                // dark alpha.
                if (darkAlpha < 2)
                    _temp.w = darkAlpha;
                else
                    _temp.w = 0.4f;
            }

            // Vector4 converts back to Color implicitly, with w as alpha.
            return _temp;
        }

        //Цвет для пары расписания
        public static Color getColorPar(string type)
        {
            // Matches the schedule's Russian lesson-type names exactly. A consultation shares the
            // seminar colour; any other name gets DefaultParColor.
            if (type == "Консультация")
                return Main.Instance.allTypes.SeminarParColor;
            if (type == "Лекция")
                return Main.Instance.allTypes.LectionParColor;
            if (type == "Семинар")
                return Main.Instance.allTypes.SeminarParColor;
            if (type == "Экзамен")
                return Main.Instance.allTypes.EkzParColor;
            if (type == "Лабораторные")
                return Main.Instance.allTypes.LabsParColor;
            else return Main.Instance.allTypes.DefaultParColor;
        }

        //Цвет для ball
        public static Color getColorTypePar(string type)
        {
            // The keys match CATEGORY_DISC. A course project ("cur") reuses the seminar colour,
            // and "oth" or any unknown key gets DefaultParColor.
            if (type == "lect")
                return Main.Instance.allTypes.LectionParColor;
            if (type == "sem")
                return Main.Instance.allTypes.SeminarParColor;
            if (type == "cur")
                return Main.Instance.allTypes.SeminarParColor;
            if (type == "labs")
                return Main.Instance.allTypes.LabsParColor;
            else return Main.Instance.allTypes.DefaultParColor;
        }

        //Dropdown - заполнение
        public static int initDropdown(List<DropDownItem> list, TMP_Dropdown drop, string curKey = "")
        {
            // Index 0 is returned when curKey matches nothing. The method does not set drop.value,
            // so the caller applies the returned index itself. For example, BASE_STATUS with "99"
            // returns 3.
            int curNum = 0;
            // Clearing first keeps the options from piling up when the same dropdown is filled
            // again.
            drop.ClearOptions();
            List<TMP_Dropdown.OptionData> _list = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < list.Count; i++)
            {
                TMP_Dropdown.OptionData _option = new TMP_Dropdown.OptionData();
                _option.text = list[i].text;
                _list.Add(_option);
                // The loop keeps scanning after a match, so with duplicate keys the last match
                // wins. getDropdownNum returns the first match instead.
                if (list[i].key == curKey) curNum = i;
            }

            drop.AddOptions(_list);
            return curNum;
        }

        //Dropdown - получить номер
        public static int getDropdownNum(List<DropDownItem> list, string curKey)
        {
            // Returns the first matching index. A missing key also gives 0, which cannot be told
            // apart from a match on the first entry.
            for (int i = 0; i < list.Count; i++)
                if (list[i].key == curKey)
                    return i;

            return 0;
        }

        //Dropdown - получить полный текст
        public static string getDropdownText(List<DropDownItem> list, string curKey)
        {
            // Falls back to the same undefined label as the status and role helpers.
            for (int i = 0; i < list.Count; i++)
                if (list[i].key == curKey)
                    return list[i].text;

            return "Не определен";
        }

        public static string NameCourse(string _name)
        {
            // Each Replace changes every matching letter anywhere in the string, case-sensitively.
            // For example, "1b" becomes "1бакалавры". The replacement words contain no Latin
            // letters, so later calls never rewrite earlier output. A null name throws.
            _name = _name.Replace("b", "бакалавры");
            _name = _name.Replace("s", "специалисты");
            _name = _name.Replace("m", "магистры");
            _name = _name.Replace("a", "аспиранты");
            return _name;
        }
      
    }
}
