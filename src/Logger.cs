/*
 * Appends log entries to one text file per day and per log type. Each entry holds a separator, the
 * type and a timestamp, then the optional message, then the exception's message, target site,
 * stack trace and inner exception. A lock serialises the appends so entries from different threads
 * do not interleave.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace DALLALIN.RMS.LicenseKey
{
    public static class Logger
    {
        private static object sync = new object();
        /// <summary>
        /// A path without a colon is treated as relative to the application base directory; an
        /// empty one falls back to Log\LicenseKey.
        /// </summary>
        public static string configPath;
        private static string getLogFilePath(ELogType logType)
        {
            if (string.IsNullOrEmpty(configPath))
            {
                configPath = @"Log\LicenseKey";
            }

            string logPath = configPath;

            if (configPath.IndexOf(":") == -1)
            {
                logPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configPath);
            }

            DateTime date = System.DateTime.Today;

            // The directory is checked and created on every call, before the write lock is taken.
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            // The file name is today's date as yyyy_MM_dd, an underscore, the type name and .txt,
            // for example yyyy_MM_dd_Error.txt.
            return logPath + "\\" + date.ToString("yyyy_MM_dd") + "_" + logType.ToString() + ".txt";
        }

        public static void Log(ELogType logType, Exception exp)
        {
            Log(logType, exp, "");
        }

        public static void Log(ELogType logType, string msg)
        {
            Log(logType, null, msg);
        }

        public static void Log(ELogType logType, Exception exp, string msg)
        {
            string path = getLogFilePath(logType);
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n---------------------------------------------------\r\n");
            sb.Append("日志类型:" + logType.ToString() + "\t\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (!string.IsNullOrEmpty(msg))
            {
                sb.Append("\r\n");
                sb.Append(msg);
            }
            if (exp != null)
            {
                sb.Append("\r\n");
                sb.Append(exp.Message + "\r\n");
                sb.Append(exp.TargetSite + "\r\n");
                sb.Append(exp.StackTrace + "\r\n");
                if (exp.InnerException != null)
                {
                    sb.Append(exp.InnerException + "\r\n");
                }
            }

            sb.Append("\r\n---------------------------------------------------\r\n");

            lock (sync)
            {
                // AppendAllText creates the file on first use. I/O errors are not caught, so they
                // reach the caller of Log.
                File.AppendAllText(path, sb.ToString());
            }
        }
    }
}
