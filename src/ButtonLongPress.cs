using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Fires onLongPress once when the pointer is held down on the object for holdTime seconds;
/// releasing earlier cancels it.
/// </summary>
public class ButtonLongPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float holdTime = 1f;
    public UnityEvent onLongPress = new UnityEvent();

    private bool pressed = false;
    private float pressTime;

    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
        pressTime = Time.time;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
    }

    void Update()
    {
        if (pressed && Time.time - pressTime >= holdTime)
        {
            // Cleared first, so a listener that opens a window does not get a second call.
            pressed = false;
            onLongPress.Invoke();
        }
    }

    void OnDisable()
    {
        pressed = false;
    }
}
