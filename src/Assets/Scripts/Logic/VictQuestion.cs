using System.Collections.Generic;
using SimpleJSON;

namespace Assets.Scripts.Logic
{
    /// <summary>
    /// One quiz question with its answer choices. type is one of AllTypes.VICTORINA_*.
    /// </summary>
    public class VictQuestion
    {
        public class Answer
        {
            public string answer;
        }

        public int id;
        public int vict;            // id викторины
        public int num;             // номер вопроса в викторине
        public string type;
        public string question;
        public string img;          // id картинки, "0" или пусто - нет
        public List<Answer> answers;
        public int cntAnswer;       // количество вариантов ответа
        public int cntansw = 1;     // сколько ответов можно выбрать
        public int etime;           // время на ответ в секундах, 0 - без ограничения

        public VictQuestion(JSONNode data)
        {
            answers = new List<Answer>();
            update(data);
        }
        public void update(JSONNode data)
        {
            id = data["id"];
            vict = data["vict"];
            num = data["num"];
            type = data["type"];
            question = data["question"];
            img = data["img"];
            etime = data["etime"];
            if (data["cntansw"] != null) cntansw = data["cntansw"];

            // "answers" holds the choices in order, as a JSON array or object of strings, or as a
            // string with that JSON. A match answer is written "left|right".
            if (data["answers"] != null)
            {
                JSONNode list = data["answers"];
                string raw = list;
                if (list.Count == 0 && !BaseUtils.isStringEmpty(raw) && (raw[0] == '[' || raw[0] == '{'))
                {
                    list = JSON.Parse(raw);
                }
                answers.Clear();
                foreach (JSONNode item in list.Children)
                {
                    answers.Add(new Answer { answer = item });
                }
            }
            cntAnswer = answers.Count;
        }
        public string getKey()
        {
            return getKey(this.vict, this.num);
        }
        /// <summary>
        /// Key format is "vict_num", e.g. quiz 12, question 3 gives "12_3".
        /// </summary>
        static public string getKey(int vict, int num)
        {
            return vict.ToString() + "_" + num.ToString();
        }
    }
}
