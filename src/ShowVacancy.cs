/*
 * Renders a vacancy held as chat data. init keeps the ChatData and calls onUpdate, which copies
 * the name, description, picture and date into whichever fields are assigned. It also fills four
 * texts from the dataJSON keys cnd, treb, obaz and cont. The optional "link" entry decides whether
 * the link button opens that address or is hidden. onUpdate can be called again after the data
 * changes.
 */
using Assets.Scripts.Logic;
using Logic;
using Newtonsoft.Json;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowVacancy : MonoBehaviour
{
    protected ChatData chatData;
    public Button btnLink;

    public void init(ChatData _chat)
    {
        chatData = _chat;

        onUpdate();
    }
            
    public Image backImage;
    public ImageStreaming ChatImage;
    public TMP_Text name, desc, trebovan, condition, obazan, contact, chatStatus, ChatTime;
    public void onUpdate()
    {
        if (name != null)
        {
            name.text = chatData.name;
        }

        if (desc != null)
        {
            desc.text = chatData.desc;
        }

        if (condition != null)
        {
            condition.text = (string)chatData.dataJSON["cnd"];
        }
        if (trebovan != null)
        {
            trebovan.text = (string)chatData.dataJSON["treb"];
        }
        if (obazan != null)
        {
            obazan.text = (string)chatData.dataJSON["obaz"];
        }
        if (contact != null)
        {
            contact.text = (string)chatData.dataJSON["cont"];
        }

        if (ChatImage != null && chatData != null)
        {         
            ChatImage.setUrl = chatData.getImgUrl();
        }

        if (ChatTime != null)
        {
            // Uses the device culture's short date pattern, so the same time prints differently on
            // different locales.
            ChatTime.text = BaseUtils.DateTimeToString(chatData.time, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        if(btnLink != null)
        {
            // With a link present, the click reads the link again at click time; without one the
            // button is hidden, and nothing here sets it active again.
            if(chatData.dataJSON["link"] != null)
            {
                btnLink.onClick.RemoveAllListeners();
                btnLink.onClick.AddListener(() =>
                {
                    Application.OpenURL((string)chatData.dataJSON["link"]);                   
                });
            }
            else
            {
                btnLink.gameObject.SetActive(false);
            }
        }
    }
}
