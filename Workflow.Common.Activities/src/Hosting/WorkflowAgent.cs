/*
 * Hosts one workflow service, loaded from a pack's xamlx file, in a WorkflowServiceHost at the
 * agent uri. Init validates its arguments and the pack, then loads and compiles the service. It
 * also wires host events to logging and reports host faults to the listener. It then registers as
 * workflow extensions everything produced by the MEF-exported extension factories, followed by
 * AgentSettings and a GatewayService, and only then opens the host. Because the agent derives from
 * MarshalByRefObject and has an unlimited lease, it can be driven from another AppDomain until
 * Dispose closes the host.
 */
using ProjectBase.Logging;
using System;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activities;
using System.Text;
using System.Xaml;
using Workflow.Common.Activities.Helpers;
using Workflow.Common.Activities.Interfaces;

namespace Workflow.Common.Activities.Hosting
{
  public sealed class WorkflowAgent : MarshalByRefObject, IDisposable
  {
    private static readonly ProjectBase.Tools.Logging.Wrapper.ILogger Logger = ProjectBase.Logging.LoggerHelper.GetLogger(typeof(WorkflowAgent));
    
    /// <summary>
    /// Source of the IWorkflowExtensionFactory exports used by Init; it is set once by either
    /// constructor.
    /// </summary>
    private readonly CompositionContainer _compositionContainer;

    private WorkflowServiceHost _host;
    private string _xamlLocation;

    public WorkflowPack WorkflowPack { get; private set; }

    public WorkflowAgent()
    {
      // Scanning the application base directory means factories in any assembly deployed beside
      // the workflow are discovered.
      var directory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
      var catalog = new DirectoryCatalog(directory);
      this._compositionContainer = new CompositionContainer(catalog);
    }

    public WorkflowAgent(CompositionContainer compositionContainer)
    {
      if (compositionContainer == null)
      {
        throw new ArgumentNullException("compositionContainer");
      }

      this._compositionContainer = compositionContainer;
    }

