/*
 * Include for a lambda path (c => c.Orders, o => o.Customer.Address): the member chain becomes
 * Entity Framework's dotted path.
 */
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using ProjectBase.Data.Extension;

namespace ProjectBase.Data.EntityFramework.Extensions
{
    public static class ObjectQueryIncludeExtension
    {
        public static ObjectQuery<T> Include<T>(this ObjectQuery<T> query, LambdaExpression path)
        {
            var members = new List<ExtendedPropertyInfo>();
            EntityFrameworkHelper.CollectRelationalMembers(path, members);
            return query.Include(string.Join(".", members.Select(m => m.PropertyInfo.Name)));
        }
    }
}
