/*
 * Funnels every log call into one formatted line passed to FileLogger.Log, with the level
 * Information when there is no exception and Error when there is one.
 */
using System;
using System.Diagnostics;

namespace ValtaLor.T4RDock.Services.Logger
{
    /// <summary>
    /// The dock's log, written through <see cref="FileLogger"/>
    /// </summary>
    public static class LoggerInternal
    {
        public static void WriteLine(string message)
        {
            WriteLine(message, null, SourceLevels.Information);
        }

        public static void WriteLine(Exception ex)
        {
            WriteLine(ex?.Message, ex, SourceLevels.Error);
        }

        public static void WriteLine(string message, Exception ex)
        {
            WriteLine(message, ex, SourceLevels.Error);
        }

        public static void WriteLine(string message, Exception ex, SourceLevels level)
        {
            // The line holds a sortable local timestamp, the level and the message, with the
            // exception's full text after a line break.
            FileLogger.Log($"{DateTime.Now:s} {level}: {message}{(ex == null ? "" : Environment.NewLine + ex)}");
        }
    }
}
