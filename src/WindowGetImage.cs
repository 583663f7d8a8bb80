/*
 * Shows a grid of numbered images from the asset server for one image type and returns the clicked
 * image's number through the callback. imgSett gives the number bound for each type, and init
 * builds one image per number. onSelect reads the number back from the object's name, then closes
 * the window.
 */
using System;
using System.Collections.Generic;
using Base;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleJSON;

public class WindowGetImage : CommonWindow
{
    /// <summary>
    /// Upper bound per type. The loop excludes it, so the chat-logo type shows images 1 to 49 and
    /// the task-logo type 1 to 4.
    /// </summary>
    public static Dictionary<string, int> imgSett;
    public GameObject imgList;

    private Action<int> callback;
    private string type;

    public static void show(string _type, Action<int> callback = null)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowGetImage", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowGetImage win = go.GetComponent<WindowGetImage>();
        win.addBack(go);
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.type = _type;
        win.onShow();
    }



    static WindowGetImage()
    {
        imgSett = new Dictionary<string, int>(){{ AllTypes.IMG_CHAT_LOGO, 50 } ,{ AllTypes.IMG_TASK_LOGO, 5 }};
    }

    public override void init()
    {
        base.init();

        // type must be a key of imgSett; the indexer throws KeyNotFoundException otherwise.
        int mx = imgSett[type];
        for (int i=1; i< mx; i++)
        {
            var img_logo = AssetManager.getPrefab("Objects/loadImage", imgList.transform);

            var img = img_logo.GetComponent<ImageStreaming>();
            // For i = 3 the address is the asset url followed by the type, "/3" and ".png".
            img.setUrl = Settings.assetUrl() + type + "/" + i.ToString() + ".png";
            // The number is stored as the object name so onSelect can parse it back.
            img.gameObject.name = i.ToString();
            // img is declared inside the loop, so each lambda captures its own image.
            img.btnClick.onClick.AddListener(()=>onSelect(img));
        }

    }

    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }


    public void onSelect(ImageStreaming img)
    {
        if (callback != null)
        {
            callback(int.Parse(img.gameObject.name));
        }
        onClose();
    }

}
