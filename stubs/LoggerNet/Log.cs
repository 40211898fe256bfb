// Stand-in for the LoggerNet logging library: a small working replacement written for this
// project. Lines go to one file, filtered by a severity mask; the file is started anew when it
// grows past mMaxSize kilobytes.
using System;
using System.IO;

namespace LoggerNet
{
    public static class Log
    {
        [Flags]
        public enum Severity
        {
            Error = 1,
            Info = 2,
            Debug = 4,
            Trace = 8,
            Exception = 16,
            ALL = 0xFFFF,
            All = ALL
        }

        /// <summary>
        /// The largest size of the log file, in kilobytes
        /// </summary>
        public static int mMaxSize = 2048;

        private static readonly object _lock = new object();
        private static string _fileName;
        private static int _mask = (int)Severity.ALL;

        public static void Init(string fileName, Severity severity, int level)
        {
            lock (_lock)
            {
                _fileName = fileName;
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            SetSeverityLevel(severity, level);
        }

        /// <summary>
        /// Keeps the severities that are both in the given set and in the level mask
        /// </summary>
        public static void SetSeverityLevel(Severity severity, int level)
        {
            _mask = (int)severity & level;
        }

        public static void Error(string message) { Write(Severity.Error, message); }

        public static void Info(string message) { Write(Severity.Info, message); }

        public static void Debug(string message) { Write(Severity.Debug, message); }

        public static void Trace(string message) { Write(Severity.Trace, message); }

        public static void Exception(Exception e) { Write(Severity.Exception, e.ToString()); }

        private static void Write(Severity severity, string message)
        {
            if ((_mask & (int)severity) == 0 || _fileName == null)
            {
                return;
            }
            lock (_lock)
            {
                try
                {
                    var file = new FileInfo(_fileName);
                    bool full = mMaxSize > 0 && file.Exists && file.Length > mMaxSize * 1024L;
                    using (var writer = new StreamWriter(_fileName, !full))
                    {
                        writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, severity, message);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
