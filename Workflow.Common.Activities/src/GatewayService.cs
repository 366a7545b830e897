/*
 * Holds a required gateway Uri and creates GatewayClient instances for it, or for any other uri
 * passed in. Each call returns a new client that the service does not keep.
 */
using System;

namespace Workflow.Common.Activities
{
  public class GatewayService : IGatewayService
  {
    public GatewayService(Uri gatewayUri)
    {
      if (gatewayUri == null)
      {
        throw new ArgumentNullException("gatewayUri");
      }

      this.GatewayUri = gatewayUri;
    }

    public Uri GatewayUri { get; private set; }

    public IGatewayClient CreateGatewayClient()
    {
      return this.CreateGatewayClient(this.GatewayUri.ToString());
    }

    public IGatewayClient CreateGatewayClient(string uri)
    {
      return new GatewayClient(uri);
    }
  }
}
