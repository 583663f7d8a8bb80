/*
 * Fills one row of a student's grade table: the user widget shows the student found from the given
 * code, each grade cell gets its text and a colour by value band, and an SI total is built from
 * the checkpoint grades.
 */
using UnityEngine;
using Logic;
using TMPro;
using UnityEngine.UI;

namespace SimpleJSON {
    public class ShowControlLine : MonoBehaviour
    {
        public ShowUser user;
        public TMP_Text TK1;
        public TMP_Text TK2;
        public TMP_Text TK3;
        public TMP_Text TK4;
        public TMP_Text PK1;
        public TMP_Text PK2;
        public TMP_Text SI;
        public TMP_Text Exam;
        public TMP_Text Mark;

        public Color val5;
        public Color val4;
        public Color val3;
        public Color val0;

        /// <summary>
        /// Computed anew by each init call, so a row initialised again shows only its own total.
        /// </summary>
        private float si = 0;
        public void init(string ucode, RITMDiscipline line)
        {
            user.init(AllUser.getUser(AllUser.setCode(ucode, AllTypes.ROLE_STUDENT)));

            Exam.text = line.Exam;
            Mark.text = line.Mark;
            TK1.text = line.TK1; Set_Color(TK1);
            TK2.text = line.TK2; Set_Color(TK2);
            TK3.text = line.TK3; Set_Color(TK3);
            TK4.text = line.TK4; Set_Color(TK4);
            PK1.text = line.PK1; Set_Color(PK1);
            PK2.text = line.PK2; Set_Color(PK2);
            Set_Color(Mark);
            // SI is written only when TK1, TK2, PK1 or PK2 has text; if all four are empty, the SI
            // cell keeps whatever text it already had.
            if (TK1.text != "" || PK1.text != "" || TK2.text != "" || PK2.text != "")
            {
                // Each TK counts 2.5 and each PK counts 15; e.g. TK1=4, TK2=5, PK1=5, TK3=4,
                // TK4=4, PK2=5 give 22.5 + 75 + 20 + 75 = 192.5.
                si = (BaseUtils.toFloat(TK1.text) + BaseUtils.toFloat(TK2.text)) * 2.5f;
                si += BaseUtils.toFloat(PK1.text) * 15;
                si += (BaseUtils.toFloat(TK3.text) + BaseUtils.toFloat(TK4.text)) * 2.5f;
                si += BaseUtils.toFloat(PK2.text) * 15;

                SI.text = si.ToString();
            }

        }

        private void Set_Color(TMP_Text curr_field)
        {
            float curr_val = BaseUtils.toFloat(curr_field.text);
            // Bands: above 4 gets val5, above 3 up to 4 gets val4, and 0 to 3 gets val3, so 3.5
            // gets val4 and 3 gets val3.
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
                if (curr_field.text != "")
                {
                    curr_field.color = val0;
                }
            }
        }
    }
}
