/*
 * A process-wide cache of loaded values by key. Each entry keeps the loader and parameter that
 * filled it, so Refresh and RefreshAll can load it again. TCache<T> reads and writes the same
 * entries typed as T.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectBase.Data.CacheExtension
{
    public interface ICacheItem<T>
    {
        string Key { get; }

        IEnumerable<T> GetFromCache();
    }

    /// <summary>
    /// Each member locks the one shared dictionary. A loader therefore runs while the lock is held,
    /// and every other cache call waits until it returns.
    /// </summary>
    public static class TCache
    {
        public delegate object CacheLoaderDelegate(object parameter);

        private sealed class Entry
        {
            public object Value;
            public object Parameter;
            public CacheLoaderDelegate Loader;
        }

        /// <summary>
        /// Keys are not separated by value type. If TCache&lt;A&gt; stores under "k" and
        /// TCache&lt;B&gt; then reads "k", the cast fails with InvalidCastException.
        /// </summary>
        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        internal static bool Contains(string key)
        {
            lock (entries)
            {
                return entries.ContainsKey(key);
            }
        }

        internal static object Get(string key)
        {
            lock (entries)
            {
                Entry entry;
                // An absent key throws rather than returning null. Check Contains first, or use
                // InsertOrGet.
                if (!entries.TryGetValue(key, out entry)) throw new CacheEntryNotFoundException(key);
                return entry.Value;
            }
        }

        internal static object InsertOrGet(string key, object parameter, CacheLoaderDelegate loader)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    // The loader runs only for a missing key. If it throws, nothing is added, so
                    // the next call tries again. The parameter is stored so that refreshes reload
                    // with the same input.
                    entry = new Entry { Value = loader(parameter), Parameter = parameter, Loader = loader };
                    entries.Add(key, entry);
                }
                return entry.Value;
            }
        }

        public static void Refresh(string key)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry)) throw new CacheEntryNotFoundException(key);
                // This swaps only the value and keeps the entry's loader and parameter. If the
                // loader throws, the old value stays.
                entry.Value = entry.Loader(entry.Parameter);
            }
        }

        public static void RefreshAll()
        {
            lock (entries)
            {
                foreach (var key in entries.Keys.ToList())
                {
                    // Refresh takes the same lock again, which Monitor allows on the same thread.
                    // A loader that throws ends the loop, and later keys keep their old values.
                    Refresh(key);
                }
            }
        }

        public static void Remove(string key)
        {
            lock (entries)
            {
                // Removing a key that is not there does nothing.
                entries.Remove(key);
            }
        }

        public static void Clear()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }
    }

    public static class TCache<T>
    {
        public static bool Contains(string key)
        {
            return TCache.Contains(key);
        }

        public static T Get(string key)
        {
            return (T)TCache.Get(key);
        }

        public static T InsertOrGet(string key, object parameter, TCache.CacheLoaderDelegate loader)
        {
            return (T)TCache.InsertOrGet(key, parameter, loader);
        }

        public static void Refresh(string key)
        {
            TCache.Refresh(key);
        }
    }
}
