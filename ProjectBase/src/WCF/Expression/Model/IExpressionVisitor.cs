/*
 * Declares one Visit overload per node interface, each the target of a node's Accept; only the
 * lambda overload returns LambdaExpression, which Accept still passes on as its base Expression
 * type.
 */
using LinqExpression = System.Linq.Expressions.Expression;
using LinqLambda = System.Linq.Expressions.LambdaExpression;

namespace WCF.Expression.Model
{
    public interface IExpressionVisitor
    {
        LinqExpression Visit(IParameterExpression expression);
        LinqExpression Visit(IVariableExpression expression);
        LinqExpression Visit(IPropertyExpression expression);
        LinqExpression Visit(IConstantExpression expression);
        LinqExpression Visit(ICompareExpression expression);
        LinqExpression Visit(ILogicalFuncExpression expression);
        LinqExpression Visit(ICollectionExpression expression);
        LinqExpression Visit(IConditionExpression expression);
        LinqExpression Visit(IConvertExpression expression);
        LinqExpression Visit(ITypeIsExpression expression);
        LinqExpression Visit(ICallExpression expression);
        LinqExpression Visit(IBlockExpression expression);
        LinqExpression Visit(IAssignExpression expression);
        /// <summary>
        /// An implementation must cover all fourteen kinds; a new node kind needs an overload here
        /// and a KnownType entry on ExpressionBase.
        /// </summary>
        LinqLambda Visit(ILambdaExpression expression);
    }
}
