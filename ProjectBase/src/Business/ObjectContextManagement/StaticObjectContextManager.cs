/*
 * Shares a single context of T across the application domain, one per closed generic type, because
 * the static fields belong to StaticObjectContextManager<T>. Every instance returns the same
 * object. Reads and Dispose share one lock, so concurrent first reads build one context, not
 * several, and a read never returns the context that a Dispose is releasing. Dispose on any
 * instance releases it for all of them.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System.Data.Objects;

    public sealed class StaticObjectContextManager<T> : ObjectContextManager<T>
        where T : ObjectContext, new()
    {
        private static T _objectContext;
        private static object _lockObject = new object();
        public override T ObjectContext 
        { 
            get
            {
                lock (_lockObject)
                {
                    if (StaticObjectContextManager<T>._objectContext == null)
                    {
                        StaticObjectContextManager<T>._objectContext = new T();
                    }
                        
                    return StaticObjectContextManager<T>._objectContext;                
                }
            }
        }

        public override void Dispose()
        {
            lock (_lockObject)
            {
                if (StaticObjectContextManager<T>._objectContext != null)
                {
                    StaticObjectContextManager<T>._objectContext.Dispose();
                    StaticObjectContextManager<T>._objectContext = null;
                }
            }
        }
    }
}
