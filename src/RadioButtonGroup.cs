using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Radio buttons made of the Toggles below this object: turning one on turns the others off. The
/// name of the chosen Toggle's object is the value the callers read.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    private Toggle[] radioButtons;
    private Toggle _selected;

    /// <summary>
    /// Until a button is picked, the one already on counts as chosen, or else the first one.
    /// </summary>
    public Toggle selectedRadioButton
    {
        get
        {
            if (_selected == null)
            {
                collect();
                foreach (Toggle t in radioButtons)
                {
                    if (t.isOn)
                    {
                        _selected = t;
                        break;
                    }
                }
                if (_selected == null && radioButtons.Length > 0)
                {
                    SelectRadioButton(radioButtons[0]);
                }
            }
            return _selected;
        }
    }

    void Start()
    {
        collect();
    }

    /// <summary>
    /// Listeners are added once per Toggle, when the group first sees it.
    /// </summary>
    private void collect()
    {
        if (radioButtons != null)
            return;
        radioButtons = GetComponentsInChildren<Toggle>(true);
        foreach (Toggle t in radioButtons)
        {
            Toggle toggle = t;
            toggle.onValueChanged.AddListener((bool on) =>
            {
                if (on)
                {
                    SelectRadioButton(toggle);
                }
                else if (toggle == _selected)
                {
                    // The chosen button cannot be switched off by clicking it again.
                    toggle.SetIsOnWithoutNotify(true);
                }
            });
        }
    }

    public void SelectRadioButton(Toggle radioButton)
    {
        if (radioButton == null)
            return;
        collect();
        _selected = radioButton;
        foreach (Toggle t in radioButtons)
        {
            t.SetIsOnWithoutNotify(t == radioButton);
        }
    }
}
