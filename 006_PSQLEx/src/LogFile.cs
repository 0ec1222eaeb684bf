/*
 * Appends timestamped diagnostic lines to a file whose path is read once from a per-user registry
 * value; when the key or value is missing or empty, every Append call returns without writing for
 * the rest of the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace PSQLEx
{
    internal static class LogFile
    {
        private static String _logfilename;
        private static String _ptid;
        /// <summary>
        /// Set on the first Init call before the registry read, so a failed lookup is never retried
        /// and the result is cached for the process lifetime.
        /// </summary>
        private static Boolean _initialized;

        public static void Append(String message)
        {
            if (!Init())
            {
                return;
            }
            try
            {
                // The file is opened and closed on each call; any I/O error drops the line
                // silently.
                StreamWriter sw = File.AppendText(_logfilename);
                sw.Write(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                sw.Write(" ");
                sw.Write(_ptid);
                sw.Write(" ");
                sw.WriteLine(message);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        private static Boolean Init()
        {
            if (_initialized)
            {
                return !String.IsNullOrEmpty(_logfilename);
            }

            _initialized = true;
            // Captured from the thread that makes the first call, e.g. "4120-1"; later lines from
            // other threads reuse this same id.
            _ptid = String.Format("{0}-{1}", Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);
            _logfilename = String.Empty;

            try
            {
                // Get the log file name
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\DalvoNix\PsqlEx");
                if (rk == null)
                {
                    return false;
                }

                // A missing value yields an empty name, which Init then reports as false.
                _logfilename = rk.GetValue("LogFileName", "").ToString();
            }
            catch (Exception)
            {
            }
            return !String.IsNullOrEmpty(_logfilename);
        }
    }
}
