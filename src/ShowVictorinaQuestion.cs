/*
 * Shows one quiz question and collects the answer in one of five modes: typed text, matching left
 * halves to right halves, numbering answers in order, picking up to a set number of answers, or a
 * single tap. init builds and shuffles the answer buttons for the mode, and onSelect tracks
 * clicks. onNext turns that state into a comma-separated string for the onAnswer callback. Update
 * refreshes the elapsed or remaining time each frame, and editors can swap the question image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Base;
using Logic;
using Assets.Scripts.Logic;
using Assets.Scripts.Show.UI;
using SimpleJSON;
using System.Linq;
using ExternalScripts;

public class ShowVictorinaQuestion : MonoBehaviour {
	public TMP_Text Question;
	public Button btnImg;
	public ShowMedia media;
	public ImageStreaming image;
	public List<ShowVictorinaAnswer> showAnswers;
	public GameObject answerPanel;
	public GameObject answerPanel2;
	public GameObject answerContent;
	public TMP_InputField answerInput;
	public AutoSizeGrid answerSize;
	public GameObject answerEqual1;
	public GameObject answerEqual2;
    public TMP_Text TimerText;
    public TMP_Text Time;

	VictQuestion question;
	VictAnswer answer;
	Action<VictQuestion, string> onAnswer;
	VictAnswer lastAnswer;
	public GameObject contNext;
	public Button btnNext;
	public TMP_Text Mess;

	/// <summary>
	/// Counts numbered answers in sequence mode and chosen answers in select mode; init resets it.
	/// </summary>
	int curSelectedCnt;
	/// <summary>
	/// In matching mode, the left half that was picked and is waiting for a right half.
	/// </summary>
	ShowVictorinaAnswer leftSelect;
	ShowVictorinaAnswer rightSelect;

	int victId;

	public void init(VictQuestion _question, VictAnswer _answer, VictAnswer _lastanswer, Action<VictQuestion, string> _onAnswer, int _victId) {
		question = _question;
		answer = _answer;
		onAnswer = _onAnswer;
		lastAnswer = _lastanswer;
		curSelectedCnt = 0;

		contNext.SetActive(true);
		if (question.type == AllTypes.VICTORINA_SEQUENCE) {
			Mess.text = "Выберите все ответы";
		}
		else if (question.type == AllTypes.VICTORINA_EQUAL) {
			Mess.text = "Выберите вопрос слева и затем ответ справа";

		} else if (question.cntansw == 1)
        {
            Mess.text = "Выберите ответ";
        }
        else
        {
            Mess.text = "Можно выбрать до " + question.cntansw.ToString() + " ответов";
        }
		btnNext.interactable = false;

		if (Question != null) {
			Question.text = question.question;
		}

		if (image != null) {
			// The image shows only when question.img parses to a positive number; media is
			// initialized from image.url in both branches.
			if (BaseUtils.toInt(question.img) > 0) {
				image.url = Queries.getMediaUrl(question.img, "content", "questions", question.id.ToString());
				image.gameObject.SetActive(true);
			} else {
				image.gameObject.SetActive(false);
			}
			media.init (image.url);
        }

		int cnt = question.cntAnswer;

		showAnswers.Clear();
		answerPanel.gameObject.SetActive(true);
		// Typed answers can be sent at once, so Next is enabled immediately.
		if (question.type == AllTypes.VICTORINA_WRITE) {
			answerPanel.gameObject.SetActive(false);
			answerPanel2.gameObject.SetActive(true);
			btnNext.interactable = true;
			answerInput.text = "";
		} else if (question.type == AllTypes.VICTORINA_EQUAL) {
			BaseUtils.RemoveAllChildren(answerEqual1.transform);
			BaseUtils.RemoveAllChildren(answerEqual2.transform);
			answerContent.gameObject.SetActive(false);
			answerPanel2.gameObject.SetActive(false);
			answerEqual1.gameObject.SetActive(true);
			answerEqual2.gameObject.SetActive(true);
			// Each answer text is "left|right". Left halves go to answerEqual1 with selectedNum 0
			// and right halves to answerEqual2 with selectedNum 1, both numbered i+1, so index i*2
			// holds pair i's left half and i*2+1 its right half. Example: "2+2|4" gives left "2+2"
			// and right "4", both num 1.
			for (int i = 0; i <= question.cntAnswer - 1; i++) {
				string[] halves = question.answers[i].answer.Split("|");

				var answ = AssetManager.getPrefab("Objects/VictorinaAnswer", answerEqual1.transform);
				answ.name = "Answer " + i.ToString ();
				ShowVictorinaAnswer show = answ.GetComponent<ShowVictorinaAnswer> ();
				showAnswers.Add(show);
				show.init(halves[0], i + 1, onSelect);
				show.selectedNum = 0;

				var answ2 = AssetManager.getPrefab("Objects/VictorinaAnswer", answerEqual2.transform);
				answ2.name = "Answer " + i.ToString();
				show = answ2.GetComponent<ShowVictorinaAnswer>();
				showAnswers.Add(show);
				show.init(halves[1], i + 1, onSelect);
				show.selectedNum = 1;
			}

			// Each left and right button moves to a random sibling index, which shuffles the two
			// columns independently.
			for (int i = 0; i <= question.cntAnswer - 1; i++) {
				int pos = UnityEngine.Random.Range(0, cnt - 1);
				showAnswers[i*2].transform.SetSiblingIndex(pos);

				pos = UnityEngine.Random.Range(0, cnt - 1);
				showAnswers[i*2+1].transform.SetSiblingIndex(pos);
			}
		} else {
			BaseUtils.RemoveAllChildren(answerContent.transform);
			answerContent.gameObject.SetActive(true);
			answerPanel2.gameObject.SetActive(false);
			// Answers sit in two columns, so 5 answers need ceil(5/2) = 3 rows.
			answerSize.cntHeigt = (int)Math.Ceiling(cnt / 2f);
			answerEqual1.gameObject.SetActive(false);
			answerEqual2.gameObject.SetActive(false);
			for (int i=0; i <= cnt - 1; i++) {
				var answ = AssetManager.getPrefab("Objects/VictorinaAnswer", answerContent.transform);
				answ.name = "Answer " + i.ToString();
				ShowVictorinaAnswer show = answ.GetComponent<ShowVictorinaAnswer>();
				showAnswers.Add(show);
				show.init(question.answers[i].answer, i + 1, onSelect);
			}

			for (int i = 0; i <= cnt - 1; i++) {
				int pos = UnityEngine.Random.Range(0, cnt - 1);
				showAnswers[i].transform.SetSiblingIndex(pos);
			}
		}

		foreach (var it in showAnswers) {
			it.btn.GetComponent<Image>().color = it.btn.colors.normalColor;
		}

        TimerText.text = Translate.getText("Время:", false);
        victId = _victId;
        var victorina = Main.User.victorins.GetVictorina(_victId);

		btnImg.onClick.RemoveAllListeners ();
		btnImg.onClick.AddListener (onSelectImage);
		if (victorina != null && victorina.isEditVictorina ()) {
			btnImg.gameObject.SetActive (true);
		} else {
			btnImg.gameObject.SetActive(false);
		}
		btnNext.onClick.RemoveAllListeners();
		btnNext.onClick.AddListener(onNext);
	}

	void setSelect(ShowVictorinaAnswer answer, bool flag) {
		if (answer != null) {
			answer.selected = flag;
			answer.setSelect(flag);
		}
	}

	/// <summary>
	/// Sequence mode numbers answers like a stack: an unnumbered answer gets the next number, and a
	/// numbered one clears only if it holds the highest number. Example: A then B become 1 and 2;
	/// clicking A then does nothing, while clicking B clears it. Next is enabled only when every
	/// answer is numbered.
	/// </summary>
	void onSelect(ShowVictorinaAnswer answerClick) {
		if (question.type == AllTypes.VICTORINA_SEQUENCE) {
			if (answerClick.selectedNum > 0) {
				if (answerClick.selectedNum == curSelectedCnt) {
					answerClick.setNum(0);
					curSelectedCnt--;
				}

			} else {
				curSelectedCnt++;
				answerClick.setNum(curSelectedCnt);
			}

			if (curSelectedCnt == question.cntAnswer) {
				btnNext.interactable = true;
			} else {
				btnNext.interactable = false;
			}

		} else if (question.type == AllTypes.VICTORINA_EQUAL) {
			// A left click replaces the pending left choice. A right click with a left choice
			// pending moves the right button to the left button's sibling index, so the pair
			// shares a row, and then clears both. A right click with nothing pending does nothing.
			if (answerClick.selectedNum == 0) {
				setSelect (leftSelect, false);
				leftSelect = answerClick;
				setSelect (leftSelect, true);
			} else {
				if (leftSelect != null) {
					rightSelect = answerClick;
					rightSelect.transform.SetSiblingIndex (leftSelect.transform.GetSiblingIndex ());
					setSelect (leftSelect, false);
					leftSelect = null;
					setSelect (rightSelect, false);
					rightSelect = null;
				}
			}
			btnNext.interactable = true;

		} else if (question.type == AllTypes.VICTORINA_SELECT) {
			// A new pick is accepted only while below the limit, and deselecting is always
			// allowed; Next is enabled for 1 to cntansw picks. Example: with cntansw 2 and two
			// answers picked, a third answer ignores clicks.
			if (curSelectedCnt < question.cntansw || answerClick.selected) {
				answerClick.selected = !answerClick.selected;
				if (answerClick.selected) {
					answerClick.setSelect(true);
					curSelectedCnt++;
				} else {
					answerClick.setSelect(false);
					curSelectedCnt--;
				}
				if (curSelectedCnt > 0 && curSelectedCnt <= question.cntansw)
					btnNext.interactable = true;
				else
					btnNext.interactable = false;
			}
		} else {
			// Other types send the clicked answer's number at once, without Next.
			if (onAnswer != null)
				onAnswer(question, answerClick.num.ToString ());
		}
	}

	void onNext() {
		List<string> answers = new List<string>();
		// Sorting by selectedNum lists the sequence answers in that order.
		if (question.type == AllTypes.VICTORINA_SEQUENCE) {
			showAnswers.Sort((x, y) => x.selectedNum.CompareTo(y.selectedNum));
		}

		if (question.type == AllTypes.VICTORINA_WRITE) {
			answers.Add (answerInput.text);
		} else if (question.type == AllTypes.VICTORINA_EQUAL) {
			// For each pair k, the left button with num k+1 gives a row index, and the right
			// button at that same index is compared with the correct right half, adding "1" on a
			// match and "0" otherwise. Example: rows right, wrong, right give "1,0,1".
			for (int k = 0; k <= question.cntAnswer - 1; k++) {
				string[] halves = question.answers[k].answer.Split("|");
				var ind = -1;
				foreach (var showAnswer in showAnswers) {
					if (showAnswer.selectedNum == 0 && k + 1 == showAnswer.num) {
						ind = showAnswer.transform.GetSiblingIndex ();
						break;
					}
				}
				foreach (var showAnswer in showAnswers) {
					if (showAnswer.selectedNum == 1 && showAnswer.transform.GetSiblingIndex () == ind) {
						if (showAnswer.text.text == halves [1]) {
							answers.Add ("1");
						} else {
							answers.Add ("0");
						}
						break;
					}
				}
			}
		} else {
			foreach (var showAnswer in showAnswers) {
				if (question.type == AllTypes.VICTORINA_SEQUENCE) {
					if (showAnswer.num > 0) {
						answers.Add (showAnswer.num.ToString ());
					}
				} else {
					if (showAnswer.selected) {
						answers.Add (showAnswer.num.ToString ());
					}
				}
			}
		}
		if (onAnswer != null)
			onAnswer(question, String.Join(",", answers.ToArray()) );
	}

	/// <summary>
	/// Lets an editor choose a jpg or png file for the question, then clears the cached image at
	/// the question's media URL; onChangeImage receives the new content id.
	/// </summary>
	void onSelectImage() {
		string url = question.img;
		string id = question.id.ToString();
		var folder = "questions";
		var finish = new Action<int>(onChangeImage);
		var extantions = new List<string>();
		extantions.Add("jpg");
		extantions.Add("png");
		Queries.selectFile(url, id, folder, finish, extantions);
		ImageStreaming.clearCache(Queries.getMediaUrl("", "content", "questions", question.id.ToString()));
	}

	/// <summary>
	/// Sends the quiz id, question number and new content id, then merges the reply into Main.User.
	/// </summary>
	void onChangeImage(int contId) {
        var param = new Dictionary<string, string>();
        param.Add("vict", victId.ToString());
        param.Add("num", question.num.ToString());
        param.Add("img", contId.ToString());
        Queries.editVictorinaQuestion(param, (data) => {
            Main.User.update(data, false);
		}, (data) => {
		});
	}

	/// <summary>
	/// With no previous answer the time reads 00:00. When etime is 0 the time counts up from
	/// lastAnswer.time; otherwise it counts down as etime minus the elapsed time. Example: etime 60
	/// with 20 elapsed shows 40.
	/// </summary>
	public void Update() {
		if (Time != null && question != null) {
			if (lastAnswer != null) {
				if (question.etime == 0)
					Time.text = BaseUtils.DeltaTimeToString(GameTimer.get () - lastAnswer.time);
				else
					Time.text = BaseUtils.DeltaTimeToString(question.etime - (GameTimer.get () - lastAnswer.time));
			}
			else
				Time.text = "00:00";
		}
	}
}
