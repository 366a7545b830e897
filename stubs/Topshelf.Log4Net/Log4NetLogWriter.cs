// Stand-in for Topshelf's log4net bridge: UseLog4Net() writes Topshelf's own log through log4net,
// configured from the exe's config (the log4net section) unless log4net is already configured.
using System;
using System.Reflection;
using log4net;
using log4net.Config;
using Topshelf.HostConfigurators;
using Topshelf.Logging;

namespace Topshelf.Log4Net
{
    public static class Log4NetConfigurationExtensions
    {
        public static void UseLog4Net(this HostConfigurator configurator)
        {
            HostLogger.UseLogger(new Log4NetHostLoggerConfigurator());
        }
    }

    public class Log4NetHostLoggerConfigurator : HostLoggerConfigurator
    {
        public LogWriterFactory CreateLogWriterFactory()
        {
            var repository = LogManager.GetRepository(Assembly.GetEntryAssembly() ?? typeof(Log4NetHostLoggerConfigurator).Assembly);
            if (!repository.Configured)
            {
                XmlConfigurator.Configure(repository);
            }
            return new Log4NetLogWriterFactory(repository.Name);
        }
    }

    public class Log4NetLogWriterFactory : LogWriterFactory
    {
        private readonly string _repository;

        public Log4NetLogWriterFactory(string repository)
        {
            _repository = repository;
        }

        public LogWriter Get(string name)
        {
            return new Log4NetLogWriter(LogManager.GetLogger(_repository, name));
        }

        /// <summary>
        /// Unlike Topshelf's own factory, whose Shutdown calls LogManager.Shutdown, this stub only
        /// flushes buffered appenders for up to one second (1000 ms) and leaves log4net running, so
        /// loggers from the repository still write after the host stops.
        /// </summary>
        public void Shutdown()
        {
            LogManager.Flush(1000);
        }
    }

    public class Log4NetLogWriter : LogWriter
    {
        private readonly ILog _log;

        public Log4NetLogWriter(ILog log)
        {
            _log = log;
        }

        public bool IsDebugEnabled { get { return _log.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return _log.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _log.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return _log.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _log.IsFatalEnabled; } }

        public void Log(LoggingLevel level, object obj)
        {
            Log(level, obj, null);
        }

        public void Log(LoggingLevel level, object obj, Exception exception)
        {
            if (level == LoggingLevel.Fatal) _log.Fatal(obj, exception);
            else if (level == LoggingLevel.Error) _log.Error(obj, exception);
            else if (level == LoggingLevel.Warn) _log.Warn(obj, exception);
            else if (level == LoggingLevel.Info) _log.Info(obj, exception);
            else if (level == LoggingLevel.Debug || level == LoggingLevel.All) _log.Debug(obj, exception);
        }

        public void Log(LoggingLevel level, LogWriterOutputProvider messageProvider)
        {
            if (IsEnabled(level)) Log(level, messageProvider(), null);
        }

        public void LogFormat(LoggingLevel level, IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsEnabled(level)) Log(level, string.Format(formatProvider, format, args), null);
        }

        public void LogFormat(LoggingLevel level, string format, params object[] args)
        {
            if (IsEnabled(level)) Log(level, string.Format(format, args), null);
        }

        private bool IsEnabled(LoggingLevel level)
        {
            return level == LoggingLevel.Fatal ? IsFatalEnabled : level == LoggingLevel.Error ? IsErrorEnabled
                : level == LoggingLevel.Warn ? IsWarnEnabled : level == LoggingLevel.Info ? IsInfoEnabled
                : level != LoggingLevel.None && IsDebugEnabled;
        }

        public void Debug(object obj) { Log(LoggingLevel.Debug, obj, null); }
        public void Debug(object obj, Exception exception) { Log(LoggingLevel.Debug, obj, exception); }
        public void Debug(LogWriterOutputProvider messageProvider) { Log(LoggingLevel.Debug, messageProvider); }
        public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args) { LogFormat(LoggingLevel.Debug, formatProvider, format, args); }
        public void DebugFormat(string format, params object[] args) { LogFormat(LoggingLevel.Debug, format, args); }
        public void Info(object obj) { Log(LoggingLevel.Info, obj, null); }
        public void Info(object obj, Exception exception) { Log(LoggingLevel.Info, obj, exception); }
        public void Info(LogWriterOutputProvider messageProvider) { Log(LoggingLevel.Info, messageProvider); }
        public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args) { LogFormat(LoggingLevel.Info, formatProvider, format, args); }
        public void InfoFormat(string format, params object[] args) { LogFormat(LoggingLevel.Info, format, args); }
        public void Warn(object obj) { Log(LoggingLevel.Warn, obj, null); }
        public void Warn(object obj, Exception exception) { Log(LoggingLevel.Warn, obj, exception); }
        public void Warn(LogWriterOutputProvider messageProvider) { Log(LoggingLevel.Warn, messageProvider); }
        public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args) { LogFormat(LoggingLevel.Warn, formatProvider, format, args); }
        public void WarnFormat(string format, params object[] args) { LogFormat(LoggingLevel.Warn, format, args); }
        public void Error(object obj) { Log(LoggingLevel.Error, obj, null); }
        public void Error(object obj, Exception exception) { Log(LoggingLevel.Error, obj, exception); }
        public void Error(LogWriterOutputProvider messageProvider) { Log(LoggingLevel.Error, messageProvider); }
        public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args) { LogFormat(LoggingLevel.Error, formatProvider, format, args); }
        public void ErrorFormat(string format, params object[] args) { LogFormat(LoggingLevel.Error, format, args); }
        public void Fatal(object obj) { Log(LoggingLevel.Fatal, obj, null); }
        public void Fatal(object obj, Exception exception) { Log(LoggingLevel.Fatal, obj, exception); }
        public void Fatal(LogWriterOutputProvider messageProvider) { Log(LoggingLevel.Fatal, messageProvider); }
        public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args) { LogFormat(LoggingLevel.Fatal, formatProvider, format, args); }
        public void FatalFormat(string format, params object[] args) { LogFormat(LoggingLevel.Fatal, format, args); }
    }
}
