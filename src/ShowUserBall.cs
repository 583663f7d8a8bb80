/*
 * Shows one user's score row. init binds the user widget, stores the user's code and resets the
 * texts. Each later setPar call stores one score type for that user and then recomputes and
 * redraws the total and grade from every score stored so far. Because the fields persist between
 * calls, pars can arrive one at a time and in any order. The three extra widgets may be left
 * unassigned and are shown only when viewDop is true.
 */
using UnityEngine;
using TMPro;
using Assets.Scripts.Logic;
using Logic;
using System;

public class ShowUserBall : MonoBehaviour
{
    public ShowUser user;
    public TMP_Text rating; //Пол для вывода всех баллов
    public TMP_Text result; //Пол для вывода результа - удовл хор отл
    public TMP_Text avrTK; //Пол среднего балла ТК
    public TMP_Text avrPK; //Пол среднего балла ПК
    public TMP_Text rating0; //Пол для вывода случаных 60 баллов

    /// <summary>
    /// exam starts at -1, which means no exam score yet: while it is negative the grade shows "-"
    /// and the exam adds nothing to the total.
    /// </summary>
    private float tk1 = 0, tk2 = 0, pk1 = 0, tk3 = 0, tk4 = 0, pk2 = 0, exam = -1;
    /// <summary>
    /// Key into each par's parUser dictionary; it is set by init, so init must run before setPar.
    /// </summary>
    public string userCode;
    public ShowParLine parLine;
    public void init(AllUser _user, bool viewDop, Action<AllUser> onSelectCallback)
    {
        user.init(_user, onSelectCallback);
        userCode = _user.code;
        rating.text = "0";
        result.text = "";
        if (avrTK != null) avrTK.gameObject.SetActive(viewDop);
        if (avrPK != null) avrPK.gameObject.SetActive(viewDop);
        if (rating0 != null) rating0.gameObject.SetActive(viewDop);
    }

    public void setPar(ChatPar par)
    {
        // If the par has no entry for this user, no field changes, but the totals below are still
        // recomputed and redrawn.
        if(par.parUser.ContainsKey(userCode))
        {
            if (par.type == AllTypes.BALL_TK1) tk1 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_TK2) tk2 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_TK3) tk3 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_TK4) tk4 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_PK1) pk1 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_PK2) pk2 = BaseUtils.toFloat(par.parUser[userCode].ball);
            if (par.type == AllTypes.BALL_Exam) 
            {
                // An empty exam value resets exam to -1, which clears an exam score stored
                // earlier.
                if(!BaseUtils.isStringEmpty(par.parUser[userCode].ball))
                    exam = BaseUtils.toFloat(par.parUser[userCode].ball); else exam = -1f;
            }
            
            
        }
        // Each tk field weighs 2.5 and each pk field weighs 15; e.g. all six at 4 gives 16*2.5 +
        // 8*15 = 40 + 120 = 160.
        float tmp_rating = (tk1+tk2)*2.5f + (tk3+tk4)*2.5f + pk1*15f + pk2*15f;

        if(rating0 != null)rating0.text = tmp_rating.ToString();

        if(exam >= 0)
        {
            // The exam weighs 60: with 160 above and exam 4 the total is 400, which falls between
            // 350 and 435, so the third label is chosen; 435 itself still gets that label, and the
            // top label starts above it.
            tmp_rating += exam*60f;
            if (tmp_rating < 250)
                result.text = "<color=red>незачет</color>";
            else if (tmp_rating < 350)
                result.text = "<color=blue>удовл</color>";
            else if (tmp_rating <= 435)
                result.text = "<color=#007206>хор</color>";
            else result.text = "<color=#007206>отл</color>";
        }
        else result.text = "-";

        rating.text = tmp_rating.ToString();
        if(avrTK != null)
        {
            // Divides by 4 even when some tk scores have not arrived, since those fields stay 0;
            // the "#.#" format prints an empty string for 0.
            avrTK.text = "ТК` = " + ((tk1 + tk2 + tk3 + tk4) / 4).ToString("#.#");
        }
        if (avrPK != null)
        {
            avrPK.text = "ПК` = " + ((pk1 + pk2) / 2).ToString("#.#");
        }
    }
}
