/*
 * Entry point for logging: configures log4net once from the running program's config file (its
 * log4net section) and gives out Logger instances.
 */
using System;
using log4net;
using log4net.Config;
using ProjectBase.Tools.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace ProjectBase.Logging
{
    public static class LoggerHelper
    {
        static LoggerHelper()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(LoggerHelper).Assembly));
            LoggerFactory = new Factory();
        }

        public static ILoggerFactory LoggerFactory { get; private set; }

        public static ILogger GetLogger(Type type)
        {
            return LoggerFactory.GetLogger(type);
        }

        private sealed class Factory : ILoggerFactory
        {
            public ILogger GetLogger(string name)
            {
                // an activity that names no logger logs under the empty name, below the root logger
                return new Logger(name ?? string.Empty);
            }

            public ILogger GetLogger(Type type)
            {
                return new Logger(LogManager.GetLogger(type));
            }
        }
    }
}
