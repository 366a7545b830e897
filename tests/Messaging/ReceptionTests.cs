using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Net;
using System.Text;
using Tests.Activities002;
using Workflow.Common.Activities.Hosting;
using Xunit;

namespace Tests.Messaging
{
  /// <summary>The Reception.xamlx pack hosted through WorkflowAgent.Init, driven by plain SOAP 1.1 requests.</summary>
  public sealed class ReceptionFixture : IDisposable, IWorkflowAgentEventListener
  {
    public const string Ns = "http://www.vendor.example/XMLSchema/Worflow";

    public ReceptionFixture()
    {
      Gateway = new LoopbackGateway();
      AgentUri = new Uri("http://localhost:" + LoopbackGateway.FreePort() + "/WorkflowAgents/Reception");
      var pack = WorkflowPack.Create(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Messaging", "Reception.xamlx")), true);
      Agent = new WorkflowAgent(new CompositionContainer());
      Agent.Init(pack, AgentUri, Gateway.Uri, this);
    }

    public LoopbackGateway Gateway { get; private set; }

    public Uri AgentUri { get; private set; }

    public WorkflowAgent Agent { get; private set; }

    public void WorkflowAgentFaulted(WorkflowAgent agent)
    {
    }

    /// <summary>What curl sends: a SOAP envelope whose body is OperationParameters for the key, with a Dictionary of the items.</summary>
    public string Send(string action, string key, params string[] items)
    {
      var dictionary = new StringBuilder();
      for (var i = 0; i < items.Length; i += 2)
      {
        dictionary.AppendFormat("<item><key>{0}</key><value>{1}</value></item>", items[i], items[i + 1]);
      }

      var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><OperationParameters xmlns=\"" + Ns + "\">" +
        "<WorkflowInstanceKey>" + key + "</WorkflowInstanceKey>" +
        "<Dictionary xmlns=\"http://www.configuration.example/XMLSchema/Configuration/\"><Raw xmlns=\"\">" + dictionary + "</Raw></Dictionary>" +
        "</OperationParameters></s:Body></s:Envelope>";
      var request = (HttpWebRequest)WebRequest.Create(AgentUri);
      request.Method = "POST";
      request.ContentType = "text/xml; charset=utf-8";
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
        response = (HttpWebResponse)ex.Response;
      }

      using (response)
      {
        return (int)response.StatusCode + " " + new StreamReader(response.GetResponseStream()).ReadToEnd();
      }
    }

    /// <summary>The next gateway request that contains the text, skipping others.</summary>
    public string GatewayRequest(string text)
    {
      string request;
      while ((request = Gateway.Next()) != null && !request.Contains(text))
      {
      }

      return request;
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
      var reply = _host.Send(Reception + "Execute", "A1", "Key", "A1", "Customer", "42");

      Assert.StartsWith("200 ", reply);
      Assert.Contains("<ResumeResponse xmlns=\"" + ReceptionFixture.Ns + "\"", reply);
      var report = _host.GatewayRequest("\"Customer\":\"42\"");
      Assert.StartsWith("POST /report ", report);
      Assert.Contains("\"AgentName\":\"Reception\"", report);
    }

    [Fact]
    public void ResumeAndCancelReachTheInstanceOfTheirKeyOnly()
    {
      Assert.StartsWith("200 ", _host.Send(Reception + "Execute", "A2", "Key", "A2"));

      var unknownKey = _host.Send(Reception + "Resume", "nobody");
      Assert.StartsWith("500 ", unknownKey);
      Assert.Contains("correlation key 'nobody'", unknownKey);
      var unknownAction = _host.Send(Reception + "Pause", "A2");
      Assert.StartsWith("500 ", unknownAction);
      Assert.Contains("Action '" + Reception + "Pause' cannot be processed", unknownAction);

      Assert.StartsWith("200 ", _host.Send(Reception + "Resume", "A2"));
      Assert.StartsWith("200 ", _host.Send(Reception + "Cancel", "A2"));
      Assert.StartsWith("500 ", _host.Send(Reception + "Cancel", "A2"));
    }

    [Fact]
    public void WaitingForEventRegistersAtTheGatewayAndCompletesOnTheCallback()
    {
      Assert.StartsWith("200 ", _host.Send(Reception + "Execute", "A3", "Key", "A3", "Listener", "Stock"));

      var registration = _host.GatewayRequest("\"ListenerName\":\"Stock\"");
      Assert.StartsWith("POST /events ", registration);
      Assert.Contains("\"WorkflowInstanceKey\":\"A3\"", registration);
      Assert.Contains("\"CallbackUrl\":\"" + _host.AgentUri.AbsoluteUri + "\"", registration);
      Assert.Contains("\"CallbackOperation\":\"Notify\"", registration);

      var callback = _host.Send(ReceptionFixture.Ns + "/IWorkflowResumeService/Notify", "A3", "Level", "low");

      Assert.StartsWith("200 ", callback);
      Assert.StartsWith("POST /report ", _host.GatewayRequest("\"Level\":\"low\""));
    }
  }
}
