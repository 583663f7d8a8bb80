/*
 * Fills one study-plan row from a PlanSubject (semester, name, zet value and control form) and
 * keeps a callback that onClick hands the subject to. init also looks for a chat named like the
 * subject and shows the chat button only when one is found. onGoChat switches the HUD to that chat
 * and closes all windows.
 */
using System;
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowPlanSubject : MonoBehaviour {
    public TMP_Text sem;
    public TMP_Text name;
    public TMP_Text zet;
    public TMP_Text control;
    public Button btnGoChat;
    
    private ChatData curChat;
    
    private PlanSubject subj = null;
    private Action<PlanSubject> clickAction = null;
    
    public void init(PlanSubject _subj, Action<PlanSubject> _onClick)
    {
        subj = _subj;
        sem.text = subj.semestr.ToString() + "\nсем";
        name.text = subj.name;
        zet.text = subj.zet.ToString() + " зет\n";
        control.text = subj.controlName();
        clickAction = _onClick;

        // The chat is matched by the subject's name, and a null result hides the chat button
        // further down.
        curChat = Main.User.chats.getChatByName(subj.name, null);
        // Clearing first stops repeated init calls on a reused row from stacking several handlers.
        btnGoChat.onClick.RemoveAllListeners();
        btnGoChat.onClick.AddListener(onGoChat
        );
        btnGoChat.gameObject.SetActive(curChat != null);
    }


    private void onGoChat()
    {
        if (curChat != null)
        {
            Main.Hud.onClearChats();
            Main.Hud.curTypeRight = AllTypes.CHAT_PANEL_CONTENT;
            Main.Hud.CurCategoryChats = AllTypes.CATEGORY_CHAT_DISC;
            Main.Hud.onShowChats(true, false);
            Main.Hud.onChatClick(curChat, null);
            
            CommonWindow.CloseAllWindows();
        }
    }
    
    public void onClick()
    {
        if (clickAction != null)
            clickAction(subj);
    }
}
