/*
 * Presents a persisted list as a first-in, first-out queue. Enqueue appends through the persister,
 * Peek reads its first item, and Dequeue removes that same item. Each step runs under one lock,
 * which is exposed as SyncRoot so that callers can group several steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace ProjectBase.Collections
{
    public class PersistedQueue<T> :  IEnumerable<T>
    {
        private IPersitableList<T> persister;
        private object persisterLock;

        public object SyncRoot
        {
            get { return this.persisterLock; }
        }

        public PersistedQueue(IPersitableList<T> perister)
        {
            this.persister = perister;
            this.persisterLock = new object();
        }
        #region IEnumerables
        public void Enqueue(T item)
        {
            lock (this.persisterLock)
            {
                this.persister.Add(item);
            }
        }

        public T Dequeue()
        {
            lock (this.persisterLock)
            {
                // Peek and Remove share one hold of the lock, so no Enqueue or Dequeue can run
                // between reading the head and removing it; an empty persister makes First throw
                // InvalidOperationException.
                var retVal = Peek();
                this.persister.Remove(retVal);
                return retVal;
            }
        }

        public T Peek()
        {
            lock (this.persisterLock)
            {
                return this.persister.First();
            }

        }

        public int Count
        {
            get { lock (this.persisterLock) { return this.persister.Count(); } }
        }

    #endregion

        public IEnumerator<T> GetEnumerator()
        {
            return persister.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return persister.GetEnumerator();
        }
    }
}
