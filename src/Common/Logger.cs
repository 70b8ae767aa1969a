using System;
using System.IO;
using System.Threading;

namespace BrilaLix.renviNo.Common
{
    /// <summary>
    /// Appends timestamped lines to one log file; the UI thread and the worker thread both log.
    /// </summary>
    public static class Logger
    {
        static readonly object sLock = new object();
        static string sLogFile;
        static string sName;

        public static void InitLogAtPath(string path, string name)
        {
            sLogFile = path;
            sName = name;
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        /// <summary>
        /// A message with no args is written as it is, so it may hold braces.
        /// </summary>
        private static void Write(string level, string format, object[] args)
        {
            string message = args.Length == 0 ? format : string.Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}: {4}{5}", DateTime.Now, sName,
                                        Thread.CurrentThread.ManagedThreadId, level, message, Environment.NewLine);
            lock (sLock)
            {
                File.AppendAllText(sLogFile, line);
            }
        }
    }
}
