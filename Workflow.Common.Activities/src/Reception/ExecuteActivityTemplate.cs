/*
 * Builds a ready-made activity tree for the workflow designer: a sequence whose Receive accepts an
 * ExecuteRequest for the Execute operation, possibly creating a new instance, and whose SendReply
 * answers that same request.
 */
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Statements;
using System.Activities.XamlIntegration;
using System.ServiceModel.Activities;
using System.Windows;
using Workflow.Client;


namespace Workflow.Common.Activities.Reception
{
    public  class ExecuteActivityTemplate : IActivityTemplateFactory
    {

        public Activity Create( DependencyObject target )
        {
            var sequence = new Sequence
                           {
                               DisplayName = "Reception sequence"
                           };

            // Both variables are declared on the sequence so the Receive and SendReply children
            // can bind to them. Argument holds the received message, and Handle holds the
            // request-reply correlation.
            var handleVariable = new Variable<CorrelationHandle> { Name = "Handle"};
            var argumentVariable = new Variable<ExecuteRequest> { Name = "Argument"};

            sequence.Variables.Add( handleVariable );
            sequence.Variables.Add( argumentVariable );

            var reception = new Receive
                            {
                                DisplayName = "Receive",
                                OperationName = "Execute",
                                ServiceContractName = "{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService",
                                CanCreateInstance = true,
                                
                                 Content = new ReceiveMessageContent
                                           {
                                               DeclaredMessageType = typeof (ExecuteRequest),
                                               Message = new OutArgument<ExecuteRequest>( argumentVariable )
                                           }
                            };

            

            // The request-reply initializer fills Handle when the message arrives, which lets the
            // reply be routed back to the caller of this request.
            var correlationInitializer = new RequestReplyCorrelationInitializer
                                         {
                                             CorrelationHandle = new InArgument<CorrelationHandle>( handleVariable )
                                         };
            reception.CorrelationInitializers.Add( correlationInitializer );

            var reply = new SendReply
                        {
                            DisplayName = "Reply",
                            Request = reception
                        };

            // Receive must come before SendReply, because the reply needs the pending request that
            // the Receive opened.
            sequence.Activities.Add( reception );
            sequence.Activities.Add( reply );

            return sequence;
        }
    }
}
