/*
 * Topshelf service object that starts a WorkflowAgentManager when a status monitor invokes Enable
 * and disposes it when the monitor's other callback invokes Disable. Start reads app settings into
 * fields and hands both callbacks to the monitor. Enable waits for the workflow persistence
 * database, discovers agents from the repository directory and starts the manager. Enable and
 * Disable run under one lock and check _enabled, so repeated calls do nothing and the two never
 * overlap. Stop disposes the monitor, then runs Disable while asking Topshelf for more time, and a
 * failed enable stops the whole host.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ProjectBase.Logging;
using ProjectBase.Status;
using ProjectBase.Tools.Logging.Wrapper;
using Topshelf;

namespace Workflow.Hosting.Service
{
    public class WorkflowHostService : ServiceControl
    {
        private const string WorkflowServicePortSettingName = "WorkflowServicePort";
        private const string GatewayServicePortSettingName = "GatewayServicePort";
        private const string LocalHost = "localhost";
        private const string WorkflowRepositoryPathSettingName = "RepositoryPath";
        private const string EventStatusSettingName = "EventStatusName";
        /// <summary>
        /// Slice used by Stop: it waits this long for Disable and, if Disable is still running,
        /// requests the same amount of extra stop time from Topshelf.
        /// </summary>
        private static readonly TimeSpan AdditionalTimeIncrement = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan DbReadyTimeout = TimeSpan.FromSeconds(5);
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(Program));

        private readonly string _serviceName;

        private WorkflowAgentManager _wfManager;
        private string _workflowRepositoryPath;

        private Uri _rootUri;
        private Uri _gatewayUri;
        /// <summary>
        /// Kept from Start so that Enable, invoked later by the status monitor, can stop the host
        /// when enabling fails.
        /// </summary>
        private HostControl _hostControl;
        private string _eventStatusName;
        private IStatusMonitor _statusMonitor;
        /// <summary>
        /// Serializes Enable and Disable, which are called from the monitor's callbacks and from
        /// Stop's background task.
        /// </summary>
        private object _lock;
        /// <summary>
        /// True only after the manager started successfully; Enable and Disable check it so
        /// repeated calls only log.
        /// </summary>
        private bool _enabled;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Manager is disposed at the end.")]
        public WorkflowHostService(string serviceName)
        {
            _serviceName = serviceName;
            _lock = new object();
        }

        /// <summary>
        /// Settings are read first, so a missing or unparseable setting throws out of Start before
        /// the monitor is created; after that the monitor drives Enable and Disable.
        /// </summary>
        public bool Start(HostControl hostControl)
        {
            Logger.LogInfoFormat("------------------------------------------------------------");
            Logger.LogInfoFormat("Starting service {0}...", _serviceName);

            GetSettings();

            _hostControl = hostControl;
            _statusMonitor = new EventBasedStatusMonitor(_eventStatusName);
            _statusMonitor.Start(Enable, c =>
            {
                Disable();
            });

            Logger.LogInfoFormat("Service {0} started.", _serviceName);

            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            try
            {
                // The monitor is disposed first, then Disable runs on a background task so this
                // thread can keep requesting extra stop time while Disable blocks.
                _statusMonitor.Dispose();

                Logger.LogInfoFormat("Stopping service {0}...", _serviceName);
                Task disableTask = Task.Factory.StartNew(Disable);
                // Example: if Disable takes 25 seconds, the wait times out at 10 and 20 seconds,
                // asking for 10 more each time, and succeeds on the third wait.
                while (!disableTask.Wait(AdditionalTimeIncrement))
                {
                    // the disabling takes longer than topshelf expects the service to stop, give it more time.
                    Logger.LogDebugFormat("Service {0} did not stopped after {1} seconds. Asking for more time to stop.", _serviceName, AdditionalTimeIncrement.TotalSeconds);
                    // possible problem: this could lead to an infinite loop when disable is blocking, e.g. because some worklfow is hang
                    hostControl.RequestAdditionalTime(AdditionalTimeIncrement);
                }

                Logger.LogInfoFormat("Service {0} stopped.", _serviceName);
                Logger.LogInfoFormat("------------------------------------------------------------");

                return true;
            }
            catch (Exception exc)
            {
                Logger.LogErrorFormat("Could not stop service {0} properly: {1}", _serviceName, exc);

                return false;
            }
        }

        /// <summary>
        /// Called with the monitor's token. Cancellation is checked between steps; a cancelled
        /// enable disposes any partly built manager and leaves _enabled false without stopping the
        /// host.
        /// </summary>
        internal void Enable(CancellationToken cancellationToken)
        {
            try
            {
                lock (_lock)
                {
                    Logger.LogInfoFormat("-------------------------------------------");
                    Logger.LogInfoFormat("Enabling service {0}...", _serviceName);

                    if (_enabled)
                    {
                        Logger.LogInfoFormat("Service '{0}' already enabled. Doing nothing.", _serviceName);
                        return;
                    }

                    try
                    {
                        // Blocks until a connection to the persistence database opens, or throws
                        // OperationCanceledException once the token is cancelled.
                        WaitUntilWorkflowDbReady(cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();

                        var wfAgentDiscoverer = new DirectoryWorkflowAgentDiscoverer(_workflowRepositoryPath);
                        cancellationToken.ThrowIfCancellationRequested();

                        _wfManager = new WorkflowAgentManager(wfAgentDiscoverer, _rootUri, _gatewayUri);
                        cancellationToken.ThrowIfCancellationRequested();

                        _wfManager.Start(cancellationToken);

                        Logger.LogInfoFormat("Service {0} enabled.", _serviceName);
                        // Set only after the manager started, so a failure in any earlier step
                        // leaves the service disabled.
                        _enabled = true;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancel triggered
                        Logger.LogInfoFormat("Enable operation got cancelled.");
                        if (_wfManager != null)
                        {
                            _wfManager.Dispose();
                            _wfManager = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a non-SQL error while opening the database, is
                // treated as fatal: the manager is disposed and the whole Topshelf host is
                // stopped.
                Logger.LogErrorFormat("Cannot enable the service {0}: {1}", _serviceName, ex);
                // Not enabled, so Disable will not dispose the manager that failed to start.
                if (_wfManager != null)
                {
                    _wfManager.Dispose();
                    _wfManager = null;
                }
                _hostControl.Stop();
            }
        }

        /// <summary>
        /// Holds the same lock as Enable and does nothing unless the manager was started, so a call
        /// after a cancelled or failed enable, or a second call from Stop, only logs.
        /// </summary>
        internal void Disable()
        {
            lock (_lock)
            {
                Logger.LogInfoFormat("Disabling service {0}...", _serviceName);

                if (!_enabled)
                {
                    Logger.LogInfoFormat("Service '{0}' already disabled. Doing nothing.", _serviceName);
                    return;
                }

                if (_wfManager != null)
                {
                    _wfManager.Dispose();
                }

                _wfManager = null;

                _enabled = false;
                Logger.LogInfoFormat("Service {0} disabled.", _serviceName);
                Logger.LogInfoFormat("-------------------------------------------");
            }
        }

        /// <summary>
        /// Fills the fields Enable needs; the repository directory is created when missing,
        /// together with any missing parent directories, and each URI is built from its port
        /// setting.
        /// </summary>
        private void GetSettings()
        {
            _workflowRepositoryPath = GetSetting(WorkflowRepositoryPathSettingName, s => s);

            _eventStatusName = GetSetting(EventStatusSettingName, s => s);

            if (!Directory.Exists(_workflowRepositoryPath))
            {
                Directory.CreateDirectory(_workflowRepositoryPath);
            }

            if (!TryGetRootUri(out _rootUri))
            {
                Logger.LogErrorFormat("The service '{0}' could not be started: could not generate the root uri.", _serviceName);
                return;
            }

            if (!TryGetGatewayUri(out _gatewayUri))
            {
                Logger.LogErrorFormat("The service '{0}' could not be started: could not generate the gateway uri.", _serviceName);
            }
        }

        private static bool TryGetRootUri(out Uri uri)
        {
            int port = GetSetting(WorkflowServicePortSettingName, int.Parse);
            string uriStr = string.Format(CultureInfo.InvariantCulture,"http://{0}:{1}/", LocalHost, port);
            uri = new Uri(uriStr);
            return true;
        }

        private static bool TryGetGatewayUri(out Uri uri)
        {
            // Same scheme as the root URI, built from GatewayServicePort and logged so the chosen
            // gateway address can be checked.
            int port = GetSetting(GatewayServicePortSettingName, int.Parse);
            string uriStr = string.Format(CultureInfo.InvariantCulture,"http://{0}:{1}/", LocalHost, port);
            Logger.LogInfoFormat("Using the following Uri for the gateway service: '{0}'.", uriStr);
            uri = new Uri(uriStr);
            return true;
        }

        /// <summary>
        /// Reads an appSettings value and converts it with parseMethod. A missing key throws
        /// InvalidOperationException; a conversion error, such as int.Parse on "abc", is rethrown
        /// as an Exception naming the setting, with the original as the inner exception.
        /// </summary>
        private static T GetSetting<T>(string settingName, Func<string, T> parseMethod)
        {
            string settingStr = ConfigurationManager.AppSettings.Get(settingName);
            if (settingStr == null)
            {
                string msg = string.Format("Could not find the setting '{0}'", settingName);
                throw new InvalidOperationException(msg);
            }

            try
            {
                return parseMethod.Invoke(settingStr);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Could not parse '{0}' setting", settingName);
                throw new Exception(msg, ex);
            }
        }

        /// <summary>
        /// Polls the WorkflowInstanceStore connection string until a connection opens, using a new
        /// connection per attempt that is disposed right after. After a SqlException it logs and
        /// waits DbReadyTimeout on the token's wait handle, which returns early on cancellation so
        /// the check at the top of the loop throws promptly; other exceptions propagate to Enable.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static void WaitUntilWorkflowDbReady(CancellationToken cancellationToken)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["WorkflowInstanceStore"].ConnectionString;
            bool isSuccess = false;
            while (!isSuccess)
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    try
                    {
                        conn.Open();

                        isSuccess = true;
                    }
                    catch (SqlException exc)
                    {
                        Logger.LogErrorFormat("The database for persisting the workflow is not available. Check that the Db is accessible with the provided credentials and in particular, when using mirroring, that the DB Instance is principal. Will try again in {0} sec.{1}{2}", DbReadyTimeout.TotalSeconds, Environment.NewLine, exc.Message);
                        cancellationToken.WaitHandle.WaitOne(DbReadyTimeout);
                    }
                }
            }
        }
    }
}
