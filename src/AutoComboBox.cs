/*
 * Pairs a text input with a drop-down list that filters as the user types. Each redraw destroys
 * the rows and instantiates one prefab row per matching item, passing OnSelected as that row's
 * click callback. A chosen item fills the input, hides the list and is handed to the callback
 * given to initItems. The arrow button toggles the full, unfiltered list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Base;
using Assets.Scripts.Show.UI;

public class AutoComboBox : MonoBehaviour
{
    /// <summary>
    /// One entry in the list; only text is shown and matched, while key and type pass to the
    /// callback unchanged.
    /// </summary>
    public struct listItem
    {
        public string key;
        public string text;
        public string type;
    };

    public listItem selectedItem;

    public TMP_InputField inputField;
    public Button btnArrow;

    public GameObject dropDownContainer;

    public GameObject itemsContainer;

    public AutoSizeGrid sizeGrid;

    public GameObject itemsPrefab;

    public List<listItem> allItems;

    private Action<listItem> selectCallback;

    void Start()
    {
        dropDownContainer.SetActive(false);

        inputField.onValueChanged.RemoveAllListeners();
        inputField.onValueChanged.AddListener(OnValueChanged);

        btnArrow.onClick.RemoveAllListeners();
        btnArrow.onClick.AddListener(OnDropDownClick);
    }

    public void initItems(List<listItem> _allItems, Action<listItem> _selectCallback = null)
    {
        allItems = _allItems;
        selectCallback = _selectCallback;
        redrawItems("");
    }

    private void OnValueChanged(string val)
    {
        dropDownContainer.SetActive(true);

        redrawItems(val);
    }

    private void redrawItems(string _val)
    {
        string _valLow = _val.ToLower();

        BaseUtils.RemoveAllChildren(itemsContainer.transform);

        foreach (listItem l in allItems)
        {
            string _l = l.text.ToLower();
            // Case-insensitive substring test on text; an empty filter keeps every item, so "ap"
            // keeps both "Apple" and "Grape".
            if (_valLow == "" || (_valLow != "" && _l.IndexOf(_valLow) > -1))
            {
                GameObject _it = Instantiate(itemsPrefab, itemsContainer.transform);
                AutoComboBoxItem _scr = _it.GetComponent<AutoComboBoxItem>();

                _scr.init(l, OnSelected);
            }
        }
    }

    private void OnSelected(listItem val)
    {
        selectedItem = val;
        // Setting the text raises onValueChanged, which reopens the list, so the hide below must
        // come after this line.
        inputField.text = val.text;

        dropDownContainer.SetActive(false);

        if (selectCallback != null) selectCallback(val);
    }

    private void OnDropDownClick()
    {
        redrawItems("");

        if (dropDownContainer.activeSelf == false)
        {
            dropDownContainer.SetActive(true);
        }
        else
        {
            dropDownContainer.SetActive(false);
        }
    }

}
