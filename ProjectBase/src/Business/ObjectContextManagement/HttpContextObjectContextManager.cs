/*
 * Keeps one context of T per web request in that request's Items dictionary, creating it on first
 * read and disposing it in Dispose. The key is built from the current HttpContext's hash code, so
 * each request gets its own entry. The constructor refuses to run outside a request.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System;
    using System.Data.Objects;
    using System.Linq;
    using System.Web;

    public sealed class HttpContextObjectContextManager<T> : ObjectContextManager<T>
        where T : ObjectContext, new()
    {
        private object _lockObject;

        public override T ObjectContext
        {
            get 
            {
                string key = "ocm_" + HttpContext.Current.GetHashCode().ToString("x");
                // Contains and Add run under one lock so that two threads sharing this manager
                // cannot both add the key, which would make Add throw on the duplicate.
                lock (_lockObject)
                {
                    if (!HttpContext.Current.Items.Contains(key))
                    {
                        HttpContext.Current.Items.Add(key, new T());
                    }
                }
                return HttpContext.Current.Items[key] as T;
            }
        }

        public HttpContextObjectContextManager()
        {
            if (HttpContext.Current == null)
            {
                throw new InvalidOperationException(
                    "An HttpContextObjectContextManager can only be used in a HTTP context.");
            }

            this._lockObject = new object();
        }

        public override void Dispose()
        {
            string key = "ocm_" + HttpContext.Current.GetHashCode().ToString("x");
            if (HttpContext.Current.Items.Contains(key))
            {
                T objectContext = (T)HttpContext.Current.Items[key];
                objectContext.Dispose();
                HttpContext.Current.Items.Remove(key);
            }
        }
    }
}
