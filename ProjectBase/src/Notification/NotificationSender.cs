/*
 * Sends objects in the background, in the order they were posted. Post stores the object in a
 * notification of this sender's name (kept in memory and written through the service) and a
 * queue manager hands each one to SendNotification. A send that throws raises ExceptionRaised:
 * a handler returning true drops the notification, false (or no handler) keeps it for a retry.
 */
using System;
using ProjectBase.Collections;

namespace ProjectBase.Notification
{
    public abstract class NotificationSender<T, TService>
        where TService : INotificationService
    {
        private const int TimeBeforeRetry = 1000;

        private readonly NotificationPersister _persister;
        private readonly PersistedQueueManager<INotification> _manager;

        public event Func<Exception, bool> ExceptionRaised;

        protected NotificationSender(TService service, string name)
        {
            _persister = new NotificationPersister(service, name);
            _manager = new PersistedQueueManager<INotification>(
                new InMemoryAndPersistedList<INotification>(_persister), Process, TimeBeforeRetry);
        }

        public void Start()
        {
            _manager.Start();
        }

        public void Stop()
        {
            _manager.Stop();
        }

        public void Post(T item)
        {
            var notification = _persister.CreateNotification();
            notification.NotificationObject = item;
            _manager.Enqueue(notification);
        }

        protected abstract void SendNotification(T notification);

        private bool Process(INotification notification)
        {
            try
            {
                SendNotification((T)notification.NotificationObject);
                return true;
            }
            catch (Exception ex)
            {
                var handler = ExceptionRaised;
                return handler != null && handler(ex);
            }
        }
    }
}
