/*
 * Mirrors a persisted list in memory. The constructor copies every stored item into a synchronized
 * collection, and enumeration and Count are served from that copy. Add and Remove write through to
 * the persister and change the copy once the write succeeds. A failed write is retried every two
 * seconds, and the CRUDOperationNotificationFailed event lets a subscriber see each failure and
 * stop the retries by setting Skip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ProjectBase.Collections
{
   public class CRUDOperationNotificationFailedArgs<T> : EventArgs
   {
      /// <summary>
      /// A handler sets this to make the pending Add or Remove rethrow the exception instead of
      /// retrying.
      /// </summary>
      public bool Skip { get; set; }

      public Exception Exception { get; private set; }

      public T ItemToAdd { get; private set; }

      public CRUDOperationNotificationFailedArgs(Exception ex, T item)
      {
         Exception = ex;
         ItemToAdd = item;
      }
   }

   public class InMemoryAndPersistedList<T> : IPersitableList<T>
   {
      private System.Collections.Generic.SynchronizedCollection<T> queue;
      private IPersitableList<T> persister;

      public event EventHandler<CRUDOperationNotificationFailedArgs<T>> CRUDOperationNotificationFailed;

      public InMemoryAndPersistedList(IPersitableList<T> persister)
      {
         this.persister = persister;

         queue = new SynchronizedCollection<T>();

         foreach (var item in persister)
         {
            queue.Add(item);
         }
      }

      public void Add(T item)
      {
         // The whole write, including the sleeps between retries, runs under the collection's
         // lock, so other Add or Remove calls and the collection's own synchronized operations
         // wait until it finishes.
         lock (queue.SyncRoot)
         {
            // With no subscriber, the write is tried three times and the third failure is
            // rethrown. With a subscriber, timesRetried never grows, so retries continue until the
            // write succeeds or a handler sets Skip.
            bool retryOk = false;
            int timesRetried = 0;
            while (!retryOk)
            {
               try
               {
                  persister.Add(item);
                  retryOk = true;
                  timesRetried = 0;

               }
               catch (Exception ex)
               {
                  if (timesRetried >= 2) throw;

                  if ((CRUDOperationNotificationFailed != null))
                  {
                     CRUDOperationNotificationFailedArgs<T> operationFailedArgs = new CRUDOperationNotificationFailedArgs<T>(ex, item);
                     CRUDOperationNotificationFailed(this, operationFailedArgs);

                     if (operationFailedArgs.Skip) throw;
                  }
                  else
                  {
                     ++timesRetried;
                  }

                  Thread.Sleep(2000);
               }
            }

            queue.Add(item);
         }
      }

      public void Remove(T item)
      {
         lock (queue.SyncRoot)
         {
            // Follows the same retry rules as Add, removing the item from memory once the store
            // has removed it.
            bool retryOk = false;
            int timesRetried = 0;
            while (!retryOk)
            {
               try
               {
                  persister.Remove(item);
                  retryOk = true;

               }
               catch (Exception ex)
               {
                  if (timesRetried >= 2) throw;

                  if (CRUDOperationNotificationFailed != null)
                  {
                     CRUDOperationNotificationFailedArgs<T> operationFailedArgs = new CRUDOperationNotificationFailedArgs<T>(ex, item);
                     CRUDOperationNotificationFailed(this, operationFailedArgs);

                     if (operationFailedArgs.Skip) throw;
                  }
                  else
                  {
                     ++timesRetried;
                  }

                  Thread.Sleep(2000);
               }
            }

            queue.Remove(item);
         }
      }

      public System.Collections.Generic.IEnumerator<T> GetEnumerator()
      {
         // Reads come only from the in-memory copy; the persister is not consulted after
         // construction.
         return queue.GetEnumerator();
      }

      System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
         return queue.GetEnumerator();
      }

      public int Count
      {
         get { return queue.Count; }
      }
   }
}
