/*
 * Extension methods that inset a stretched RectTransform from its anchors. Padding 10, 5 gives
 * offsetMin (10, 5) and offsetMax (-10, -5), which shrinks the rect by 10 on each side and 5 at
 * top and bottom.
 */
using UnityEngine;

public static class UIExtensions
{
    public static void SetPadding(this RectTransform rect, float horizontal, float vertical)
    {
        rect.offsetMax = new Vector2(-horizontal, -vertical);
        rect.offsetMin = new Vector2(horizontal, vertical);
    }

    public static void SetPadding(this RectTransform rect, float left, float top, float right, float bottom)
    {
        rect.offsetMax = new Vector2(-right, -top);
        rect.offsetMin = new Vector2(left, bottom);
    }
}
