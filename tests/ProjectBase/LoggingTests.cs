/*
 * Adds a log4net MemoryAppender to the root of the repository that LoggerHelper's assembly uses,
 * logs through the project's wrapper, and checks each event's level and rendered message.
 */
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using Xunit;

namespace Tests.ProjectBase
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerHelper_WritesThroughLog4NetAppenders()
        {
            var logger = LoggerHelper.GetLogger(typeof(LoggingTests));
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggerHelper).Assembly);
            var appender = new MemoryAppender();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = log4net.Core.Level.All;
            // Marks the repository as configured so log4net passes events on to the appender.
            hierarchy.Configured = true;
            try
            {
                logger.LogInfoFormat("agent {0} registered", 7);
                LoggerHelper.LoggerFactory.GetLogger("named").Log(LogLevel.Error, "boom");

                // Only this test's two loggers are kept, because the root appender can also catch
                // events from other code.
                var events = appender.GetEvents().Where(e => e.LoggerName == typeof(LoggingTests).FullName || e.LoggerName == "named").ToList();
                Assert.Equal(new[] { "INFO agent 7 registered", "ERROR boom" }, events.Select(e => e.Level.Name + " " + e.RenderedMessage));
            }
            finally { hierarchy.Root.RemoveAppender(appender); }
        }
    }
}