    /// <summary>
    /// Open the host with the Service built with the provided xamlx definition
    /// </summary>
    public string Init(WorkflowPack workflowPack, Uri agentUri, Uri gatewayUri, IWorkflowAgentEventListener listener)
    {
      if (agentUri == null)
      {
        throw new ArgumentNullException("agentUri");
      }

      if (gatewayUri == null)
      {
        throw new ArgumentNullException("gatewayUri");
      }

      if (workflowPack == null)
      {
        throw new ArgumentNullException("workflowPack");
      }

      this.WorkflowPack = workflowPack;
      
      Logger.LogInfoFormat("Initializing the workflow agent for '{0}' using '{1}'", workflowPack.XamlxLocation, agentUri);

      this._xamlLocation = workflowPack.XamlxLocation;

      // This handler is added on every Init call and only logs; it cannot stop the domain from
      // terminating.
      AppDomain.CurrentDomain.UnhandledException += (s, e) => 
      {
        Logger.LogErrorFormat("An unhandled exception (terminating={0}) occurred in app domain of workflow agent managing '{1}'{2}{3}.", e.IsTerminating, _xamlLocation, Environment.NewLine, e.ExceptionObject);
      };

      // The pack is checked before anything is loaded, so a missing directory, xamlx file or
      // configuration fails with InvalidOperationException before any host exists.
      workflowPack.CheckPack();

      var service = LoadWorkflowService(workflowPack.XamlxLocation);

      this._host = new WorkflowServiceHost(service, agentUri);

      this._host.Closed += (sender, args) => 
      {
        Logger.LogInfoFormat("WorkflowServiceHost hosting the service '{0}' is closed.", service.Name.ToString());
      };

      this._host.Closing += (sender, args) => 
      {
        Logger.LogInfoFormat("WorkflowServiceHost hosting the service '{0}' is closing.", service.Name.ToString());
      };

      this._host.Opened += (sender, args) => 
      {
        Logger.LogInfoFormat("WorkflowServiceHost hosting the service '{0}' is opened.", service.Name.ToString());
      };

      this._host.Faulted += (sender, args) => 
      {
        Logger.LogErrorFormat("WorkflowServiceHost hosting the service '{0}' has faulted.", service.Name.ToString());
        listener.WorkflowAgentFaulted(this);
      };

      this._host.UnknownMessageReceived += (sender, args) => 
      {
        Logger.LogWarnFormat("WorkflowServiceHost hosting the service '{0}' has received un unknown message: '{1}'.", service.Name.ToString(), args.Message);
      };

      // Add all extensions to the workflow host
      IEnumerable<IWorkflowExtensionFactory> extensionFactories;

      try
      {
        // ToList forces every lazy export to be created here, so composition and type-load
        // failures surface inside this try block rather than later in the loop.
        extensionFactories = this._compositionContainer.GetExports<IWorkflowExtensionFactory>().Select(lazyFactory => lazyFactory.Value).ToList();
      }
      catch (ReflectionTypeLoadException ex)
      {
        var sb = new StringBuilder();
        // LoaderExceptions explain which types failed to load; their messages are joined line by
        // line into the fatal log before the original exception is rethrown.
        foreach (var loaderException in ex.LoaderExceptions)
        {
          sb.AppendLine(loaderException.Message);
        }

        Logger.LogFatalFormat("An exception occurred while loading agent. Check that all dependent dlls are present in the workflow directory '{0}':{1}{2}",
          AppDomain.CurrentDomain.BaseDirectory, Environment.NewLine, sb.ToString());
        throw;
      }
      catch (Exception ex)
      {
        Logger.LogFatalFormat("An exception occurred while loading agent. Check that all dependent dlls are present in the workflow directory '{0}':{1}{2}",
          AppDomain.CurrentDomain.BaseDirectory, Environment.NewLine, ex);
        throw;
      }
      
      foreach (var extensionFactory in extensionFactories)
      {
        // Each factory builds its extension from the pack's configuration; the extensions are
        // added in the order the container returns them.
        var extension = extensionFactory.GetExtension(workflowPack.Configuration);
        this._host.WorkflowExtensions.Add(extension);
      }

      // Add the hosting element to the extensions
      var settings = new AgentSettings(agentUri, gatewayUri, workflowPack.Configuration);
      this._host.WorkflowExtensions.Add(settings);

      // Add the service to the extensions
      var gatewayService = new GatewayService(gatewayUri);
      this._host.WorkflowExtensions.Add(gatewayService);

      var domain = AppDomain.CurrentDomain;
      Logger.LogInfoFormat("Opening service for '{0}' in domain {1} ({2}) using {3}", workflowPack.XamlxLocation, domain.FriendlyName, domain.Id, agentUri.AbsoluteUri);

      this._host.Open();

      Logger.LogInfoFormat("Successfully opened service for '{0}'", workflowPack.XamlxLocation);

      // Returns the service name without its XML namespace.
      return service.Name.LocalName;
    }

    /// <summary>
    /// A null lifetime service gives the remoted agent an unlimited lease, so a proxy in another
    /// AppDomain does not expire while the host runs.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }

    public void Dispose()
    {
      Logger.LogInfoFormat("Disposing the workflow agent for '{0}'.", this._xamlLocation ?? "n.a.");

      if (this._host != null)
      {
        try
        {
          // Close is skipped for a faulted host, because closing a faulted communication object
          // throws; the disposed message is logged in either case.
          if (this._host.State != CommunicationState.Faulted)
          {
            this._host.Close();
          }
          Logger.LogInfoFormat("The workflow agent for '{0}' is disposed.", this._xamlLocation ?? "n.a.");
        }
        catch (TimeoutException)
        {
          // Only a timeout while closing is swallowed; any other exception from Close leaves
          // Dispose.
          Logger.LogWarn("Workflow agent could not close the host in a timely manner.");
        }
      }
    }

    /// <summary>
    /// Reads the xamlx through ActivityXamlServices so that activity XAML is turned into activity
    /// objects. The cast throws if the root object is not a WorkflowService. The file stream is
    /// closed before the body's C# expressions are compiled.
    /// </summary>
    public static WorkflowService LoadWorkflowService(string file)
    {
      WorkflowService service;
      using (var stream = File.OpenRead(file))
      {
        var xamlDoc = ActivityXamlServices.CreateReader(stream);
        service = (WorkflowService)XamlServices.Load(xamlDoc);
      }
      
      CompileHelper.CompileExpressions(service.Body);

      return service;
    }
  }
}
