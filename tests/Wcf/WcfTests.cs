/*
 * Tests of the project's WCF hosting support over real loopback endpoints. CalcServer hosts a Calc
 * instance over HTTP and attaches an ErrorHandler to every channel dispatcher, so exceptions from
 * Calc.Fail reach the client as typed ServiceFault details. The server tests check starting, a
 * second start, stopping and stopping a faulted host. A net.tcp duplex test subscribes two
 * Receiver callbacks to a Notifier and pushes messages through Notifier.TriggerSend. It then drops
 * one client and unsubscribes the other.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using ProjectBase.Tools.Logging;
using ProjectBase.WCF;
using ProjectBase.WCF.Duplex.Notification;
using ProjectBase.WCF.Error;
using Tests.Hosting;
using Tests.ProjectBase;
using Xunit;

namespace Tests.Wcf
{
    [ServiceContract]
    public interface ICalc
    {
        [OperationContract]
        int Add(int a, int b);

        /// <summary>
        /// Declaring ServiceFault as a fault contract is what lets the client receive
        /// FaultException&lt;ServiceFault&gt; with a readable Detail instead of an untyped fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void Fail(string kind);
    }

    /// <summary>
    /// Disposed lets the tests see whether stopping the server disposed the hosted instance.
    /// </summary>
    public class Calc : ICalc, IDisposable
    {
        public bool Disposed;
        public int Add(int a, int b) { return a + b; }

        public void Fail(string kind)
        {
            // The argument picks the exception: "timeout" and "fault" are matched exactly, and any
            // other text, such as "line" in the tests, falls through to a CommunicationException.
            if (kind == "timeout") throw new TimeoutException("too slow");
            if (kind == "fault") throw new FaultException("as thrown");
            throw new CommunicationException("line down");
        }

        public void Dispose() { Disposed = true; }
    }

    // A server that installs the project's ErrorHandler, building faults with FaultHelper.
    public class CalcServer : ServerBase<Calc>, IServiceBehavior
    {
        public CalcServer(Uri address) : base(new Logger("calc"), new Calc(), address)
        {
            // Registering itself as a service behavior before the host opens makes WCF call
            // ApplyDispatchBehavior during opening, when the channel dispatchers exist.
            Host.Description.Behaviors.Add(this);
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            // A TimeoutException goes to TimeoutExceptionToFault and anything else is cast to
            // CommunicationException; both tag the fault with "calc", which the fault test reads
            // back as ServiceName.
            var handler = new ErrorHandler(e => e is TimeoutException
                ? FaultHelper.TimeoutExceptionToFault((TimeoutException)e, "calc")
                : FaultHelper.CommunicationExceptionToFault((CommunicationException)e, "calc"), new Logger("calc"));
            // One handler instance is shared by every dispatcher, so each endpoint reports errors
            // the same way.
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(handler);
        }

        /// <summary>
        /// IServiceBehavior requires these two members; neither adds parameters or validates
        /// anything.
        /// </summary>
        public void AddBindingParameters(ServiceDescription d, ServiceHostBase h, System.Collections.ObjectModel.Collection<ServiceEndpoint> e, BindingParameterCollection p) { }
        public void Validate(ServiceDescription d, ServiceHostBase h) { }
    }

    public class Notifier : NotificationServiceBase<INotificationServiceCallbackContract>, IClientTrigger
    {
        /// <summary>
        /// The push test calls this delegate after the server has started and expects it to reach
        /// every subscribed callback.
        /// </summary>
        public TriggerSend TriggerSend { get; set; }
    }

    public class Receiver : INotificationServiceCallbackContract
    {
        /// <summary>
        /// Callbacks add from WCF threads while the test thread polls Count, so both take the same
        /// lock.
        /// </summary>
        public readonly List<string> Received = new List<string>();
        public void SendNotificationToClients(string data) { lock (Received) Received.Add(data); }
        public int Count { get { lock (Received) return Received.Count; } }
    }

    public class WcfTests
    {
        private static ServerBase<Calc> StartCalc(out ICalc client)
        {
            // Server and client are built from the same Uri, so the client channel targets exactly
            // the endpoint the server opened.
            var address = new Uri("http://127.0.0.1:" + Packs.FreePort() + "/calc");
            var server = new CalcServer(address);
            server.Start();
            client = new ChannelFactory<ICalc>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();
            return server;
        }

        [Fact]
        public void ServerBase_HostsTheServiceForAClientAndStops()
        {
            ICalc client;
            var server = StartCalc(out client);
            var service = server.Service;
            Assert.True(server.IsStarted);
            Assert.Equal(5, client.Add(2, 3));
            // A second Start on a running server is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => server.Start());

            server.Stop();
            Assert.False(server.IsStarted);
            Assert.True(service.Disposed);
            Assert.Null(server.Service);
            // ThrowsAny accepts any CommunicationException subclass, because the exact failure of
            // a call to a closed endpoint can vary.
            Assert.ThrowsAny<CommunicationException>(() => client.Add(1, 1));
        }

        [Fact]
        public void ServerBase_StopAbortsAFaultedHost()
        {
            ICalc client;
            var server = StartCalc(out client);
            var service = server.Service;
            // Host is non-public and is declared on the non-generic ServerBase, so reflection
            // reads it there.
            var host = typeof(ServerBase).GetProperty("Host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            // Invoking CommunicationObject.Fault moves the host to Faulted, where Close would
            // throw; Stop must still bring it to Closed.
            typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null);

            server.Stop();
            Assert.Equal(CommunicationState.Closed, ((CommunicationObject)host).State);
            Assert.True(service.Disposed);
        }

        [Fact]
        public void ErrorHandler_TurnsAnExceptionIntoTheServiceFault()
        {
            ICalc client;
            // Disposing the server at the end of the block stops the host even if an assertion
            // fails.
            using (var server = StartCalc(out client))
            {
                var timeout = Assert.Throws<FaultException<ServiceFault>>(() => client.Fail("timeout"));
                Assert.Equal("too slow", timeout.Detail.Message);
                Assert.Equal("calc", timeout.Detail.ServiceName);
                // ExceptionName carries the full type name of the thrown exception, not only the
                // short name.
                Assert.Equal("System.TimeoutException", timeout.Detail.ExceptionName);

                var line = Assert.Throws<FaultException<ServiceFault>>(() => client.Fail("line"));
                Assert.Equal("System.ServiceModel.CommunicationException", line.Detail.ExceptionName);

                // A FaultException is left to WCF, not wrapped (Mono's WCF then answers its generic
                // internal-error fault instead of the thrown reason, with or without the handler).
                Assert.Throws<FaultException>(() => client.Fail("fault"));
                // A normal call after the faults checks that the faults left the client channel
                // usable.
                Assert.Equal(5, client.Add(2, 3));
            }
        }

        [Fact]
        public async Task NotificationService_PushesToASubscribedClientUntilItUnsubscribes()
        {
            // Mono's net.tcp channels leave a TransactionScope on the thread that opens them, which fails the
            // SqlClient and EF calls of a later test on that thread: this one runs on a thread of its own.
            await Task.Factory.StartNew(PushToSubscribedClients, TaskCreationOptions.LongRunning);
        }

        private static void PushToSubscribedClients()
        {
            var notifier = new Notifier();
            var address = new Uri("net.tcp://127.0.0.1:" + Packs.FreePort() + "/notify");
            using (var server = new ServerBase<Notifier>(new Logger("notify"), notifier, address))
            {
                server.Start();
                var receiver = new Receiver();
                var dropped = new Receiver();
                var client = new DuplexChannelFactory<INotificationService>(new InstanceContext(receiver), new NetTcpBinding(), new EndpointAddress(address)).CreateChannel();
                var gone = new DuplexChannelFactory<INotificationService>(new InstanceContext(dropped), new NetTcpBinding(), new EndpointAddress(address)).CreateChannel();
                client.SubscribeToNotifications();
                gone.SubscribeToNotifications();
                // The send is repeated on each poll, so a send made before both subscriptions take
                // effect does not fail the test.
                Assert.True(Wait.For(() => { notifier.TriggerSend("hello"); return receiver.Count > 0 && dropped.Count > 0; }));
                Assert.Equal("hello", receiver.Received[0]);

                // A client that drops without unsubscribing does not keep the others from their data.
                ((IClientChannel)gone).Abort();
                // Counting from this snapshot ignores any extra "hello" deliveries from the retry
                // loop above.
                var before = receiver.Count;
                notifier.TriggerSend("still");
                Assert.True(Wait.For(() => receiver.Count > before));

                client.UnsubscribeToNotifications();
                // Deliveries already in flight can still arrive after unsubscribing. The outer
                // wait therefore keeps sending until one send brings nothing within the inner
                // wait's limit of 300.
                Assert.True(Wait.For(() =>
                {
                    var before = receiver.Count;
                    notifier.TriggerSend("after");
                    return !Wait.For(() => receiver.Count > before, 300);
                }));
                // Abort, not Close: under Mono a net.tcp duplex client's Close waits for a session end
                // the service never acknowledges, and times out after a minute.
                ((IClientChannel)client).Abort();
            }
        }
    }
}
