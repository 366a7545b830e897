/*
 * Defines serializable fault bodies that carry an error message and, for service faults, the
 * service name and the full exception type name. It also has helpers that wrap communication and
 * timeout exceptions in typed faults.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace ProjectBase.WCF.Error
{
    [DataContract()]
    public class Fault
    {
        [DataMember]
        public string Message { get; set; }
        public Fault(string message)
        {
            Message = message;
        }        
    }

    [DataContract()]
    public class ServiceFault : Fault
    {
        /// <summary>
        /// Service name
        /// </summary>
        [DataMember]
        public string ServiceName { get; set; }

        /// <summary>
        /// Exception name
        /// </summary>
        [DataMember]
        public string ExceptionName { get; set; }
        

        /// <summary>
        /// Leaves Message empty and ServiceName and ExceptionName null.
        /// </summary>
        public ServiceFault()
            : base("")
        {
        }

        /// <summary>
        /// A null exception gives an empty message and a null ExceptionName; a TimeoutException
        /// gives ExceptionName "System.TimeoutException".
        /// </summary>
        public ServiceFault(System.Exception ex, string serviceName)
            : base(ex != null ? ex.Message : "")
        {
            ServiceName = serviceName;

            if (ex != null)
                ExceptionName = ex.GetType().FullName;
        }


    }

    public static class FaultHelper
    {
        public static FaultException CommunicationExceptionToFault(CommunicationException ex, string serviceName)
        {
            // An existing FaultException, typed or not, is returned as it is, so its detail is
            // never wrapped a second time.
            if (ex is FaultException)
                return ex as FaultException;
            return new FaultException<ServiceFault>(new ServiceFault(ex, serviceName), ex.Message);
        }

        public static FaultException TimeoutExceptionToFault(System.TimeoutException ex, string serviceName)
        {
            return new FaultException<ServiceFault>(new ServiceFault(ex, serviceName), ex.Message);
        }

    }

    
}
