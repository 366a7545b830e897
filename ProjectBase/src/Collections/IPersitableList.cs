/*
 * A list whose items are kept in a store: enumerating reads the store, Add and Remove write to it.
 * ProcessItem handles one queued item and says whether it is done with it.
 */
using System.Collections.Generic;

namespace ProjectBase.Collections
{
    public interface IPersitableList<T> : IEnumerable<T>
    {
        void Add(T item);

        void Remove(T item);
    }

    public delegate bool ProcessItem<T>(T item);
}
