/*
 * Provides string matches that ignore case and treat null as empty, a first-element test, and a
 * dynamic projection. ReflectionExtensions aims its expression calls at the four Insensitive
 * methods. SelectDynamic takes field names and asks LinqRuntimeTypeBuilder for a run-time type
 * with one public field per name. It then sends a Select built from those fields back through the
 * query's own provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectBase.Data.Extension
{
    public static class LinqExtensions
    {
        /// <summary>
        /// 返回集合中首行是否符合条件
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static bool FirstMatchPredicate<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            // An empty source, or one whose first element is null, returns false without calling
            // predicate; otherwise the result is predicate applied to the first element.
            if (source.Count() <= 0) return false;
            if(source.ElementAt<TSource>(0) == null) return false;
            var first = source.ElementAt<TSource>(0);
            return predicate(first);
        }
        private static bool CanCompare(string source, string value)
        {
            return source != null && value != null;
        }
        
        /// <summary>
        /// 不区分大小写string.Equals
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool EqualsInsensitive(this string source, string value)
        {
            // Null becomes an empty string before comparing, so EqualsInsensitive(null, "") and
            // EqualsInsensitive(null, null) are both true, and "ABC" equals "abc" under
            // invariant-culture case folding.
            source = source ?? string.Empty;
            value = value ?? string.Empty;
            return CanCompare(source, value)
                && source.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 不区分大小写string.StartsWith
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool StartsWithInsensitive(this string source, string value)
        {
            source = source ?? string.Empty;
            value = value ?? string.Empty;
            // After the null mapping, an empty value is a prefix of any source, so
            // StartsWithInsensitive("Order", null) is true.
            return CanCompare(source, value)
                && source.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 不区分大小写string.Contains
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ContainsInsensitive(this string source, string value)
        {
            source = source ?? string.Empty;
            value = value ?? string.Empty;
            // IndexOf with an ignore-case comparison takes the place of Contains, which has no
            // comparison overload here; "Customer".ContainsInsensitive("TOM") finds index 3 and
            // gives true.
            return CanCompare(source, value)
                && source.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// 不区分大小写string.EndsWith
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool EndsWithInsensitive(this string source, string value)
        {
            source = source ?? string.Empty;
            value = value ?? string.Empty;
            return CanCompare(source, value)
                && source.EndsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// 动态构建select table.field1,table.field2 from table
        /// </summary>
        /// <param name="source"></param>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        public static IQueryable SelectDynamic(this IQueryable source, IEnumerable<string> fieldNames)
        {
            // Maps each field name to the source element's property of that name; a repeated name
            // makes ToDictionary throw ArgumentException.
            var sourceProperties = fieldNames.ToDictionary(name => name, name => source.ElementType.GetProperty(name));
            var resultType = LinqRuntimeTypeBuilder.GetDynamicType(sourceProperties.Values);
            var sourceItem = System.Linq.Expressions.Expression.Parameter(source.ElementType, "t");

            // Sets each field of the built type from the source property with the same name, so
            // the fields ["Id", "Name"] produce t => new built type { Id = t.Id, Name = t.Name }.
            var bindings = resultType.GetFields()
                .Select(p => System.Linq.Expressions.Expression.Bind(p, System.Linq.Expressions.Expression.Property(sourceItem, sourceProperties[p.Name]))).OfType<System.Linq.Expressions.MemberBinding>();

            var selector = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.MemberInit(
                    System.Linq.Expressions.Expression.New(resultType.GetConstructor(System.Type.EmptyTypes)),
                    bindings
                ), sourceItem);

            // Building the Select call through source.Provider keeps the projection inside the
            // same query, and the result is a non-generic IQueryable because its element type
            // exists only at run time.
            return source.Provider.CreateQuery(System.Linq.Expressions.Expression.Call(typeof(System.Linq.Queryable), "Select", new System.Type[] { source.ElementType, resultType },
                    System.Linq.Expressions.Expression.Constant(source), selector)
            );
        }
    }
}
