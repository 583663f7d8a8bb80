/*
 * Shows a student's grades, one semester at a time, from the RITM data. The data is cached in a
 * local file and refreshed through Queries.get1c. init loads the study plan and the cached JSON,
 * fetches again when the last fetch is over a day old, sizes the table columns and wires the
 * buttons. update then fills the header and rebuilds every semester's list.
 * All_Terms_marks_Initialize folds the flat "Оценки" array into terms_marks, one RITMDiscipline
 * list per semester. Terms_marks_Initialize turns one list into ShowRitmLine rows and adds plan
 * subjects that have no grades, while the prev and next buttons move terms_curr and redraw only
 * that semester.
 */
using System;
using System.Collections.Generic;
using Logic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using Assets.Scripts.Logic;
using ExternalScripts;

public class ShowRitmPanel : MonoBehaviour
{
    private static ExternalScripts.Logger log = LogContext.getLogger(typeof(Model));

    public delegate void UpdateDelegate();
    /// <summary>
    /// Raised only after getRitm has saved and drawn fresh data; loading the cached file in init
    /// does not raise it.
    /// </summary>
    public event UpdateDelegate OnUpdate;

    public Button btnRefresh;
    public Button btnGrades;
    public Button btnTop;
    public ImageStreaming imgUser;

    /// <summary>
    /// Counts the graded rows drawn for the current semester; its parity is the striping flag
    /// passed to each ShowRitmLine.
    /// </summary>
    int odd_counter;
    /// <summary>
    /// Number of semesters: the highest "Сем" among the grades, raised to Main.User.sem if that is
    /// larger; it is also the length of terms_marks.
    /// </summary>
    int terms_count;
    /// <summary>
    /// Zero-based index of the semester on show; the label shows it plus one.
    /// </summary>
    int terms_curr;

    public RectTransform prefab_Line;

    public RectTransform content;

    public TMP_Text name;
    public TMP_Text group;
    public TMP_Text specialization;

    public TMP_Text textsemestr;

    public Button prevTerm;
    public Button nextTerm;

    RectTransform panel;
    RectTransform parent;

    public TMP_Text Disciplina;
    public TMP_Text TK1;
    public TMP_Text TK2;
    public TMP_Text TK3;
    public TMP_Text TK4;
    public TMP_Text PK1;
    public TMP_Text PK2;
    public TMP_Text SI;
    public TMP_Text Exam;
    public TMP_Text Mark;

    /// <summary>
    /// Plan subjects keyed first by semester number, starting at 1, then by a string key; only the
    /// subject names are read here.
    /// </summary>
    Dictionary<int, Dictionary<string, Assets.Scripts.Logic.PlanSubject>> plan;

    JSONNode ritmData;
    /// <summary>
    /// One list per semester at index "Сем" minus 1, rebuilt by each update.
    /// </summary>
    List<RITMDiscipline>[] terms_marks;


    /// <summary>
    /// The -1 and +1 passed to onTermClick are steps in semesters.
    /// </summary>
    void Start()
    {
        prevTerm.onClick.RemoveAllListeners();
        prevTerm.onClick.AddListener(delegate()
        {
            onTermClick(-1);
        });

        nextTerm.onClick.RemoveAllListeners();
        nextTerm.onClick.AddListener(delegate()
        {
            onTermClick(1);
        });
    }

    public void init()
    {
        plan = Main.User.plans.GetPlan(Main.User.plan);

        // getRitm stores the fetch time as the "ritmtime" pref; if it is more than 86400 seconds
        // old a new request is sent. The cached file is still read and drawn right after, and
        // getRitm's callback redraws when the reply arrives.
        var timeUpdate = BaseUtils.TimestampToDate(Main.User.getIntPref("ritmtime"));
        if ((DateTime.UtcNow - timeUpdate).TotalSeconds > (24 * 60 * 60))
        {
            getRitm();
        }

        ritmData = JSON.Parse(BaseUtils.LoadData(Settings.ritmFile));

        update();

        btnRefresh.onClick.RemoveAllListeners();
        btnRefresh.onClick.AddListener(getRitm);
        btnTop.onClick.RemoveAllListeners();
        btnTop.onClick.AddListener(delegate() { WindowTopHistory.show(); });
        btnGrades.onClick.RemoveAllListeners();
        btnGrades.onClick.AddListener(delegate() { WindowGrades.show("", null, "WindowGrades"); });

        panel = gameObject.GetComponent<RectTransform>();
        parent = gameObject.transform.parent.GetComponent<RectTransform>();
        // Column widths are fractions of the HUD canvas width: at 1400 the discipline column gets
        // 420 and each mark column 138, all 50 high.
        float width = Main.Hud.HudCanvasRect.rect.width;

        Disciplina.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0.3f * width, 50f);

        float rectTK1Width = 0.09857143f;

