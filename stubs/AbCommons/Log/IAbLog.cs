// Stand-in for the maker's logging library (AbLog), which can't be had: the logger interface
// the program calls.
using System;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        void Debug(string message);
        void Debug(string message, Exception exception);
        void Info(string message);
        void Info(string message, Exception exception);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
        void Error(Exception exception);
    }
}
