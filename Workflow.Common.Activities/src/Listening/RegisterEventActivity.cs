/*
 * Registers an event listener with the gateway service and returns without waiting for the event
 * itself. Execute reads the listener name, instance key, criteria and callback operation, and uses
 * the agent's root URI as the callback address. It posts the resulting NewEvent to the gateway
 * through a client created by the IGatewayService extension. The workflow host must supply both
 * extensions; CacheMetadata declares them as required, and Execute also throws if either is
 * missing.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using ProjectBase.Configuration;
using Workflow.Common.Activities.Hosting;
using Gateway.ListeningService.Model;

namespace Workflow.Common.Activities.Listening
{
    public sealed class RegisterEventActivity : CodeActivity
    {
        [RequiredArgument]
        public InArgument<string> ListenerName { get; set; }

        [RequiredArgument]
        public InArgument<string> WorkflowInstanceKey { get; set; }

        [RequiredArgument]
        public InArgument<Dictionary> Criteria { get; set; }

        [RequiredArgument]
        public InArgument<string> OperationName { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            var name = context.GetValue(ListenerName);
            var workflowInstanceKey = context.GetValue(WorkflowInstanceKey);
            var operation = context.GetValue(OperationName);

            var settings = context.GetExtension<AgentSettings>();
            if (settings == null)
            {
                throw new InvalidOperationException("Could not retrieve settings.");
            }

            var criteria = context.GetValue(Criteria);

            var newEvent = new NewEvent
            {
                ListenerName = name,
                WorkflowInstanceKey = workflowInstanceKey,
                Criteria = criteria,
                CallbackUrl = settings.AgentRootUri.AbsoluteUri, 
                CallbackOperation = operation
            };

            var gatewayService = context.GetExtension<IGatewayService>();
            if (gatewayService == null)
            {
                throw new InvalidOperationException("Could not retrieve gateway service.");
            }

            var uri = gatewayService.GatewayUri.ToString();
            // The client is disposed as soon as the single Post returns. The NewEventResponse it
            // yields is not read, so success shows only as Post not throwing.
            using (var client = gatewayService.CreateGatewayClient(uri))
            {
                client.Post<NewEventResponse, NewEvent>(newEvent);
            }
        }

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.RequireExtension<IGatewayService>();
            metadata.RequireExtension<AgentSettings>();

            base.CacheMetadata(metadata);
        }
       
    }
}
