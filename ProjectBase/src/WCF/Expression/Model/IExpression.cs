/*
 * A serializable description of an expression tree, sent over WCF and turned back into a LINQ
 * expression by an IExpressionVisitor (double dispatch: each node's Accept calls the visitor's
 * Visit overload for its own kind). Types are named by string and resolved by the visitor.
 */
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    public interface IExpression
    {
        LinqExpression Accept(IExpressionVisitor visitor);
    }
}
