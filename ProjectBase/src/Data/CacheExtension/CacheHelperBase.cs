/*
 * Gives derived cache helpers pass-through calls to the static TCache and TCache<T> types for
 * reading, removing, clearing and refreshing entries. It also provides TimeSpan builders for
 * duration values.
 */
using System;

namespace ProjectBase.Data.CacheExtension
{
    #region Exceptions

    public class CacheEntryNotFoundException : Exception
    {
        /// <summary>
        /// The message embeds the key, so a null key appears as empty quotes.
        /// </summary>
        public CacheEntryNotFoundException(string key):base("CacheEntry for key '"+key+"' doesn't exist.") {}
    }

    #endregion

    public abstract class CacheHelperBase
    {
        #region Contructor

        protected CacheHelperBase() {}

        #endregion

        public T Get<T>(string key)
        {
            return TCache<T>.Get(key);
        }

        #region Remove

        public virtual void Remove(params string[] keys)
        {
            // Each key is passed to TCache.Remove in order; calling with no arguments does
            // nothing.
            foreach (var key in keys)
                TCache.Remove(key);
        }
        #endregion

        #region Clear

        public virtual void Clear(params string[] keys)
        {
            // With no keys the whole cache is cleared; otherwise only the given keys are removed.
            if (keys.Length == 0)
                TCache.Clear();
            foreach (var key in keys)
                TCache.Remove(key);
        }

        #endregion

        #region RefreshAll

        public virtual void RefreshAll()
        {
            TCache.RefreshAll();
        }

        #endregion

        #region GetDays/GetHours/GetMinutes/GetSeconds

        protected virtual TimeSpan GetDays(int day)
        {
            // TimeSpan normalizes its parts, so GetHours(36) gives 1 day 12 hours. A day count
            // above about 10.6 million throws ArgumentOutOfRangeException.
            return new TimeSpan(day, 0, 0, 0);
        }

        protected virtual TimeSpan GetHours(int hour)
        {
            return new TimeSpan(hour, 0, 0);
        }

        protected virtual TimeSpan GetMinutes(int minute)
        {
            return new TimeSpan(0, minute, 0);
        }

        protected virtual TimeSpan GetSeconds(int second)
        {
            return new TimeSpan(0, 0, second);
        }

        #endregion
    }
}
