using System;

/// <summary>
/// The game's log wrapper; forwards to UnityEngine.Debug.
/// </summary>
public static class Debug
{
    public static void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    /// <summary>
    /// The second argument is the error's code; it goes into the log line.
    /// </summary>
    public static void LogError(object message, int code)
    {
        UnityEngine.Debug.LogError(message + " (" + code + ")");
    }

    /// <summary>
    /// Logs exceptions that nothing caught.
    /// </summary>
    public static void SetupExceptionHandling()
    {
        AppDomain.CurrentDomain.UnhandledException += (sender, e) => LogError(e.ExceptionObject);
    }
}
