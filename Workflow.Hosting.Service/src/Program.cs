/*
 * Entry point that configures and runs the workflow host as a Windows service through Topshelf,
 * with WorkflowHostService as the service object whose Start and Stop methods Topshelf calls. Main
 * logs the process bitness, a per-run identifier and every argument, then builds the host and
 * blocks in Run until the service ends.
 */
using System;
using Topshelf;
using Topshelf.Log4Net;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace Workflow.Hosting.Service
{
    internal class Program
    {
        private const string WorkflowServiceName = "TORBETORXsquareWorkflowHostService";

        private const string WorkflowServiceDisplayName = "TORBETOR Xsquare Workflow Host Service";

        private const string WorkflowServiceDescription =
            "Hosts the discovered Xsquare workflows and ensures the workflow persistence. ";

        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(Program));

        private static void Main(string[] args)
        {
            // IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so this yields 32 or 64
            // for the startup log line.
            var bitness = IntPtr.Size * 8;

            // A fresh GUID per run appears in both the start and exit lines, so the two can be
            // matched in the log.
            var identifier = Guid.NewGuid();
            Logger.LogInfo($"Executing {WorkflowServiceName}... ({bitness}-bit) [{identifier}]");

            for (int i = 0; i < args.Length; i++)
            {
                Logger.LogInfoFormat("Arg[{0}]='{1}' ", i, args[i]);
            }

            try
            {
                WorkflowHostService service = null;
                var host = HostFactory.New(
                    x =>
                    {
                        x.UseLog4Net(); // to be able to display Topshelf informations in the log files
                        x.Service<WorkflowHostService>(
                            sc =>
                            {
                                // Topshelf calls this factory to create the service instance; its
                                // Start and Stop then receive the HostControl used to talk back to
                                // the host.
                                sc.ConstructUsing(
                                    name => service = new WorkflowHostService(WorkflowServiceDisplayName));
                                sc.WhenStarted((s, hostControl) => s.Start(hostControl));
                                sc.WhenStopped((s, hostControl) => s.Stop(hostControl));
                            });

                        x.SetServiceName(WorkflowServiceName);
                        x.SetDisplayName(WorkflowServiceDisplayName);
                        x.SetDescription(WorkflowServiceDescription);

                        x.StartAutomaticallyDelayed();
                        x.RunAsLocalSystem();

                        // Three restart actions are registered, each with a one-minute delay, so
                        // the Windows service manager restarts the service when it fails.
                        x.EnableServiceRecovery(rc =>
                        {
                            rc.RestartService(1);
                            rc.RestartService(1);
                            rc.RestartService(1);
                        });
                    });

                host.Run();

                Logger.LogInfo($"Exiting {WorkflowServiceName} [{identifier}]");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here; Main then returns and the process
                // exits.
                Logger.LogErrorFormat("The service '{0}' could not be started: {1}", WorkflowServiceDisplayName, ex.Message);
            }
        }
    }
}
