/*
 * Disposable client contract for posting typed requests to a gateway and for deleting or
 * unregistering agents by id, with an optional timeout overload for each call.
 */
namespace Workflow.Common.Activities
{
    using System;

    using ServiceStack;

    public interface IGatewayClient : IDisposable
    {
        TResponse Post<TResponse>(IReturn<TResponse> request);

        TResponse Post<TResponse>(IReturn<TResponse> request, TimeSpan timeout);

        /// <summary>
        /// The request type is a free type argument here, so the request does not have to implement
        /// IReturn.
        /// </summary>
        TResponse Post<TResponse, TRequest>(TRequest request);

        TResponse Post<TResponse, TRequest>(TRequest request, TimeSpan timeout);

        void DeleteAgent(Guid agentId);

        void DeleteAgent(Guid agentId, TimeSpan timeout);

        void UnregisterAgent(Guid agentId);

        void UnregisterAgent(Guid agentId, TimeSpan timeout);
    }
}
