/*
 * Keeps an ordered list of cache items that LoadCache can load together and that can be looked up
 * by item type, optionally by key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ProjectBase.Data.CacheExtension
{
    public class CacheItemList<T>: IEnumerable<ICacheItem<T>>
    {
        #region Private Members

        protected List<ICacheItem<T>> list;

        #endregion
        public CacheItemList(List<ICacheItem<T>> list)
        {
            // Wraps the caller's list without copying it, so an add through either side is seen by
            // both.
            this.list = list;
        }

        #region Public Functions

        public CacheItemList()
        {
            list = new List<ICacheItem<T>>();
        }

        #region Add

        public void Add(ICacheItem<T> item)
        {
            list.Add(item);
        }

        #endregion

        #region LoadCache

        public void LoadCache()
        {
            foreach (var cacheItem in list)
            {
                // The returned data is discarded; the call is made only so that each item loads
                // its entry.
                cacheItem.GetFromCache();
            }
        }

        #endregion

        #region IEnumerable<ICacheItem<T>>

        public IEnumerator<ICacheItem<T>> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        public ICacheItem<T0> Get<T0>()
        {
            // Returns the first item whose runtime type implements ICacheItem<T0>, or null when
            // none does.
            return (ICacheItem<T0>) list.FirstOrDefault(t => t is ICacheItem<T0>);
        }

        public ICacheItem<T0> Get<T0>(string key)
        {
            return (ICacheItem<T0>) list.FirstOrDefault(t => t is ICacheItem<T0> && t.Key == key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public CacheItemList<T> ToList()
        {
            // Copies the list but not the items, which stay shared with this instance.
            return new CacheItemList<T>(list.ToList());
        }

        #endregion
    }
}
