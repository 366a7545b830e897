/*
 * Immutable bundle of the agent uri, the gateway uri and the workflow configuration. WorkflowAgent
 * adds it as a workflow extension, so activities can look it up from their context.
 */
using System;
using ProjectBase.Configuration;

namespace Workflow.Common.Activities.Hosting
{
  public class AgentSettings
  {
    public AgentSettings(Uri agentRootUri, Uri gatewayRootUri, GenericConfiguration configuration)
    {
      AgentRootUri = agentRootUri;
      GatewayRootUri = gatewayRootUri;
      Configuration = configuration;
    }

    public Uri AgentRootUri { get; private set; }

    public Uri GatewayRootUri { get; private set; }

    public GenericConfiguration Configuration { get; private set; }
  }
}
