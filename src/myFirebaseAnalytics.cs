using UnityEngine;

/// <summary>
/// Analytics events. No analytics service is reachable in this build, so each event is only logged.
/// </summary>
public class myFirebaseAnalytics
{
    public static void LogEvent(string name, string parameterName, string parameterValue)
    {
        Debug.Log("Analytics: " + name + " " + parameterName + "=" + parameterValue);
    }
}
