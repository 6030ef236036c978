/*
 * Writes timestamped log lines to a file without blocking callers. Each public method checks
 * LogLevel, formats one line and puts it on a thread-safe queue. A long-running task started by
 * the constructor takes lines off in order and appends them to the file. Write errors are reported
 * through LogFailure instead of being thrown. Exceptions are flattened into one line of distinct
 * messages from their inner exception chain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace wellevia.Logging
{
    internal class Logger : ILogger
    {
        private readonly string _logFile;
        private readonly string _pid;
        /// <summary>
        /// A default BlockingCollection is backed by a queue, so lines are written in the order
        /// they were added; callers and the writer task share it.
        /// </summary>
        private readonly BlockingCollection<string> _logQueue;

        internal Logger(string logFile, int pid)
        {
            _logFile = logFile;
            // Right-aligns the process id in five characters, so pid 42 becomes "   42" and the
            // columns line up.
            _pid = $"{pid,5}";
            _logQueue = [];
            // The writer gets its own long-running thread because it blocks while waiting for
            // lines; the task is not awaited.
            _ = Task.Factory.StartNew(() => WriteToFile(), TaskCreationOptions.LongRunning);
        }

        public LogLevel LogLevel { get; set; }

        public event EventHandler<LogFailureEventArgs>? LogFailure;

        public void Error(Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            // Errors and warnings are written at levels Errors and All. Only All also writes Info,
            // and None drops everything.
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                StringBuilder sb = new();
                // The leading newline puts the exception text on the line after the header.
                _ = sb.Append(Environment.NewLine).Append(AggregateMessages(exception));
                // Caller attributes fill in the source file, member and line number, and ?? covers
                // a caller that passes null explicitly.
                AddToQueue(sb.ToString(), "ERROR", memberClass ?? string.Empty, memberName ?? string.Empty, lineNumber);
            }
        }

        public void Error(string message, Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                StringBuilder sb = new();
                _ = sb.Append(message).Append(Environment.NewLine).Append(AggregateMessages(exception));
                AddToQueue(sb.ToString(), "ERROR", memberClass ?? string.Empty, memberName ?? string.Empty, lineNumber);
            }
        }

        public void Error(string message)
        {
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                // This overload takes no caller information, so it uses the shorter line format.
                AddToQueue(message, "ERROR");
            }
        }

        public void Warn(Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                StringBuilder sb = new();
                _ = sb.Append(Environment.NewLine).Append(AggregateMessages(exception));
                AddToQueue(sb.ToString(), "WARN", memberClass ?? string.Empty, memberName ?? string.Empty, lineNumber);
            }
        }

        public void Warn(string message, Exception exception, [CallerFilePath] string memberClass = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                StringBuilder sb = new();
                _ = sb.Append(message).Append(Environment.NewLine).Append(AggregateMessages(exception));
                AddToQueue(sb.ToString(), "WARN", memberClass ?? string.Empty, memberName ?? string.Empty, lineNumber);
            }
        }

        public void Warn(string message)
        {
            if (LogLevel == LogLevel.Errors || LogLevel == LogLevel.All)
            {
                AddToQueue(message, "WARN");
            }
        }

        public void Info(string message)
        {
            if (LogLevel == LogLevel.All)
            {
                AddToQueue(message, "INFO");
            }
        }

        private void WriteToFile()
        {
            while (!_logQueue.IsCompleted)
            {
                // Blocks until a line arrives. It returns false only once adding is completed and
                // nothing remains, which ends the loop.
                if (_logQueue.TryTake(out string? message, Timeout.Infinite))
                {
                    try
                    {
                        // Adds a newline only when the line lacks one, so each entry ends its own
                        // line with no blank lines in between.
                        if (message.EndsWith(Environment.NewLine))
                        {
                            File.AppendAllText(_logFile, message);
                        }
                        else
                        {
                            File.AppendAllText(_logFile, message + Environment.NewLine);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported, not thrown, so the writer thread keeps running
                        // and later lines can still be written; the failed line is not retried.
                        LogFailure?.Invoke(this, new LogFailureEventArgs(ex.Message));
                    }
                }
            }
        }

        private void AddToQueue(string message, string messageType, string memberClass, string memberName, int lineNumber)
        {
            // Line shape: local time with milliseconds and UTC offset, the padded pid, the type,
            // the caller's source file name without folder or extension (.../Logger.cs gives
            // Logger), the member, the line number, then the message.
            _ = _logQueue.TryAdd($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fffzzz")} [{_pid}] [{messageType}] [{Path.GetFileNameWithoutExtension(memberClass)}] [{memberName}] [{lineNumber}] {message}");
        }

        private void AddToQueue(string message, string messageType)
        {
            _ = _logQueue.TryAdd($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fffzzz")} [{_pid}] [{messageType}] {message}");
        }

        private string AggregateMessages(Exception ex)
        {
            List<string> list = [];
            foreach (Exception? inner in GetInnerExceptions(ex))
            {
                // An AggregateException's InnerException is also its first InnerExceptions entry,
                // so the same exception can be visited twice. This check keeps each distinct
                // message only once.
                if (!list.Contains(inner.Message))
                {
                    list.Add(inner.Message);
                }
            }
            // Example: an error with message "A" wrapping one with message "B" becomes "A B".
            return string.Join(" ", list);
        }

        private IEnumerable<Exception> GetInnerExceptions(Exception? ex, int maxDepth = 8)
        {
            if (ex != null)
            {
                // Depth guard: the top exception starts at 8 and each level down takes one, so at
                // most eight nested levels are read. In a chain of ten, the last two are skipped.
                if (maxDepth <= 0)
                {
                    yield break;
                }

                yield return ex;

                // Each inner exception of an AggregateException is walked with its own chain, then
                // InnerException is followed as for any exception.
                if (ex is AggregateException ae)
                {
                    foreach (Exception inner in ae.InnerExceptions.SelectMany(x => GetInnerExceptions(x, maxDepth - 1)))
                    {
                        yield return inner;
                    }
                }

                foreach (Exception inner in GetInnerExceptions(ex.InnerException, maxDepth - 1))
                {
                    yield return inner;
                }
            }
        }
    }
}
