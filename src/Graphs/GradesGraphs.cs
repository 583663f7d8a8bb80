/*
 * Plots three line series of grades for a group: series 0 is the best per-student average for each
 * semester and work type, series 1 the worst, and series 2 the average for the student whose code
 * is in Main.User. GetStudentsInfo must run first. It stores the records, the subject filter and
 * the student id, then calls SetCourse, which picks the subject view or the course view. Both
 * views build keys of the form semester#number#name and compute averages per key with
 * FindAverageMarksInSemester. AddDataToGraph then places each value on the x axis by matching its
 * key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Logic;
using XCharts.Runtime;
using static WindowGrades;

namespace Graphs
{

    public class GradesGraphs : MonoBehaviour
    {
        public LineChart lineChart;
        /// <summary>
        /// When true, ПК1 and ПК2 marks are multiplied by 15 and every other work type by 5 before
        /// averaging.
        /// </summary>
        [SerializeField] bool _ritmSystem = false;
        /// <summary>
        /// Stays int.MaxValue until GetStudentsInfo parses the user code, and GetStudentsInfo
        /// throws if the parsed code still yields that value.
        /// </summary>
        int _id = int.MaxValue;
        /// <summary>
        /// An empty string means no subject filter. Any other value limits averages to records with
        /// exactly that Subject and switches SetCourse to the subject view.
        /// </summary>
        string Discipline = "";
        CultureInfo _culture;
        List<StudentInfo> _studentsData;
        /// <summary>
        /// This is a deferred LINQ query, so each enumeration in FindMaxAll and FindMinAll walks
        /// the stored list again.
        /// </summary>
        IEnumerable<int> _studentsGroupIDs;

        public void SetCourse(int course)
        {
            // The course argument is ignored once a subject is set, because the subject view
            // always scans semesters 0 to 10.
            if (Discipline != "")
            {
                DisplayDiscipline();
                // A 70-character subject name is cut to its first 50 characters, while a shorter
                // name is shown whole.
                lineChart.GetChartComponent<Title>().text = "Успеваемость по \n" + Discipline[..Math.Min(Discipline.Length, 50)];
            }
            else
            {
                DisplayData(course);
                if (course > 0)
                    lineChart.GetChartComponent<Title>().text = $"Общая успеваемость за {course} курс";
                else
                    lineChart.GetChartComponent<Title>().text = "Общая успеваемость";
            }
            lineChart.theme.title.fontSize = 20;
        }

        void Awake()
        {
            _culture = new CultureInfo("en-US")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = ","
                }
            };
        }

        void DisplayData(int course)
        {
            lineChart.series.ForEach(x => x.ClearData());
            int min, max;
            switch (course)
            {
                // Course 0 means semesters 1 to 10, and course n covers semesters 2n-1 and 2n, so
                // course 3 gives 5 and 6. Any other course throws before the title is set.
                case 0: (min, max) = (1, 10); break;
                case 1: (min, max) = (1, 2); break;
                case 2: (min, max) = (3, 4); break;
                case 3: (min, max) = (5, 6); break;
                case 4: (min, max) = (7, 8); break;
                case 5: (min, max) = (9, 10); break;
                default: throw new ArgumentException($"{course}");
            }
            
            // With course 3 and Main.User.sem 5 the range becomes 5 to 5, giving five labels. If
            // sem is below min, no labels are built at all.
            if (max > Main.User.sem) max = Main.User.sem;

            List<string> xAxis = new();
            for (int i = min; i <= max; i++)
            {
                // Each semester gets five keys in a fixed order. A series shows a value only where
                // a computed key equals one of these strings exactly, and AddDataToGraph plots 0
                // everywhere else.
                xAxis.Add($"{i}#{0}#{WorkType.ТК1}");
                xAxis.Add($"{i}#{1}#{WorkType.ПК1}");
                xAxis.Add($"{i}#{2}#{WorkType.ТК2}");
                xAxis.Add($"{i}#{3}#{WorkType.ПК2}");
                xAxis.Add($"{i}#{4}#{WorkType.ИТОГ}");
            }

            lineChart.ClearComponentData();
            foreach (var str in xAxis)
            {
                var words = str.Split("#");
                lineChart.AddXAxisData($"{words[0]} сем {words[2]}", 0);
            }
            // Here minLimit is -1, whereas FindMaxAll and FindMinAll raise each per-student
            // average to at least 0.01.
            var averageGrades = FindAverageMarksInSemester(_id, min, max, -1);
            var max_grades = FindMaxAll(min, max);
            var min_grades = FindMinAll(min, max);

            AddDataToGraph(0, xAxis, max_grades);
            AddDataToGraph(1, xAxis, min_grades);
            AddDataToGraph(2, xAxis, averageGrades);
        }

        void DisplayDiscipline()
        {
            lineChart.series.ForEach(x => x.ClearData());
            lineChart.ClearComponentData();

            Dictionary<string, float> averageGrades = FindAverageMarksInSemester(_id, 0, 10, -1);
            Dictionary<string, float> max_grades = FindMaxAll(0, 10);
            Dictionary<string, float> min_grades = FindMinAll(0, 10);
            List<string> _semesters = new();

            // удаление дубликатов и упорядочивание
            _semesters = max_grades.Keys.ToList();
            // The axis keys come from the group-wide maximum keys, sorted as strings. The
            // student's own series therefore gets 0 at keys where only other students have
            // records.
            _semesters.Sort();

            foreach (var str in _semesters)
            {
                var words = str.Split("#");
                lineChart.AddXAxisData($"{words[0]} сем {words[2]}", 0);
            }
            AddDataToGraph(0, _semesters, max_grades);
            AddDataToGraph(1, _semesters, min_grades);
            AddDataToGraph(2, _semesters, averageGrades);
        }

        /// <param name="value">Словарь; ключ - семестр с типом работы</param>
        void AddDataToGraph(int seriesIndex, List<string> xAxis, Dictionary<string, float> value)
        {
            // The x value is the key's position in xAxis, which matches the label added at the
            // same position. A missing key becomes a 0 point, so every series keeps exactly one
            // point per label.
            for (int i = 0; i < xAxis.Count; ++i)
            {
                if (value.ContainsKey(xAxis[i]))
                    lineChart.series[seriesIndex].AddData(new double[] { i, value[xAxis[i]] });
                else
                    lineChart.series[seriesIndex].AddData(new double[] { i, 0 });
            }
        }

        Dictionary<string, float> FindAverageMarksInSemester(int id, int startSemester, int endSemester,
            float minLimit)
        {
            Dictionary<string, float> results = new();
            Dictionary<string, List<float>> averageGradesForwardMarks = new();

            foreach (var result in _studentsData)
            {
                // A record counts only if it belongs to id, lies within the semester range and
                // matches Discipline when one is set.
                if (result.ID == id &&
                    result.Semester >= startSemester &&
                    result.Semester <= endSemester &&
                    !(Discipline != "" && result.Subject != Discipline))
                {
                    string key = $"{result.Semester}#{(int)result.WorkType}#{result.WorkType}";
                    if (!averageGradesForwardMarks.ContainsKey(key))
                        averageGradesForwardMarks.Add(key, new());

                    float mark = result.Mark;
                    // A negative mark aborts the whole computation instead of being skipped.
                    if (mark < 0)
                        throw new ArgumentException("result" + result);

                    // With this flag on, a ПК1 mark of 4 becomes 60 and a ТК1 mark of 4 becomes
                    // 20.
                    if (_ritmSystem)
                    {
                        if (result.WorkType == WorkType.ПК1 || result.WorkType == WorkType.ПК2)
                            mark *= 15;
                        else
                            mark *= 5;
                    }
                    averageGradesForwardMarks[key].Add(mark);
                }
            }

            if (averageGradesForwardMarks != null && averageGradesForwardMarks.Count > 0)
            {
                foreach (var pair in averageGradesForwardMarks)
                {
                    float averageMark = pair.Value.Average();
                    // With minLimit 0.01, a student whose marks average 0 yields 0.01.
                    if (averageMark < minLimit)
                        averageMark = minLimit;
                    results.Add(pair.Key, averageMark);
                }
            }
            return results;
        }

        Dictionary<string, float> FindMaxAll(int startSemester, int endSemester)
        {
            Dictionary<string, float> max_grades = new();
            foreach (int id in _studentsGroupIDs)
            {
                // For each key this keeps the highest per-student average. The seed is 0, so any
                // key present for some student ends at 0.01 or more.
                var res = FindAverageMarksInSemester(id, startSemester, endSemester, minLimit: 0.01f);
                foreach (var pair in res)
                {
                    if (!max_grades.ContainsKey(pair.Key))
                        max_grades.Add(pair.Key, 0);
                    if (max_grades[pair.Key] < pair.Value)
                        max_grades[pair.Key] = pair.Value;
                }
            }
            return max_grades;
        }

        Dictionary<string, float> FindMinAll(int startSemester, int endSemester)
        {
            Dictionary<string, float> min_grades = new();
            foreach (int id in _studentsGroupIDs)
            {
                // For each key this keeps the lowest per-student average, seeded with 10000.
                // Averages of 3.5, 4 and 0 give 0.01 after clamping.
                var res = FindAverageMarksInSemester(id, startSemester, endSemester, minLimit: 0.01f);
                foreach (var pair in res)
                {
                    if (!min_grades.ContainsKey(pair.Key))
                        min_grades.Add(pair.Key, 10000);
                    if (min_grades[pair.Key] > pair.Value)
                        min_grades[pair.Key] = pair.Value;
                }
            }
            return min_grades;
        }

        public void GetStudentsInfo(List<StudentInfo> studentsData, string disc)
        {
            Discipline = disc;
            _studentsData = studentsData;
            // IDs come from every record, so an ID with no records for the subject simply yields
            // an empty result in FindMaxAll and FindMinAll.
            _studentsGroupIDs = _studentsData.Select(x => x.ID).Distinct();
            _id = BaseUtils.toInt(Main.User.code);
            if (_id == int.MaxValue)
                throw new ArgumentException($"Укажите НЗК студента с которого смотрите!");
            // Discipline and data must be set before this call, because SetCourse reads both.
            // Example: semester 3 or 4 gives course 2, which covers semesters 3 and 4.
            SetCourse((Main.User.sem + 1) / 2);
        }
    }
}
