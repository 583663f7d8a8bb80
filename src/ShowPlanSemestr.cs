/*
 * A semester block of a study plan. init labels it with the semester number and makes its button
 * toggle the subject list. Each addSubject call adds one PlanSubject view to that list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using Base;

using Assets.Scripts.Logic;


public class ShowPlanSemestr : MonoBehaviour
{
    public TMP_Text name;

    public GameObject scroll;
    public GameObject scrollContent;

    public Button onClick;

    int semestr;
    public void init(int _semestr)
    {
        semestr = _semestr;
        onClick.onClick.RemoveAllListeners();
        onClick.onClick.AddListener(switchSubjects);
        name.text = semestr + " семестр";
    }

    public void addSubject(PlanSubject subj)
    {
        GameObject item = AssetManager.getPrefab("Objects/PlanSubject", scrollContent.transform);
        ShowPlanSubject view = item.GetComponent<ShowPlanSubject>();
        view.init(subj, null);
    }

    /// <summary>
    /// Flips the list's visibility, while showSubjects sets it directly.
    /// </summary>
    public void switchSubjects()
    {
        scroll.gameObject.SetActive(!scroll.gameObject.active);
    }
    public void showSubjects(bool show)
    {
        scroll.gameObject.SetActive(show);
    }
}
