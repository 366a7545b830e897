/*
 * Opens a context of T for the current thread until Dispose; ScopedObjectContextManager hands it
 * out meanwhile. Scopes nest: Dispose restores the scope that was current before.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System;
    using System.Data.Objects;

    public sealed class ObjectContextScope<T> : IDisposable
        where T : ObjectContext, new()
    {
        [ThreadStatic]
        private static ObjectContextScope<T> current;

        private readonly ObjectContextScope<T> previous;
        private readonly T objectContext;

        public ObjectContextScope()
        {
            this.previous = current;
            this.objectContext = new T();
            current = this;
        }

        public static T CurrentObjectContext
        {
            get { return current != null ? current.objectContext : null; }
        }

        public void Dispose()
        {
            if (current == this)
            {
                current = this.previous;
            }
            this.objectContext.Dispose();
        }
    }
}
