/*
 * The store behind NotificationPersister: it creates, saves, lists and removes the notifications
 * kept under a name. A notification carries the object to send.
 */
using System.Collections.Generic;

namespace ProjectBase.Notification
{
    public interface INotification
    {
        long ID { get; }

        string Name { get; set; }

        object NotificationObject { get; set; }
    }

    public interface INotificationService
    {
        INotification CreateNotification(string name);

        IEnumerable<INotification> GetNotifications(string name);

        void RemoveNotification(INotification notification);

        void SaveNotification(INotification notification);
    }

    /// <summary>
    /// An entry of a NotificationsArgs.
    /// </summary>
    public interface IEntry
    {
    }
}
