// Stand-in written for this project for System.ServiceModel.Activities' messaging activities: Receive waits on a
// bookmark until its WorkflowServiceHost resumes it with a request; SendReply answers that request.
using System.Activities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.ServiceModel.Activities
{
    public enum SerializerOption
    {
        DataContractSerializer,
        XmlSerializer
    }

    public class CorrelationHandle
    {
    }

    public abstract class CorrelationInitializer
    {
        public InArgument<CorrelationHandle> CorrelationHandle { get; set; }
    }

    public class QueryCorrelationInitializer : CorrelationInitializer
    {
        public MessageQuerySet MessageQuerySet { get; set; }
    }

    public class RequestReplyCorrelationInitializer : CorrelationInitializer
    {
    }

    public class ReceiveMessageContent
    {
        public Type DeclaredMessageType { get; set; }

        public OutArgument Message { get; set; }
    }

    public class SendMessageContent
    {
        public InArgument Message { get; set; }
    }

    [ContentProperty("Content")]
    public sealed class Receive : NativeActivity
    {
        public Receive()
        {
            CorrelationInitializers = new Collection<CorrelationInitializer>();
        }

        public string OperationName { get; set; }

        [TypeConverter(typeof(XNameConverter))]
        public XName ServiceContractName { get; set; }

        public bool CanCreateInstance { get; set; }

        public ReceiveMessageContent Content { get; set; }

        /// <summary>
        /// Not read here: Soap always uses XmlSerializer, while the library's Receive defaults to
        /// DataContractSerializer and uses XmlSerializer only when this option names it.
        /// </summary>
        public SerializerOption SerializerOption { get; set; }

        public MessageQuerySet CorrelatesOn { get; set; }

        /// <summary>
        /// Not read here: an instance is found by the CorrelatesOn and correlation initializer
        /// queries alone, while the library routes the message through the handle given here.
        /// </summary>
        public InArgument<CorrelationHandle> CorrelatesWith { get; set; }

        public Collection<CorrelationInitializer> CorrelationInitializers { get; private set; }

        public string Action { get; set; }

        // The action named, else the one WCF derives: contract namespace / contract name / operation.
        internal string EffectiveAction
        {
            get
            {
                if (Action != null || ServiceContractName == null)
                {
                    return Action ?? OperationName;
                }

                var ns = ServiceContractName.NamespaceName;
                return ns + (ns.Length == 0 || ns.EndsWith("/", StringComparison.Ordinal) ? string.Empty : "/") + ServiceContractName.LocalName + "/" + OperationName;
            }
        }

        // The queries that give the correlation key of a message it takes: its query correlation initializers' and CorrelatesOn.
        internal IEnumerable<XPathMessageQuery> KeyQueries
        {
            get
            {
                var queries = CorrelationInitializers.OfType<QueryCorrelationInitializer>().Where(i => i.MessageQuerySet != null).SelectMany(i => i.MessageQuerySet.Values);
                return queries.Concat(CorrelatesOn == null ? Enumerable.Empty<XPathMessageQuery>() : CorrelatesOn.Values);
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            if (Content != null && Content.Message != null)
            {
                var message = new RuntimeArgument("Message", Content.Message.ArgumentType, ArgumentDirection.Out);
                metadata.Bind(Content.Message, message);
                metadata.AddArgument(message);
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            var bookmark = "Receive " + EffectiveAction + " " + Guid.NewGuid();
            context.CreateBookmark(bookmark, OnMessage);
            context.GetExtension<ServiceInstance>().Wait(this, bookmark);
        }

        private void OnMessage(NativeActivityContext context, Bookmark bookmark, object value)
        {
            var request = (ServiceRequest)value;
            context.GetExtension<ServiceInstance>().Received(this, request);
            if (Content != null && Content.Message != null)
            {
                context.SetValue(Content.Message, Soap.Deserialize(request.Body, Content.DeclaredMessageType ?? Content.Message.ArgumentType));
            }
        }

        protected override void Cancel(NativeActivityContext context)
        {
            context.GetExtension<ServiceInstance>().StopWaiting(this);
            context.RemoveAllBookmarks();
            context.MarkCanceled();
        }
    }

    public sealed class SendReply : NativeActivity
    {
        public Receive Request { get; set; }

        public SendMessageContent Content { get; set; }

        /// <summary>
        /// Not read here; in the library a true value persists the workflow instance before the
        /// reply is sent.
        /// </summary>
        public bool PersistBeforeSend { get; set; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            if (Content != null && Content.Message != null)
            {
                var message = new RuntimeArgument("Message", Content.Message.ArgumentType, ArgumentDirection.In);
                metadata.Bind(Content.Message, message);
                metadata.AddArgument(message);
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            var value = Content == null || Content.Message == null ? null : Content.Message.Get(context);
            context.GetExtension<ServiceInstance>().Reply(Request, Soap.Serialize(value));
        }
    }
}
