using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace SelsaRix.InternalLogger
{
    /// <summary>
    /// The project's log. Init points it at a folder and a level: 0 writes nothing, 1 writes Debug
    /// and above, 2 and more also write Trace. Warnings and errors are counted at every level, so
    /// callers can tell whether a run had problems.
    /// </summary>
    public static class Log
    {
        private const string LogLinkName = "Log file";
        private static readonly object locker = new object();
        private static string logFolder = Path.Combine(Path.GetTempPath(), "SelsaRix", "logs");
        private static int logLevel = 1;
        private static int warnCount, errorCount, fatalCount;

        public static int WarnMessageCount => warnCount;
        public static int ErrorMessageCount => errorCount;
        public static int FatalMessageCount => fatalCount;

        /// <summary>
        /// Log files go to the "logs" folder under the given one; the counters start again at zero.
        /// </summary>
        public static void Init(string folder, int level)
        {
            lock (locker)
            {
                if (!string.IsNullOrEmpty(folder))
                    logFolder = Path.Combine(folder, "logs");
                logLevel = level;
                warnCount = errorCount = fatalCount = 0;
            }
        }

        public static void Trace(string format, params object[] args) => Write(2, "TRACE", null, format, args);
        public static void Debug(string format, params object[] args) => Write(1, "DEBUG", null, format, args);
        public static void Debug(Exception ex, string format, params object[] args) => Write(1, "DEBUG", ex, format, args);
        public static void Info(string format, params object[] args) => Write(1, "INFO", null, format, args);

        public static void Warn(string format, params object[] args) => Warn(null, format, args);
        public static void Warn(Exception ex, string format, params object[] args)
        {
            Interlocked.Increment(ref warnCount);
            Write(1, "WARN", ex, format, args);
        }

        public static void Error(string format, params object[] args) => Error(null, format, args);
        public static void Error(Exception ex, string format, params object[] args)
        {
            Interlocked.Increment(ref errorCount);
            Write(1, "ERROR", ex, format, args);
        }

        /// <summary>
        /// Part-number generation keeps its own report beside the main log.
        /// </summary>
        public static void InfoPartNumberReport(string message)
        {
            Info(message);
            Append(GetPnLogPath(), message);
        }

        public static string GetLogFilePath() => Path.Combine(logFolder, $"SelsaRix_{DateTime.Now:yyyyMMdd}.log");

        /// <summary>
        /// The same file as GetLogFilePath, for callers that show it in their own dialog.
        /// </summary>
        public static string GetLogFilePath1() => GetLogFilePath();

        public static List<Tuple<string, string>> GetLogFilePath(List<Tuple<string, string>> links)
        {
            links = links ?? new List<Tuple<string, string>>();
            links.Add(new Tuple<string, string>(LogLinkName, GetLogFilePath()));
            return links;
        }

        public static List<Tuple<string, string, string>> GetLogFilePath(List<Tuple<string, string, string>> links)
        {
            links = links ?? new List<Tuple<string, string, string>>();
            links.Add(new Tuple<string, string, string>(LogLinkName, GetLogFilePath(), "Log: "));
            return links;
        }

        /// <summary>
        /// A link list holding only the log, for message dialogs that show links.
        /// </summary>
        public static List<Tuple<string, string>> GetLogFilePath(bool showDialog) => GetLogFilePath((List<Tuple<string, string>>)null);

        public static List<Tuple<string, string>> GetPnLogFilePath(List<Tuple<string, string>> links)
        {
            links = links ?? new List<Tuple<string, string>>();
            links.Add(new Tuple<string, string>("Part number report", GetPnLogPath()));
            return links;
        }

        private static string GetPnLogPath() => Path.Combine(logFolder, $"SelsaRix_PartNumbers_{DateTime.Now:yyyyMMdd}.log");

        private static void Write(int level, string levelName, Exception ex, string format, object[] args)
        {
            if (logLevel < level)
                return;
            string message;
            try
            {
                message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                message = format;
            }
            if (ex != null)
                message += Environment.NewLine + ex;
            Append(GetLogFilePath(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{levelName}] {message}");
        }

        private static void Append(string path, string line)
        {
            lock (locker)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
