/*
 * Defines the contract every context manager fulfils: hand out a context of T, then release it.
 */
namespace ProjectBase.Business.ObjectContextManagement
{
    using System.Data.Objects;

    public abstract class ObjectContextManager<T>
        where T : ObjectContext, new()
    {
        public abstract T ObjectContext { get; }

        public abstract void Dispose();
    }
}
