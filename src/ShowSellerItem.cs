/*
 * Shows one market item, looked up by id in the user's item store, together with a count, and
 * wires the edit button to open the market editor for that item. onUpdate redraws the texts and
 * can be called again after an edit.
 */
using System;
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowSellerItem : MonoBehaviour
{
    private MarketItem item;
    private int count;

    public TMP_Text Header;
    public TMP_Text Text;
    public TMP_Text Count;

    public Button btnEdit;

    public void init(int id, int _count)
    {
        item = Main.User.items.getItem(id);
        count = _count;
        if (btnEdit != null)
        {
            btnEdit.onClick.RemoveAllListeners();
            btnEdit.onClick.AddListener((delegate

            {
                WindowEditMarket.show(item, null);
            }));
        }
        onUpdate();
    }

    public void onUpdate()
    {
        if (Header != null) 
            Header.text = item.header;
        // Line breaks and <br> tags become spaces, so the description is shown as one line.
        string txt = item.text.Replace("\n", " ");
        txt = txt.Replace("\r", " ");
        txt = txt.Replace("<br>", " ");
        if (Text != null) 
            Text.text = txt;
        if (Count != null)
            Count.text = count.ToString() + " шт";
    }
}
