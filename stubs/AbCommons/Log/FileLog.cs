// Stand-in for the maker's logging library (AbLog): a logger that appends each line to one file.
using System;
using System.IO;

namespace AbLog.Commons.Interfaces
{
    public class FileLog : IAbLog
    {
        private readonly object _lock = new object();
        private readonly string _path;

        public FileLog(string path)
        {
            _path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        public void Debug(string message) => Write("DEBUG", message, null);
        public void Debug(string message, Exception exception) => Write("DEBUG", message, exception);
        public void Info(string message) => Write("INFO", message, null);
        public void Info(string message, Exception exception) => Write("INFO", message, exception);
        public void Warn(string message) => Write("WARN", message, null);
        public void Warn(string message, Exception exception) => Write("WARN", message, exception);
        public void Error(string message) => Write("ERROR", message, null);
        public void Error(string message, Exception exception) => Write("ERROR", message, exception);
        public void Error(Exception exception) => Write("ERROR", exception?.Message, exception);

        private void Write(string level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{(exception == null ? "" : Environment.NewLine + exception)}{Environment.NewLine}";
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_path, line);
                }
                catch (IOException)
                {
                    // a log line that can't be written is dropped; logging never stops the program
                }
            }
        }
    }
}
