/*
 * One shared writer, created on the first getInstance call, prefixes each message with a
 * millisecond timestamp and its level. It prints the line to the console and appends it to a file
 * in the application's base directory.
 */
using System;
using System.IO;

namespace BTServerDB.lib
{
    /// <summary>
    /// Leveled, timestamped log written to the console and to BTServerDB.log beside the program.
    /// </summary>
    public class LogWriter
    {
        private static readonly object _lock = new object();
        private static LogWriter _instance;

        private readonly string _path;

        private LogWriter()
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BTServerDB.log");
        }

        public static LogWriter getInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                    _instance = new LogWriter();

                return _instance;
            }
        }

        public void Debug(string message) { Write("DEBUG", message); }

        public void Info(string message) { Write("INFO", message); }

        public void Warn(string message) { Write("WARN", message); }

        public void Error(string message) { Write("ERROR", message); }

        public void Log(string message) { Write("ERROR", message); }

        private void Write(string level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message;

            // This is the same lock that getInstance uses, so lines written from several threads
            // never interleave in the console or the file.
            lock (_lock)
            {
                Console.WriteLine(line);
                File.AppendAllText(_path, line + Environment.NewLine);
            }
        }
    }
}
