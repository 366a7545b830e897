/*
 * Notification service that stores nothing: it hands out notifications numbered by a thread-safe
 * counter, reports no saved notifications, and ignores save and remove requests.
 */
using System.Collections.Generic;
using System.Threading;
using ProjectBase.Notification;

namespace Workflow.Hosting
{
   internal class NonPeristingNotificationService : INotificationService
   {
      private long _notificationCounter;

      public INotification CreateNotification(string name)
      {
         // Interlocked.Increment keeps IDs unique when notifications are created from several
         // threads at once; the counter starts at 0, so the first ID is 1.
         var id = Interlocked.Increment(ref _notificationCounter);
         return new Notification(name, id);
      }

      public IEnumerable<INotification> GetNotifications(string name)
      {
         // Always yields an empty sequence, because nothing is ever saved.
         yield break;
      }

      public void RemoveNotification(INotification notification)
      {
      }

      public void SaveNotification(INotification notification)
      {
      }

      private class Notification : INotification
      {
         private object _notifObject;

         public Notification(string name, long id)
         {
            ID = id;
            Name = name;
         }

         public long ID { get; private set; }

         public string Name
         {
            get;
            set;
         }

         public object NotificationObject
         {
            get { return _notifObject; }
            set { _notifObject = value; }
         }
      }
   }
}
