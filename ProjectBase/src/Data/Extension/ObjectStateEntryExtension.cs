/*
 * Reads the entries an Entity Framework ObjectStateManager is tracking. One method returns every
 * entry in the Unchanged, Added, Deleted or Modified state. Two generic methods narrow the entries
 * to those whose entity is of a given type, either across those states or in one chosen state.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Linq;

namespace ProjectBase.Data.Extension
{
    public static class ObjectStateEntryExtension
    {
        /// <summary>
        /// Get all statement state enties in each state
        /// </summary>
        /// <param name="osm"></param>
        /// <returns></returns>
        public static IEnumerable<ObjectStateEntry>
            GetObjectStateEntries(this ObjectStateManager osm)
        {
            // The flags are combined so that one call returns all four states; Detached is not
            // among them.
            var res = osm.GetObjectStateEntries(
                            EntityState.Unchanged |
                            EntityState.Added |
                            EntityState.Deleted |
                            EntityState.Modified)
                         .Select(entry => entry);
            return res;
        }

        /// <summary>
        /// Get statement state enties
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="osm"></param>
        /// <returns></returns>
        public static IEnumerable<ObjectStateEntry>
            GetObjectStateEntries<TEntity>(this ObjectStateManager osm)
        {
            // This resolves to the parameterless extension above, so it covers the same four
            // states. `is` also matches subclasses of TEntity and skips entries whose Entity is
            // null, such as relationship entries.
            var res = osm.GetObjectStateEntries()
                        .Where(entry => entry.Entity is TEntity);
            return res;
        }

        public static IEnumerable<ObjectStateEntry>
            GetObjectStateEntries<TEntity>(this ObjectStateManager osm, EntityState state)
        {
            var res = osm.GetObjectStateEntries(state)
                        .Where(entry => entry.Entity is TEntity);
            return res;
        }
    }
}
