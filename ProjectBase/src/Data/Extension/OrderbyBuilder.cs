/*
 * Applies OrderBy and ThenBy for a key type known only at run time. The untyped key lambda is cast
 * to Expression<Func<TSource, TValue>>, and the ascending flag picks the ascending or descending
 * operator. The first key goes through AddOrderBy, and later keys go through AddThenOrderBy on its
 * ordered result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace ProjectBase.Data.Extension
{
    public class OrderbyBuilder<TSource, TValue> : IOrderbyBuilder<TSource>
    {
        public IQueryable<TSource> AddOrderBy(IQueryable<TSource> q, LambdaExpression keySel, bool ascending)
        {
            // TValue must equal the lambda's return type or the cast throws InvalidCastException;
            // a key lambda returning int needs an OrderbyBuilder<TSource, int>.
            Expression<Func<TSource, TValue>> keyLambda =
                           (Expression<Func<TSource, TValue>>)keySel;
            if (ascending)
            {
                return q.OrderBy(keyLambda);
            }
            else
            {
                return q.OrderByDescending(keyLambda);
            }
        }

        public IQueryable<TSource> AddThenOrderBy(IOrderedQueryable<TSource> q, LambdaExpression keySel, bool ascending)
        {
            Expression<Func<TSource, TValue>> keyLambda =
                           (Expression<Func<TSource, TValue>>)keySel;
            if (ascending)
            {
                return q.ThenBy(keyLambda);
            }
            else
            {
                return q.ThenByDescending(keyLambda);
            }
        }
    }
}
