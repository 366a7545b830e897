/*
 * An equality comparer made from a two-argument predicate, for the LINQ set operators. The
 * predicate gives no hash, so every item hashes alike and the predicate alone decides equality.
 */
namespace ProjectBase.Collections
{
    using System;
    using System.Collections.Generic;

    public class LambdaComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> comparer;

        public LambdaComparer(Func<T, T, bool> comparer)
        {
            if (comparer == null) throw new ArgumentNullException("comparer");
            this.comparer = comparer;
        }

        public bool Equals(T x, T y)
        {
            return comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
