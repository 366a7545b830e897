/*
 * An ILogger writing to one log4net logger.
 */
using System;
using log4net;
using ProjectBase.Tools.Logging.Wrapper;

namespace ProjectBase.Tools.Logging
{
    /// <summary>
    /// Every method passes the message straight to the wrapped log4net logger. Nothing is buffered
    /// or filtered here, so whether a message is written depends only on how log4net is configured
    /// for that logger.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly ILog _log;

        public Logger(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Looks up the named logger in the log4net repository of the assembly that holds Logger,
        /// so the name is resolved against that repository's configuration.
        /// </summary>
        public Logger(string name) : this(LogManager.GetLogger(typeof(Logger).Assembly, name))
        {
        }

        public void Log(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    _log.Debug(message);
                    break;
                case LogLevel.Info:
                    _log.Info(message);
                    break;
                case LogLevel.Warn:
                    _log.Warn(message);
                    break;
                case LogLevel.Error:
                    _log.Error(message);
                    break;
                // Any value other than Debug, Info, Warn or Error is logged as Fatal. That covers
                // LogLevel.Fatal and also a cast number outside the enum, such as (LogLevel)7.
                default:
                    _log.Fatal(message);
                    break;
            }
        }

        /// <summary>
        /// The format and its arguments go to log4net unformatted, and log4net builds the text.
        /// </summary>
        public void LogDebugFormat(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        public void LogInfo(string message)
        {
            _log.Info(message);
        }

        public void LogInfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        public void LogWarn(string message)
        {
            _log.Warn(message);
        }

        public void LogWarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        /// <summary>
        /// This takes an object rather than a string and is not declared on ILogger, so a caller
        /// needs a Logger reference to reach it.
        /// </summary>
        public void LogError(object message)
        {
            _log.Error(message);
        }

        public void LogErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }

        public void LogFatalFormat(string format, params object[] args)
        {
            _log.FatalFormat(format, args);
        }
    }
}
