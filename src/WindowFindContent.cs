/*
 * Lists server contents with a case-insensitive name search. onUpdateContent fetches all contents
 * into listContent and calls showContent, which rebuilds the scroll from that cache; the search
 * field or button only refilters the cache. The optional filter hides parts of each item:
 * "showselect", "showdel" or "showtask" with the value "false". Picking an item runs the callback,
 * and the window closes only when closeAfterSelect is set.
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


public class WindowFindContent : CommonWindow
{
    [SerializeField] public GameObject contScroll;
    public ScrollRect searchContainer;
    public Button search;
    public TMP_InputField searchField;

    private Action<Content> callback;
    /// <summary>
    /// The recognised keys are "showselect", "showdel" and "showtask". A part is hidden only when
    /// its value is exactly "false".
    /// </summary>
    private Dictionary<string, string> filter;
    private bool closeAfterSelect;
    private bool showSelect = true;
    private Dictionary<int, Content> listContent = new Dictionary<int, Content>();



    public static WindowFindContent show(Dictionary<string, string> _filter = null, Action<Content> callback = null, bool closeAfterSelect = false)
    {
        GameObject go = AssetManager.getWindowPrefab("WindowFindContent", Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 1000, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowFindContent win = go.GetComponent<WindowFindContent>();
        win.addBack(go);
        win.name = "WindowFindContent";
        CommonWindow.WindowsArray.Add(win);
        win.callback = callback;
        win.filter = _filter;
        win.closeAfterSelect = closeAfterSelect;
        win.onShow();
        return win;
    }


    public override void init()
    {
        base.init();
        onUpdateContent();
        // With a search button, filtering runs on click. Without one, it runs on every change of
        // the field.
        if (search != null)
        {
            search.onClick.RemoveAllListeners();
            search.onClick.AddListener(()=>showContent(searchField.text));
        }
        else
        {
            searchField.onValueChanged.RemoveAllListeners();
            searchField.onValueChanged.AddListener(showContent);
        }
        // showSelect is read only in showContent, when item objects are built.
        if (filter != null && filter.ContainsKey("showselect") && filter["showselect"] == "false")
            showSelect = false;
    }

    public void onUpdateContent()
    {
        // listContent stays empty until this reply arrives, so a search before then shows nothing.
        Queries.getAllContents((data) =>
        {
            // Each reply replaces the whole cache rather than merging into it.
            listContent = new Dictionary<int, Content>();
            if (data != null && data[Model.CONTENT] != null)
            {
                foreach (var _content in data[Model.CONTENT])
                {
                    // Entries with an empty key are skipped.
                    if (_content.Key != "")
                    {
                        Content cont = new Content(_content.Value);
                        // Dictionary.Add throws if two entries share a content id.
                        listContent.Add(cont.id, cont);

                    }
                }
            }
            showContent();
        },
        (data) =>
        {
        });
    }


    private void showContent(string _val="")
    {
        // Both sides are lowercased and matched as substrings. For example, the search "Ma"
        // matches a content named "Summary".
        string search = _val.ToLower();

        BaseUtils.RemoveAllChildren(contScroll.transform);
        int count = 0;
        foreach (var _content in listContent.Values)
        {
            string name = _content.name.ToLower();

            // An empty search shows every cached content, up to the cap below.
            if (search == "" || (search != "" && name.IndexOf(search) > -1))
            {
                ShowContent item = AssetManager.getPrefab("Objects/Content", contScroll.transform).GetComponent<ShowContent>();
                item.init(_content, showSelect, onOk, onDelete);
                if (filter != null)
                {
                    if (filter.ContainsKey("showdel") && filter["showdel"] == "false")
                        item.btnDelete.gameObject.SetActive(false);
                    if (filter.ContainsKey("showtask") && filter["showtask"] == "false")
                        item.btnInfo.gameObject.SetActive(false);
                }
                count++;
            }

            // The check runs after the increment, so the loop stops once the 51st item has been
            // built.
            if (count > 50)
                break;
        }
    }


    public void onDelete(int id)
    {
        // Deleting an item removes it from the local cache and redraws with an empty search, so
        // any text in the search field is no longer applied.
        listContent.Remove(id);
        showContent();
    }


    public override void onClose()
    {
        if (!windowShowed)
            return;
        base.onClose();
    }


    public void onOk(Content cont)
    {
        close_callback = null;
        if (callback != null)
        {
            callback(cont);
        }
        // Without closeAfterSelect, the window stays open and further picks call the callback
        // again.
        if (closeAfterSelect)
            onClose();
    }
    
 
}
