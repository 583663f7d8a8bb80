/*
 * Runs a quiz, either started directly for a chat task or chosen from a list of active calendar
 * entries. Choosing an entry calls getVictorinaData, which starts the quiz or shows a countdown;
 * starting may first ask for an entry code, then queries the questions, and startVict fills the
 * questions and answers dictionaries. initNextQuestion looks up the question numbered lastNum + 1
 * for the current quiz id, shows it, and each answer is sent to the server, whose reply is merged
 * before the next step. When no next question exists, the result window opens and this one closes.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowVictorina : CommonWindow
{
	[SerializeField]
	public GameObject victScroll;

	public GameObject victListContent;

	public GameObject victQuestionContent;

	public ShowVictorinaQuestion questionContent;

	/// <summary>
	/// Keyed by VictQuestion.getKey of quiz id and question number.
	/// </summary>
	private Dictionary<string, VictQuestion> questions;

	/// <summary>
	/// Keyed by VictAnswer.getKey of user id, quiz id and question number.
	/// </summary>
	private Dictionary<string, VictAnswer> answers;

	private VictCalendar curVictCalendar;

	private VictQuestion curQuestion;

	private VictAnswer curAnswer;

	private VictAnswer lastAnswer;

	public Button btnTimerOut;

	public GameObject objTimer;

	public TMP_Text Timer;

	private bool victStarted;

	/// <summary>
	/// The number of the last question shown, or after a server reply the highest answered number
	/// in that reply.
	/// </summary>
	public int lastNum;

	public GameObject panelAdmin;

	public Button btnVictorinaEdit;

	public Button btnAddVictorina;

	public ChatTask victTask;

	public string victCode = "";

	/// <summary>
	/// Returns null when a window with this name is already open; the task is assigned before
	/// onShow.
	/// </summary>
	public static WindowVictorina show(ChatTask _task = null, Action callback = null)
	{
		string windowName = "WindowVictorina";
		if (CommonWindow.isWindowOpen(windowName))
		{
			return null;
		}
		GameObject windowPrefab = AssetManager.getWindowPrefab(windowName, Main.WindowParent);
		RectTransform rect = windowPrefab.GetComponent<RectTransform>();
		rect.localPosition = new Vector3(0f, 0f, 0f);
		rect.localScale = new Vector3(1f, 1f, 1f);
		WindowVictorina windowVictorina = windowPrefab.GetComponent<WindowVictorina>();
		windowVictorina.name = windowName;
		windowVictorina.victTask = _task;
		windowVictorina.addBack(windowPrefab);
		CommonWindow.WindowsArray.Add(windowVictorina);
		windowVictorina.onShow();
		return windowVictorina;
	}

	public override void init()
	{
		base.init();
		objTimer.SetActive(value: false);
		// With a task the list is hidden and the quiz starts at once; without one, the active list
		// is loaded.
		if (victTask != null)
		{
			victScroll.SetActive(value: false);
			onVictStart();
		}
		else
		{
			victScroll.SetActive(value: true);
			onUpdate();
		}
		btnTimerOut.onClick.RemoveAllListeners();
		btnTimerOut.onClick.AddListener(outVictData);
		panelAdmin.SetActive(Main.User.isPrepod);
		btnVictorinaEdit.onClick.RemoveAllListeners();
		btnVictorinaEdit.onClick.AddListener(delegate
		{
			WindowVictorinaAdmin.show();
		});
		btnVictorinaEdit.gameObject.SetActive(Main.User.isPrepod);
		btnAddVictorina.onClick.RemoveAllListeners();
		btnAddVictorina.onClick.AddListener(delegate
		{
			WindowVictorinaAdd.show();
		});
		btnAddVictorina.gameObject.SetActive(Main.User.isAdmin);
	}

	/// <summary>
	/// The task's quiz id takes precedence over the calendar's, and -1 means neither is set.
	/// </summary>
	private int curVictId()
	{
		if (victTask != null)
		{
			return victTask.victId();
		}
		if (curVictCalendar != null)
		{
			return curVictCalendar.vict;
		}
		return -1;
	}

	/// <summary>
	/// Returns the highest num among the answers in this reply only, or 0 if there are none; for
	/// example, answers 1, 2 and 3 give 3, so question 4 comes next.
	/// </summary>
	private int updateAnswer(JSONNode data, bool clearAnswer)
	{
		if (answers == null)
		{
			answers = new Dictionary<string, VictAnswer>();
		}
		if (clearAnswer)
		{
			answers.Clear();
		}
		int result = 0;
		if (data != null && data[Model.VICTORINA_ANSWER] != null)
		{
			JSONNode answerList = data[Model.VICTORINA_ANSWER];
			if (answerList != null)
			{
				foreach (KeyValuePair<string, JSONNode> item in answerList)
				{
					// Entries with an empty key are skipped.
					if (!(item.Key == ""))
					{
						VictAnswer victAnswer = new VictAnswer(item.Value);
						if (answers.ContainsKey(victAnswer.getKey()))
						{
							answers[victAnswer.getKey()].update(item.Value);
						}
						else
						{
							answers.Add(victAnswer.getKey(), victAnswer);
						}
						if (victAnswer.num > result)
						{
							result = victAnswer.num;
						}
					}
				}
				return result;
			}
		}
		return result;
	}

	private void updateQuestions(JSONNode data)
	{
		// Expects questions to be non-null; startVict creates it before the first call.
		if (data == null || data[Model.VICTORINA_QUESTIONS] == null)
		{
			return;
		}
		JSONNode questionList = data[Model.VICTORINA_QUESTIONS];
		if (questionList == null)
		{
			return;
		}
		foreach (KeyValuePair<string, JSONNode> item in questionList)
		{
			if (!(item.Key == "") && item.Value != null)
			{
				VictQuestion victQuestion = new VictQuestion(item.Value);
				// A question repeated in a later answer reply replaces the stored one.
				questions[victQuestion.getKey()] = victQuestion;
			}
		}
	}

	private void getVictorinaData(Victorina vict, VictCalendar calend)
	{
		// An active entry goes to the start flow; an inactive one shows the timer, which Update
		// counts down.
		curVictCalendar = calend;
		if (curVictCalendar.isActive())
		{
			onVictCheckStart();
		}
		else
		{
			objTimer.SetActive(value: true);
		}
	}

	private void outVictData()
	{
		// Clearing the calendar stops the countdown in Update and returns to the list.
		curVictCalendar = null;
		objTimer.SetActive(value: false);
		victScroll.SetActive(value: true);
		if ((bool)victQuestionContent)
		{
			victQuestionContent.gameObject.SetActive(value: false);
		}
	}

	private void onVictCheckStart()
	{
		// A quiz that has already started reuses its loaded data and just shows the next question.
		if (victStarted)
		{
			showQuestion();
			return;
		}
		// An entry with an icode needs a code, which is stored and then sent with both the
		// question query and every answer.
		if (curVictCalendar.icode > 0 && victCode == "")
		{
			WindowEnterCode windowEnterCode = WindowEnterCode.show(delegate(string code)
			{
				victCode = code;
				onVictStart();
			});
			if (windowEnterCode != null)
			{
				windowEnterCode.item_header.text = "Для входа необходимо ввести код";
			}
		}
		else
		{
			onVictStart();
		}
	}

	private void onVictStart()
	{
		if (victTask != null)
		{
			Queries.getVictorinaQuestion(victTask, delegate(JSONNode data)
			{
				startVict(data);
			}, delegate
			{
			});
		}
		else
		{
			Queries.getVictorinaQuestion(curVictCalendar, victCode, delegate(JSONNode data)
			{
				startVict(data);
			}, delegate
			{
			});
		}
	}

	private void startVict(JSONNode data)
	{
		// On a warning the alert is shown and the code cleared so the next attempt asks again;
		// victStarted stays false.
		if (data["warning"] != null)
		{
			WindowInfo.showInfo("Ошибка", data["warning"], "Ok", "WindowInfoAlert");
			victCode = "";
			return;
		}
		victStarted = true;
		// Answers are reset and questions rebuilt from this reply; with no questions the results
		// open immediately.
		lastNum = updateAnswer(data, clearAnswer: true);
		questions = new Dictionary<string, VictQuestion>();
		updateQuestions(data);
		if (questions.Count > 0)
		{
			showQuestion();
		}
		else
		{
			showResult();
		}
	}

	private void showQuestion()
	{
		// The list is hidden and a fresh question prefab replaces any previous one.
		victScroll.SetActive(value: false);
		BaseUtils.RemoveAllChildren(victQuestionContent.transform);
		GameObject prefab = AssetManager.getPrefab("Objects/VictorinaQuestion", victQuestionContent.transform);
		questionContent = prefab.GetComponent<ShowVictorinaQuestion>();
		initNextQuestion();
	}

	private void initNextQuestion()
	{
		// For example, lastNum 2 looks up question 3 and the answer to question 2; if question 3
		// exists, lastNum becomes 3 before it is shown.
		curQuestion = null;
		curAnswer = null;
		if (questions.ContainsKey(VictQuestion.getKey(curVictId(), lastNum + 1)))
		{
			curQuestion = questions[VictQuestion.getKey(curVictId(), lastNum + 1)];
		}
		if (answers.ContainsKey(VictAnswer.getKey(Main.User.id, curVictId(), lastNum)))
		{
			lastAnswer = answers[VictAnswer.getKey(Main.User.id, curVictId(), lastNum)];
		}
		else
		{
			lastAnswer = null;
		}
		if (curQuestion != null)
		{
			lastNum++;
			questionContent.init(curQuestion, curAnswer, lastAnswer, onSetAnswer, curVictId());
		}
		else
		{
			showResult();
		}
	}

	private void showResult()
	{
		// The result window receives the quiz id and task, and this window closes.
		WindowVictorinaResult.show(curVictId(), victTask);
		onClose();
	}

	public void onUpdate()
	{
		BaseUtils.RemoveAllChildren(victListContent.transform);
		Queries.getVictorina(delegate(JSONNode data)
		{
			Main.User.update(data, newChats: false);
			foreach (KeyValuePair<int, VictCalendar> item in Main.User.victorins.calendar)
			{
				// Only active calendar entries whose quiz is known are listed.
				if (item.Value.isActive() && Main.User.victorins.victorinas.ContainsKey(item.Value.vict))
				{
					AssetManager.getPrefab("Objects/VictorinaItem", victListContent.transform).GetComponent<ShowVictorinaItem>().init(Main.User.victorins.victorinas[item.Value.vict], item.Value, getVictorinaData);
				}
			}
		}, delegate
		{
		});
	}

	private void onSetAnswer(VictQuestion question, string answer)
	{
		if (victTask != null)
		{
			Queries.sendVictorinaAnswer(question, victTask, answer, delegate(JSONNode data)
			{
				// The reply is merged without clearing, and lastNum comes from its answers, which
				// picks the next question; the error callback does nothing, so the question stays
				// on screen.
				lastNum = updateAnswer(data, clearAnswer: false);
				updateQuestions(data);
				initNextQuestion();
			}, delegate
			{
			});
		}
		else
		{
			Queries.sendVictorinaAnswer(question, curVictCalendar.id, victCode, answer, delegate(JSONNode data)
			{
				lastNum = updateAnswer(data, clearAnswer: false);
				updateQuestions(data);
				initNextQuestion();
			}, delegate
			{
			});
		}
	}

	public void Update()
	{
		// The countdown runs only while an entry is selected, not yet started and not yet active;
		// it shows stime minus GameTimer.get() and does not start the quiz by itself.
		if (curVictCalendar != null && !victStarted && !curVictCalendar.isActive())
		{
			objTimer.SetActive(value: true);
			if ((bool)Timer)
			{
				Timer.text = BaseUtils.DeltaTimeToString(curVictCalendar.stime - GameTimer.get());
			}
		}
	}

	public override void onClose()
	{
		// The base close runs only while windowShowed is set, so a second close call does nothing.
		if (windowShowed)
		{
			base.onClose();
		}
	}
}
