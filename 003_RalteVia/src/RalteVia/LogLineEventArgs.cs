using System;

namespace RalteVia
{
    /// <summary>
    /// Carries one line of a run's log.
    /// </summary>
    public class LogLineEventArgs : EventArgs
    {
        public LogLineEventArgs(string logLine)
        {
            LogLine = logLine;
        }

        public string LogLine { get; private set; }
    }
}
