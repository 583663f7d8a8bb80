using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Value stepper of the settings window: minus and plus buttons change the value by step within
/// valMin..valMax, and the field shows it and takes a typed value. Every change calls the init
/// callback.
/// </summary>
public class ShowSettVal : MonoBehaviour
{
    public Button btnMinus;
    public Button btnPlus;
    public TMP_InputField valText;

    public float step = 0.1f;
    public float valMin = 0f;
    /// <summary>
    /// 0 means no upper bound.
    /// </summary>
    public float valMax = 0f;

    private float _val;
    private Action onChange;

    public float val
    {
        get { return _val; }
        set
        {
            _val = clamp(value);
            showVal();
        }
    }

    public void init(float _value, Action _onChange)
    {
        onChange = _onChange;
        val = _value;

        btnMinus.onClick.RemoveAllListeners();
        btnMinus.onClick.AddListener(() => { setVal(_val - step); });
        btnPlus.onClick.RemoveAllListeners();
        btnPlus.onClick.AddListener(() => { setVal(_val + step); });

        if (valText != null)
        {
            valText.onEndEdit.RemoveAllListeners();
            valText.onEndEdit.AddListener((string text) =>
            {
                // Unreadable text puts the current value back without calling onChange.
                float typed;
                if (float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out typed))
                    setVal(typed);
                else
                    showVal();
            });
        }
    }

    private void setVal(float value)
    {
        // Rounded to the step's precision, so 1.0 + 0.1 three times reads 1.3, not 1.3000001.
        val = (float)Math.Round(value, 4);
        if (onChange != null)
            onChange();
    }

    private float clamp(float value)
    {
        if (value < valMin)
            value = valMin;
        if (valMax > 0f && value > valMax)
            value = valMax;
        return value;
    }

    private void showVal()
    {
        if (valText != null)
            valText.SetTextWithoutNotify(_val.ToString("0.##", CultureInfo.InvariantCulture));
    }
}
