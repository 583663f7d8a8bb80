/*
 * Drives one row of the drop-down: init shows the item's text and rewires the button so a click
 * passes the stored item to the callback supplied by AutoComboBox.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Base;

public class AutoComboBoxItem : MonoBehaviour
{
    public AutoComboBox.listItem val;

    public TMP_Text textField;
    public Button btn;

    private Action<AutoComboBox.listItem> callback;

    public void init(AutoComboBox.listItem _val, Action<AutoComboBox.listItem> _callback)
    {
        val = _val;

        textField.text = val.text;

        callback = _callback;

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (callback != null) callback(val);
    }
}
