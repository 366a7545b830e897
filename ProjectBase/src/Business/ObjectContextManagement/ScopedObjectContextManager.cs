/*
 * Returns the context of the current ObjectContextScope when one is active, and otherwise falls
 * back to a context that this manager creates lazily and keeps. Dispose releases only that
 * fallback context, never the scope's.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System.Data.Objects;

    public sealed class ScopedObjectContextManager<T> : ObjectContextManager<T>
        where T : ObjectContext, new()
    {
        private T _objectContext;

        public override T ObjectContext 
        { 
            get 
            { 
                // A scope's context wins even if a fallback context was created earlier.
                if (ObjectContextScope<T>.CurrentObjectContext != null)
                {
                    return ObjectContextScope<T>.CurrentObjectContext;
                }
                else
                {
                    if (this._objectContext == null)
                    {
                        this._objectContext = new T();
                    }
                    return this._objectContext;
                }
            } 
        }

        public override void Dispose()
        {
            if (this._objectContext != null)
            {
                this._objectContext.Dispose();
                this._objectContext = null;
            }
        }
    }
}
