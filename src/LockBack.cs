/*
 * Calls an assignable callback when this object is clicked. The image's alpha hit threshold is set
 * to zero, so even transparent pixels receive clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;

public class LockBack : MonoBehaviour,IPointerClickHandler
{
    public Image image;
    public Action callback;

    void Start()
    {
        image.alphaHitTestMinimumThreshold = 0f;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (callback != null) callback();
    }

    void OnMouseDown()
    {

    }
}
