using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A day button of the Calendar: the day number and a mark for days with events. The Button sits
/// on the same object, so a click on the cell selects the day.
/// </summary>
public class ButtonEvent : MonoBehaviour
{
    public TMP_Text dayText;
    public GameObject eventMark;
    public ButtonEventData data;

    /// <summary>
    /// A blank cell (date MinValue) shows nothing and cannot be clicked.
    /// </summary>
    public void init(ButtonEventData _data, Action<ButtonEvent> onClick)
    {
        data = _data;
        data.gameObject = gameObject;
        bool blank = data.date == DateTime.MinValue;

        if (dayText != null)
            dayText.text = blank ? "" : data.date.Day.ToString();
        if (eventMark != null)
            eventMark.SetActive(!blank && data.hasEvents);

        Button btn = GetComponent<Button>();
        if (btn == null)
            btn = gameObject.AddComponent<Button>();
        btn.interactable = !blank;
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            if (onClick != null)
                onClick(this);
        });
    }
}
