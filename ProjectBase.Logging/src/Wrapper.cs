/*
 * The logging contract the workflow parts name: a logger with level methods and a factory that
 * hands out loggers by name or type.
 */
using System;

namespace ProjectBase.Tools.Logging.Wrapper
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Log(LogLevel level, string message);
        void LogDebugFormat(string format, params object[] args);
        void LogInfo(string message);
        void LogInfoFormat(string format, params object[] args);
        void LogWarn(string message);
        void LogWarnFormat(string format, params object[] args);
        void LogErrorFormat(string format, params object[] args);
        void LogFatalFormat(string format, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILogger GetLogger(string name);
        ILogger GetLogger(Type type);
    }
}
