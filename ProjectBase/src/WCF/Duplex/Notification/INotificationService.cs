/*
 * The duplex notification contract: a client subscribes its session and is then called back with
 * each string notification. A trigger is handed the TriggerSend delegate that pushes a notification
 * to all subscribed clients. ClientList keeps the callback channel of each subscribed session.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;

namespace ProjectBase.WCF.Duplex.Notification
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotificationServiceCallbackContract))]
    public interface INotificationService
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeToNotifications();

        [OperationContract(IsOneWay = true)]
        void UnsubscribeToNotifications();
    }

    public interface INotificationServiceCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        void SendNotificationToClients(string data);
    }

    public delegate void TriggerSend(string data);

    public interface IClientTrigger
    {
        TriggerSend TriggerSend { get; set; }
    }

    public class ClientList<T>
    {
        private readonly ConcurrentDictionary<string, T> clients = new ConcurrentDictionary<string, T>();

        public IEnumerable<T> GetCallbackChannels()
        {
            return clients.Values;
        }

        public bool IsClientConnected(string sessionId)
        {
            return clients.ContainsKey(sessionId);
        }

        public void AddCallbackChannel(string sessionId, T channel)
        {
            clients[sessionId] = channel;
        }

        public void DeleteClient(string sessionId)
        {
            T channel;
            clients.TryRemove(sessionId, out channel);
        }
    }
}
