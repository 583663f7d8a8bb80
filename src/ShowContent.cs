/*
 * List row for one uploaded content item. init stores the item, wires select, open, info and
 * delete, and calls onUpdate to fill in the name, status, date and view count. Opening asks the
 * server for a PDF media URL and shows it in the PDF viewer. Deleting asks the server first and
 * then tells the caller the removed id through a callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;

using Logic;

using Paroxe.PdfRenderer;

public class ShowContent : MonoBehaviour
{
    Content content;

    public Button onSelect;
    public Button btnLoadFile;
    public Button btnInfo;
    public Button btnDelete;
    public TMP_Text name;
    public TMP_Text time;
    public TMP_Text view;
    public TMP_Text status;

    /// <summary>
    /// showSelect hides the select button when the list is not in picking mode; onDelete receives
    /// the content id after the server confirms removal.
    /// </summary>
    public void init(Content _content, bool showSelect, Action<Content> onSelectCallback, Action<int> onDelete)
    {
        content = _content;
        btnLoadFile?.onClick.RemoveAllListeners();
        btnLoadFile?.onClick.AddListener(onLoadClick);
        onSelect?.onClick.RemoveAllListeners();
        onSelect?.onClick.AddListener(()=>{
            if(onSelectCallback!=null)
                onSelectCallback(content);
        });
        onSelect.gameObject.SetActive(showSelect);
        btnInfo?.onClick.RemoveAllListeners();
        btnInfo?.onClick.AddListener(onInfoClick);

        if (btnDelete != null)
        {
            btnDelete.onClick.RemoveAllListeners();
            btnDelete.onClick.AddListener(() =>{
                // No failure handler is passed, so on an error the row stays and the caller is not
                // told.
                Queries.delContent(content.id,
                    (data) =>{
                        onDelete(content.id);
                    },
                    null
                );
            });

            // Only the uploader or a site admin sees the delete button.
            btnDelete.gameObject.SetActive(content.uid == Main.User.id || Main.User.isAdmin);
        }

        onUpdate();
    }
    
    public void onLoadClick()
    {
        // Uses the content id both as the media id and as the name argument, and asks for type
        // "pdf"; the returned url and type go straight to the viewer.
        Queries.loadMedia(content.id.ToString(),"content","",content.id.ToString(),"1","pdf",
            (url,type)=>{                                        
                WindowViewPdf.show((string)url,type,null,"WindowViewPdf");
            }
        );
    }

    public void onInfoClick()
    {
        WindowFindTaskContent.show(content);
    }
    
    public void onUpdate()
    {
        if (name!=null)
        {
            name.text = content.name;
        }
        if (status != null)
        {
            status.text = content.status;
        }
        
        if (time != null)
        {
            // Shows only the date, using the short date pattern of the device's current culture.
            time.text = BaseUtils.DateTimeToString(content.time,System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }
        
        if (view != null)
        {
            view.text = content.view.ToString();
        }
    }
}
