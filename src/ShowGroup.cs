/*
 * Button for one user group. It shows a display name and hands a group string to the caller's
 * select callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShowGroup : MonoBehaviour
{
    public Button onSelect;
    public TMP_Text Name;
    string group;
    
    /// <summary>
    /// Names in the user's own groups are shown as they are; names in extraGroups are shown by
    /// their mapped text. Colons are stripped from the display only, so the callback gets the
    /// original key.
    /// </summary>
    public void init(string _group, Action<string> onSelectCallback)
    {
        group = _group;
        if (Logic.Main.User.groups.ContainsKey(group))
        {
            Name.text = group.Replace(":", "");
        }
        else if (Logic.Main.User.extraGroups.ContainsKey(group))
        {
            Name.text = Logic.Main.User.extraGroups[group].Replace(":", "");
        }
        else
        {
            Name.text = group.Replace(":", "");
        }
        
        onSelect?.onClick.RemoveAllListeners();
        onSelect?.onClick.AddListener(()=>{
            if(onSelectCallback!=null)
                onSelectCallback(group);
        });
    }
    
    /// <summary>
    /// Overload for a button whose label is already set: the callback gets the current label text,
    /// read at click time.
    /// </summary>
    public void init(Action<string> onSelectCallback)
    {
        onSelect?.onClick.RemoveAllListeners();
        onSelect?.onClick.AddListener(()=>{
            if(onSelectCallback!=null && Name!=null)
                onSelectCallback(Name.text);
        });
    }
}
