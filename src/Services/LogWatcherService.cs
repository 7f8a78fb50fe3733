namespace Logiciel_Assistant_LOL.Services;

/// <summary>Traces de diagnostic de l'overlay, dans le journal existant (<see cref="Logger"/>).</summary>
internal static class LogWatcherService
{
    internal static void LogDebug(string message) => Logger.Log("debug", message);
}
