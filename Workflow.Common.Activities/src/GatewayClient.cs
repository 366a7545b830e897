/*
 * Wraps a ServiceStack JsonServiceClient for calls to a gateway's agent, event and reporting
 * endpoints. Typed posts look up their URL in a route table keyed by request type; the table is
 * built lazily and shared by all instances. The agent delete and unregister calls build
 * /agents/{id} paths directly. Each timeout overload runs the synchronous call on a new task and
 * throws TimeoutException if the task has not finished in time. Nothing stops that task, so the
 * request may still complete afterwards.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Gateway.ListeningService.Model;
using Gateway.RegistrationService.Model;
using Gateway.ReportingService.Model;
using ServiceStack;

namespace Workflow.Common.Activities
{
  internal class GatewayClient : IGatewayClient
  {
    private const string AgentsPath = "/agents";
    private const string EventsPath = "/events";
    private const string ReportPath = "/report";

    private readonly JsonServiceClient _client;

    public GatewayClient(string uri)
    {
      _client = new JsonServiceClient(uri);
    }

    /// <summary>
    /// Maps each request type to its path template; the table is built on first use and then shared
    /// across all clients.
    /// </summary>
    private static readonly Lazy<Routes> Routes = new Lazy<Routes>(() =>
    {
      var routes = new Routes();
      routes.Add<ReportingInfo>(ReportPath);
      routes.Add<NewEvent>(EventsPath);
      routes.Add<RegisterAgentRequest>(AgentsPath);
      routes.Add<UpdateAgentRequest>(AgentsPath + "/{Id}");
      return routes;
    });

    public virtual TResponse Post<TResponse>(IReturn<TResponse> request)
    {
      return _client.Post(request);
    }

    public void DeleteAgent(Guid agentId)
    {
      // The Guid is formatted in its default hyphenated form, so the url reads /agents/ followed
      // by the id.
      var url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", AgentsPath, agentId);
      _client.Delete<DeleteAgentResponse>(url);
    }

    public void UnregisterAgent(Guid agentId)
    {
      var url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", AgentsPath, agentId);
      var request = new UpdateAgentRequest
      {
        Id = agentId,
        IsUp = false,
      };
      // Unregistering does not delete the agent; it posts an UpdateAgentRequest with IsUp set to
      // false to the same agent path.
      _client.Post<UpdateAgentResponse>(url, request);
    }

    public void UnregisterAgent(Guid agentId, TimeSpan timeout)
    {
      var task = new TaskFactory().StartNew(() => this.UnregisterAgent(agentId));

      try
      {
        if (!task.Wait(timeout))
        {
          throw new TimeoutException();
        }
      }
      catch (AggregateException e)
      {
        // Wait wraps a failure of the task in AggregateException, so only the inner exception is
        // rethrown to the caller.
        throw e.InnerException;
      }
    }

    public TResponse Post<TResponse, TRequest>(TRequest request)
    {
      var url = Routes.Value.Get<TRequest>();
      return _client.Post<TResponse>(url, request);
    }

    public TResponse Post<TResponse>(IReturn<TResponse> request, TimeSpan timeout)
    {
      var task = new TaskFactory().StartNew(() => this.Post(request));
      if (!task.Wait(timeout))
      {
        throw new TimeoutException();
      }
      // These timeout overloads do not unwrap, so a failed call surfaces here as
      // AggregateException from Wait.
      return task.Result;
    }

    public TResponse Post<TResponse, TRequest>(TRequest request, TimeSpan timeout)
    {
      var task = new TaskFactory().StartNew(() => this.Post<TResponse, TRequest>(request));
      if (!task.Wait(timeout))
      {
        throw new TimeoutException();
      }
      return task.Result;
    }

    public void DeleteAgent(Guid agentId, TimeSpan timeout)
    {
      var task = new TaskFactory().StartNew(() => this.DeleteAgent(agentId));
      if (!task.Wait(timeout))
      {
        throw new TimeoutException();
      }
    }

    public void Dispose()
    {
      if (_client != null)
      {
        _client.Dispose();
      }
    }
  }
}
