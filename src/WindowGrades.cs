/*
 * Shows the user's grade records as a chart, for all disciplines or just one. Grades come from a
 * local cache file when it is fresh enough; otherwise they come from a server request whose result
 * is cached and time-stamped. showGrades turns each JSON record into a StudentInfo and passes the
 * list and discipline to the chart. It then hides semester buttons past a count derived from the
 * highest semester found.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Base;
using Graphs;
using Logic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WindowGrades : CommonWindow {
	[Serializable]
	public enum WorkType {
		ТК1,
		ПК1,
		ТК2,
		ПК2,
		ИТОГ,
		Зачеты,
		ЗачетыСоценкой,
		Экзамены
	}

	[Serializable]
	public class StudentInfo {
		public int      ID       { get; set; }
		public string   Subject  { get; set; }
		public int      Semester { get; set; }
		public WorkType WorkType { get; set; }
		public float    Mark     { get; set; }
		public string   Mark2    { get; set; }

		public override string ToString() {
			// The fields are joined with no separator.
			return ID + Subject + Semester + WorkType + Mark + Mark2;
		}
	}

	public GradesGraphs                      graph;
	public GameObject                        btnsPanel;
	public List<Button> btnList;
	public int maxSemestr;

	/// <summary>
	/// Maps text marks of final-type records to numeric scores, for example "Хор" gives 4. Marks
	/// not listed here are parsed as numbers.
	/// </summary>
	private Dictionary<string, float> balls = new Dictionary<string, float>() {
		{"Зачет",5f},
		{"Незачет",0f},
		{"Отл",5f},
		{"Хор",4f},
		{"Удовл",3f},
		{"Неуд",0f},
		{"н/я",0f},
		{"н/а",0f}
	};
	private readonly List<StudentInfo>       _studentsData        = new List<StudentInfo>();
	public  List<StudentInfo> StudentsData { get; set; }
	private JSONNode         jsonGrades;
	private string Discipline = "";

	public static void show(string disc, Action _close = null, string pref = "WindowGrades") {
		if (Main.useCache == true)
			return;
		if (isWindowOpen(pref))
			return;
		GameObject    go            = AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
		RectTransform rTransform    = go.GetComponent<RectTransform>();
		WindowGrades   winGrades  = go.GetComponent<WindowGrades>();

		rTransform.localPosition = new Vector3(0, 0, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);
		winGrades.name           = pref;

		winGrades.addBack(go);
		winGrades.Discipline = disc;
		// Grades are loaded before the window is registered and shown. The chart theme follows
		// Settings.theme.
		winGrades.getGrades();
		WindowsArray.Add(winGrades);
		winGrades.onShow(false);
		if (Settings.theme == "dark") {
			winGrades.graph.lineChart.UpdateTheme(XCharts.Runtime.ThemeType.Dark);
		}
		else {
			winGrades.graph.lineChart.UpdateTheme(XCharts.Runtime.ThemeType.Light);
		}
	}

	public void getGrades() {
		// The semester buttons show only when no discipline is given.
		btnsPanel.SetActive(Discipline == "");
		var savedGrades = SimpleJSON.JSON.Parse(BaseUtils.LoadData(Settings.gradesFile));
		int getTime = Main.User.getIntPref("gradestime");
		// The cache is used only if it parsed to a non-empty node and the "gradestime" stamp is
		// less than Settings.day7 behind GameTimer.get().
		if (savedGrades != null && savedGrades.Count > 0 && GameTimer.get() - getTime < Settings.day7) {
			jsonGrades = savedGrades;
			showGrades();
		}
		else {
			WindowLoading.show();
			Queries.get1cGrades((data) => {
				Main.User.update(data);
				if (data["1c_grades"] != null) {
					BaseUtils.SaveData(data["1c_grades"], Settings.gradesFile, false, false);
					jsonGrades = data["1c_grades"];
					showGrades();
				}

				WindowLoading.hide();
			}, (string data) => {
				WindowLoading.hide();
			});
			// The stamp is written when the request is sent, not when its answer arrives.
			Main.User.setPref("gradestime", BaseUtils.DateToTimestamp(DateTime.UtcNow));
		}
	}

	public void showGrades() {
		foreach (KeyValuePair<string, JSONNode> grade in jsonGrades["Оценки"]) {
			var wType = grade.Value["Вид"].ToString();
			WorkType workType;
			// ToString on a JSON string node keeps its quotes, and Substring strips them, so
			// "\"ПК1\"" becomes ПК1. If parsing fails, workType holds the enum default ТК1.
			Enum.TryParse((wType).Substring(1, wType.Length - 2), out workType);
			float val_balls = 0f;
			// Every type after ПК2 (ИТОГ, Зачеты, ЗачетыСоценкой, Экзамены) is recorded as ИТОГ.
			if (workType > WorkType.ПК2) {
				workType = WorkType.ИТОГ;
				if (balls.ContainsKey(grade.Value["О"])) {
					val_balls = balls[(string) grade.Value["О"]];
				}
				else {
					val_balls = BaseUtils.toFloat((string) grade.Value["О"]);
				}
			}
			else {
				val_balls = BaseUtils.toFloat((string) grade.Value["О"]);
			}
			var item = new StudentInfo() {
				ID       = (int) grade.Value["НЗК"], Subject = (string) grade.Value["Дис"], Semester = (int) grade.Value["Сем"],
				WorkType = workType, Mark = val_balls, Mark2 = (string) grade.Value["Оч"]
			};

			_studentsData.Add(item);
			if ((int) grade.Value["Сем"] > maxSemestr) {
				maxSemestr = (int) grade.Value["Сем"];
			}
		}
		graph.GetStudentsInfo(_studentsData, Discipline);
		int i = 0;
		// The highest semester found is capped at the user's current semester.
		if (maxSemestr > Main.User.sem) {
			maxSemestr = Main.User.sem;
		}

		float sem = maxSemestr;
		// maxSemestr 5 gives sem 3, so buttons at index 0 to 3 stay visible and later ones are
		// hidden.
		sem = Mathf.Ceil(sem / 2);
		foreach (var btn in btnList) {
			if (i > sem) {
				btn.gameObject.SetActive(false);
			}
			i++;
		}
	}
}
