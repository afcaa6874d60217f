// Stand-in for the Signal Studio host framework: the log window, here the console's standard error.
using System;
using System.Diagnostics;
using System.Globalization;

namespace SignalStudio
{
    /// <summary>
    /// Writes log lines, each with its level, to standard error.
    /// </summary>
    public class Log
    {
        public void WriteLine(string message)
        {
            WriteLine(TraceLevel.Info, message);
        }

        public void WriteLine(TraceLevel level, string message)
        {
            Console.Error.WriteLine(level + ": " + message);
        }

        public void Warning(string message)
        {
            WriteLine(TraceLevel.Warning, message);
        }

        public void Info(string format, params object[] args)
        {
            WriteLine(TraceLevel.Info, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Error(Exception exception)
        {
            WriteLine(TraceLevel.Error, exception.Message);
        }
    }
}
