/*
 * Stretches this object's RectTransform anchors over the screen safe area, once at Start.
 */
using UnityEngine;

public class SafeArea0 : MonoBehaviour {

    void Start()
    {
        UpdateSafeArea();
    }

    void UpdateSafeArea()
    {
        Rect Safe = Screen.safeArea;
        RectTransform LPanel = gameObject.GetComponent<RectTransform>();
 
        Vector2 anchorMin = Safe.position;
        Vector2 anchorMax = Safe.position + Safe.size;
 
        // Pixel corners become 0–1 anchors: a safe area starting at x 88 on a 2436-wide screen
        // gives 0.036.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
 
        LPanel.anchorMin = anchorMin;
        LPanel.anchorMax = anchorMax;
    }
}
