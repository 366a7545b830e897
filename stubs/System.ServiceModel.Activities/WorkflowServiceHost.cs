// Stand-in written for this project for System.ServiceModel.Activities' WorkflowServiceHost: a CommunicationObject
// serving a WorkflowService as SOAP 1.1 over HTTP at one address. A message goes to the live instance that holds its
// correlation key (the value of a CorrelatesOn or correlation initializer query of the Receives taking its action), a
// fault when that instance waits for no such message; a message whose key no live instance holds starts an instance
// when a CanCreateInstance Receive takes it. SendReply's content is the response.
using System.Activities;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace System.ServiceModel.Activities
{
    /// <summary>
    /// Instances live only in this host's memory. The stub has none of the library host's
    /// DurableInstancingOptions, so nothing is persisted, and closing the host cancels every live
    /// instance.
    /// </summary>
    public class WorkflowServiceHost : CommunicationObject
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromMinutes(1);

        private readonly WorkflowService _service;
        private readonly Uri _address;
        private readonly List<Receive> _receives = new List<Receive>();
        private readonly List<ServiceInstance> _instances = new List<ServiceInstance>();

        public WorkflowServiceHost(WorkflowService service, params Uri[] baseAddresses)
        {
            _service = service;
            // Only the first base address is served, and an empty array throws
            // IndexOutOfRangeException here. The library's host accepts no base address at all and
            // can serve endpoints at several.
            _address = baseAddresses[0];
            WorkflowExtensions = new Collection<object>();
        }

        /// <summary>
        /// A plain collection here, and each object is added unchanged to every instance the host
        /// starts. The library's property is a WorkflowInstanceExtensionManager, whose
        /// Add&lt;T&gt;(Func&lt;T&gt;) can also create an extension for each instance.
        /// </summary>
        public Collection<object> WorkflowExtensions { get; private set; }

        public event EventHandler<UnknownMessageReceivedEventArgs> UnknownMessageReceived;

        internal object Sync
        {
            get { return _instances; }
        }

        protected override TimeSpan DefaultOpenTimeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        protected override TimeSpan DefaultCloseTimeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            FindReceives(_service.Body, new HashSet<object>());
            HttpFront.Instance.Register(_address, new SoapEndpoint(this));
        }

        protected override void OnClose(TimeSpan timeout)
        {
            OnAbort();
        }

        protected override void OnAbort()
        {
            HttpFront.Instance.Unregister(_address);
            ServiceInstance[] instances;
            lock (Sync)
            {
                instances = _instances.ToArray();
            }

            foreach (var instance in instances)
            {
                instance.Application.Cancel();
            }
        }

        // A host that faults gives up its address before its Faulted handlers run (they may start another host there).
        protected override void OnFaulted()
        {
            HttpFront.Instance.Unregister(_address);
            base.OnFaulted();
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            Action<TimeSpan> open = OnOpen;
            return open.BeginInvoke(timeout, callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            Action<TimeSpan> close = OnClose;
            return close.BeginInvoke(timeout, callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
        }

        // Collects the Receive activities of the service, also those inside activity implementations.
        private void FindReceives(object item, HashSet<object> seen)
        {
            if (item == null || item is string || !seen.Add(item))
            {
                return;
            }

            if (item is Receive)
            {
                _receives.Add((Receive)item);
                return;
            }

            if (item is IEnumerable)
            {
                foreach (var child in (IEnumerable)item)
                {
                    FindReceives(child, seen);
                }

                return;
            }

            var type = item.GetType();
            if (!(item is Activity || item is ActivityDelegate || type.Assembly == typeof(Activity).Assembly))
            {
                return;
            }

            if (item is Activity)
            {
                var implementation = typeof(Activity).GetProperty("Implementation", BindingFlags.NonPublic | BindingFlags.Instance);
                var create = implementation == null ? null : implementation.GetValue(item) as Func<Activity>;
                if (create != null)
                {
                    FindReceives(create(), seen);
                }
            }

            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var propertyType = property.PropertyType;
                if (property.GetIndexParameters().Length == 0 && property.CanRead &&
                    (typeof(Activity).IsAssignableFrom(propertyType) || typeof(ActivityDelegate).IsAssignableFrom(propertyType) ||
                     (typeof(IEnumerable).IsAssignableFrom(propertyType) && propertyType != typeof(string))))
                {
                    FindReceives(property.GetValue(item), seen);
                }
            }
        }

        internal byte[] Handle(string action, byte[] envelope, out int status)
        {
            status = 500;
            XmlElement body;
            try
            {
                body = Soap.ReadBody(envelope);
            }
            catch (Exception ex)
            {
                status = 400;
                return Soap.Fault("Client", ex.Message);
            }

            var request = new ServiceRequest(body);
            ServiceInstance instance = null;
            string bookmark = null;
            var receives = _receives.Where(r => r.EffectiveAction == action).ToList();
            var key = receives.SelectMany(r => r.KeyQueries).Select(q => q.Evaluate(body)).FirstOrDefault();
            var until = DateTime.UtcNow + RequestTimeout;
            lock (Sync)
            {
                // The live instance holding the key takes the message; while it waits in no Receive it may be on its way to one: wait for it.
                while ((instance = _instances.FirstOrDefault(i => (bookmark = i.Take(action, body, false)) != null)) == null &&
                       key != null && _instances.Any(i => i.Holds(key) && !i.Waiting) && DateTime.UtcNow < until)
                {
                    Monitor.Wait(Sync, TimeSpan.FromMilliseconds(100));
                }
            }

            if (instance == null)
            {
                if (receives.Count == 0)
                {
                    var handler = UnknownMessageReceived;
                    if (handler != null)
                    {
                        var message = Message.CreateMessage(XmlReader.Create(new MemoryStream(envelope)), int.MaxValue, MessageVersion.Soap11);
                        handler(this, (UnknownMessageReceivedEventArgs)Activator.CreateInstance(typeof(UnknownMessageReceivedEventArgs),
                            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { message }, null));
                    }

                    return Soap.Fault("Client", "The message with Action '" + action + "' cannot be processed at the receiver: no operation of the service takes it.");
                }

                if (!receives.Any(r => r.CanCreateInstance) || (instance = Start(key)) == null)
                {
                    return Soap.Fault("Client", "No workflow instance waits for the message with Action '" + action + "' and correlation key '" + key + "'.");
                }

                lock (Sync)
                {
                    while ((bookmark = instance.Take(action, body, true)) == null && !instance.Ended && DateTime.UtcNow < until)
                    {
                        Monitor.Wait(Sync, TimeSpan.FromMilliseconds(100));
                    }
                }

                if (bookmark == null)
                {
                    return Soap.Fault("Receiver", "The new workflow instance does not wait for the message with Action '" + action + "'.");
                }
            }

            var result = instance.Application.ResumeBookmark(bookmark, request);
            for (var i = 0; result == BookmarkResumptionResult.NotReady && i < 3000; i++)
            {
                Thread.Sleep(10);
                result = instance.Application.ResumeBookmark(bookmark, request);
            }

            if (result != BookmarkResumptionResult.Success)
            {
                return Soap.Fault("Receiver", "The workflow instance could not take the message with Action '" + action + "' (" + result + ").");
            }

            if (!request.Done.Wait(RequestTimeout))
            {
                return Soap.Fault("Receiver", "The workflow instance did not reply in time.");
            }

            status = request.Status;
            return request.Reply;
        }

        // A new instance holding the key; none when a live instance holds it already.
        private ServiceInstance Start(string key)
        {
            var application = new WorkflowApplication(_service.Body);
            var instance = new ServiceInstance(this, application, key);
            foreach (var extension in WorkflowExtensions)
            {
                application.Extensions.Add(extension);
            }

            application.Extensions.Add(instance);
            application.Completed = e => End(instance, e.TerminationException == null ? "The workflow instance completed without a reply." : e.TerminationException.Message);
            application.Aborted = e => End(instance, "The workflow instance was aborted: " + e.Reason.Message);
            application.OnUnhandledException = e =>
            {
                End(instance, e.UnhandledException.Message);
                return UnhandledExceptionAction.Terminate;
            };

            lock (Sync)
            {
                if (key != null && _instances.Any(i => i.Holds(key)))
                {
                    return null;
                }

                _instances.Add(instance);
            }

            application.Run();
            return instance;
        }

        private void End(ServiceInstance instance, string reason)
        {
            lock (Sync)
            {
                _instances.Remove(instance);
                instance.End(reason);
                Monitor.PulseAll(Sync);
            }
        }
    }

    // One request while it crosses the workflow: what the Receive reads and what SendReply answers.
    internal sealed class ServiceRequest
    {
        public ServiceRequest(XmlElement body)
        {
            Body = body;
            Done = new ManualResetEventSlim();
        }

        public XmlElement Body { get; private set; }

        public ManualResetEventSlim Done { get; private set; }

        public int Status { get; private set; }

        public byte[] Reply { get; private set; }

        public void Complete(int status, byte[] reply)
        {
            lock (this)
            {
                if (!Done.IsSet)
                {
                    Status = status;
                    Reply = reply;
                    Done.Set();
                }
            }
        }
    }

    // The host's side of one running instance, handed to it as an extension: its correlation keys, the
    // Receives waiting in it, and the requests it has still to answer.
    internal sealed class ServiceInstance
    {
        private readonly WorkflowServiceHost _host;
        private readonly HashSet<string> _keys = new HashSet<string>();
        private readonly Dictionary<Receive, string> _waiting = new Dictionary<Receive, string>();
        private readonly Dictionary<Receive, ServiceRequest> _pending = new Dictionary<Receive, ServiceRequest>();

        public ServiceInstance(WorkflowServiceHost host, WorkflowApplication application, string key)
        {
            _host = host;
            Application = application;
            if (key != null)
            {
                _keys.Add(key);
            }
        }

        public WorkflowApplication Application { get; private set; }

        public bool Ended { get; private set; }

        // Called under the host's lock: the bookmark of a Receive waiting for this message, taken off the list.
        public string Take(string action, XmlElement body, bool creating)
        {
            foreach (var waiting in _waiting)
            {
                var receive = waiting.Key;
                if (receive.EffectiveAction == action && (creating ? receive.CanCreateInstance :
                    receive.CorrelatesOn != null && receive.CorrelatesOn.Values.Any(q => _keys.Contains(q.Evaluate(body) ?? string.Empty))))
                {
                    _waiting.Remove(receive);
                    return waiting.Value;
                }
            }

            return null;
        }

        public bool Holds(string key)
        {
            return _keys.Contains(key);
        }

        // Called under the host's lock: whether a Receive of the instance waits for a message.
        public bool Waiting
        {
            get { return _waiting.Count > 0; }
        }

        public void Wait(Receive receive, string bookmark)
        {
            lock (_host.Sync)
            {
                _waiting[receive] = bookmark;
                Monitor.PulseAll(_host.Sync);
            }
        }

        public void StopWaiting(Receive receive)
        {
            lock (_host.Sync)
            {
                _waiting.Remove(receive);
            }
        }

        public void Received(Receive receive, ServiceRequest request)
        {
            lock (_host.Sync)
            {
                foreach (var query in receive.KeyQueries)
                {
                    var key = query.Evaluate(request.Body);
                    if (key != null)
                    {
                        _keys.Add(key);
                    }
                }

                _pending[receive] = request;
            }
        }

        public void Reply(Receive receive, string body)
        {
            ServiceRequest request;
            lock (_host.Sync)
            {
                if (receive == null || !_pending.TryGetValue(receive, out request))
                {
                    throw new InvalidOperationException("SendReply has no request to answer.");
                }

                _pending.Remove(receive);
            }

            request.Complete(200, Soap.Envelope(body));
        }

        // Called under the host's lock when the instance completes, faults or is aborted.
        public void End(string reason)
        {
            Ended = true;
            foreach (var request in _pending.Values)
            {
                request.Complete(500, Soap.Fault("Receiver", reason));
            }

            _pending.Clear();
            _waiting.Clear();
        }
    }
}
