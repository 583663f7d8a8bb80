using System;
using Assets.Scripts.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the library search: cover, number, title, author, year, pages and the bibliographic
/// record. btnClick opens the book, btnSelect picks it for the caller.
/// </summary>
public class ShowBookLan : MonoBehaviour
{
    public ImageStreaming cover;
    public TMP_Text numText;
    public TMP_Text titleText;
    public TMP_Text authorText;
    public TMP_Text yearText;
    public TMP_Text pagesText;
    public TMP_Text descText;
    public Button btnClick;
    public Button btnSelect;

    private BookLan book;

    public void init(BookLan _book, int num, Action<BookLan> onClick, Action<BookLan> onSelect)
    {
        book = _book;

        if (cover != null && !BaseUtils.isStringEmpty(book.coverUrl))
            cover.setUrl = book.coverUrl;
        if (numText != null)
            numText.text = num.ToString();
        if (titleText != null)
            titleText.text = book.title;
        if (authorText != null)
            authorText.text = book.author;
        if (yearText != null)
            yearText.text = book.year;
        if (pagesText != null)
            pagesText.text = book.pages > 0 ? book.pages.ToString() + " " + Translate.getText("стр.") : "";
        if (descText != null)
            descText.text = book.getDescr();

        btnClick?.onClick.RemoveAllListeners();
        btnClick?.onClick.AddListener(() =>
        {
            if (onClick != null)
                onClick(book);
        });

        // Without a select callback the row only opens the book.
        btnSelect?.gameObject.SetActive(onSelect != null);
        btnSelect?.onClick.RemoveAllListeners();
        btnSelect?.onClick.AddListener(() =>
        {
            if (onSelect != null)
                onSelect(book);
        });
    }
}
