using System;
using Base;
using Logic;
using Paroxe.PdfRenderer;
using UnityEngine;

/// <summary>
/// PDF viewer window: opens a document from a web URL or a local file path in its PDFViewer.
/// The callback runs when the window closes.
/// </summary>
public class WindowViewPdf : CommonWindow
{
    public PDFViewer viewer;

    private string url;
    private PDFViewer.FileSourceType sourceType;

    public static WindowViewPdf show(string url, PDFViewer.FileSourceType type, Action callback = null, string pref = "WindowViewPdf")
    {
        // One viewer at a time; a second request while it is open is ignored.
        if (isWindowOpen(pref))
            return null;
        GameObject go = AssetManager.getWindowPrefab(pref, Main.WindowParent);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.localPosition = new Vector3(0, 0, 0);
        rect.localScale = new Vector3(1, 1, 1);
        WindowViewPdf window = go.GetComponent<WindowViewPdf>();
        window.name = pref;
        window.addBack(go);
        window.url = url;
        window.sourceType = type;
        window.close_callback = callback;
        WindowsArray.Add(window);
        window.onShow(true, false);
        return window;
    }

    public override void init()
    {
        base.init();

        if (sourceType == PDFViewer.FileSourceType.FilePath)
            viewer.LoadDocumentFromFile(url);
        else
            viewer.LoadDocumentFromWeb(url);

        if (header != null)
            header.text = viewer.FileName;
    }
}
