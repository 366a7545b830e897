/*
 * Keeps one service object for all callers, which records the callback channel of each subscribing
 * session and pushes string notifications to every recorded channel. The constructor hands a
 * TriggerSend delegate bound to SendData to an outside trigger, or to the service itself when it
 * implements IClientTrigger, so other code starts the sends. Subscribing registers the session and
 * hooks the channel's Closing and Faulted events. Those events and UnsubscribeToNotifications all
 * remove the session through ClientDisconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;

namespace ProjectBase.WCF.Duplex.Notification
{
    /// <summary>
    /// Single instancing with Multiple concurrency means one object and one client list serve every
    /// session, and sends, subscriptions and channel events may run at the same time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class NotificationServiceBase<T>: INotificationService
        where T: INotificationServiceCallbackContract
    {
        //Client List
        private ClientList<T> list;

        //Constructor
        public NotificationServiceBase() : this(null) { }

        public NotificationServiceBase(IClientTrigger trigger)
        {
            //The service may itself be the trigger, or an external trigger may be provided
            if (this is IClientTrigger)
                ((IClientTrigger)this).TriggerSend = new TriggerSend(SendData);

            // When the service is a trigger and a trigger is also passed in, both receive a
            // delegate to the same SendData.
            if (trigger != null)
                trigger.TriggerSend = new TriggerSend(SendData);

            list = new ClientList<T>();
        }

        //Sends the data to all connected clients
        public virtual void SendData(string data)
        {
            if (list.GetCallbackChannels().Count() > 0)
            {
                var clients = list.GetCallbackChannels();
                // ToList takes the channels before any are called; a client whose call throws
                // (its channel is dead) is passed over, so the clients after it still get the data.
                clients.ToList().ForEach(c =>
                {
                    try
                    {
                        c.SendNotificationToClients(data);
                    }
                    catch { }
                });
            }
        }

        //client sends data for subscription
        public void SubscribeToNotifications()
        {
            var currentCallbackChannel = OperationContext.Current.GetCallbackChannel<T>();
            string currentSessionID = OperationContext.Current.Channel.SessionId;
            //contract level subscriptions will be sent multiple times so we need to check for already exists
            if (!list.IsClientConnected(currentSessionID))
            {
                list.AddCallbackChannel(currentSessionID, currentCallbackChannel);
                // The handlers are attached only on the first subscription of a session, so
                // repeated subscribe calls never stack duplicate handlers.
                OperationContext.Current.Channel.Closing += new EventHandler(Channel_Closing);
                OperationContext.Current.Channel.Faulted += new EventHandler(Channel_Faulted);
            }
        }

        //internal client disconnect depending on the channel close or fault
        private void Channel_Closing(object sender, EventArgs e)
        {
            IContextChannel channel = (IContextChannel)sender;
            ClientDisconnect(channel.SessionId);
        }
        private void Channel_Faulted(object sender, EventArgs e)
        {
            IContextChannel channel = (IContextChannel)sender;
            ClientDisconnect(channel.SessionId);
        }

        //delete client
        private void ClientDisconnect(string sessionId)
        {
            // The membership check makes repeated removals harmless, for example a Closing after
            // an explicit unsubscribe, or a Faulted following a Closing.
            if (list.IsClientConnected(sessionId))
            {
                list.DeleteClient(sessionId);
            }
        }

        //client unsubscribes from notifications
        public void UnsubscribeToNotifications()
        {
            ClientDisconnect(OperationContext.Current.Channel.SessionId);
        }
    }
}
