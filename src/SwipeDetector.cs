/*
 * Turns pointer and touch movement into direction events delivered through SwipeDetect as
 * direction, kind and perpendicular distance. fingerUp holds the start point and fingerDown the
 * latest one. checkSwipe fires "swipe" once the dominant axis passes SWIPE_THRESHOLD and then
 * moves the start to the current point, while checkAnim fires "anim" past ANIM_THRESHOLD without
 * moving it, so its events cover the whole drag. Detection runs only while no window is open and a
 * raycast at the mouse position hits an object on the "UI 2" layer, and touches take priority over
 * the mouse within a frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwipeDetector : MonoBehaviour
{
    public float SWIPE_THRESHOLD = 20f; 
    public float ANIM_THRESHOLD = 20f; 

    /// <summary>
    /// Overwritten in Start with the "UI 2" layer index, so the inspector value does not carry into
    /// play.
    /// </summary>
    public int UILayer = 0;

    private Vector2 fingerDown, fingerUp;

    public Action<string, string, float> SwipeDetect;

    /// <summary>
    /// When true, movement only drives checkAnim and swipes fire on release alone.
    /// </summary>
    public bool detectSwipeOnlyAfterRelease = false;

    private bool mouseDown = false;

    void Start()
    {
        UILayer = LayerMask.NameToLayer("UI 2");
    }

    void Update()
    {
        // While a window is open or the pointer is off that layer, both points and the press reset
        // and no event fires.
        if (CommonWindow.IsAnyWindowOpen() || !IsPointerOverUIElement())
        {
            fingerDown = Vector2.zero;
            fingerUp = Vector2.zero;
            mouseDown = false;

            return;
        }

        if (Input.touches.Length > 0)
        {
            bool res = IsPointerOverUIElement();

            // Every touch writes the same two points, so with several fingers the last one
            // processed in the frame sets them.
            foreach (Touch t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    fingerUp = t.position;
                    fingerDown = t.position;
                }
                if (t.phase == TouchPhase.Moved)
                {
                    fingerDown = t.position;

                    if (!detectSwipeOnlyAfterRelease)
                    {
                        checkSwipe();
                    }
                    checkAnim();

                }
                if (t.phase == TouchPhase.Ended)
                {
                    fingerDown = t.position;
                    checkSwipe();
                }
            }
            return;
        }

        if (Input.GetMouseButton(0))
        {
            // The first held frame only records the start; movement is measured from the next
            // frame on.
            if (!mouseDown)
            {
                fingerUp = (Vector2)Input.mousePosition;
                fingerDown = (Vector2)Input.mousePosition;
                mouseDown = true;
            }
            else
            {
                fingerDown = (Vector2)Input.mousePosition;
                if (!detectSwipeOnlyAfterRelease)
                {
                    checkSwipe();
                }
                checkAnim();

            }

        }
        else
        {
            // On release the last mouse position gets one final swipe check even when
            // detectSwipeOnlyAfterRelease is false.
            if (mouseDown)
            {
                mouseDown = false;
                fingerDown = (Vector2)Input.mousePosition;
                checkSwipe();
            }
        }
    }

    void checkAnim()
    {
        float _ver = verticalMove();

        float _hor = horizontalValMove();

        // Ties between the axes fire nothing; the delta passed on is the distance along the other
        // axis.
        if (_ver > ANIM_THRESHOLD && _ver > _hor)
        { // If the movement was up or down
            if ((fingerDown.y - fingerUp.y) > 0f)
            {
                OnSwipeUp("anim", _hor);
            }
            else if ((fingerDown.y - fingerUp.y) < 0f)
            {
                OnSwipeDown("anim", _hor);
            }
        }
        else if (_hor > ANIM_THRESHOLD && _hor > _ver)
        { // Horizontal movement

            if ((fingerDown.x - fingerUp.x) > 0f)
            {
                OnSwipeRight("anim", _ver);
            }
            else if ((fingerDown.x - fingerUp.x) < 0f)
            {
                OnSwipeLeft("anim", _ver);
            }
        }
    }

    void checkSwipe()
    {
        float _ver = verticalMove();

        float _hor = horizontalValMove();

        // Example with a threshold of 20: start (100,100) and current (130,110) give hor 30, above
        // 20, and ver 10, so "right" fires with delta 10 and the start becomes (130,110).
        if (_ver > SWIPE_THRESHOLD && _ver > _hor)
        { 
            if ((fingerDown.y - fingerUp.y) > 0f)
            {
                OnSwipeUp("swipe", _hor);
            }
            else if ((fingerDown.y - fingerUp.y) < 0f)
            {
                OnSwipeDown("swipe", _hor);
            }
            // Resetting the start makes the next swipe measure from here, so one long drag can
            // fire several swipes.
            fingerUp = fingerDown;
        }

        else if (_hor > SWIPE_THRESHOLD && _hor > _ver)
        { 
            if ((fingerDown.x - fingerUp.x) > 0f)
            {
                OnSwipeRight("swipe", _ver);
            }
            else if ((fingerDown.x - fingerUp.x) < 0f)
            {
                OnSwipeLeft("swipe", _ver);
            }
            fingerUp = fingerDown;
        }

    }

    float verticalMove()
    {
        return Mathf.Abs(fingerDown.y - fingerUp.y);
    }

    float horizontalValMove()
    {
        return Mathf.Abs(fingerDown.x - fingerUp.x);
    }

    void OnSwipeUp(string type, float delta)
    {
        if (SwipeDetect != null) SwipeDetect("up", type, delta);
    }

    void OnSwipeDown(string type, float delta)
    {
        if (SwipeDetect != null) SwipeDetect("down", type, delta);
    }
    void OnSwipeLeft(string type, float delta)
    {
        if (SwipeDetect != null) SwipeDetect("left", type, delta);
    }
    void OnSwipeRight(string type, float delta)
    {
        if (SwipeDetect != null) SwipeDetect("right", type, delta);
    }

    public bool IsPointerOverUIElement()
    {
        return IsPointerOverUIElement(GetEventSystemRaycastResults());
    }

    ///Returns 'true' if we touched or hovering on Unity UI element.
    private bool IsPointerOverUIElement(List<RaycastResult> eventSystemRaysastResults)
    {
        for (int index = 0; index < eventSystemRaysastResults.Count; index++)
        {
            RaycastResult curRaysastResult = eventSystemRaysastResults[index];

            // Only hits on UILayer count; hits on other layers are ignored even when they lie on
            // top.
            if (curRaysastResult.gameObject.layer == UILayer)
                return true;
        }
        return false;
    }


    ///Gets all event systen raycast results of current mouse or touch position.
    static PointerEventData ScreenPosToPointerData(Vector2 screenPos)
    {
        PointerEventData ped = new PointerEventData(EventSystem.current);
        ped.position = screenPos;
        return ped;
    }

    static List<RaycastResult> GetEventSystemRaycastResults()
    {
        List<RaycastResult> raysastResults = new List<RaycastResult>();
        // The ray uses Input.mousePosition for both mouse and touch frames.
        EventSystem.current.RaycastAll(ScreenPosToPointerData(Input.mousePosition), raysastResults);
        return raysastResults;
    }
}
