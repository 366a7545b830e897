/*
 * Hosts the Reception workflow pack in the test domain and exercises it with hand-built SOAP 1.1
 * posts. ReceptionFixture is shared by every ReceptionTests fact through xunit's class fixture. It
 * starts a gateway server and a WorkflowAgent on a free port, offers Send for SOAP calls and
 * offers Report for waiting on a gateway report. The static Send overload also serves the hosting
 * tests for agents hosted elsewhere. The facts check status codes and fault texts per correlation
 * key, gateway reports, and an event registration with its callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gateway;
using Gateway.ListeningService.Model;
using Gateway.ReportingService.Model;
using Tests.Hosting;
using Workflow.Common.Activities.Hosting;
using Xunit;

namespace Tests.Messaging
{
  /// <summary>The Reception.xamlx pack hosted through WorkflowAgent.Init, driven by plain SOAP 1.1 requests.</summary>
  public sealed class ReceptionFixture : IDisposable, IWorkflowAgentEventListener
  {
    /// <summary>
    /// Namespace of the SOAP actions and of the OperationParameters body element.
    /// </summary>
    public const string Ns = "http://www.vendor.example/XMLSchema/Worflow";

    public ReceptionFixture()
    {
      Uri gateway;
      Gateway = Packs.Gateway(out gateway);
      AgentUri = new Uri("http://localhost:" + Packs.FreePort() + "/WorkflowAgents/Reception");
      var pack = WorkflowPack.Create(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messaging", "Reception.xamlx")), true);
      Agent = new WorkflowAgent(new CompositionContainer());
      // The fixture is passed as the event listener, and its WorkflowAgentFaulted does nothing.
      Agent.Init(pack, AgentUri, gateway, this);
    }

    public GatewayServer Gateway { get; private set; }

    public Uri AgentUri { get; private set; }

    public WorkflowAgent Agent { get; private set; }

    public void WorkflowAgentFaulted(WorkflowAgent agent)
    {
    }

    public string Send(string action, string key, params string[] items)
    {
      return Send(AgentUri, action, key, items);
    }

    /// <summary>What curl sends: a SOAP envelope whose body is OperationParameters for the key, with a Dictionary of the items.</summary>
    public static string Send(Uri agent, string action, string key, params string[] items)
    {
      var dictionary = new StringBuilder();
      // items holds key, value pairs. For example, Key, A1, Customer, 42 yields two item elements.
      for (var i = 0; i < items.Length; i += 2)
      {
        dictionary.AppendFormat("<item><key>{0}</key><value>{1}</value></item>", items[i], items[i + 1]);
      }

      // OperationParameters carries the instance key and a Dictionary whose Raw element holds the
      // items in the empty namespace.
      var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><OperationParameters xmlns=\"" + Ns + "\">" +
        "<WorkflowInstanceKey>" + key + "</WorkflowInstanceKey>" +
        "<Dictionary xmlns=\"http://www.configuration.example/XMLSchema/Configuration/\"><Raw xmlns=\"\">" + dictionary + "</Raw></Dictionary>" +
        "</OperationParameters></s:Body></s:Envelope>";
      var request = (HttpWebRequest)WebRequest.Create(agent);
      request.Method = "POST";
      request.ContentType = "text/xml; charset=utf-8";
      // SOAP 1.1 selects the operation by the quoted SOAPAction header.
      request.Headers["SOAPAction"] = "\"" + action + "\"";
      var bytes = Encoding.UTF8.GetBytes(envelope);
      request.GetRequestStream().Write(bytes, 0, bytes.Length);
      HttpWebResponse response;
      try
      {
        response = (HttpWebResponse)request.GetResponse();
      }
      catch (WebException ex)
      {
        // Error statuses arrive as a WebException whose Response still holds the status and fault
        // body, so 500 replies are returned like 200 ones.
        response = (HttpWebResponse)ex.Response;
      }

      using (response)
      {
        // The result is the numeric status, a space and the body, such as 200 followed by the
        // envelope, so tests check its prefix.
        return (int)response.StatusCode + " " + new StreamReader(response.GetResponseStream()).ReadToEnd();
      }
    }

    /// <summary>The report to the gateway whose Info has the item, once it is there.</summary>
    public ReportingInfo Report(string key, string value)
    {
      ReportingInfo report = null;
      // The assignment inside the lambda keeps the report that the last successful poll found.
      Packs.WaitFor(() => (report = Gateway.Reports.FirstOrDefault(r => r.Info.Contains(new KeyValuePair<string, string>(key, value)))) != null, "the report");
      return report;
    }

    public void Dispose()
    {
      Agent.Dispose();
      Gateway.Dispose();
    }
  }

  public class ReceptionTests : IClassFixture<ReceptionFixture>
  {
    private const string Reception = ReceptionFixture.Ns + "/IWorkflowReceptionService/";
    private readonly ReceptionFixture _host;

    public ReceptionTests(ReceptionFixture host)
    {
      _host = host;
    }

    [Fact]
    public void ExecuteStartsAnInstanceForItsKeyAndReplies()
    {
      // Each fact uses its own key (A1, A2, A3) because all facts share the fixture's agent.
      // Customer 42 should come back in the report's Info.
      var reply = _host.Send(Reception + "Execute", "A1", "Key", "A1", "Customer", "42");

      Assert.StartsWith("200 ", reply);
      Assert.Contains("<ResumeResponse xmlns=\"" + ReceptionFixture.Ns + "\"", reply);
      Assert.Equal("Reception", _host.Report("Customer", "42").AgentName);
    }

    [Fact]
    public void MessagesForAKeyReachTheOneLiveInstanceHoldingIt()
    {
      Assert.StartsWith("200 ", _host.Send(Reception + "Execute", "A2", "Key", "A2"));
      var again = _host.Send(Reception + "Execute", "A2", "Key", "A2");
      // A second Execute for a key whose instance is still live fails with a fault naming that
      // key.
      Assert.StartsWith("500 ", again);
      Assert.Contains("correlation key 'A2'", again);

      // Resume for a key that has no instance fails with a fault naming the key.
      var unknownKey = _host.Send(Reception + "Resume", "nobody");
      Assert.StartsWith("500 ", unknownKey);
      Assert.Contains("correlation key 'nobody'", unknownKey);
      // An action outside the contract is rejected with a fault quoting that action.
      var unknownAction = _host.Send(Reception + "Pause", "A2");
      Assert.StartsWith("500 ", unknownAction);
      Assert.Contains("Action '" + Reception + "Pause' cannot be processed", unknownAction);

      Assert.StartsWith("200 ", _host.Send(Reception + "Resume", "A2"));
      Assert.StartsWith("200 ", _host.Send(Reception + "Cancel", "A2"));
      // After Cancel the key has no instance, so a second Cancel fails and Execute can start a new
      // one.
      Assert.StartsWith("500 ", _host.Send(Reception + "Cancel", "A2"));
      Assert.StartsWith("200 ", _host.Send(Reception + "Execute", "A2", "Key", "A2"));
    }

    [Fact]
    public void WaitingForEventRegistersAtTheGatewayAndCompletesOnTheCallback()
    {
      // The Listener item is expected to make the workflow register a gateway event named Stock.
      Assert.StartsWith("200 ", _host.Send(Reception + "Execute", "A3", "Key", "A3", "Listener", "Stock"));

      NewEvent registration = null;
      Packs.WaitFor(() => (registration = _host.Gateway.Events.FirstOrDefault(e => e.ListenerName == "Stock")) != null, "the event registration");
      Assert.Equal("A3", registration.WorkflowInstanceKey);
      Assert.Equal(_host.AgentUri.AbsoluteUri, registration.CallbackUrl);
      Assert.Equal("Notify", registration.CallbackOperation);

      // Notify on the resume contract is the callback operation the registration named. Its Level
      // item is then expected in a report.
      var callback = _host.Send(ReceptionFixture.Ns + "/IWorkflowResumeService/Notify", "A3", "Level", "low");

      Assert.StartsWith("200 ", callback);
      _host.Report("Level", "low");
    }
  }
}
