/*
 * Declares the logging calls used across the program. Error and Warn take an exception, a message
 * with an exception, or a message alone; the exception forms also take the caller's file, member
 * and line, which the compiler fills in through the caller-info attributes. LogLevel can change at
 * run time, and LogFailure reports a failed write.
 */
using System;
using System.Runtime.CompilerServices;

namespace wellevia.Logging
{
    /// <summary>
    /// Writes log entries at the chosen level and reports a failed write.
    /// </summary>
    internal interface ILogger
    {
        LogLevel LogLevel { get; set; }

        event EventHandler<LogFailureEventArgs>? LogFailure;

        void Error(Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Error(string message, Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Error(string message);

        void Warn(Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Warn(string message, Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0);

        void Warn(string message);

        void Info(string message);
    }
}
