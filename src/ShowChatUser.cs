/*
 * Each instance is one row in a chat's member list, built from a chat membership (ChatUser), a
 * global user or an AllUser record. init must run first: it works out the uid, decides which
 * actions the viewer may see from their chat status, wires every button, and then calls update to
 * fill the texts. Row actions are not carried out here; they are passed to the caller's callbacks.
 * A small pop-up menu is moved under Main.WindowParent while open and back under this row when
 * closed, and showMenu and hideMenu keep that parenting in step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Logic;

public class ShowChatUser : MonoBehaviour
{
    public ImageStreaming iconUser;
    public TMP_Text UserName=null;
    public TMP_Text UserStatus=null;
    public TMP_Text UserGroup=null;
    public GameObject menu=null;

    public Button onSelect=null;
    public Button onMenu=null;
    public Button onInfo = null;
    public Button onAdd = null;
    public Button onDelete = null;
    public Button onSetAdmin = null;
    public Button onSetStudent = null;
    public Button onSetGuest = null;
    public Button onMenuBack = null;

    /// <summary>
    /// Profile source used by update and passed to onAddCallback; takes priority over alluser.
    /// </summary>
    GlobalUser globaluser = null;
    AllUser alluser = null;
    /// <summary>
    /// Null when the row shows a user who is not a member of the chat, such as a candidate to add.
    /// </summary>
    public ChatUser chatUser { get; private set; } = null;
    /// <summary>
    /// Id opened in the user-info window; 0 means no window is opened.
    /// </summary>
    int uid = 0;
    /// <summary>
    /// Key for ordering rows, rebuilt by update as role text, group, subgroup and nickname joined
    /// together.
    /// </summary>
    public string userSort = "";

    public void init(GlobalUser _globaluser, AllUser _alluser, int myStatus, ChatUser _chatuser,
                    Action<ShowChatUser> onSelectCallback, Action<GlobalUser> onAddCallback, Action<ShowChatUser> onDelCallback, Action<ShowChatUser,int> onSetStatusCallback)
    {
        chatUser=_chatuser;
        globaluser = _globaluser;
        alluser = _alluser;
        // The membership id wins over the global id; if both are null, uid keeps its previous
        // value, 0 on a fresh row.
        if(chatUser!=null)
            uid=chatUser.user;
        else if(_globaluser!=null)
            uid=_globaluser.id;
        
        onSelect?.onClick.RemoveAllListeners();
        onSelect?.onClick.AddListener(()=>{
            hideMenu();
            // Without a select callback, tapping the row opens the user's info window instead.
            if(onSelectCallback!=null)
                onSelectCallback(this);
            else
            {
                if(uid>0)
                    WindowUserInfo.show(uid,"WindowUserInfo");
            }
        });

        // Removal is offered to chat admins for any row, and to any viewer on their own row, which
        // lets them leave.
        if (myStatus == AllTypes.CHATUSER_ADMIN || (chatUser!=null && chatUser.user==Main.User.id))
        {
            onDelete?.gameObject.SetActive(true);
            onDelete?.onClick.RemoveAllListeners();
            onDelete?.onClick.AddListener(()=>{
                // Disabled at once so a second tap can't send a second request; showMenu
                // re-enables it.
                onDelete.interactable=false;
                if(onDelCallback!=null)
                    onDelCallback(this);
                hideMenu();
            });
            // Add is only offered when the caller supplies a handler. It is not re-enabled by
            // showMenu, so it stays disabled after one tap until init runs again.
            if (onAddCallback != null)
            {
                onAdd?.gameObject.SetActive(true);
                onAdd?.onClick.RemoveAllListeners();
                onAdd?.onClick.AddListener(()=>{
                    onAdd.interactable=false;
                    onAddCallback(globaluser);
                });
            }
            else
            {
                onAdd?.gameObject.SetActive(false);
            }
        }
        else
        {
            onDelete?.gameObject.SetActive(false);
            onAdd?.gameObject.SetActive(false);
        }

        // Role changes are offered to chat admins only; each button passes its status constant to
        // the same callback.
        if (myStatus == AllTypes.CHATUSER_ADMIN)
        {
            onSetAdmin?.gameObject.SetActive(true);
            onSetStudent?.gameObject.SetActive(true);
            onSetGuest?.gameObject.SetActive(true);
            onSetAdmin?.onClick.RemoveAllListeners();
            onSetAdmin?.onClick.AddListener(()=>{
                onSetAdmin.interactable=false;
                if(onSetStatusCallback!=null)
                    onSetStatusCallback(this, AllTypes.CHATUSER_ADMIN);
                hideMenu();
            });

            onSetStudent?.onClick.RemoveAllListeners();
            onSetStudent?.onClick.AddListener(()=>{
                onSetStudent.interactable=false;
                if(onSetStatusCallback!=null)
                    onSetStatusCallback(this, AllTypes.CHATUSER_STUDENT);
                hideMenu();
            });
            
            onSetGuest?.onClick.RemoveAllListeners();            
            onSetGuest?.onClick.AddListener(()=>{
                onSetGuest.interactable=false;
                if(onSetStatusCallback!=null)
                    onSetStatusCallback(this, AllTypes.CHATUSER_GUEST);
                hideMenu();
            });
        }
        else
        {
            onSetAdmin?.gameObject.SetActive(false);
            onSetStudent?.gameObject.SetActive(false);
            onSetGuest?.gameObject.SetActive(false);
        }
        // Menu listeners are only wired for chat members, since every menu action needs a
        // membership.
        if (chatUser!=null)
        {
            onMenu?.onClick.RemoveAllListeners();
            onMenu?.onClick.AddListener(()=>{
                if (menu != null)
                {
                    if(menu.gameObject.activeSelf)
                        hideMenu();
                    else
                        showMenu();
                }
            });
            onMenuBack?.onClick.RemoveAllListeners();
            onMenuBack?.onClick.AddListener(()=>{
                hideMenu();
            });
        }
        // The menu button is hidden unless there is a membership and the viewer is an admin or
        // the member (who leaves through it).
        if (chatUser==null || (myStatus != AllTypes.CHATUSER_ADMIN && chatUser.user!=Main.User.id))
        {
            if (onMenu != null)
            {
                onMenu.gameObject.SetActive(false);
            }
        }
        else
        {
            onMenu?.gameObject.SetActive(true);
        }
        
        // Closes any menu left open from an earlier init before the row is reused.
        if (menu != null)
        {
            menu.gameObject.SetActive(false);
        }
        
        // Runs after the lists are set so that the texts and userSort match this init's data.
        update();
        onInfo?.onClick.RemoveAllListeners();
        onInfo?.onClick.AddListener(()=>{
            hideMenu();
            if(uid>0)
                WindowUserInfo.show(uid,"WindowUserInfo");
        });

        // Loads the avatar from globaluser only, so rows built from alluser alone still get this
        // call with a null user.
        Hud.getImageUser(iconUser,globaluser);
    }
    
    /// <summary>
    /// Fills the name, role and group texts from globaluser, or from alluser if there is none. A
    /// user with no membership is labelled with the student role. Example: group 2, subgroup 1,
    /// nickname Bob gives userSort = role text + "21Bob", so rows sort by role first. If both
    /// sources are null, the texts are set to empty and userSort keeps its old value.
    /// </summary>
    public void update()
    {
        string nickname = "";
        string role = "";
        string group = "";
        if (globaluser != null)
        {
            nickname = globaluser.name;
            if (chatUser != null)
            {
                role = AllTypes.getChatRoleText(chatUser.status);
            }
            else
            {
                role = AllTypes.getChatRoleText(AllTypes.CHATUSER_STUDENT);
            }
            
            group = AllTypes.getGroupText(globaluser.group, globaluser.subgroup);
            userSort = role + globaluser.group + globaluser.subgroup + nickname;
        }
        else if(alluser != null)
        {
            nickname = alluser.name;
            role = AllTypes.getChatRoleText(AllTypes.CHATUSER_STUDENT);
            group = AllTypes.getGroupText(alluser.group, alluser.subgroup);
            userSort = role + alluser.group + alluser.subgroup + nickname;
        }
        
        if (UserGroup!=null)
            UserGroup.text = group;
        if (UserName!=null)
            UserName.text=nickname;
        if (UserStatus != null)
            UserStatus.text = role;
    }

    private void showMenu()
    {
        if (menu != null)
        {
            // Actions disabled by an earlier tap (a removal not confirmed, a role set) are offered
            // again.
            foreach (Button b in new Button[] { onDelete, onSetAdmin, onSetStudent, onSetGuest })
                if (b != null) b.interactable = true;
            menu.gameObject.SetActive(true);
            // Reparenting lifts the menu out of the row's layout while it is shown; hideMenu must
            // undo this, or the menu stays under the window parent.
            menu.gameObject.transform.SetParent(Main.WindowParent);
        }
    }

    private void hideMenu()
    {
        if (menu != null)
        {
            menu.gameObject.SetActive(false);
            // Moves the menu back under the row so it is moved and destroyed together with it.
            menu.gameObject.transform.SetParent(gameObject.transform);
        }
    }
}
