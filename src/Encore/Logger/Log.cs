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

        /// <summary>Writes a debug message of a type.</summary>
        public static void LogDebug(string message, Type type)
        {
            Write("DEBUG", message, null, type);
        }

        /// <summary>Writes an information message.</summary>
        public static void LogInfo(string message)
        {
            Write("INFO", message, null, null);
        }

        /// <summary>Writes a warning with its exception.</summary>
        public static void LogWarn(string message, System.Exception exception, Type type)
        {
            Write("WARN", message, exception, type);
        }

        /// <summary>Writes an error message.</summary>
        public static void LogError(string message, Type type)
        {
            Write("ERROR", message, null, type);
        }

        /// <summary>Writes an error message with its exception.</summary>
        public static void LogError(string message, System.Exception exception, Type type)
        {
            Write("ERROR", message, exception, type);
        }

        /// <summary>Writes an exception as an error.</summary>
        public static void LogError(System.Exception exception, Type type)
        {
            Write("ERROR", exception.Message, exception, type);
        }

        private static void Write(string level, string message, System.Exception exception, Type type)
        {
            string source = type != null ? type.FullName : "Encore";
            Trace.WriteLine(string.Format("{0:u} {1} {2}: {3}{4}", DateTime.UtcNow, level, source, message,
                exception != null ? Environment.NewLine + exception : string.Empty));
        }

        #endregion
    }
}
