/*
 * Shows the hand cursor while the pointer is over this object's collider, restoring the default on
 * exit.
 */
using UnityEngine;
using Logic;


public class myCursor : MonoBehaviour
{ 
    public void OnMouseEnter()
    {
        Debug.Log("Here 1");
        Cursor.SetCursor(Main.Instance.cursorHand, new Vector2(12,6), CursorMode.Auto);
    }
    public void OnMouseExit()
    {
        Debug.Log("Mouse exit 1");
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
