using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Logic;

/// <summary>
/// Base of every window. A window's static show() instantiates its prefab, adds it to WindowsArray
/// and calls onShow, which runs init and slides the window in; onClose runs close_callback, takes
/// the window out of WindowsArray and destroys it.
/// </summary>
public class CommonWindow : MonoBehaviour
{
    public Button btn_ok;
    public Button btn_cancel;
    public Button btn_close;
    public TMP_Text header;
    public GameObject content;
    public float maxHeigth = 0;

    public Action close_callback;
    public Action ok_callback;
    // Called by Enter while the window is the current one.
    public Action keyEnterAction;
    public bool windowShowed = false;

    // Windows shown with needQuere take part in the Escape queue: the last of them is the current one.
    private bool inQueue = true;

    public static List<CommonWindow> WindowsArray = new List<CommonWindow>();

    public static CommonWindow curentOpenedWindow
    {
        get
        {
            WindowsArray.RemoveAll(w => w == null);
            return WindowsArray.LastOrDefault(w => w.inQueue);
        }
    }

    public static bool isWindowOpen(string name)
    {
        WindowsArray.RemoveAll(w => w == null);
        return WindowsArray.Any(w => w.name == name);
    }

    public static void closeIfOpen(string name)
    {
        foreach (var w in WindowsArray.ToArray())
        {
            if (w != null && w.name == name)
            {
                w.onShowed();
                w.onClose();
            }
        }
    }

    public static void CloseAllWindows()
    {
        foreach (var w in WindowsArray.ToArray())
        {
            if (w != null && w.inQueue)
            {
                w.close_callback = null;
                w.onShowed();
                w.onClose();
            }
        }
    }

    public static bool IsAnyWindowOpen()
    {
        return curentOpenedWindow != null;
    }

    /// <summary>
    /// Puts a LockBack behind the window's content; a click on it cancels the window when close is set.
    /// </summary>
    public void addBack(GameObject window, bool close = true)
    {
        var back = new GameObject("back");
        back.transform.SetParent(window.transform, false);
        back.transform.SetAsFirstSibling();
        var lockBack = back.AddComponent<LockBack>();
        lockBack.image = back.AddComponent<Image>();
        if (close)
        {
            lockBack.callback = onCancel;
        }
    }

    public void onShow(bool needQuere = true, bool animate = true)
    {
        inQueue = needQuere;
        windowShowed = false;
        init();
        onResize();
        if (animate && gameObject.activeInHierarchy)
        {
            // Run on Main, so a window that stops its own coroutines is still marked shown.
            (Main.Instance != null ? (MonoBehaviour)Main.Instance : this).StartCoroutine(slideIn());
        }
        else
        {
            transform.localPosition = Vector3.zero;
            onShowed();
        }
    }

    private IEnumerator slideIn()
    {
        var from = transform.localPosition;
        for (int i = 1; i <= 5; i++)
        {
            transform.localPosition = from * (1f - i / 5f);
            yield return null;
            if (this == null) yield break;
        }
        onShowed();
    }

    /// <summary>
    /// Wires the cancel and close buttons; each window wires its own OK button.
    /// </summary>
    public virtual void init()
    {
        if (btn_cancel != null)
        {
            btn_cancel.onClick.RemoveAllListeners();
            btn_cancel.onClick.AddListener(onCancel);
        }
        if (btn_close != null)
        {
            btn_close.onClick.RemoveAllListeners();
            btn_close.onClick.AddListener(onCancel);
        }
    }

    public virtual void onShowed()
    {
        windowShowed = true;
    }

    public virtual void onResize()
    {
        if (maxHeigth > 0 && content != null)
        {
            var rect = content.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Min(maxHeigth, Main.height));
        }
    }

    public virtual void onOk()
    {
        if (ok_callback != null)
        {
            ok_callback();
        }
        onClose();
    }

    public virtual void onCancel()
    {
        onClose();
    }

    public virtual void onClose()
    {
        windowShowed = false;
        WindowsArray.Remove(this);
        var callback = close_callback;
        close_callback = null;
        Destroy(gameObject);
        if (callback != null)
        {
            callback();
        }
    }

    void Update()
    {
        if (keyEnterAction != null && curentOpenedWindow == this && Input.GetKeyDown(KeyCode.Return))
        {
            keyEnterAction();
        }
    }
}
