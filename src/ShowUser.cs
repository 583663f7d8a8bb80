/*
 * Fills a user row from either a GlobalUser or an AllUser with name, group, role and picture, and
 * binds the select button to a callback that receives that user. The GlobalUser path redraws
 * through updateFromGlobal, which setGlobal reuses. The AllUser path fills the texts itself and
 * resolves the matching GlobalUser only when the entry has a linked user. getUserId and
 * getUserCode read that GlobalUser and fall back to 0 and an empty string.
 */
using System;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ShowUser : MonoBehaviour
{
    private GlobalUser globUser;
    private AllUser allUser = null;
    
    public TMP_Text txtNum;
    public ImageStreaming imgUser;
    public TMP_Text UserName;
    public TMP_Text UserStatus;
    public TMP_Text UserGroup;
    public Button onSelect;
    
    public string userSort;
    public string userSortName;
    public string userCode;
    public ShowParLine parLine;
    
    // AllUsers
    public void init(GlobalUser _user, System.Action<GlobalUser> onSelectCallback = null)
    {
        globUser = _user;
        if(_user!=null)
            userCode = _user.code;
        onSelect?.onClick.RemoveAllListeners();
        // The callback reads the globUser field at click time, so a later setGlobal changes which
        // user it receives.
        onSelect?.onClick.AddListener(delegate
        {
            if (onSelectCallback != null)
            {
                onSelectCallback(globUser);
            }
        });
          
        updateFromGlobal();
        
        if (globUser != null)
        {
            userSort = globUser.group + globUser.subgroup + globUser.name;
            userSortName = globUser.name;
        }
    }
    
    // AllUsers
    public void init(AllUser _user, System.Action<AllUser> onSelectCallback = null)
    {
        // A null AllUser leaves the row untouched.
        if (_user == null) return;
        allUser = _user;
        userCode = _user.code;
        if (UserName != null)
        {
            UserName.text = allUser.name;
        }

        if (UserGroup != null)
        {
            UserGroup.text = AllTypes.getGroupText(allUser.group, allUser.subgroup);
        }

        if (UserStatus != null)
            UserStatus.text = AllTypes.getRoleText(allUser.role);

        if (onSelect != null)
        {
            onSelect.onClick.RemoveAllListeners();
            onSelect.onClick.AddListener(delegate
            {
                if (onSelectCallback != null)
                {
                    onSelectCallback(allUser);
                }
            });
        }
        if (allUser.user != null)
        {
            // The picture is loaded only through the global user. An entry without a linked user
            // keeps the previous image and the previous globUser.
            globUser = Main.User.globalUsers[allUser.user.id];
            Hud.getImageUser(imgUser, globUser);
        }
        
        userSort = allUser.group + allUser.subgroup + allUser.name;
        userSortName = allUser.name;
    }
    
    public void setNum(int num)
    {
        if(txtNum!=null)
            txtNum.text = num.ToString();
    }
    
    public void setGlobal(GlobalUser _user)
    {
        globUser = _user;
        updateFromGlobal();
    }

    public void updateFromGlobal()
    {
        if (globUser != null)
        {
            if (UserName != null)
            {
                UserName.text = globUser.name;
                // Admins also see the login on a second line.
                if(Main.User.isAdmin)
                    UserName.text += "\n"+globUser.login;
            }

            if (UserGroup != null)
            {
                UserGroup.text = AllTypes.getGroupText(globUser.group, globUser.subgroup);
            }

            if (UserStatus != null)
                UserStatus.text = AllTypes.getRoleText(globUser.role);

            Hud.getImageUser(imgUser, globUser);
        }
    }

    /// <summary>
    /// The 0 and empty-string fallbacks mark a row with no global user. An AllUser row without a
    /// linked user returns them even though userCode is set.
    /// </summary>
    public int getUserId()
    {
        if (globUser != null)
            return globUser.id;
        return 0;
    }
    
    public string getUserCode()
    {
        if (globUser != null)
            return globUser.code;
        return "";
    }
}
