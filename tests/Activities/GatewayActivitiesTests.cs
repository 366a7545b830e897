/*
 * Exercises the gateway-facing pieces: the Receive/SendReply template, the gateway client (against
 * a test gateway from Packs.Gateway and against a listener that never answers), and the report,
 * event-registration and dictionary-conversion activities run through WorkflowInvoker. Activities
 * that talk to the gateway find it as a GatewayService extension added to the invoker. Results are
 * checked through the Reports, Events and Agents of the test gateway.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Activities;
using System.Xml;
using Gateway.RegistrationService.Model;
using Gateway.ReportingService.Model;
using ProjectBase.Configuration;
using ProjectBase.Utils;
using Tests.Hosting;
using Workflow.Client;
using Workflow.Common.Activities;
using Workflow.Common.Activities.Hosting;
using Workflow.Common.Activities.Listening;
using Workflow.Common.Activities.Reception;
using Workflow.Common.Activities.Reporting;
using Xunit;

namespace Tests.Activities
{
  public class GatewayActivitiesTests
  {
    /// <summary>
    /// Pairs up the arguments as key, value, key, value, so Items("level", "low") gives one entry,
    /// level to low. An odd count makes the last items[i + 1] read past the end and throw
    /// IndexOutOfRangeException.
    /// </summary>
    private static Dictionary Items(params string[] items)
    {
      var dictionary = new Dictionary();
      for (var i = 0; i < items.Length; i += 2)
      {
        dictionary.Add(items[i], items[i + 1]);
      }

      return dictionary;
    }

    [Fact]
    public void ExecuteActivityTemplateBuildsTheReceiveAndReplySequence()
    {
      // Create is given null as its target, and the result is expected to be a Sequence whose
      // first activity receives Execute and whose second replies to it.
      var sequence = (Sequence)new ExecuteActivityTemplate().Create(null);

      var receive = (Receive)sequence.Activities[0];
      var reply = (SendReply)sequence.Activities[1];
      Assert.Equal("Execute", receive.OperationName);
      Assert.Equal("{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService", receive.ServiceContractName.ToString());
      Assert.True(receive.CanCreateInstance);
      Assert.Equal(typeof(ExecuteRequest), receive.Content.DeclaredMessageType);
      // The single request-reply correlation initializer is what pairs the SendReply with this
      // Receive.
      Assert.IsType<RequestReplyCorrelationInitializer>(receive.CorrelationInitializers.Single());
      Assert.Same(receive, reply.Request);
    }

    [Fact]
    public void GatewayClientPostsToTheRoutesOfTheRequestsAndUnregistersAndDeletesAgents()
    {
      Uri uri;
      // Packs.Gateway returns a running test gateway and gives its address through uri. The nested
      // using blocks dispose the client before the gateway.
      using (var gateway = Packs.Gateway(out uri))
      using (var client = new GatewayService(uri).CreateGatewayClient())
      {
        // Registering first yields the Id that the unregister and delete calls below need.
        var id = client.Post(new RegisterAgentRequest { Name = "Stock" }).Id;
        client.Post(new ReportingInfo { AgentName = "Stock", Info = Items("level", "low") });
        Assert.Equal("low", Assert.Single(gateway.Reports).Info["level"]);

        // After unregistering, the agent entry is still readable and marked down. Only DeleteAgent
        // empties the collection.
        client.UnregisterAgent(id, TimeSpan.FromSeconds(10));
        Assert.False(gateway.Agents[id].IsUp);
        client.DeleteAgent(id);
        Assert.Empty(gateway.Agents);
      }
    }

    [Fact]
    public void GatewayClientThrowsTimeoutExceptionWhenTheGatewayDoesNotAnswerInTime()
    {
      // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint only after
      // Start.
      var silent = new TcpListener(IPAddress.Loopback, 0); // takes connections, never answers
      silent.Start();
      try
      {
        using (var client = new GatewayService(new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/")).CreateGatewayClient())
        {
          // The listener never writes a response, so the 200 ms limit is what ends the request,
          // and the client must surface that as TimeoutException.
          Assert.Throws<TimeoutException>(() => client.Post<ReportingInfoResponse, ReportingInfo>(new ReportingInfo { AgentName = "late" }, TimeSpan.FromMilliseconds(200)));
        }
      }
      finally
      {
        // Stopping in finally releases the port even when the assertion fails.
        silent.Stop();
      }
    }

    [Fact]
    public void ReportActivityPostsTheReportToTheGateway()
    {
      Uri uri;
      using (var gateway = Packs.Gateway(out uri))
      {
        var invoker = new WorkflowInvoker(new ReportActivity());
        // The activity locates the gateway through this extension, so it is added before Invoke.
        invoker.Extensions.Add(new GatewayService(uri));

        // Inputs are matched to the activity's arguments by name.
        invoker.Invoke(new Dictionary<string, object> { { "AgentName", "Stock" }, { "Info", Items("level", "low") } });

        var report = Assert.Single(gateway.Reports);
        Assert.Equal("Stock", report.AgentName);
        Assert.Equal("low", report.Info["level"]);
      }
    }

    [Fact]
    public void RegisterEventActivityPostsTheEventWithTheAgentCallback()
    {
      Uri uri;
      using (var gateway = Packs.Gateway(out uri))
      {
        var agentUri = new Uri("http://localhost:8123/WorkflowAgents/Stock");
        var invoker = new WorkflowInvoker(new RegisterEventActivity());
        invoker.Extensions.Add(new GatewayService(uri));
        // RegisterEventActivity also reads AgentSettings, and its agent address becomes the
        // callback URL checked below.
        invoker.Extensions.Add(new AgentSettings(agentUri, uri, new GenericConfiguration("n.a.", new Dictionary())));

        invoker.Invoke(new Dictionary<string, object>
        {
          { "ListenerName", "Stock" }, { "WorkflowInstanceKey", "K7" }, { "Criteria", Items("item", "bolt") }, { "OperationName", "Notify" }
        });

        var registration = Assert.Single(gateway.Events);
        Assert.Equal("K7", registration.WorkflowInstanceKey);
        Assert.Equal("bolt", registration.Criteria["item"]);
        Assert.Equal(agentUri.AbsoluteUri, registration.CallbackUrl);
        Assert.Equal("Notify", registration.CallbackOperation);
      }
    }

    [Fact]
    public void ConvertToDictionaryActivityReadsTheDictionaryElementOfTheParameters()
    {
      var document = new XmlDocument();
      // The Dictionary is serialized to XML and loaded, and its root element is placed in Any,
      // which is where the activity reads it from.
      document.LoadXml(new XmlHelper<Dictionary>().Serialize(Items("a", "1", "b", "2")));
      var parameters = new OperationParameters { WorkflowInstanceKey = "K", Any = new[] { document.DocumentElement } };

      var outputs = WorkflowInvoker.Invoke(new ConvertToDictionaryActivity(), new Dictionary<string, object> { { "OperationParameters", parameters } });

      var dictionary = (Dictionary)outputs["Dictionary"];
      Assert.Equal("1", dictionary["a"]);
      Assert.Equal("2", dictionary["b"]);
    }
  }
}
