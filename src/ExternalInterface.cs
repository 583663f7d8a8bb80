using System;
using UnityEngine;

/// <summary>
/// Link to the web page that hosts the WebGL build. No page hosts this build, so the game counts as
/// loaded at once and gets the built-in init object.
/// </summary>
public class ExternalInterface
{
    public static void onGameLoaded(Func<object, object> callback)
    {
        Debug.Log("ExternalInterface: game loaded");
        if (callback != null)
        {
            callback(Settings.getFakeInitObject());
        }
    }
}
