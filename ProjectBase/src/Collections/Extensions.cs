/*
 * Adds search, reorder and set helpers to collections. FindIndex counts positions while walking
 * any sequence. The two move helpers remove an item and insert it again, and they differ in
 * whether an absent item is inserted anyway. The set helpers wrap a two-argument predicate in a
 * LambdaComparer so the LINQ set operators can use it.
 */
namespace ProjectBase.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Extensions
    {
        /// <summary>
        /// Finds the 0-based index of the first item that matches the given predicate. Returns -1 if no match is found.
        /// </summary>
        /// <typeparam name="T">The type of item in the enumerable.</typeparam>
        /// <param name="items">The enumerable to search.</param>
        /// <param name="predicate">The predicate that evaluates whether each item is a match.</param>
        /// <returns>Returns the 0-based index of the first item that matches the given predicate, or -1 if not match is found.</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (predicate == null) throw new ArgumentNullException("predicate");

            // retVal counts the items already passed, so it equals the current item's index; for
            // [5, 8, 9] with x => x > 6 the test fails at 0 and passes at 1, returning 1.
            int retVal = 0;
            foreach (var item in items)
            {
                if (predicate(item)) return retVal;
                retVal++;
            }
            // Reached only when every item failed the test, which includes the empty sequence.
            return -1;
        }

        /// <summary>
        /// Moves the item to the index specified.
        /// </summary>
        /// <typeparam name="T">The type of item in the collection.</typeparam>
        /// <param name="items">The collection.</param>
        /// <param name="item">The item to move to the index</param>
        /// <param name="newIndex">The position to move the item to.</param>
        /// <returns>True/False depending on whether move is successful</returns>
        public static bool MoveToPosition<T>(this IList<T> items, T item, int newIndex) {

            bool retVal = false;
            try {
                // Remove returns false when the item is absent, so nothing is inserted and the
                // result stays false; only the first equal item is removed. newIndex refers to the
                // list after removal, so moving the item at 0 of [a, b, c] to 2 gives [b, c, a].
                if (newIndex >= 0 && newIndex < items.Count && items.Remove(item)) {

                    items.Insert(newIndex, item);
                    retVal = true;
                }
            }
            catch {
                // Any exception, for example from a read-only list, becomes false instead of
                // propagating.
                retVal = false;
            }


            return retVal;
        }

        /// <summary>
        /// Unlike MoveToPosition, an item not yet in the list is simply inserted at newIndex; it
        /// returns false when the move fails or an exception is thrown.
        /// </summary>
        public static bool TryMoveOrInsertToPosition<T>(this IList<T> items, T item, int newIndex)
        {
            try
            {
                if (items.Contains(item))
                {
                    return items.MoveToPosition(item, newIndex);
                }
                 
                items.Insert(newIndex, item);
                return true;
            }
            catch {
                return false;
            }
            
        }

        /// <summary>
        /// Produces the set difference of two sequences by using the specified IEqualityComparer<T> to compare values.
        /// </summary>
        /// <typeparam name="TSource">The type of elements in the input sequences.</typeparam>
        /// <param name="first">An System.Collections.Generic.IEnumerable<T> whose elements that are not also in second will be returned.</param>
        /// <param name="second">An System.Collections.Generic.IEnumerable<T> whose elements that also occur in the first sequence will cause those elements to be removed from the returned sequence.</param>
        /// <param name="comparer">A predicate to compare the elements of both sequences.</param>
        /// <returns>A sequence that contains the set difference of the elements of two sequences.</returns>
        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> comparer)
        {
            // Calls the LINQ overload that takes an IEqualityComparer, so the result is deferred
            // and yields distinct elements of first, as judged by the comparer, in first's order.
            return first.Except(second, new LambdaComparer<TSource>(comparer));
        }

        /// <summary>
        /// Produces the set intersection of two sequences by using the specified IEqualityComparer<T> to compare values.
        /// </summary>
        /// <typeparam name="TSource">The type of elements in the input sequences.</typeparam>
        /// <param name="first">An System.Collections.Generic.IEnumerable<T> whose distinct elements that also appear in second will be returned.</param>
        /// <param name="second">An System.Collections.Generic.IEnumerable<T> whose distinct elements that also appear in the first sequence will be returned.</param>
        /// <param name="comparer">A predicate to compare the elements of both sequences.</typeparam>
        /// <returns>A sequence that contains the elements that form the set intersection of two sequences.</returns>
        public static IEnumerable<TSource> Intersect<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> comparer)
        {
            // Results come from first, in its order, and each appears at most once.
            return first.Intersect(second, new LambdaComparer<TSource>(comparer));
        }

        /// <summary>
        /// Produces the set union of two sequences by using the specified IEqualityComparer<T> to compare values.
        /// </summary>
        /// <typeparam name="TSource">The type of elements in the input sequences.</typeparam>
        /// <param name="first">An System.Collections.Generic.IEnumerable<T> whose distinct elements form the first set for the union.</param>
        /// <param name="second">An System.Collections.Generic.IEnumerable<T> whose distinct elements form the second set for the union</param>
        /// <param name="comparer">A predicate to compare the elements of both sequences.</typeparam>
        /// <returns>A sequence that contains the elements from both input sequences, excluding duplicates.</returns>
        public static IEnumerable<TSource> Union<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> comparer)
        {
            // Yields first's elements and then second's, skipping any that the comparer considers
            // already returned.
            return first.Union(second, new LambdaComparer<TSource>(comparer));
        }


    }

}
