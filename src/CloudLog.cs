using UnityEngine;

/// <summary>
/// The cloud client's log lines.
/// </summary>
public static class CloudLog
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
