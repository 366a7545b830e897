/*
 * Defines a receive activity for the Execute operation of the workflow reception service that may
 * start a new workflow instance and correlates later messages by a key read from the message body.
 * The non-generic subclass fixes the message type to OperationParameters.
 */
using System;
using System.Activities;
using System.ServiceModel;
using System.ServiceModel.Activities;
using System.ServiceModel.Dispatcher;
using Workflow.Client;


namespace Workflow.Common.Activities.Reception
{
    /// <summary>
    /// Activity that receives a request to execute the workflow.
    /// </summary>
    /// <typeparam name="T">The type of service message.</typeparam>
    public class ExecuteActivity<T> : ReceiveActivity<T>
    {
        public ExecuteActivity( )
        {
            // The XPath query reads WorkflowInstanceKey from the OperationParameters element of
            // the message body and stores it under the name CorrelationKey, so messages with the
            // same key reach the same instance. The handle is taken from this activity's
            // CorrelationHandle when the activity runs.
            CorrelationInitializers = new QueryCorrelationInitializer
                                      {
                                          CorrelationHandle = new InArgument<CorrelationHandle>( ( ctx ) => CorrelationHandle.Get( ctx ) ),
                                          MessageQuerySet = new MessageQuerySet
                                                            {
                                                                {
                                                                    "CorrelationKey",
                                                                    new XPathMessageQuery( "sm:body()/xg0:OperationParameters/xg0:WorkflowInstanceKey", Constants.XPathMessageContext )
                                                                }
                                                            }
                                      };
            CanCreateInstance = true;
            OperationName = "Execute";
            ServiceContractName = "{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService";
            Action = "http://www.vendor.example/XMLSchema/Worflow/IWorkflowReceptionService/Execute";
        }
    }

    public class ExecuteActivity : ExecuteActivity<OperationParameters>
    {
        public ExecuteActivity( )
        {
        }
    }
}
