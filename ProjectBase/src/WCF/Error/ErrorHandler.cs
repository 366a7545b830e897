/*
 * Builds the fault message returned to the client when a service operation throws, using a factory
 * the caller supplies, and logs every error when a logger is given. Errors that are already
 * FaultException keep the fault WCF made for them.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using ProjectBase.Tools.Logging;
using System.Reflection;

namespace ProjectBase.WCF.Error
{
    public class ErrorHandler : IErrorHandler
    {        
        public Func<Exception, FaultException> CreateFaultException;
        private Logger logger;

        public ErrorHandler(Func<Exception,FaultException> createFaultException)
            : this(createFaultException,null)
        { }

        public ErrorHandler(Func<Exception, FaultException> createFaultException, Logger logger)
        { 
            CreateFaultException = createFaultException;
            this.logger = logger;
        }

        public bool HandleError(System.Exception error)
        {
            // Returning true tells the dispatcher the error is handled, so it does not abort the
            // session and instance context.
            return true;
        }

        public virtual void  ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (logger != null)
                logger.LogError(error);

            if (error is FaultException == false)
            {
                //Inner exception is used if wcf invoke or other method
                if (error is TargetInvocationException && error.InnerException != null)
                    error = error.InnerException;

                // Only one level of TargetInvocationException is unwrapped. The factory must
                // return a non-null FaultException, because CreateMessageFault is called on its
                // result.
                FaultException faultEx = CreateFaultException(error);
                MessageFault messageFault = faultEx.CreateMessageFault();
                // The reply's action is taken from the fault exception the factory built.
                fault = Message.CreateMessage(version, messageFault, faultEx.Action);
            }
            
        }
    }
}
