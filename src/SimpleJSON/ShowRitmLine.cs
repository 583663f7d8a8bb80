/*
 * Fills one discipline row of a semester grade table. It sets the row's background stripe, the
 * grade texts, the colours from Set_Color and the weighted SI total. For the user's current
 * semester it also hands each grade to a prize widget. For an FZVO student it hides the score
 * cells, and it wires the row button to open the grade graph for that discipline.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic;
using TMPro;
using UnityEngine.UI;

namespace SimpleJSON {
    public class ShowRitmLine : MonoBehaviour
    {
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
        public ShowGetPrize prTK1, prTK2, prTK3, prTK4, prPK1, prPK2, prMark;
        public List<Image> backs;
        public Color line1, line2;
        public Color val5;
        public Color val4;
        public Color val3;
        public Color val0;
        public int semestr;
        public Button btnShowGraph;

        /// <summary>
        /// Computed anew by each initialization call, so a reused row shows only its own SI.
        /// </summary>
        private float si = 0;
        public void initialization(RITMDiscipline line, int _semestr, bool odd)
        {
            // The stored semester decides whether the prize widgets are set up or hidden.
            semestr = _semestr;
            foreach (Image back in backs)
            {
                // The caller alternates odd, so consecutive rows get line1 and line2 in turn and
                // the table is striped.
                if (odd) back.color = line1;
                else back.color = line2;
            }
            Disciplina.text = line.Disciplina;
            Exam.text = line.Exam;
            Mark.text = line.Mark;
            TK1.text = line.TK1; Set_Color(TK1);
            TK2.text = line.TK2; Set_Color(TK2);
            TK3.text = line.TK3; Set_Color(TK3);
            TK4.text = line.TK4; Set_Color(TK4);
            PK1.text = line.PK1; Set_Color(PK1);
            PK2.text = line.PK2; Set_Color(PK2);
            Set_Color(Mark);
            // SI is recomputed only when TK1, TK2, PK1 or PK2 has text; otherwise SI.text is left
            // as it was.
            if (TK1.text != "" || PK1.text != "" || TK2.text != "" || PK2.text != "")
            {
                // Weights are 2.5 per TK and 15 per PK; e.g. TK1=3, TK2=4, PK1=4, TK3=5, TK4=5,
                // PK2=4 give 17.5 + 60 + 25 + 60 = 162.5.
                si = (BaseUtils.toFloat(TK1.text)+ BaseUtils.toFloat(TK2.text) ) *2.5f;
                si+= BaseUtils.toFloat(PK1.text)*15;
                si += (BaseUtils.toFloat(TK3.text) + BaseUtils.toFloat(TK4.text))*2.5f;
                si+= BaseUtils.toFloat(PK2.text)*15;

                SI.text = si.ToString();
            }
            // Prize widgets are only relevant for the semester the user is currently in; rows for
            // other semesters hide them.
            if(semestr==Main.User.sem)
            {
                // The key joins semester and discipline, e.g. semester 3 and "Math" give "3#Math".
                // The indices 1 to 7 follow the order TK1, TK2, PK1, TK3, TK4, PK2 and then the
                // exam mark.
                prTK1.init(semestr + "#" + line.Disciplina, 1, BaseUtils.toFloat(TK1.text), AllTypes.BALL_TK1);
                prTK2.init(semestr + "#" + line.Disciplina, 2, BaseUtils.toFloat(TK2.text), AllTypes.BALL_TK2);
                prPK1.init(semestr + "#" + line.Disciplina, 3, BaseUtils.toFloat(PK1.text), AllTypes.BALL_PK1);
                prTK3.init(semestr + "#" + line.Disciplina, 4, BaseUtils.toFloat(TK3.text), AllTypes.BALL_TK3);
                prTK4.init(semestr + "#" + line.Disciplina, 5, BaseUtils.toFloat(TK4.text), AllTypes.BALL_TK4);
                prPK2.init(semestr + "#" + line.Disciplina, 6, BaseUtils.toFloat(PK2.text), AllTypes.BALL_PK2);
                prMark.init(semestr + "#" + line.Disciplina, 7, BaseUtils.toFloat(Mark.text), AllTypes.BALL_Exam);
            }
            else
            {
                prTK1.gameObject.SetActive(false);
                prTK2.gameObject.SetActive(false);
                prTK3.gameObject.SetActive(false);
                prTK4.gameObject.SetActive(false);
                prPK1.gameObject.SetActive(false);
                prPK2.gameObject.SetActive(false);
                prMark.gameObject.SetActive(false);
            }
            // For an FZVO student the parents of the score, SI and mark cells are hidden; the
            // Disciplina and Exam cells are not toggled here.
            TK1.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            TK2.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            TK3.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            TK4.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            PK1.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            PK2.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            SI.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);
            Mark.transform.parent.gameObject.SetActive(!Main.User.isFzvoStudent);

            // Clearing old listeners first means a reused row opens the graph only once, and only
            // for its current discipline.
            btnShowGraph.onClick.RemoveAllListeners();
            btnShowGraph.onClick.AddListener(() =>
            {
                WindowGrades.show(line.Disciplina);
            });
        }

        private void  Set_Color(TMP_Text curr_field)
        {
            float curr_val = BaseUtils.toFloat(curr_field.text);
            // Same bands as the other Set_Color: above 4 gives val5, above 3 gives val4, and 0 to
            // 3 gives val3.
            if (curr_val > 4.0f)
            {
                curr_field.color = val5;
            }
            else if (curr_val > 3.0f)
            {
                curr_field.color = val4;
            }
            else if (curr_val >= 0.0f)
            {
                curr_field.color = val3;
            }
            else
            {
                // A value below zero only gets val0 when the text is non-empty; an empty field
                // keeps its current colour.
                if (curr_field.text != "")
                {
                    curr_field.color = val0;
                }
            }
        }
    }
}
