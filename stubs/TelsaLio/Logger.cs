/*
 * Stand-in for TelsaLio's Logger: Logger.Default.Log writes each message, with its flag and
 * time, to System.Diagnostics.Trace.
 */
using System;
using System.Diagnostics;

namespace TelsaLio
{
    [Flags]
    public enum LoggerFlags
    {
        None = 0,
        SendException = 1,
        CriticalException = 2
    }

    public class Logger
    {
        public static Logger Default { get; } = new Logger();

        public void Log(LoggerFlags flags, string message)
        {
            Trace.WriteLine(string.Format("{0:O} [{1}] {2}", DateTime.Now, flags, message));
        }
    }
}
