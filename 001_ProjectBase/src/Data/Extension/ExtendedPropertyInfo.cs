using System.Reflection;

namespace ProjectBase.Data.Extension
{
    /// <summary>
    /// One step of an include path: the navigation property and whether the path marked it
    /// WithoutUpdate.
    /// </summary>
    public class ExtendedPropertyInfo
    {
        public ExtendedPropertyInfo(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public bool NoUpdate { get; set; }
    }

    /// <summary>
    /// Orders a query by a key lambda whose type is known only at run time (see OrderbyBuilder).
    /// </summary>
    public interface IOrderbyBuilder<TSource>
    {
        System.Linq.IQueryable<TSource> AddOrderBy(System.Linq.IQueryable<TSource> q, System.Linq.Expressions.LambdaExpression keySel, bool ascending);

        System.Linq.IQueryable<TSource> AddThenOrderBy(System.Linq.IOrderedQueryable<TSource> q, System.Linq.Expressions.LambdaExpression keySel, bool ascending);
    }
}
