/*
 * Shows a dialog where the user enters or picks a marker value and a comment, then reports both
 * through a callback. show builds the window from a prefab, stores the starting marker, comment
 * and callback, adds the window to the shared window list and calls onShow. init fills the inputs
 * from those stored values and wires the preset groups, the send button and the Enter key. Every
 * send path ends in OnSelectMarker, which passes the marker and the current comment text to the
 * callback and then closes the window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowParString : CommonWindow
{
    [SerializeField] public List<ShowGroup> markers;
    public List<ShowGroup> comments;

    public TMP_InputField inputMarker;
    public TMP_InputField inputComment;
    public Button onSendMarker;

    public TMP_Text selectedUserText;
    public TMP_Text selectedParText;

    /// <summary>
    /// When this is zero, the marker input keeps whatever is typed. Any other value makes both
    /// onChangeVal and the end-edit handler rewrite the text through BaseUtils.checkBall.
    /// </summary>
    public int validation = 0;

    string marker;
    string comment;
    System.Action<string,string> callback;


    public static WindowParString show(string _marker, string _comment, System.Action<string,string> _callback, string prefab = "WindowParString") {

        GameObject windowObj = Base.AssetManager.getWindowPrefab(prefab, Logic.Main.WindowParent);
        RectTransform rt = windowObj.GetComponent<RectTransform>();
        rt.localPosition = new UnityEngine.Vector3(0, 1000, 0);
        rt.localScale = new UnityEngine.Vector3(1, 1, 1);

        WindowParString newWindow;
        newWindow = windowObj.GetComponent<WindowParString>();
        newWindow.addBack(windowObj);
        newWindow.name = "WindowParString";
        newWindow.marker = _marker;
        newWindow.comment = _comment;
        newWindow.callback = _callback;

        CommonWindow.WindowsArray.Add(newWindow);

        newWindow.onShow(false, false);
        return newWindow;

    }

    public override void init()
    {
        base.init();

        // Pressing Enter sends exactly as the button does.
        keyEnterAction = onSend;

        // A preset marker calls OnSelectMarker directly, so picking one sends and closes at once
        // and ignores any typed marker. Preset comments only replace the comment text.
        foreach(var mark in markers) {
            mark.init(OnSelectMarker);
        }

        foreach(var com in comments) {
            com.init(OnSelectComment);
        }

        inputComment.text = comment;

        onSendMarker.onClick.RemoveAllListeners();
        onSendMarker.onClick.AddListener(onSend);

        // inputMarker is optional. Without it, onSend falls back to the marker that was passed to
        // show.
        if (inputMarker != null) {
            inputMarker.text = marker;
            inputMarker.keyboardType = TouchScreenKeyboardType.DecimalPad;
            inputMarker.onValueChanged.AddListener(onChangeVal);
            inputMarker.onEndEdit.AddListener((val) => {
                if (validation == 0) return;
                val = BaseUtils.checkBall(val, true, true);
                // The live listener is detached while the final value is written back, so the
                // assignment does not run onChangeVal again over text that is already final.
                inputMarker.onValueChanged.RemoveAllListeners();
                inputMarker.text = val;
                inputMarker.onValueChanged.AddListener(onChangeVal);
            });
        }
    }



    private void onChangeVal(string val) {
        if (validation == 0) return;
        // Live edits pass false as checkBall's second flag on mobile builds and true elsewhere.
        // End-edit always passes true for both flags.
        if (Logic.Main.BUILD_MOBILE) {
            inputMarker.text = BaseUtils.checkBall(val, false, false);
        } else {
            inputMarker.text = BaseUtils.checkBall(val, true, false);
        }
    }

    public override void onShowed()
    {
        base.onShowed();

        if (inputMarker != null) inputMarker.ActivateInputField();

    }

    public void onSend() {

        if (inputMarker != null) {
            OnSelectMarker(inputMarker.text);
        } else {
            OnSelectMarker(marker);
        }
    }

    void OnSelectMarker(string mark) {
        // The comment is read at send time, so a preset pick and typed text both count. With a
        // null callback the window just closes.
        if (callback != null) callback(mark, inputComment.text);
        onClose();
    }


    void OnSelectComment(string comment) {
        inputComment.text = comment;
    }
}
