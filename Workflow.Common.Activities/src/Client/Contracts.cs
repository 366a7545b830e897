// The reception service's message contracts (Workflow.Client): XmlSerializer-shaped in the namespace the
// correlation queries use (sm:body()/xg0:OperationParameters/xg0:WorkflowInstanceKey).
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace Workflow.Client
{
    /// <summary>
    /// Both attributes use Namespace, so the element is qualified the same way whether it is
    /// serialized as a root or as a message body member.
    /// </summary>
    [XmlType(Namespace = Namespace)]
    [XmlRoot(Namespace = Namespace)]
    public class OperationParameters
    {
        /// <summary>
        /// Changing this value moves every element out of the namespace the correlation queries
        /// select on.
        /// </summary>
        public const string Namespace = "http://www.vendor.example/XMLSchema/Worflow";

        /// <summary>
        /// Order is set on both members, as XmlSerializer requires once any member has one;
        /// WorkflowInstanceKey comes first.
        /// </summary>
        [XmlElement(Order = 0)]
        public string WorkflowInstanceKey { get; set; }

        /// <summary>
        /// Catches any further child elements, so parameters beyond the key round-trip without a
        /// typed member.
        /// </summary>
        [XmlAnyElement(Order = 1)]
        public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// Unwrapped, so OperationParameters sits directly under the body, where sm:body() looks for
    /// it.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class ResumeRequest
    {
        [MessageBodyMember(Namespace = OperationParameters.Namespace)]
        public OperationParameters OperationParameters { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    public class ExecuteRequest
    {
        [MessageBodyMember(Namespace = OperationParameters.Namespace)]
        public OperationParameters OperationParameters { get; set; }
    }

    /// <summary>
    /// Wrapped by default and with no members, so the response body is an empty wrapper element in
    /// Namespace.
    /// </summary>
    [MessageContract(WrapperNamespace = OperationParameters.Namespace)]
    public class ResumeResponse
    {
    }
}
