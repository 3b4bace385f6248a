// Stand-in for the AndroidLocalNotification plug-in: no Android here, so it logs what it would schedule, show or cancel.
using UnityEngine;

public static class AndroidLocalNotification
{
    public static void SendNotification(int id, long delayMs, string title, string message)
    {
        Debug.Log("AndroidLocalNotification: schedule #" + id + " in " + delayMs + " ms: " + title + " / " + message);
    }

    public static void SendNotification(long delayMs, string title, string message)
    {
        Debug.Log("AndroidLocalNotification: schedule in " + delayMs + " ms: " + title + " / " + message);
    }

    public static void ToastNotification(string message, int durationMs)
    {
        Debug.Log("AndroidLocalNotification: toast for " + durationMs + " ms: " + message);
    }

    public static void CancelNotification(int id)
    {
        Debug.Log("AndroidLocalNotification: cancel #" + id);
    }
}
