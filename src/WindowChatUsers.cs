/*
 * Lists the members of one chat and, for active chats, the people in its groups who could be
 * added. show subscribes chatDelete to the chat's OnDelete so the window closes when the chat is
 * deleted, and OnDestroy removes that handler. listUser maps a key to its row. showUsers only adds
 * rows for keys not yet present, then reorders all rows by userSort, so it can run again after a
 * change. Pick, delete, status and add actions go to the server and merge the reply with
 * Main.User.update.
 */
using Assets.Scripts.Show.Object;
using Assets.Scripts.Show.UI;
using Logic;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Logic.ChatData;

public class WindowChatUsers : CommonWindow
{
  [SerializeField]
  public GameObject userScroll;
  public AutoSizeGrid userAutoGrid;
  public Button btnAddUser;
  private Action<ChatUser> callback;
  /// <summary>
  /// A key is the user id and code joined by _, or _ plus code for a group entry without an
  /// account. There is one row per key.
  /// </summary>
  Dictionary<string, ShowChatUser> listUser;
  ChatData chatData;
  CommonWindow winInfo;

  public static void show(ChatData _chatData, bool needQuere, Action<ChatUser> callback = null, Action _onclose = null)
  {

    GameObject g = Base.AssetManager.getWindowPrefab("WindowChatUsers", Main.WindowParent, true);
    RectTransform rt = g.GetComponent<RectTransform>();
    rt.localPosition = new Vector3(0, 1000, 0);
    rt.localScale = new Vector3(1f, 1f, 1f);
    WindowChatUsers script = g.GetComponent<WindowChatUsers>();
    script.addBack(g);
    WindowsArray.Add(script);
    script.callback = callback;
    script.chatData = _chatData;
    script.close_callback = _onclose;
    script.onShow(needQuere);
    script.chatData.OnDelete += script.chatDelete;

  }

  public override void init()
  {
    base.init();
    listUser = new Dictionary<string, ShowChatUser>();
    // Only a chat admin gets a working add button. Its handler redraws through showUsers once the
    // user is added.
    int mystatus = chatData.userStatus(Main.User.id);
    if (mystatus == AllTypes.CHATUSER_ADMIN)
    {
      if (btnAddUser != null)
      {
        btnAddUser.onClick.RemoveAllListeners();
        btnAddUser.onClick.AddListener(() =>
        {
          chatData.AddUser(showUsers);
        });
      }
    }
    else
    {
      if (btnAddUser != null)
        btnAddUser.gameObject.SetActive(false);
    }
    if (btnAddUser != null)
      btnAddUser.gameObject.SetActive(mystatus == Logic.AllTypes.CHATUSER_ADMIN);

    if (userAutoGrid != null)
      userAutoGrid.cntWidth = Mathf.Round(Main.width / 250f);
  }

  public override void onShowed()
  {
    showUsers();
    base.onShowed();
  }

