/*
 * Chat preview for a vacancy that also shows the organisation name stored in the chat's JSON.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Logic;

public class ShowChatVacancy : ShowChat
{
    public TMP_Text orgName;

    public override void init(ChatData _chat)
    {
        base.init(_chat);
        // Runs after base.init so the common chat fields are set first; reads the "org" key as a
        // string.
        orgName.text=(string)_chat.dataJSON["org"];
    }
}
