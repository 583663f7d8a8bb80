using System.Collections.Generic;
using UnityEngine;
using Logic;

/// <summary>
/// Local notifications shown by the device while the app is in the background. Nothing is shown in
/// this build: the pending notifications are kept and logged.
/// </summary>
public class GameNotification
{
    private static bool chanelInited = false;
    private static List<string> pending = new List<string>();

    public static void InitChanel()
    {
        chanelInited = true;
        Debug.Log("Notify: channel created");
    }

    /// <summary>
    /// Schedules a reminder about the chats with unread messages; none is scheduled when all are
    /// read.
    /// </summary>
    public static void SendNotify()
    {
        if (!chanelInited)
        {
            InitChanel();
        }

        int cnt = 0;
        foreach (var chat in Main.User.chats.All.Values)
        {
            if (chat.notReaded)
            {
                cnt++;
            }
        }
        if (cnt == 0)
        {
            return;
        }

        string text = "Непрочитанные сообщения в чатах: " + cnt;
        pending.Add(text);
        Debug.Log("Notify: " + text);
    }

    public static void ClearAllNotify()
    {
        if (pending.Count > 0)
        {
            Debug.Log("Notify: cleared " + pending.Count);
        }
        pending.Clear();
    }
}
