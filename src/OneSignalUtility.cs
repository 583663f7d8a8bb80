using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;

/// <summary>
/// Push messages through OneSignal. No push service is reachable in this build: the utility keeps
/// what it is given and logs what it would send. pushUserId stays empty, so no token is stored on
/// the server.
/// </summary>
public class OneSignalUtility
{
    public string pushUserId = "";

    private string externalId = "";
    private bool paused = false;
    private Dictionary<string, string> tags = new Dictionary<string, string>();

    public void InitOneSignal(string _externalId, Action callback)
    {
        externalId = _externalId;
        Debug.Log("OneSignal: init for " + externalId);
        if (callback != null)
        {
            callback();
        }
    }

    public void pauseNotification()
    {
        paused = true;
        Debug.Log("OneSignal: notifications paused");
    }

    public void activateNotification()
    {
        paused = false;
        Debug.Log("OneSignal: notifications active");
    }

    /// <summary>
    /// Tags are merged: a later value replaces the earlier one under the same key.
    /// </summary>
    public void setGroup(Dictionary<string, string> _tags)
    {
        foreach (var tag in _tags)
        {
            tags[tag.Key] = tag.Value;
            Debug.Log("OneSignal: tag " + tag.Key + " = " + tag.Value);
        }
    }

    /// <summary>
    /// The message would go to every member of the chat except the sender.
    /// </summary>
    public void PushMessage(ChatData chat, string mess)
    {
        if (paused || chat == null || chat.Users == null)
        {
            return;
        }

        List<string> to = new List<string>();
        foreach (var user in chat.Users.Keys)
        {
            if (user != Main.User.id)
            {
                to.Add("user" + user);
            }
        }
        if (to.Count == 0)
        {
            return;
        }
        Debug.Log("OneSignal: push \"" + chat.name + "\" to " + string.Join(",", to) + ": " + mess);
    }

    public void removeId()
    {
        Debug.Log("OneSignal: id removed for " + externalId);
        externalId = "";
        pushUserId = "";
        tags.Clear();
    }
}
