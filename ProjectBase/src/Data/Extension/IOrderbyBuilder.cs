using System.Linq;
using System.Linq.Expressions;

namespace ProjectBase.Data.Extension
{
    /// <summary>
    /// Orders a query by a key lambda whose type is known only at run time (see OrderbyBuilder).
    /// </summary>
    public interface IOrderbyBuilder<TSource>
    {
        IQueryable<TSource> AddOrderBy(IQueryable<TSource> q, LambdaExpression keySel, bool ascending);

        IQueryable<TSource> AddThenOrderBy(IOrderedQueryable<TSource> q, LambdaExpression keySel, bool ascending);
    }
}
