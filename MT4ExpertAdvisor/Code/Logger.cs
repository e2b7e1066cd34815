using System;
using System.IO;

namespace MT4ExpertAdvisor.Code
{
    /// <summary>
    /// Appends timestamped lines to MT4ExpertAdvisor.log in the temp folder when logging is
    /// enabled in the registry.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void Log(string message)
        {
            if (!Config.LoggingEnabled)
                return;
            try
            {
                lock (_lock)
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "MT4ExpertAdvisor.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
