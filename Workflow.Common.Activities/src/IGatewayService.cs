/*
 * Exposes a gateway URI and creates gateway clients, either with no argument or from a given URI
 * string.
 */
namespace Workflow.Common.Activities
{
    using System;

    public interface IGatewayService
    {
        Uri GatewayUri { get; }

        IGatewayClient CreateGatewayClient();

        IGatewayClient CreateGatewayClient(string uri);
    }
}
