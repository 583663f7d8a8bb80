using UnityEngine;

public class SimpleBarcodeScanner : MonoBehaviour
{
    public static bool isFound = false;

    public static bool needFound = false;


    void Update()
    {
        // Both flags must be set, and returnBarCode clears needFound, so this runs once per
        // request.
        if (needFound && isFound)
        {
            returnBarCode();
        }
    }

    private static System.Action onRead;

    // The AR camera opens on the target loaded from url; callback runs once the camera finds it.
    public static void readBarCode(string url, System.Action callback)
    {
        onRead = callback;
        isFound = false;
        needFound = true;
        Logic.Main.Instance.ArCamera.gameObject.SetActive(true);
        Logic.Main.Instance.FromWeb.load(url, () =>
            Logic.Main.Instance.ArCamera.GetComponent<ImageTracking.ImageTracker>().track(Logic.Main.Instance.FromWeb.target, () => { isFound = true; }));
    }

    public static void returnBarCode()
    {
        needFound = false;
        Logic.Main.Instance.ArCamera.gameObject.SetActive(false);
        // Closed by the return button before the target was found: nothing is read.
        if (isFound && onRead != null)
            onRead();
        onRead = null;
    }
}