        TK1.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        TK2.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        TK3.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        TK4.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        PK1.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        PK2.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        SI.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);
        Exam.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);

        Mark.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTK1Width * width, 50f);


        Hud.getImageUser(imgUser, Main.User.getGlobalUser(Main.User.id));

        // For isFzvoStudent users the eight interim and exam columns are hidden, leaving only the
        // discipline and Mark columns.
        TK1.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        TK2.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        TK3.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        TK4.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        PK1.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        PK2.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        SI.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
        Exam.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
    }

    /// <summary>
    /// Shows the loading window and asks for the data. On success it updates the user, and if the
    /// reply holds "1c_user" it keeps that in ritmData, saves it to Settings.ritmFile, redraws and
    /// raises OnUpdate. Both callbacks hide the loading window.
    /// </summary>
    public void getRitm()
    {
        WindowLoading.show("WindowLoading");
         Queries.get1c((data) => { //success
             Main.User.update(data, false);
             if (data["1c_user"] != null)
             {
                 ritmData = data["1c_user"];
                 BaseUtils.SaveData(data["1c_user"], Settings.ritmFile, false, false);

                 update();

                OnUpdate?.Invoke();
             }
             WindowLoading.hide("WindowLoading");
         }, (data) => { //error
             WindowLoading.hide("WindowLoading");
         });

        // The fetch time is stored whether the request succeeds or fails, so init does not try
        // again on its own for another day.
        Main.User.setPref("ritmtime", BaseUtils.DateToTimestamp(DateTime.UtcNow));
    }

    void Destroy_content()
    {
        BaseUtils.RemoveAllChildren(content);
    }

    /// <summary>
    /// With no data, only the login, the group and a red notice are shown, and the table is left as
    /// it was.
    /// </summary>
    void update()
    {
        if(ritmData == null || ritmData.Count == 0)
        {
            name.text = Main.User.login;
            group.text = Main.User.group;
            specialization.text = "<color=red>Данные по системе РИТМ отсутствуют</color>";
            return;
        }

        terms_count = 0;
        Find_terms_count();

        // Example: if the highest "Сем" is 3 and Main.User.sem is 5, five semesters are made,
        // semester 5 is shown first, and semesters 4 and 5 have no graded lines.
        if(terms_count < Main.User.sem)
        {
            terms_count = Main.User.sem;
        }


        terms_curr = terms_count - 1;
        textsemestr.text = "Семестр " + (terms_curr + 1);

        terms_marks = new List<RITMDiscipline>[terms_count];
        for (int i = 0; i < terms_count; i++)
        {
            terms_marks[i] = new List<RITMDiscipline>();
        }

        // Every semester is filled before one is drawn, because the grade array is read in a
        // single pass in whatever order it comes.
        Destroy_content();
        All_Terms_marks_Initialize();
        Terms_marks_Initialize(terms_curr);

        name.text = ritmData["ФИО"];
        group.text = ritmData["Курс"] + "-" + ritmData["Группа"];
        specialization.text = ritmData["Профиль"]["Код"] + ", " + ritmData["Профиль"]["Наименование"];
    }

    /// <summary>
    /// Only ever raises terms_count, so update resets it to 0 first. The loop reads "Оценки" by
    /// index until an element compares equal to null, which ends the walk after the last grade.
    /// </summary>
    void Find_terms_count()
    {
        if (ritmData == null || ritmData.Count == 0)
        {
            return;
        }

        int Cur = 0;
        while (ritmData["Оценки"][Cur] != null)
        {
            if ((int) ritmData["Оценки"][Cur]["Сем"] > terms_count)
            {
                terms_count = (int)ritmData["Оценки"][Cur]["Сем"];
            }
            Cur++;
        }
    }

    /// <summary>
    /// Tag is the step, -1 or +1. A step that would leave 0 to terms_count-1 is ignored, so the
    /// first and last semesters stay put. terms_marks is not rebuilt here.
    /// </summary>
    public void onTermClick(int Tag)
    {
        if (ritmData == null || ritmData.Count == 0)
        {
            return;
        }

        if ((terms_curr + Tag >= 0) && (terms_curr + Tag < terms_count))
        {
            terms_curr += Tag;
            Destroy_content();
            Terms_marks_Initialize(terms_curr);
            textsemestr.text = "Семестр " + (terms_curr + 1);
        }
    }

    /// <summary>
    /// i is the zero-based semester, and i_plus is the semester number given to each ShowRitmLine
    /// and used as the plan key. An index past terms_marks draws nothing.
    /// </summary>
    void Terms_marks_Initialize(int i)
    {
        int i_plus = i + 1;

        if (ritmData == null || ritmData.Count == 0)
        {
            return;
        }

        if (terms_marks.Length == 0)
        {
            return;
        }

        if ((terms_marks.Length - 1) < i)
        {
            return;
        }

        RITMDiscipline[] Terms_array = terms_marks[i].ToArray();

        // Restarted for each semester, so the first graded row always gets true (1 % 2) and the
        // second false.
        odd_counter = 0;

        List<string> disc = new List<string>();
        
        for (int index = 0; index < Terms_array.Length; index++)
        {
            odd_counter++;

            var LineObj = GameObject.Instantiate(prefab_Line.gameObject);
            LineObj.transform.SetParent(content, false);
            LineObj.GetComponent<ShowRitmLine>().initialization(Terms_array[index], i_plus, Convert.ToBoolean(odd_counter % 2));

            disc.Add(Terms_array[index].Disciplina);
        }

        // A plan subject whose name is not among the graded disciplines gets a line holding only
        // its name, so the semester lists every planned subject. Matching uses the exact name
        // string, and these extra lines do not advance odd_counter.
        if (plan != null && plan.ContainsKey(i_plus))
        {
            foreach (var subj in plan[i_plus])
            {
                if (disc.IndexOf(subj.Value.name) < 0)
                {
                    var LineObj = GameObject.Instantiate(prefab_Line.gameObject);
                    LineObj.transform.SetParent(content, false);
                    var comp = LineObj.GetComponent<ShowRitmLine>();
                    RITMDiscipline rd = new RITMDiscipline()
                    {
                        Disciplina = subj.Value.name
                    };

                    comp.initialization(rd, i_plus, Convert.ToBoolean(odd_counter % 2));
                }
            }
        }
    }

    /// <summary>
    /// Merges each grade entry into the RITMDiscipline for its semester and discipline, creating it
    /// the first time. An entry whose "Вид" contains an interim code stores its "О" in that field.
    /// Any other entry, or one without "Вид", sets Exam from "О" and Mark from "Оч". A later entry
    /// of the same kind overwrites an earlier one.
    /// </summary>
    private void All_Terms_marks_Initialize()
    {
        if (ritmData == null || ritmData.Count == 0)
        {
            return;
        }

        int Cur = 0;
        while (ritmData["Оценки"][Cur] != null)
        {//Для каждой оценки
            RITMDiscipline CurItem;

            // A "Сем" value of 0 or above terms_count gives an index outside the array. The match
            // is by the whole name.
            if (terms_marks[(int)ritmData["Оценки"][Cur]["Сем"] - 1].Exists((RITMDiscipline x) => { return x.Disciplina == (string)ritmData["Оценки"][Cur]["Дис"]; })) //Если дисциплина есть в списке 
            {
                CurItem = terms_marks[(int)ritmData["Оценки"][Cur]["Сем"] - 1].Find((RITMDiscipline x) => { return x.Disciplina == (string)ritmData["Оценки"][Cur]["Дис"]; });
            }
            else //Если дисциплины нет в списке
            {
                CurItem = new RITMDiscipline();
                terms_marks[(int)ritmData["Оценки"][Cur]["Сем"] - 1].Add(CurItem);
                CurItem.Disciplina = ritmData["Оценки"][Cur]["Дис"];
            }

            if (ritmData["Оценки"][Cur]["Вид"] != null)
            {
                // Codes are tried in the order ТК1, ТК2, ПК1, ТК3, ТК4, ПК2, and the first
                // substring found wins. Example: a "Сем" 2 entry whose "Вид" contains "ТК1", then
                // one with no "Вид", for the same discipline give one item in terms_marks[1] with
                // TK1, Exam and Mark filled.
                if (ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ТК1"))
                {
                    CurItem.TK1 = ritmData["Оценки"][Cur]["О"];
                    // Cur must be advanced before continue, or the loop would read the same entry
                    // forever.
                    Cur++;
                    continue;
                }
                else if (ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ТК2"))
                {
                    CurItem.TK2 = ritmData["Оценки"][Cur]["О"];
                    Cur++;
                    continue;
                }
                else if (ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ПК1"))
                {
                    CurItem.PK1 = ritmData["Оценки"][Cur]["О"];
                    Cur++;
                    continue;

                }
                else if ( ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ТК3"))
                {
                    CurItem.TK3 = ritmData["Оценки"][Cur]["О"];
                    Cur++;
                    continue;

                }
                else if (ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ТК4"))
                {
                    CurItem.TK4 = ritmData["Оценки"][Cur]["О"];
                    Cur++;
                    continue;

                }
                else if (ritmData["Оценки"][Cur]["Вид"].ToString().Contains("ПК2"))
                {
                    CurItem.PK2 = ritmData["Оценки"][Cur]["О"];
                    Cur++;
                    continue;
                }
            }

            CurItem.Exam = ritmData["Оценки"][Cur]["О"];
            CurItem.Mark = ritmData["Оценки"][Cur]["Оч"];

            Cur++;
        }
    }

    
}
