/*
 * Appends timestamped lines to a per-logger text file in the Log folder of the program directory,
 * and LogShow wraps that writer with fixed level names. Each write takes one shared lock, creates
 * the folder if needed, and appends level, message and any exception in a single call. Because of
 * this, threads of this process don't interleave their lines.
 */
using System;
using System.IO;
using GartaTix.Utility.Conf;

namespace GartaTix.Utility
{
    /// <summary>
    /// 日志文件：exe所在目录的Log文件夹下，按Logger名命名
    /// </summary>
    public static class Log
    {
        private static readonly object logLocker = new object();
        /// <summary>
        /// Defaults to LiveUpdate, which is the log file name the tests read back. SetLogger
        /// changes it for every later write.
        /// </summary>
        private static string loggerName = "LiveUpdate";

        public static void SetLogger(string name)
        {
            loggerName = name;
        }

        internal static void Write(string level, string message, Exception ex)
        {
            lock (logLocker)
            {
                string logDir = Path.Combine(SystemFilePath.DirBin, "Log");
                Directory.CreateDirectory(logDir);
                // A line holds the timestamp with milliseconds, the level in brackets and the
                // message, followed by the exception's ToString when one is given.
                File.AppendAllText(Path.Combine(logDir, loggerName + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + (ex == null ? "" : " " + ex) + Environment.NewLine);
            }
        }
    }
}

namespace GartaTix.Utility.Common
{
    /// <summary>
    /// 日志输出
    /// </summary>
    public static class LogShow
    {
        public static void Debug(string message)
        {
            Log.Write("DEBUG", message, null);
        }

        public static void Info(string message)
        {
            Log.Write("INFO", message, null);
        }

        public static void Info(string message, Exception ex)
        {
            Log.Write("INFO", message, ex);
        }

        public static void Error(string message, Exception ex)
        {
            Log.Write("ERROR", message, ex);
        }
    }
}
