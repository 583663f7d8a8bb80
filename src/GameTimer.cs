using System;
using UnityEngine;

/// <summary>
/// The server clock as a Unix timestamp in seconds. Each server reply's "tm" sets it (see
/// User.update); between replies it runs on with the game clock. Before the first reply it is the
/// local clock.
/// </summary>
public static class GameTimer
{
    private static int serverTime;
    private static float syncedAt;
    private static bool synced;

    public static int get()
    {
        if (!synced)
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return serverTime + (int)Mathf.Max(0f, Time.realtimeSinceStartup - syncedAt);
    }

    /// <summary>
    /// A time of 0 or less (a missing or unreadable "tm") is ignored.
    /// </summary>
    public static void update(int time)
    {
        if (time <= 0)
            return;
        serverTime = time;
        syncedAt = Time.realtimeSinceStartup;
        synced = true;
    }
}
