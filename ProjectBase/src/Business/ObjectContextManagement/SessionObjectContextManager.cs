/*
 * Keeps one context of T per user session, stored in session state under a key made from the
 * session ID plus a suffix, so it lives across all requests of that session. The getter creates it
 * on first use. Dispose disposes it and clears the slot, so the next read builds a fresh one.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System.Data.Objects;
    using System.Web;

    public sealed class SessionObjectContextManager<T> : ObjectContextManager<T>
        where T : ObjectContext, new()
    {
        public override T ObjectContext 
        { 
            get 
            {
                string SessionKey = HttpContext.Current.Session.SessionID;

                if (HttpContext.Current.Session[SessionKey + "_ObjectContext"] == null)
                {
                    HttpContext.Current.Session[SessionKey + "_ObjectContext"] = new T();
                }

                return HttpContext.Current.Session[SessionKey + "_ObjectContext"] as T; 
            } 
        }

        public override void Dispose()
        {
            string SessionKey = HttpContext.Current.Session.SessionID;

            if (HttpContext.Current.Session[SessionKey + "_ObjectContext"] != null)
            {
                T objectContext = (T)HttpContext.Current.Session[SessionKey + "_ObjectContext"];
                objectContext.Dispose();
                HttpContext.Current.Session[SessionKey + "_ObjectContext"] = null;
            }
        }
    }
}
