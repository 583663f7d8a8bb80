/*
 * Builds a form that creates or edits a victorina and sends it to the server through
 * Queries.editVictorina. show stores the victorina and callback on the new window, and init reads
 * them. With a victorina, init fills the header, text, image, groups and three user pickers from
 * it; without one, the form starts empty with the current user in the first picker. Parameter rows
 * are prefab instances kept in victParams, which addParam and delParam keep in step with the
 * children of paramsContent. onOk collects every field, and on success it refreshes user data,
 * runs the callback and closes.
 */
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WindowVictorinaAdd : CommonWindow
{
    [SerializeField]
    public ShowUser user1;
    public ShowUser user2;
    public ShowUser user3;
    public TMPro.TMP_InputField VictorinaHeader;
    public TMPro.TMP_InputField VictorinaText;
    public Button btnAddGroup;
    public Button btnAddImage;
    public ImageStreaming image;
    public TMPro.TMP_Text listGroup;
    /// <summary>
    /// Starts as a copy of the victorina's list, and the group picker replaces it whole, so chosen
    /// groups reach the server only through onOk.
    /// </summary>
    private List<string> groupList;
    public GameObject paramsContent;
    public Button btnAddParams;
    /// <summary>
    /// Rows currently on screen; onOk reads only this list, so a row must be added here as well as
    /// under paramsContent to be sent.
    /// </summary>
    private List<ShowVictorinaParam> victParams;
    private Victorina victorina;
    private Action callback;
    public static void show(Victorina victorina = null, Action callback = null)
    {
        // Only one window of this name opens at a time; a second call returns without touching the
        // first.
        if (isWindowOpen("WindowVictorinaAdd"))
            return;

        GameObject prefab = AssetManager.getWindowPrefab("WindowVictorinaAdd", Main.WindowParent);
        RectTransform rectTransform = prefab.GetComponent<RectTransform>();
        rectTransform.localPosition = new Vector3(0, 1000, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        WindowVictorinaAdd script = prefab.GetComponent<WindowVictorinaAdd>();
        script.name = "WindowVictorinaAdd";
        script.addBack(prefab);
        WindowsArray.Add(script);
        // Callback and victorina are stored on the instance ahead of onShow; init decides between
        // editing and creating from victorina.
        script.callback = callback;
        script.victorina = victorina;
        script.onShow(false, false);
    }

    public override void init()
    {
        base.init();
        // Listeners are cleared first so a reused button does not run onOk more than once per
        // click.
        btn_ok.onClick.RemoveAllListeners();
        btn_ok.onClick.AddListener(onOk);
        if (victorina != null)
        {
            VictorinaHeader.text = victorina.header;
            VictorinaText.text = victorina.text;
            image.url = Queries.getMediaUrl("", "content", "victorina", victorina.id.ToString());
            // The image button appears only when editing, because the upload is keyed by the
            // existing victorina id. After a jpg or png is chosen, the cached copy for that media
            // URL is cleared.
            btnAddImage.gameObject.SetActive(true);
            btnAddImage.onClick.RemoveAllListeners();
            btnAddImage.onClick.AddListener(() => {
                Queries.selectFile("", victorina.id.ToString(), "victorina", contId => {
                    ImageStreaming.clearCache(Queries.getMediaUrl("", "content", "victorina", victorina.id.ToString()));
                }, new List<string> { "jpg", "png" });
            });
            // Copied so the picker's result never shares a list object with victorina.groupList
            // before saving.
            groupList = new List<string>(victorina.groupList);
            // Each picker opens WindowFindUser and writes the chosen user back into its own slot.
            user1.init(Main.User.getGlobalUser(victorina.uid1), (GlobalUser curuser) => {
                WindowFindUser.show(null, (GlobalUser user) => {
                    user1.setGlobal(user);
                }, true);
            });
            user2.init(Main.User.getGlobalUser(victorina.uid2), (GlobalUser curuser) => {
                WindowFindUser.show(null, (GlobalUser user) => {
                    user2.setGlobal(user);
                }, true);
            });
            user3.init(Main.User.getGlobalUser(victorina.uid3), (GlobalUser curuser) => {
                WindowFindUser.show(null, (GlobalUser user) => {
                    user3.setGlobal(user);
                }, true);
            });
        }
        else
        {
            btnAddImage.gameObject.SetActive(false);
            groupList = new List<string>();
            // A new victorina sets up only the first picker, defaulting to the logged-in user.
            user1.init(Main.User.getGlobalUser(Main.User.id), (GlobalUser curuser) =>
            {
                WindowFindUser.show(null, (GlobalUser user) =>
                {
                    user1.setGlobal(user);
                }, false);
            });
        }
        btnAddGroup.onClick.RemoveAllListeners();
        btnAddGroup.onClick.AddListener(AddGroup);
        updateGroup();

        // Recreated before updateParam so rows from an earlier init are not counted again.
        this.victParams = new List<ShowVictorinaParam>();
        btnAddParams.onClick.RemoveAllListeners();
        btnAddParams.onClick.AddListener(() => {
            addParam("", "", "", "");
        });
        updateParam();
    }

    /// <summary>
    /// Rebuilds rows from victorina.victParams, each a JSON node with key, ktxt, val and mess
    /// fields; for a new victorina it only clears paramsContent.
    /// </summary>
    private void updateParam()
    {
        BaseUtils.RemoveAllChildren(paramsContent.transform);
        if (victorina != null && victorina.victParams != null)
            foreach (KeyValuePair<string, JSONNode> par in victorina.victParams)
                addParam((string)par.Value["key"], (string)par.Value["ktxt"], (string)par.Value["val"], (string)par.Value["mess"]);
    }

    private void addParam(string _key, string _keytext, string _val, string _mess)
    {
        ShowVictorinaParam param = AssetManager.getPrefab("Objects/VictorinaParam", paramsContent.transform).GetComponent<ShowVictorinaParam>();
        param.init(_key, _keytext, _val, _mess, delParam);
        victParams.Add(param);
        // Content height grows by 310 per row at a fixed width of 100; for example, three rows
        // give a height of 930.
        paramsContent.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 310 * victParams.Count);
    }

    /// <summary>
    /// Called by a row's delete action; dropping the row from victParams keeps it out of the next
    /// onOk.
    /// </summary>
    private void delParam(ShowVictorinaParam parVict)
    {
        victParams.Remove(parVict);
        Destroy(parVict.gameObject);
    }

    private void updateGroup()
    {
        listGroup.text = ChatData.groupText(groupList, ", ");
    }

    public void AddGroup()
    {
        // The picker hands back a list that replaces groupList whole, and then the label is
        // redrawn.
        WindowChatGroups.show(groupList, false, true, gr => {
            groupList = gr;
            updateGroup();
        });
    }

    public void onOk()
    {
        // The button stays disabled until the server answers, to stop repeated submits; both the
        // success and failure callbacks enable it again.
        btn_ok.interactable = false;
        close_callback = null;
        Dictionary<string, string> param = new Dictionary<string, string>();
        // Creating sends every field, and sends group only when at least one group is chosen.
        if(victorina == null)
        {
            param.Add("header", VictorinaHeader.text);
            param.Add("text", VictorinaText.text);
            param.Add("uid1", user1.getUserId().ToString());
            param.Add("uid2", user2.getUserId().ToString());
            param.Add("uid3", user3.getUserId().ToString());
            if (groupList.Count > 0)
                param.Add("group", ChatData.groupText(groupList, "#", true));
        }
        else
        {
            // Editing sends the id plus only the fields that differ from the stored victorina;
            // groups are compared as the '#'-joined string.
            param.Add("id", victorina.id.ToString());
            if (victorina.header != VictorinaHeader.text) param.Add("header", VictorinaHeader.text);
            if (victorina.text != VictorinaText.text) param.Add("text", VictorinaText.text);
            if (victorina.uid1 != user1.getUserId()) param.Add("uid1", user1.getUserId().ToString());
            if (victorina.uid2 != user2.getUserId()) param.Add("uid2", user2.getUserId().ToString());
            if (victorina.uid3 != user3.getUserId()) param.Add("uid3", user3.getUserId().ToString());
            string newGroup = ChatData.groupText(groupList, "#", true);
            if (victorina.group != newGroup) param.Add("group", newGroup);
        }
        // Params are always sent in full as one JSON object keyed by each row's key text. Two rows
        // with key "q1" become one entry holding the later row's values.
        JSONNode _params = JSON.Parse("{}");
        foreach(ShowVictorinaParam par in victParams)
        {
            _params[par.Key.text]["key"] = par.Key.text;
            _params[par.Key.text]["ktxt"] = par.KeyText.text;
            _params[par.Key.text]["val"] = par.Val.text;
            _params[par.Key.text]["mess"] = par.Mess.text;
        }
        param.Add("params", _params.ToString());

        // Server data is merged into Main.User and the rows are rebuilt before the callback runs.
        Queries.editVictorina(param, data =>
        {
            Main.User.update(data, false);
            updateParam();
            callback?.Invoke();
            btn_ok.interactable = true;
            onClose();
        }, data =>
        {
            btn_ok.interactable = true;
        });
    }
}
