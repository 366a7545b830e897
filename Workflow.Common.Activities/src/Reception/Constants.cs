/*
 * Holds the XPath namespace context shared by the reception message queries. It is created on
 * first access, with the prefix xg0 bound to the workflow schema namespace.
 */
using System.ServiceModel.Dispatcher;

namespace Workflow.Common.Activities.Reception
{
    public static class Constants
    {
        private static XPathMessageContext _xPathMessageContext;

        public static XPathMessageContext XPathMessageContext
        {
            get
            {
                if (_xPathMessageContext == null)
                {
                    _xPathMessageContext = new XPathMessageContext();
                    _xPathMessageContext.AddNamespace("xg0", "http://www.vendor.example/XMLSchema/Worflow");
                }

                return _xPathMessageContext;
            }
        }


    }
}
