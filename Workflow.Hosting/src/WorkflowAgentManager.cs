/*
 * Hosts every discovered workflow pack in its own AppDomain, registers each with a gateway, and
 * restarts agents that report a fault. Start loads and validates all packs, then creates one
 * WorkflowEnvironment per pack, keyed by pack name in a concurrent dictionary that Start, the
 * fault handler and Dispose share. Gateway registration is posted to an asynchronous sender, so it
 * runs apart from loading, and it stores the gateway-assigned agent id on the environment. Dispose
 * cancels a shared token first, so pending registrations and restarts stop, then unregisters and
 * tears down every environment in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Threading.Tasks;
using Gateway.RegistrationService.Model;
using ProjectBase.Logging;
using ProjectBase.Notification;
using ProjectBase.Tools.Logging.Wrapper;
using Workflow.Common.Activities;
using Workflow.Common.Activities.Hosting;

namespace Workflow.Hosting
{
   /// <summary>
   /// Derives from MarshalByRefObject because InitWorkflow passes this instance into each agent's
   /// AppDomain as its event listener, so agents call back through a remoting proxy.
   /// </summary>
   public sealed class WorkflowAgentManager : MarshalByRefObject, IWorkflowAgentEventListener, IDisposable
   {
      private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(WorkflowAgentManager));
      /// <summary>
      /// Limit given to the gateway for each unregistration call made during Dispose.
      /// </summary>
      private static readonly TimeSpan GatewayAgentTimeout = TimeSpan.FromSeconds(5);

      private readonly IWorkflowAgentDiscoverer _workFlowRepository;
      private readonly Uri _rootUri;
      /// <summary>
      /// Keyed by workflow pack name; one environment per running agent.
      /// </summary>
      private readonly ConcurrentDictionary<string, WorkflowEnvironment> _workflowEnvironnements;
      private readonly string _originalConfigFile;

      private readonly IGatewayClient _gatewayClient;
      private readonly Uri _gatewayUri;

      /// <summary>
      /// Serialises Start and Dispose so environments are not loaded and torn down at the same
      /// time.
      /// </summary>
      private readonly object _lock;
      private readonly AsyncRegistrationSender _asyncRegistrationSender;
      /// <summary>
      /// Cancelled by Dispose; its token is checked by registration and by restarts triggered from
      /// faults, even when Start was given another token.
      /// </summary>
      private readonly CancellationTokenSource _cancellationTokenSource;
      private readonly bool _generateMissingWorkflowIdentity;

      /// <summary>
      /// Uses the current AppDomain's configuration file as the one each agent domain gets, and
      /// never generates missing workflow ids.
      /// </summary>
      public WorkflowAgentManager(IWorkflowAgentDiscoverer workFlowRepository, Uri rootUri, Uri gatewayUri)
         : this(workFlowRepository, rootUri, gatewayUri, new GatewayService(gatewayUri), AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false)
      {
      }

      /// <param name="generateMissingWorkflowIdentity">True to automatically generate new GUIDs for workflows with missing IDs.</param>
      public WorkflowAgentManager(IWorkflowAgentDiscoverer workFlowRepository, Uri rootUri, Uri gatewayUri, IGatewayService gatewayService, string originalConfigFile, bool generateMissingWorkflowIdentity)
      {
         // All arguments are checked before any field is set, so a failed check leaves nothing
         // half built; the configuration file must exist on disk.
         if (workFlowRepository == null)
         {
            throw new ArgumentNullException("workFlowRepository");
         }
         if (rootUri == null)
         {
            throw new ArgumentNullException("rootUri");
         }
         if (originalConfigFile == null)
         {
            throw new ArgumentNullException("originalConfigFile");
         }
         if (!File.Exists(originalConfigFile))
         {
            throw new ArgumentException("The provided configuration file does not exist.", "originalConfigFile");
         }
         if (gatewayUri == null)
         {
            throw new ArgumentNullException("gatewayUri");
         }
         if (gatewayService == null)
         {
            throw new ArgumentNullException("gatewayService");
         }

         _lock = new object();

         _generateMissingWorkflowIdentity = generateMissingWorkflowIdentity;

         _workFlowRepository = workFlowRepository;
         _rootUri = rootUri;
         _originalConfigFile = originalConfigFile;

         _gatewayUri = gatewayUri;
         _gatewayClient = gatewayService.CreateGatewayClient(gatewayUri.ToString());

         _workflowEnvironnements = new ConcurrentDictionary<string, WorkflowEnvironment>();
         _cancellationTokenSource = new CancellationTokenSource();
         // Registrations go through a service that keeps nothing, so a queued registration is not
         // restored after a process restart.
         _asyncRegistrationSender = new AsyncRegistrationSender(new NonPeristingNotificationService(), SendAgentRegistration);
         // The handler logs the failure message only; what the returned false means is up to the
         // sender base class.
         _asyncRegistrationSender.ExceptionRaised += exception =>
         {
            Logger.LogErrorFormat("Failed to register workflow agent to the gateway: '{0}'. Will try again later.", exception.Message);
            return false;
         };
      }

      /// <summary>
      /// Live view of the dictionary's values; it reflects environments added or removed after it
      /// is read.
      /// </summary>
      internal IEnumerable<WorkflowEnvironment> WorkflowEnvironments
      {
         get { return _workflowEnvironnements.Values; }
      }

      public void Start()
      {
         // Uses the manager's own token, so only Dispose can cancel this load.
         Start(_cancellationTokenSource.Token);
      }

      public void Start(CancellationToken cancellationToken)
      {
         lock (_lock)
         {
            // The sender is started before any agent is loaded, so registrations posted by
            // InitWorkflow have a running sender to go to.
            _asyncRegistrationSender.Start();
            // An exception from any pack, including cancellation, ends Start; agents already
            // loaded stay in the dictionary until Dispose.
            LoadAgents(_generateMissingWorkflowIdentity, cancellationToken);
         }
      }

      public void Dispose()
      {
         // Cancelling before taking the lock makes a Start that holds the lock stop at its next
         // cancellation check, so Dispose does not wait for every remaining pack to load.
         _cancellationTokenSource.Cancel();

         lock (_lock)
         {
            if (_workflowEnvironnements != null)
            {
               // Keys are copied to an array so entries can be removed while iterating.
               string[] keysToRemove = _workflowEnvironnements.Keys.ToArray();
               // Runs in parallel because each unregistration can take up to the gateway timeout;
               // with three agents the waits overlap instead of adding up.
               Parallel.ForEach(keysToRemove, key =>
               {
                  WorkflowEnvironment environment;
                  // TryRemove lets only one caller own and dispose a given environment, even if
                  // Dispose runs twice or a fault restart races with it.
                  bool removed = _workflowEnvironnements.TryRemove(key, out environment);
                  if (!removed)
                  {
                     Logger.LogWarnFormat("Environment not longer exists. Probably disposing agent manager multiple times.");
                     return;
                  }

                  // Timeout, web service and network errors are logged so one unreachable gateway
                  // does not stop the other environments from being disposed; other exception
                  // types escape the loop.
                  try
                  {
                     SendAgentUnregistration(environment);
                  }
                  catch (TimeoutException ex)
                  {
                     Logger.LogErrorFormat("Could not send unregistration for agent '{0}': {1}", environment.AgentId, ex.Message);
                  }
                  catch (ServiceStack.WebServiceException ex)
                  {
                     Logger.LogErrorFormat("Could not send unregistration for agent '{0}': {1}", environment.AgentId, ex.ErrorMessage);
                  }
                  catch (System.Net.WebException ex)
                  {
                     Logger.LogErrorFormat("Could not send unregistration for agent '{0}': {1}", environment.AgentId, ex.Message);
                  }

                  // Runs after the unregistration attempt, since SendAgentUnregistration skips
                  // environments that are already disposed.
                  environment.Dispose();
               });
               _workflowEnvironnements.Clear();
            }

            if (_gatewayClient != null)
            {
               _gatewayClient.Dispose();
            }
            if (_asyncRegistrationSender != null)
            {
               // The sender is stopped last, after the gateway client is disposed; registrations
               // already cancelled return early in SendAgentRegistration.
               _asyncRegistrationSender.Stop();
            }
         }
      }

      /// <summary>
      /// Called by an agent through its listener reference; the name of the faulted agent's pack
      /// identifies its environment.
      /// </summary>
      public void WorkflowAgentFaulted(WorkflowAgent agent)
      {
         Logger.LogErrorFormat("WorkflowAgent agent '{0}' has faulted. Try to start it again", agent.WorkflowPack.Name);

         // The faulted agent is disposed right away, but its old environment and domain stay alive
         // until the restart below has finished.
         agent.Dispose();

         WorkflowEnvironment oldEnv;
         // If the entry is already gone, Dispose or another fault report got there first, so no
         // restart is attempted.
         bool removed = _workflowEnvironnements.TryRemove(agent.WorkflowPack.Name, out oldEnv);
         if (!removed)
         {
            Logger.LogErrorFormat("Environment for WorkflowAgent agent '{0}' has already been removed. Do not try to start again the agent.", agent.WorkflowPack.Name);
            return;
         }

         // The faulted agent's domain is unloaded once its successor is up (or has failed to start), off the
         // thread that reported the fault.
         Task.Factory.StartNew(() =>
         {
            try
            {
               // The manager's own token is used, so a restart stops once Dispose has run;
               // InitWorkflow logs and rethrows on failure, and that exception stays inside the
               // task.
               InitWorkflow(agent.WorkflowPack, _cancellationTokenSource.Token);
            }
            finally
            {
               DisposeWorkflowEnvironment(oldEnv);
            }
         });
      }

      public override object InitializeLifetimeService()
      {
         // This is necessary, otherwise the communication channel created dynamically can disappear with time resulting in strange errors

         return null;
      }

      /// <summary>
      /// Called by the notification sender for each posted environment; it sends the service name,
      /// root URL and version and stores the id the gateway returns.
      /// </summary>
      private void SendAgentRegistration(WorkflowEnvironment environment)
      {
         // After Dispose has cancelled, queued registrations are dropped without contacting the
         // gateway.
         if (_cancellationTokenSource.IsCancellationRequested)
         {
            Logger.LogInfoFormat("Workflow agent manager activities have been canceled. Not sending registration request for '{0}'.", environment.XamlxLocation);
            return;
         }

         // An environment torn down by a fault or a failed load while still queued is skipped.
         if (environment.IsDisposed)
         {
            Logger.LogInfoFormat("Workflow environment for '{0}' already disposed. Not sending registration request.", environment.XamlxLocation);
            return;
         }

         var request = new RegisterAgentRequest
         {
            Name = environment.ServiceName,
            RootUrl = environment.Uri.ToString(),
            Version = environment.WorkflowVersion.ToString()
         };

         RegisterAgentResponse response = null;
         Exception exception = null;
         try
         {
            // Only socket, web and web service errors are caught; any other exception leaves this
            // method unlogged here.
            response = _gatewayClient.Post<RegisterAgentResponse, RegisterAgentRequest>(request);
         }
         catch (System.Net.Sockets.SocketException ex)
         {
            exception = ex;
         }
         catch (System.Net.WebException ex)
         {
            exception = ex;
         }
         catch (ServiceStack.WebServiceException ex)
         {
            exception = ex;
         }

         if (exception != null)
         {
            Logger.LogWarnFormat("Could not send registration for workflow environment '{0}'. Check that the gateway is running. Exception: '{1}'", environment.XamlxLocation, exception.ToString());
            // The caught error is logged with its full text and then thrown again to the sender,
            // whose ExceptionRaised handler logs it too.
            throw exception;
         }

         Logger.LogInfoFormat("Agent for workflow '{0}' has received the id '{1}' from the gateway.", environment.XamlxLocation, response.Id);
         // Set only after a successful post; until then AgentId stays null and unregistration is
         // skipped.
         environment.AgentId = response.Id;
      }

      /// <summary>
      /// Called only from Dispose before the environment itself is disposed; the gateway call is
      /// bounded by GatewayAgentTimeout.
      /// </summary>
      private void SendAgentUnregistration(WorkflowEnvironment environment)
      {
         if (environment.IsDisposed)
         {
            Logger.LogInfoFormat("Workflow environment for '{0}' already disposed. Not sending unregistration request.", environment.XamlxLocation);
            return;
         }

         // A null id means registration never succeeded, so the gateway has nothing to unregister.
         if (environment.AgentId == null)
         {
            Logger.LogInfoFormat("Agent of workflow environment for '{0}' has not received an Id. Not sending unregistration request.", environment.XamlxLocation);
            return;
         }

         _gatewayClient.UnregisterAgent(environment.AgentId.Value, GatewayAgentTimeout);
      }

      /// <summary>
      /// Two passes: every pack is checked and names are checked for duplicates before any
      /// AppDomain is created, so one bad pack stops the load before any agent starts.
      /// </summary>
      private void LoadAgents(bool generateMissingIdentity, CancellationToken cancellationToken)
      {
         var workflows = _workFlowRepository.GetWorkflowPacks(generateMissingIdentity);

         var workflowPacksByName = new Dictionary<string, WorkflowPack>();
         foreach (var workflow in workflows)
         {
            cancellationToken.ThrowIfCancellationRequested();

            // Any error CheckPack raises ends the load before an AppDomain is created for any
            // pack.
            workflow.CheckPack();

            WorkflowPack existing;
            // Names must be unique because they key the environment dictionary and form the
            // service URI; two xamlx files with the name Orders make the load fail and both
            // locations are reported.
            if (workflowPacksByName.TryGetValue(workflow.Name, out existing))
            {
               string errorMessage = string.Format(CultureInfo.InvariantCulture, "There is more than one workflow with the name '{0}': '{1}' and '{2}'.", workflow.Name, existing.XamlxLocation, workflow.XamlxLocation);
               throw new InvalidOperationException(errorMessage);
            }

            workflowPacksByName.Add(workflow.Name, workflow);
         }

         foreach (var workflowPack in workflowPacksByName)
         {
            cancellationToken.ThrowIfCancellationRequested();

            // A failure here is rethrown by InitWorkflow, so packs after the failing one are not
            // loaded.
            InitWorkflow(workflowPack.Value, cancellationToken);
         }
      }

      /// <summary>
      /// Creates the pack's AppDomain, starts a WorkflowAgent inside it, tracks the environment and
      /// queues its registration; on any failure it undoes what it built and rethrows.
      /// </summary>
      private void InitWorkflow(WorkflowPack workflowPack, CancellationToken cancellationToken)
      {
         WorkflowEnvironment environment = null;
         AppDomain appDomain = null;

         Logger.LogInfoFormat("starting to load service defined in '{0}'", workflowPack.XamlxLocation);

         // Resolved relative to the root URI, so the root needs a trailing slash for its last path
         // segment to be kept rather than replaced.
         var serviceUri = new Uri(_rootUri, "WorkflowAgents/" + workflowPack.Name);
         try
         {
            cancellationToken.ThrowIfCancellationRequested();

            // The domain's application base is the pack folder and its configuration file is the
            // manager's, so agent assemblies load from the pack.
            appDomain = AppDomainFactory.Create(workflowPack.Name, _originalConfigFile, workflowPack.AssemblyPath);
            // Version.Parse throws on a malformed pack version; the catch below then unloads the
            // domain just created.
            environment = new WorkflowEnvironment(appDomain, workflowPack.Configuration, workflowPack.XamlxLocation, serviceUri, Version.Parse(workflowPack.Version), workflowPack.Name);

            Type type = typeof(WorkflowAgent);
            string assemblyName = type.Assembly.GetName().Name;
            System.Reflection.AssemblyName workflowAgentAssemblyName;
            // The agent type's assembly must also sit in the pack folder, and that copy is
            // instantiated by full name inside the new domain.
            if (TryGetAssemblyName(workflowPack.AssemblyPath, assemblyName, out workflowAgentAssemblyName) == false)
            {
               string errorMessage = string.Format("Could not find the assembly '{0}' in folder {1}.", assemblyName, workflowPack.AssemblyPath);
               throw new InvalidOperationException(errorMessage);
            }

            try
            {
               // Creates the agent inside the pack's AppDomain and unwraps it so this domain can
               // call it.
               environment.WorkflowWrapper = (WorkflowAgent)environment.Domain.CreateInstanceAndUnwrap(workflowAgentAssemblyName.FullName, type.FullName);
            }
            catch (TypeLoadException ex)
            {
               string errorMessage = string.Format("Could not instanciate '{0}' from assembly {1} when loading '{2}'.", type.FullName, workflowAgentAssemblyName, workflowPack.XamlxLocation);
               throw new InvalidOperationException(errorMessage, ex);
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Passing this as listener is what lets the agent report faults back to
            // WorkflowAgentFaulted.
            environment.WorkflowWrapper.Init(workflowPack, serviceUri, _gatewayUri, this);

            // The environment is tracked only after Init succeeds, so a failed start leaves no
            // dictionary entry.
            _workflowEnvironnements.TryAdd(workflowPack.Name, environment);

            Logger.LogInfoFormat("New Workflow Host for '{0}' has been instanciated in AppDomain '{1}'.", workflowPack.XamlxLocation, workflowPack.Name);

            cancellationToken.ThrowIfCancellationRequested();
            // Queued rather than sent inline, so a gateway that is down does not block loading the
            // other packs.
            _asyncRegistrationSender.Post(environment);
         }
         catch (Exception ex)
         {
            Logger.LogErrorFormat("Got an exception when trying to host worflow '{0}': {1}", workflowPack.XamlxLocation, ex);

            // Disposing the environment also unloads its domain; when the environment was never
            // built, the domain is unloaded directly below.
            DisposeWorkflowEnvironment(environment);
            if (environment == null && appDomain != null)
            {
               AppDomain.Unload(appDomain);
            }
            WorkflowEnvironment oldEnv;
            // Removes the entry in case the failure came after TryAdd, such as on the cancellation
            // check before posting.
            _workflowEnvironnements.TryRemove(workflowPack.Name, out oldEnv);
            throw;
         }
      }

      /// <summary>
      /// Scans only top-level DLLs of the folder and returns the first whose simple name matches;
      /// AssemblyName.GetAssemblyName reads metadata without loading the file, and it throws if a
      /// DLL is not a managed assembly.
      /// </summary>
      private static bool TryGetAssemblyName(string directory, string targetName, out System.Reflection.AssemblyName assemblyName)
      {
         assemblyName = null;
         var folder = new System.IO.DirectoryInfo(directory);
         var fileInfos = folder.GetFiles("*.dll");
         foreach (var fileInfo in fileInfos)
         {
            var name = System.Reflection.AssemblyName.GetAssemblyName(fileInfo.FullName);
            if (name.Name == targetName)
            {
               assemblyName = name;
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Accepts null because InitWorkflow can fail before its environment exists.
      /// </summary>
      private static void DisposeWorkflowEnvironment(WorkflowEnvironment environment)
      {
         if (environment == null)
         {
            return;
         }
         environment.Dispose();
      }

      private class AppDomainFactory
      {
         public static AppDomain Create(string name, string configFile, string assemblyPath)
         {
            var setup = new AppDomainSetup { ConfigurationFile = configFile, ApplicationBase = assemblyPath };
            // The null evidence argument gives the new domain the evidence of the current one.
            return AppDomain.CreateDomain(name, null, setup);
         }
      }
   }
}
