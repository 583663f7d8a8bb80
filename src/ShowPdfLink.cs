/*
 * Opens the url field as a web PDF in the PDF viewer window when btnLoad is clicked. init must run
 * first to bind the button.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Paroxe.PdfRenderer;

public class ShowPdfLink : MonoBehaviour
{
    public TMP_Text name;
    public string url;

    public Button btnLoad;

    public void init() {
        btnLoad?.onClick.RemoveAllListeners();
        btnLoad?.onClick.AddListener(onLoadClick);
    }

    public void onLoadClick() {
        WindowViewPdf.show(url, PDFViewer.FileSourceType.Web, null, "WindowViewPdf");
    }
}
