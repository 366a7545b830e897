using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activities;
using System.Xml;
using Gateway.ReportingService.Model;
using ProjectBase.Configuration;
using ProjectBase.Utils;
using Workflow.Client;
using Workflow.Common.Activities;
using Workflow.Common.Activities.Hosting;
using Workflow.Common.Activities.Listening;
using Workflow.Common.Activities.Reception;
using Workflow.Common.Activities.Reporting;
using Xunit;

namespace Tests.Activities002
{
  public class GatewayActivitiesTests
  {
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
      var sequence = (Sequence)new ExecuteActivityTemplate().Create(null);

      var receive = (Receive)sequence.Activities[0];
      var reply = (SendReply)sequence.Activities[1];
      Assert.Equal("Execute", receive.OperationName);
      Assert.Equal("{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService", receive.ServiceContractName.ToString());
      Assert.True(receive.CanCreateInstance);
      Assert.Equal(typeof(ExecuteRequest), receive.Content.DeclaredMessageType);
      Assert.IsType<RequestReplyCorrelationInitializer>(receive.CorrelationInitializers.Single());
      Assert.Same(receive, reply.Request);
    }

    [Fact]
    public void GatewayClientUnregistersAndDeletesAgents()
    {
      using (var gateway = new LoopbackGateway())
      using (var client = new GatewayService(gateway.Uri).CreateGatewayClient())
      {
        var id = Guid.NewGuid();

        client.UnregisterAgent(id, TimeSpan.FromSeconds(10));
        client.DeleteAgent(id);

        var update = gateway.Next();
        Assert.StartsWith("POST /agents/" + id + " ", update);
        Assert.Contains("\"IsUp\":false", update);
        Assert.Equal("DELETE /agents/" + id + " ", gateway.Next());
      }
    }

    [Fact]
    public void GatewayClientThrowsTimeoutExceptionWhenTheGatewayDoesNotAnswerInTime()
    {
      using (var gateway = new LoopbackGateway { Delay = TimeSpan.FromSeconds(2) })
      using (var client = new GatewayService(gateway.Uri).CreateGatewayClient())
      {
        Assert.Throws<TimeoutException>(() => client.Post<ReportingInfoResponse, ReportingInfo>(new ReportingInfo { AgentName = "late" }, TimeSpan.FromMilliseconds(200)));
      }
    }

    [Fact]
    public void ReportActivityPostsTheReportToTheGateway()
    {
      using (var gateway = new LoopbackGateway())
      {
        var invoker = new WorkflowInvoker(new ReportActivity());
        invoker.Extensions.Add(new GatewayService(gateway.Uri));

        invoker.Invoke(new Dictionary<string, object> { { "AgentName", "Stock" }, { "Info", Items("level", "low") } });

        var report = gateway.Next();
        Assert.StartsWith("POST /report ", report);
        Assert.Contains("\"AgentName\":\"Stock\"", report);
        Assert.Contains("\"level\":\"low\"", report);
      }
    }

    [Fact]
    public void RegisterEventActivityPostsTheEventWithTheAgentCallback()
    {
      using (var gateway = new LoopbackGateway())
      {
        var agentUri = new Uri("http://localhost:8123/WorkflowAgents/Stock");
        var invoker = new WorkflowInvoker(new RegisterEventActivity());
        invoker.Extensions.Add(new GatewayService(gateway.Uri));
        invoker.Extensions.Add(new AgentSettings(agentUri, gateway.Uri, new GenericConfiguration("n.a.", new Dictionary())));

        invoker.Invoke(new Dictionary<string, object>
        {
          { "ListenerName", "Stock" }, { "WorkflowInstanceKey", "K7" }, { "Criteria", Items("item", "bolt") }, { "OperationName", "Notify" }
        });

        var registration = gateway.Next();
        Assert.StartsWith("POST /events ", registration);
        Assert.Contains("\"WorkflowInstanceKey\":\"K7\"", registration);
        Assert.Contains("\"item\":\"bolt\"", registration);
        Assert.Contains("\"CallbackUrl\":\"" + agentUri.AbsoluteUri + "\"", registration);
        Assert.Contains("\"CallbackOperation\":\"Notify\"", registration);
      }
    }

    [Fact]
    public void ConvertToDictionaryActivityReadsTheDictionaryElementOfTheParameters()
    {
      var document = new XmlDocument();
      document.LoadXml(new XmlHelper<Dictionary>().Serialize(Items("a", "1", "b", "2")));
      var parameters = new OperationParameters { WorkflowInstanceKey = "K", Any = new[] { document.DocumentElement } };

      var outputs = WorkflowInvoker.Invoke(new ConvertToDictionaryActivity(), new Dictionary<string, object> { { "OperationParameters", parameters } });

      var dictionary = (Dictionary)outputs["Dictionary"];
      Assert.Equal("1", dictionary["a"]);
      Assert.Equal("2", dictionary["b"]);
    }
  }
}
