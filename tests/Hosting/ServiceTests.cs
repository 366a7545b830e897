/*
 * Tests WorkflowHostService: start and stop, a missing setting, and enabling once the database
 * answers followed by disabling through a named event. ServiceDomain writes a config file with the
 * given appSettings pairs, a WorkflowInstanceStore connection string to a local port and a log4net
 * file appender. It then creates an AppDomain on that config and builds ServiceRunner there. The
 * tests drive the service through that proxy and read the log file to see what it did.
 * ServiceRunner plays Topshelf's HostControl part and records only stop requests.
 */
using System;
using System.IO;
using System.Threading;
using Topshelf;
using Workflow.Hosting.Service;
using Xunit;

namespace Tests.Hosting
{
  /// <summary>WorkflowHostService as Topshelf drives it, in an AppDomain whose config file holds the service's settings.</summary>
  public sealed class ServiceRunner : MarshalByRefObject, HostControl
  {
    /// <summary>
    /// The service is named Test, and that name appears in every log line the tests expect.
    /// </summary>
    private readonly WorkflowHostService _service = new WorkflowHostService("Test");

    public bool StopRequested { get; private set; }

    public bool Start() => _service.Start(this);

    public bool Stop() => _service.Stop(this);

    /// <summary>
    /// Requests for more time and restart requests are ignored; only a stop request is recorded.
    /// </summary>
    void HostControl.RequestAdditionalTime(TimeSpan timeRemaining) { }

    void HostControl.Restart() { }

    void HostControl.Stop() => StopRequested = true;
  }

  /// <summary>Not unloaded: under Mono 6.8 a generic type built in an unloaded domain (NotificationSender of the service's manager)
  /// crashes the runtime when the test domain builds it again ("mono_class_from_mono_type_internal: implement me").</summary>
  internal sealed class ServiceDomain
  {
    private readonly AppDomain _domain;
    private readonly string _logFile;

    public ServiceDomain(string folder, int sqlPort, params string[] settings)
    {
      _logFile = Path.Combine(folder, "service.log");
      var config = Path.Combine(folder, "service.config");
      var appSettings = "";
      // Settings come in key, value pairs: index i is the key and i + 1 its value. RepositoryPath
      // with a path yields one add element, and an odd count throws IndexOutOfRangeException.
      for (var i = 0; i < settings.Length; i += 2) appSettings += "<add key=\"" + settings[i] + "\" value=\"" + settings[i + 1] + "\" />";
      // MinimalLock lets the appender close the file between writes, so Log can read it while the
      // service runs. Connect Timeout=2 keeps each failed database attempt to two seconds.
      File.WriteAllText(config, "<configuration><configSections><section name=\"log4net\" type=\"log4net.Config.Log4NetConfigurationSectionHandler, log4net\" /></configSections>" +
        "<appSettings>" + appSettings + "</appSettings><connectionStrings><add name=\"WorkflowInstanceStore\" providerName=\"System.Data.SqlClient\" " +
        "connectionString=\"Data Source=127.0.0.1," + sqlPort + ";User ID=workflow;Password=workflow;Connect Timeout=2\" /></connectionStrings>" +
        "<log4net><appender name=\"File\" type=\"log4net.Appender.FileAppender\"><file value=\"" + _logFile + "\" />" +
        "<lockingModel type=\"log4net.Appender.FileAppender+MinimalLock\" /><layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%message%newline\" /></layout></appender>" +
        "<root><level value=\"INFO\" /><appender-ref ref=\"File\" /></root></log4net></configuration>");
      // ApplicationBase is the test output folder, so the domain loads the same assemblies.
      // ConfigurationFile makes its configuration reads use the file just written.
      _domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = Packs.Base, ConfigurationFile = config });
      // The unwrapped object is a proxy, so every call on Runner runs in the service domain.
      Runner = (ServiceRunner)_domain.CreateInstanceAndUnwrap(typeof(ServiceRunner).Assembly.FullName, typeof(ServiceRunner).FullName);
    }

    public ServiceRunner Runner { get; private set; }

    public string Log
    {
      get
      {
        // The log file does not exist until the first line is written.
        if (!File.Exists(_logFile)) return "";
        // FileShare.ReadWrite allows reading while the appender may still have the file open.
        using (var stream = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return new StreamReader(stream).ReadToEnd();
      }
    }
  }

  public class ServiceTests
  {
    [Fact]
    public void ServiceStartsAndStopsWithTheSettingsOfItsConfig()
    {
      var folder = Packs.NewFolder();
      var repository = Path.Combine(folder, "repository");
      // Nothing listens on the SQL port or on gateway port 8099; the test only checks the gateway
      // URI built from the setting.
      var service = new ServiceDomain(folder, Packs.FreePort(), "RepositoryPath", repository, "EventStatusName", "Tests.Hosting." + Guid.NewGuid(),
        "WorkflowServicePort", Packs.FreePort().ToString(), "GatewayServicePort", "8099");

      Assert.True(service.Runner.Start());
      // Start is expected to create the missing repository folder.
      Assert.True(Directory.Exists(repository));
      Assert.Contains("Using the following Uri for the gateway service: 'http://localhost:8099/'.", service.Log);
      Assert.Contains("Service Test started.", service.Log);

      Assert.True(service.Runner.Stop());
      Assert.Contains("Service Test stopped.", service.Log);
      // A normal stop must not ask the host to stop.
      Assert.False(service.Runner.StopRequested);
    }

    [Fact]
    public void MissingSettingIsReportedByName()
    {
      var folder = Packs.NewFolder();
      // WorkflowServicePort is left out, so Start has to fail with that setting's name.
      var service = new ServiceDomain(folder, Packs.FreePort(), "RepositoryPath", folder, "EventStatusName", "Tests.Hosting." + Guid.NewGuid(), "GatewayServicePort", "8099");

      var ex = Assert.Throws<InvalidOperationException>(() => service.Runner.Start());
      Assert.Equal("Could not find the setting 'WorkflowServicePort'", ex.Message);
    }

    [Fact]
    public void ServiceIsEnabledOnceTheDatabaseAnswersAndDisabledOnTheStatusEvent()
    {
      var folder = Packs.NewFolder();
      var statusEvent = "Tests.Hosting." + Guid.NewGuid();
      var sqlPort = Packs.FreePort();
      // The server is created but not started, so nothing answers on sqlPort until database.Start.
      var database = new SqlServer.TdsServer(folder);
      var service = new ServiceDomain(folder, sqlPort, "RepositoryPath", Path.Combine(folder, "repository"), "EventStatusName", statusEvent,
        "WorkflowServicePort", Packs.FreePort().ToString(), "GatewayServicePort", Packs.FreePort().ToString());

      service.Runner.Start();
      Packs.WaitFor(() => service.Log.Contains("The database for persisting the workflow is not available"), "the database retry");
      // The service must not report enabled while the database is unreachable.
      Assert.DoesNotContain("Service Test enabled.", service.Log);

      database.Start(sqlPort);
      try
      {
        Packs.WaitFor(() => service.Log.Contains("Service Test enabled."), "the service enabled");
        // Creates or opens the named event formed from the configured status name plus .Disable.
        // Setting it in ManualReset mode keeps it signalled until the handle is closed.
        using (var disable = new EventWaitHandle(false, EventResetMode.ManualReset, statusEvent + ".Disable"))
        {
          disable.Set();
          Packs.WaitFor(() => service.Log.Contains("Service Test disabled."), "the service disabled");
        }

        Assert.True(service.Runner.Stop());
      }
      finally
      {
        // Stopped in finally so that a failed wait does not leave the server running.
        database.Stop();
      }
    }
  }
}
