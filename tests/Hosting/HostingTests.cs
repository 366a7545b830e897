/*
 * Tests the workflow agent hosting: the directory discoverer, the manager's refusal of duplicate
 * names, per-pack AppDomains on one port with gateway registration, and restart of a faulted
 * agent. Packs builds throwaway repositories by copying an example pack under new names together
 * with the agent assemblies. It also supplies free ports, a gateway server and the polling wait
 * used by the hosting, service and messaging tests. HostFaulter is loaded into an agent's domain
 * and forces that agent's service host into the Faulted state through reflection, so the manager's
 * recovery can be observed from the test domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Threading;
using Gateway;
using Tests.Messaging;
using Workflow.Common.Activities;
using Workflow.Hosting;
using Xunit;

namespace Tests.Hosting
{
  /// <summary>Workflow packs made from the README's example pack, with the agent assemblies beside them, as start.sh lays them out.</summary>
  internal static class Packs
  {
    private static readonly string[] AgentFiles =
    {
      "Workflow.Common.Activities.dll", "ProjectBase.dll", "ProjectBase.Logging.dll", "log4net.dll", "System.Activities.dll",
      "System.ServiceModel.Activities.dll", "ServiceStack.Client.dll", "ServiceStack.Interfaces.dll", "ServiceStack.Text.dll", "Gateway.exe"
    };

    public static string Base => AppDomain.CurrentDomain.BaseDirectory;

    public static string NewFolder()
    {
      // A unique temp folder per call, so tests never see each other's packs.
      var path = Path.Combine(Path.GetTempPath(), "hosting-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>The example pack under another name in repository/folder; its .xamlx.config only when asked.</summary>
    public static void Write(string repository, string folder, string name, bool withConfig)
    {
      var dir = Path.Combine(repository, folder);
      Directory.CreateDirectory(dir);
      var example = Path.Combine(Base, "Hosting", "example", "Reception.xamlx");
      // Renames the workflow by replacing every double quote followed by Reception with a quote
      // followed by the new name; for Beta, "Reception becomes "Beta.
      File.WriteAllText(Path.Combine(dir, name + ".xamlx"), File.ReadAllText(example).Replace("\"Reception", "\"" + name));
      if (withConfig)
      {
        File.Copy(example + ".config", Path.Combine(dir, name + ".xamlx.config"));
      }

      foreach (var file in AgentFiles)
      {
        // File.Copy without overwrite throws if the target exists, so each Write call needs its
        // own folder.
        File.Copy(Path.Combine(Base, file), Path.Combine(dir, file));
      }
    }

    public static int FreePort()
    {
      // Binding to port 0 makes the OS choose an unused port, which is read and then released for
      // the caller.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    /// <summary>The gateway stand-in on a free loopback port.</summary>
    public static GatewayServer Gateway(out Uri uri)
    {
      var port = FreePort();
      uri = new Uri("http://127.0.0.1:" + port + "/");
      // TextWriter.Null discards the gateway server's log.
      return new GatewayServer(port, TextWriter.Null);
    }

    public static void WaitFor(Func<bool> condition, string what)
    {
      // Polls every 100 ms for at most 200 tries, about 20 seconds. It then checks once more, so
      // the assertion reports the final state with the given description.
      for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(100);
      Assert.True(condition(), "timed out waiting for " + what);
    }
  }

  /// <summary>Made in an agent's AppDomain (its WorkflowAgent type is the pack's): faults the agent's WorkflowServiceHost there.</summary>
  public sealed class HostFaulter : MarshalByRefObject
  {
    public void Fault(object agent)
    {
      // Reads the agent's private _host field and invokes CommunicationObject's non-public Fault
      // method on it.
      var host = agent.GetType().GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agent);
      typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null);
    }
  }

  public class HostingTests
  {
    private static WorkflowAgentManager Manager(string repository, int port, Uri gateway)
    {
      // Every manager uses a directory discoverer on the repository, a base URL on the given port,
      // and a GatewayService for the same gateway URI.
      return new WorkflowAgentManager(new DirectoryWorkflowAgentDiscoverer(repository), new Uri("http://localhost:" + port + "/"), gateway,
        new GatewayService(gateway), Path.Combine(Packs.Base, "Tests.dll.config"), false);
    }

    [Fact]
    public void DiscovererFindsEveryPackUnderTheRepositoryWithIdentityAndConfiguration()
    {
      var repository = Packs.NewFolder();
      Packs.Write(repository, "Alpha", "Alpha", true);
      Packs.Write(repository, Path.Combine("nested", "Beta"), "Beta", false);
      Packs.Write(repository, "Delta", "Delta", false);
      var delta = Path.Combine(repository, "Delta", "Delta.xamlx");
      File.WriteAllText(delta, File.ReadAllText(delta).Replace("; Version=1.0.0.0", ""));

      // Beta, written under nested/Beta, is found too. Sorting by name fixes the order for the
      // index-based asserts.
      var packs = new DirectoryWorkflowAgentDiscoverer(repository).GetWorkflowPacks(false).OrderBy(p => p.Name).ToList();

      Assert.Equal(new[] { "Alpha", "Beta", "Delta" }, packs.Select(p => p.Name));
      Assert.Equal(new[] { "1.0.0.0", "1.0.0.0", "0.0.0.0" }, packs.Select(p => p.Version));
      Assert.Equal(Path.Combine(repository, "nested", "Beta"), packs[1].AssemblyPath);
      string department;
      Assert.True(packs[0].Configuration.TryGetParameter("Department", out department));
      Assert.Equal("Sales", department);
      // Beta was written without its .xamlx.config, so its description is n.a.
      Assert.Equal("n.a.", packs[1].Configuration.Description);
    }

    [Fact]
    public void PacksOfOneNameAreRefused()
    {
      var repository = Packs.NewFolder();
      Packs.Write(repository, "One", "Same", false);
      Packs.Write(repository, "Two", "Same", false);
      // Nothing listens on this gateway port. The failure must come from the duplicate names
      // alone.
      var gateway = new Uri("http://localhost:" + Packs.FreePort() + "/");

      using (var manager = Manager(repository, Packs.FreePort(), gateway))
      {
        // Two packs named Same in different folders are refused with the name in the message, and
        // no environment is left behind.
        var ex = Assert.Throws<InvalidOperationException>(() => manager.Start());
        Assert.Contains("more than one workflow with the name 'Same'", ex.Message);
        Assert.Empty(manager.WorkflowEnvironments);
      }
    }

    [Fact]
    public void PacksAreHostedInTheirOwnDomainsOnOnePortAndRegisteredAtTheGatewayUntilStopped()
    {
      var repository = Packs.NewFolder();
      Packs.Write(repository, "Alpha", "Alpha", true);
      Packs.Write(repository, "Beta", "Beta", false);
      int port = Packs.FreePort(), gatewayPort = Packs.FreePort();
      var log = new StringWriter();
      GatewayServer gateway = null;
      try
      {
        using (var manager = Manager(repository, port, new Uri("http://localhost:" + gatewayPort + "/")))
        {
          manager.Start(); // the gateway is down: registrations are retried
          // Each pack gets its own AppDomain, named after the pack.
          Assert.Equal(new[] { "Alpha", "Beta" }, manager.WorkflowEnvironments.Select(e => e.Domain.FriendlyName).OrderBy(n => n));
          // Keeps the gateway down long enough for at least one registration attempt to fail
          // before it comes up.
          Thread.Sleep(1500);
          // The gateway starts on the port the manager already points at, so the retried
          // registrations reach it.
          gateway = new GatewayServer(gatewayPort, log);
          Packs.WaitFor(() => gateway.Agents.Count == 2, "both registrations");
          // Both agents share the manager's port, each under WorkflowAgents followed by its name.
          Assert.Equal(new[] { "http://localhost:" + port + "/WorkflowAgents/Alpha", "http://localhost:" + port + "/WorkflowAgents/Beta" },
            gateway.Agents.Values.Select(a => a.Registration.RootUrl).OrderBy(u => u));

          foreach (var name in new[] { "Alpha", "Beta" })
          {
            // Each Execute reaches its own pack and is expected to produce one report at the
            // gateway.
            Assert.StartsWith("200 ", ReceptionFixture.Send(new Uri("http://localhost:" + port + "/WorkflowAgents/" + name), ReceptionFixture.Ns + "/IWorkflowReceptionService/Execute", name + "-1"));
          }

          Packs.WaitFor(() => gateway.Reports.Count == 2, "both reports");
          Assert.Equal(new[] { "Alpha", "Beta" }, gateway.Reports.Select(r => r.AgentName).OrderBy(n => n));
        }

        // Leaving the using block disposes the manager, which is expected to mark both agents as
        // down at the gateway.
        Assert.All(gateway.Agents.Values, a => Assert.False(a.IsUp));
      }
      finally
      {
        gateway?.Dispose();
      }
    }

    [Fact]
    public void FaultedAgentIsStartedAgainInANewDomain()
    {
      var repository = Packs.NewFolder();
      Packs.Write(repository, "Gamma", "Gamma", false);
      var port = Packs.FreePort();
      Uri gatewayUri;
      using (var gateway = Packs.Gateway(out gatewayUri))
      using (var manager = Manager(repository, port, gatewayUri))
      {
        manager.Start();
        var first = manager.WorkflowEnvironments.Single();
        var firstDomain = first.Domain;

        // Creates HostFaulter inside the agent's domain from this test assembly's file. The
        // reflection then runs on the real agent object there rather than on a proxy.
        var faulter = (HostFaulter)first.Domain.CreateInstanceFromAndUnwrap(typeof(HostFaulter).Assembly.Location, typeof(HostFaulter).FullName);
        faulter.Fault(first.WorkflowWrapper);

        // Recovery shows as an environment other than first plus a second registration at the
        // gateway.
        Packs.WaitFor(() => manager.WorkflowEnvironments.Any(e => e != first) && gateway.Agents.Count == 2, "the agent started again");
        Packs.WaitFor(() => first.IsDisposed, "the faulted agent's domain unloaded");
        // Reading FriendlyName of an unloaded domain throws, which shows the old domain is gone.
        Assert.Throws<AppDomainUnloadedException>(() => firstDomain.FriendlyName);
        // The restarted agent answers on the same port and path.
        Assert.StartsWith("200 ", ReceptionFixture.Send(new Uri("http://localhost:" + port + "/WorkflowAgents/Gamma"), ReceptionFixture.Ns + "/IWorkflowReceptionService/Execute", "G-1"));
      }
    }
  }
}
