using System;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>Journal de diagnostic : écrit dans le journal existant (<see cref="UpdateLog"/>).</summary>
    internal static class Logger
    {
        internal static void Log(string category, string message, bool consoleToo = false)
        {
            UpdateLog.Write(category, message);
            if (consoleToo) { Console.WriteLine($"[{category}] {message}"); }
        }
    }
}