  void showUsers()
  {
    int index;

    foreach (var u in chatData.Users)
    {
      // Members missing from globalUsers get no row.
      if (chatData.Users.ContainsKey(u.Value.user) && Main.User.globalUsers.ContainsKey(u.Value.user))
      {
        var user = Main.User.globalUsers[u.Value.user];
        string key = user.id.ToString() + "_" + user.code;
        if (!listUser.ContainsKey(key))
        {
          var s = Base.AssetManager.getPrefab("Objects/ChatUser", userScroll.transform).GetComponent<ShowChatUser>();
          s.init(user, null, chatData.userStatus(-1), u.Value, onOk, null, onDelUser, onSetStatus);
          listUser.Add(key, s);
          // The check follows each add, so the loop stops once the list reaches 201 rows.
          if (listUser.Count > 200)
            break;
        }

      }
    }

    // Group members are offered only while the chat status is STATUS_ON or STATUS_ONREG.
    if (chatData.status.ToString() == AllTypes.STATUS_ON || chatData.status.ToString() == AllTypes.STATUS_ONREG)
    {
      foreach (var gr in chatData.groupList)
      {
        if (Main.User.groupUsers.ContainsKey(gr))
        {
          foreach (var user in Main.User.groupUsers[gr])
          {
            string key;
            string nameprefab = "ChatUser";
            // Group entries without an account use the ChatUserInactive prefab and a key of _ plus
            // their code. Keys match the member rows, so a group entry who is already a member
            // keeps the member row.
            if (user.Value.user != null)
            {
              key = user.Value.user.id.ToString() + "_" + user.Value.user.code;
              nameprefab = "ChatUser";
            }
            else
            {
              key = "_" + user.Value.code;
              nameprefab = "ChatUserInactive";
            }
            if (!listUser.ContainsKey(key))
            {
              var s = Base.AssetManager.getPrefab("Objects/" + nameprefab, userScroll.transform).GetComponent<ShowChatUser>();
              // Group rows get only the add handler, while member rows get the pick, delete and
              // status handlers.
              s.init(user.Value.user, user.Value, chatData.userStatus(-1), null, null, onAddUser, null, null);
              listUser.Add(key, s);
            }
            if (listUser.Count > 200)
              break;
          }
        }
        if (listUser.Count > 200)
          break;
      }
    }
    index = 0;
    // Rows are reordered by userSort and placed at sibling positions from 0 upward.
    var sorted = listUser.OrderBy(x => x.Value.userSort).ToDictionary(x => x.Key, x => x.Value);
    foreach (KeyValuePair<string, ShowChatUser> item in sorted)
    {
      item.Value.transform.SetSiblingIndex(index);
      index++;
    }
  }

  public override void onClose()
  {
    if (!windowShowed) return;
    base.onClose();
  }

  public void onOk(ShowChatUser user)
  {
    if (callback != null)
      callback(user.chatUser);
    onClose();
  }

  public void onDelUser(ShowChatUser user)
  {
    string title = Translate.getText("Удалить пользователя из чата");
    string text = Translate.getText("Вы точно хотите удалить пользователя из чата?");
    // Removing your own row asks to leave the chat instead.
    if (user.chatUser.user == Main.User.id)
    {
      title = Translate.getText("Покинуть чат");
      text = Translate.getText("Вы точно хотите выйти из чата?");
    }
    winInfo = WindowInfo.show(title, text, "", Translate.getText("Да"), Translate.getText("Heт"), (bool val) =>
    {
      if (val)
      {
        Queries.delChatUser(user.chatUser, (JSONNode data) =>
        {
          // The row is found by reference, destroyed and dropped from listUser. This lets a later
          // showUsers add it again if the user returns.
          var find = listUser.FirstOrDefault(x => x.Value == user).Key;
          if (find != null)
          {
            Destroy(listUser[find].gameObject);
            listUser.Remove(find);
          }
          Main.User.update(data);
        }, (string data) =>
        {
          return;
        });

      }
    });
  }

  public void onAddUser(GlobalUser user)
  {
    // This method adds no row itself; the reply only updates the shared user data.
    Queries.addChatUser(chatData, user, (JSONNode data) =>
    {
      Main.User.update(data);
    }, (string data) =>
    {
      return;
    });
  }

  public void onSetStatus(ShowChatUser user, int status)
  {
    // Only the status is sent, with an empty second argument. On success the user's row redraws
    // through update.
    Queries.updChatUser(user.chatUser, "", status.ToString(), (JSONNode data) =>
    {
      Main.User.update(data);
      var find = listUser.FirstOrDefault(x => x.Value == user).Key;
      if (find != null)
        listUser[find].update();
    }, (string data) =>
    {
      return;
    });
  }

  /// <summary>
  /// Raised by chatData.OnDelete: closes any open confirmation and then this window.
  /// </summary>
  void chatDelete()
  {
    if (winInfo != null)
      winInfo.onClose();
    onClose();
  }
  void OnDestroy()
  {
    if (chatData == null)
      return;
    chatData.OnDelete -= chatDelete;
  }

}
