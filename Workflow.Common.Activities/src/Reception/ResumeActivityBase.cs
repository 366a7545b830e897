/*
 * Configures receives that resume an existing instance. The correlation key is read by XPath from
 * OperationParameters/WorkflowInstanceKey in the message body, and CanCreateInstance is false, so
 * a message cannot start a new instance. ServiceContract and OperationName make the protected
 * settings public.
 */
using System.ServiceModel;
using System.ServiceModel.Activities;
using System.ServiceModel.Dispatcher;

namespace Workflow.Common.Activities.Reception
{
    public abstract class ResumeActivityBase<T> : ReceiveActivity<T>
    {
        protected ResumeActivityBase()
        {
            CorrelatesOn = new MessageQuerySet
            {
               {"CorrelationKey", new XPathMessageQuery("sm:body()/xg0:OperationParameters/xg0:WorkflowInstanceKey", Constants.XPathMessageContext)}
            };

            CanCreateInstance = false;
        }


        public string ServiceContract
        {
            get { return ServiceContractName; }
            set { ServiceContractName = value; }
        }

        public new string OperationName
        {
            get { return base.OperationName; }
            set { base.OperationName = value; }
        }
    }
}
