/*
 * Reads a collection of T kept in TCache<SynchronizedCollection<T>> under Key, and loads it on
 * first use through LoadCacheDelegate. Key and the delegate must therefore be set before the first
 * read. A lock makes first loads and refreshes run one at a time. A manual-reset event makes
 * readers of an existing entry wait while a refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ProjectBase.Data.CacheExtension
{
    public class CacheItem<T> : ICacheItem<T>
    {
        #region Properties

        public String Key { get; set; }
        public TCache.CacheLoaderDelegate LoadCacheDelegate;
        #endregion
        private ManualResetEvent mreLoad;
        private Object lockObj;
        public CacheItem()
        {
            // Starts signaled, so readers that find the key wait only while a refresh runs.
            mreLoad = new ManualResetEvent(true);
            lockObj = new Object();
        }
        public IEnumerable<T> GetFromCache()
        {
            return Get();
        }
        public void Refresh()
        {
            lock (lockObj)
            {
                mreLoad.Reset();
                try
                {
                    TCache<SynchronizedCollection<T>>.Refresh(Key);
                }
                finally
                {
                    mreLoad.Set();
                }
            }
        }

        private SynchronizedCollection<T> Get()
        {
            if (TCache<SynchronizedCollection<T>>.Contains(Key))
            {
                mreLoad.WaitOne();
                return TCache<SynchronizedCollection<T>>.Get(Key);
            }
            else
            {
                lock (lockObj)
                {
                    var temp = TCache<SynchronizedCollection<T>>.InsertOrGet(Key,null, LoadCacheDelegate);
                    mreLoad.Set();
                    return temp;
                }
            }
        }
    }
}
