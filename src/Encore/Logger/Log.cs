/*
 * Formats each log entry as one line and writes it through Trace, so the listeners configured for
 * System.Diagnostics receive it. Every public method picks a level and hands its message, optional
 * exception and optional source type to Write, and no level is filtered out here.
 */
using System;
using System.Diagnostics;

namespace Encore.Logger
{
    /// <summary>
    /// Writes the business layer's log through System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        #region Methods

        public static void LogDebug(string message, Type type)
        {
            Write("DEBUG", message, null, type);
        }

        public static void LogInfo(string message)
        {
            Write("INFO", message, null, null);
        }

        public static void LogWarn(string message, System.Exception exception, Type type)
        {
            Write("WARN", message, exception, type);
        }

        public static void LogError(string message, Type type)
        {
            Write("ERROR", message, null, type);
        }

        public static void LogError(string message, System.Exception exception, Type type)
        {
            Write("ERROR", message, exception, type);
        }

        public static void LogError(System.Exception exception, Type type)
        {
            Write("ERROR", exception.Message, exception, type);
        }

        /// <summary>
        /// The {0:u} pattern gives a sortable UTC stamp ending in Z. A null type logs under
        /// "Encore", and an exception follows on its own line as its ToString, stack trace
        /// included.
        /// </summary>
        private static void Write(string level, string message, System.Exception exception, Type type)
        {
            string source = type != null ? type.FullName : "Encore";
            Trace.WriteLine(string.Format("{0:u} {1} {2}: {3}{4}", DateTime.UtcNow, level, source, message,
                exception != null ? Environment.NewLine + exception : string.Empty));
        }

        #endregion
    }
}
