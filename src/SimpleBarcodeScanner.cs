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

    public static void readBarCode(string url, System.Action callback)
    {
    }

    public static void returnBarCode()
    {
        needFound = false;
    }
}
