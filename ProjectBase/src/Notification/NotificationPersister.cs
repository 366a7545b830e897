/*
 * Exposes the notifications stored under one name as a persistable list. Every read, add and
 * remove goes straight to the injected service, and nothing is cached locally.
 */
namespace ProjectBase.Notification
{
    using System.Collections;
    using System.Collections.Generic;

    using global::ProjectBase.Collections;

    public class NotificationPersister : IPersitableList<INotification>
    {
        #region Fields

        private readonly INotificationService service;

        private readonly string name;

        #endregion

        #region Constructors and Destructors

        public NotificationPersister(INotificationService service, string name)
        {
            this.service = service;
            this.name = name;
        }

        #endregion

        #region Public Methods and Operators

        public INotification CreateNotification()
        {
            // The service builds the notification for this list's name; Add is the call that hands
            // an item back to be saved.
            return this.service.CreateNotification(this.name);
        }

        public void Add(INotification item)
        {
            // Add and Remove pass only the item and not the list name, so the service has to
            // identify where it belongs from the item itself.
            this.service.SaveNotification(item);
        }

        public void Remove(INotification item)
        {
            this.service.RemoveNotification(item);
        }

        public IEnumerator<INotification> GetEnumerator()
        {
            // Each enumeration queries the service again, so two passes can differ if
            // notifications changed in between.
            return this.service.GetNotifications(this.name).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.service.GetNotifications(this.name).GetEnumerator();
        }

        #endregion
    }
}
