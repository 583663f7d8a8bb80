/*
 * Provides an on/off switch that shows one of two images for its state. When init supplies a
 * callback, a click only invokes that callback and leaves the state to the caller, who sets it
 * through state or onSwitch(bool). Without a callback, a click flips the state itself and redraws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShowToggle : MonoBehaviour
{

    public Button btnToggle;     // кнопка заведена на кнопку и на текст
    public Text TextToggle;
    public Image imgToggleON;
    public Image imgToggleOFF;
    private bool _state = false;
    private System.Action onSwithCallback = null;

    public bool state
    {
        get { return _state; }
        set { _state = value; Refresh(); }
    }

    void Start()
    {
        btnToggle.onClick.RemoveAllListeners();
        btnToggle.onClick.AddListener(onSwitch);
        Refresh();
    }
    
    public void init(Action callback, bool _st)
    {
        _state = _st;
        onSwithCallback = callback;
        Refresh();
    }

    private void Refresh()
    {
        imgToggleON.gameObject.SetActive(_state);
        imgToggleOFF.gameObject.SetActive(!_state);
    }

    private void onSwitch()
    {
        if (onSwithCallback != null)
        {
            onSwithCallback();
        }
        else
        {
            _state = !_state;
            Refresh();
        }
    }

    public void onSwitch(bool _st)
    {
        _state = _st;
        Refresh();
    }
}
