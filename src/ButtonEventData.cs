using System;
using UnityEngine;

/// <summary>
/// What a day button of the Calendar stands for: its date, whether the user has calendar events
/// on it, and the button's object. A blank cell and an empty selection have DateTime.MinValue.
/// </summary>
public class ButtonEventData
{
    public DateTime date = DateTime.MinValue;
    public bool hasEvents = false;
    public GameObject gameObject = null;

    public ButtonEventData()
    {
    }

    public ButtonEventData(DateTime _date, bool _hasEvents, GameObject _gameObject)
    {
        date = _date;
        hasEvents = _hasEvents;
        gameObject = _gameObject;
    }
}
