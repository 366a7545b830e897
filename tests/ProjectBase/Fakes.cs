/*
 * In-memory fakes for the persisted-list and notification interfaces, plus a polling wait that the
 * asynchronous tests use to wait on them. Tests read the fakes' public lists directly to see what
 * was stored, written or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ProjectBase.Collections;
using ProjectBase.Notification;

namespace Tests.ProjectBase
{
    // A list store that can be told to fail its next writes.
    public class ListStore<T> : IPersitableList<T>
    {
        public readonly List<T> Items = new List<T>();
        public int FailuresLeft;
        public int Writes;

        /// <summary>
        /// Write runs before the lock and before the change, so a failed write throws with Items
        /// untouched. Writes counts every attempt, including failed ones.
        /// </summary>
        public void Add(T item) { Write(); lock (Items) Items.Add(item); }
        public void Remove(T item) { Write(); lock (Items) Items.Remove(item); }

        private void Write()
        {
            Writes++;
            if (FailuresLeft > 0) { FailuresLeft--; throw new InvalidOperationException("store down"); }
        }

        /// <summary>
        /// Hands out an enumerator over a copy taken under the lock, so a worker that changes Items
        /// later does not disturb the caller.
        /// </summary>
        public IEnumerator<T> GetEnumerator() { lock (Items) return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // A notification store kept in memory.
    public class MemoryNotificationService : INotificationService
    {
        public readonly List<INotification> Saved = new List<INotification>();
        public readonly List<INotification> Removed = new List<INotification>();
        private long ids;

        public INotification CreateNotification(string name) { return new Note { ID = Interlocked.Increment(ref ids), Name = name }; }
        public IEnumerable<INotification> GetNotifications(string name) { lock (Saved) return Saved.Where(n => n.Name == name).ToList(); }
        public void SaveNotification(INotification n) { lock (Saved) Saved.Add(n); }
        /// <summary>
        /// Every removal is also recorded in Removed, which tests count to know that a notification
        /// was handled.
        /// </summary>
        public void RemoveNotification(INotification n) { lock (Saved) { Saved.Remove(n); Removed.Add(n); } }

        private class Note : INotification
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public object NotificationObject { get; set; }
        }
    }

    public static class Wait
    {
        public static bool For(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is checked at least once, even with a zero timeout. After that the
            // method polls every 10 ms and returns false once the deadline passes.
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
