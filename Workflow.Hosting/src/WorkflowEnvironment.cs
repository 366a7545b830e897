/*
 * Holds everything about one hosted workflow: its AppDomain, the agent running in it, its pack
 * details, service URI and the id the gateway assigned. Dispose shuts the agent down, then unloads
 * the domain, and marks the environment as disposed.
 */
using System;
using ProjectBase.Configuration;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using Workflow.Common.Activities.Hosting;

namespace Workflow.Hosting
{
   internal class WorkflowEnvironment : IDisposable
   {
      /// <summary>
      /// Logs under the agent manager's type, so these entries appear with the manager's.
      /// </summary>
      private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(WorkflowAgentManager));
      private bool _disposed;

      public WorkflowEnvironment(System.AppDomain domain, GenericConfiguration configuration, string xamlxLocation, Uri uri, Version workflowVersion, string serviceName)
      {
         Domain = domain;
         Configuration = configuration;
         XamlxLocation = xamlxLocation;
         WorkflowVersion = workflowVersion;
         Uri = uri;
         ServiceName = serviceName;
      }

      public System.AppDomain Domain { get; private set; }

      public WorkflowAgent WorkflowWrapper
      {
         get;
         set;
      }

      public GenericConfiguration Configuration { get; private set; }

      public string XamlxLocation { get; private set; }

      public Version WorkflowVersion { get; private set; }

      public string ServiceName { get; private set; }

      /// <summary>
      /// Null until gateway registration succeeds; unregistration is skipped while it is null.
      /// </summary>
      public Guid? AgentId { get; set; }

      public Uri Uri { get; private set; }

      public bool IsDisposed
      {
         get { return _disposed; }
      }

      /// <summary>
      /// A second call returns at once; the agent is disposed before its domain is unloaded because
      /// the agent lives in that domain.
      /// </summary>
      public void Dispose()
      {
         if (_disposed)
         {
            return;
         }

         if (WorkflowWrapper != null)
         {
            try
            {
               WorkflowWrapper.Dispose();
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException ex)
            {
               Logger.LogWarnFormat("An exception was thrown when disposing workflow for '{0}': {1}", XamlxLocation, ex);
            }
            WorkflowWrapper = null;
         }
         // A domain already being unloaded is left alone, and a failed unload is only logged, so
         // Dispose still completes and sets the disposed flag.
         if (Domain != null && !Domain.IsFinalizingForUnload()) 
         {
            try
            {
               System.AppDomain.Unload(Domain);
            }
            catch (System.CannotUnloadAppDomainException ex)
            {
               Logger.LogWarnFormat("Cannot unload AppDomain for workflow '{0}': {1}", XamlxLocation, ex);
            }
            Domain = null;
         }

         _disposed=true;
      }
   }
}
