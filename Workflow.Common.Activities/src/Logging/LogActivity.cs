/*
 * Writes a log message through a logger factory that the host supplies as a workflow extension.
 * LogActivity looks up the named logger and logs the message at the given level.
 * LoggingExtensionFactory is exported through MEF as an IWorkflowExtensionFactory, so the host can
 * obtain that factory as the extension.
 */
using System;
using System.Activities;
using System.ComponentModel.Composition;
using ProjectBase.Configuration;
using ProjectBase.Tools.Logging.Wrapper;
using Workflow.Common.Activities.Interfaces;

namespace Workflow.Common.Activities.Logging
{
  
    public sealed class LogActivity : CodeActivity
    {

        public InArgument<LogLevel> LogLevel { get; set; }

        public InArgument<string> Message { get; set; }

        public InArgument<string> LoggerName { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            var loggerName = LoggerName.Get(context);
            var message = Message.Get(context);
            var logLevel = LogLevel.Get(context);

            var factory = context.GetExtension<ILoggerFactory>();
            if (factory == null)
            {
                throw new InvalidOperationException("Could not retrieve the logger factory extension.");
            }

            var logger = factory.GetLogger(loggerName);
            logger.Log(logLevel, message);
        }

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.RequireExtension<ILoggerFactory>();

            base.CacheMetadata(metadata);
        }
    }

    [Export(typeof(IWorkflowExtensionFactory))]
    public class LoggingExtensionFactory : IWorkflowExtensionFactory
    {
        /// <summary>
        /// The configuration is ignored; every call returns the same shared LoggerFactory from
        /// LoggerHelper.
        /// </summary>
        public object GetExtension(GenericConfiguration configuration)
        {
            return ProjectBase.Logging.LoggerHelper.LoggerFactory;
        }
    }
}
