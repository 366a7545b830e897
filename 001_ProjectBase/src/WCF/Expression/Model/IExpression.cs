/*
 * A serializable description of an expression tree, sent over WCF and turned back into a LINQ
 * expression by an IExpressionVisitor (double dispatch: each node's Accept calls the visitor's
 * Visit overload for its own kind). Types are named by string and resolved by the visitor.
 */
using LinqExpression = System.Linq.Expressions.Expression;
using LinqLambda = System.Linq.Expressions.LambdaExpression;

namespace WCF.Expression.Model
{
    public enum ECompareOperator { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, StartsWith, EndsWith, Contains }

    public enum ELogicalOperator { And, Or }

    public enum ECollectionOperation { FirstOrDefault, All, Any, Count, LastOrDefault, Contains }

    public interface IExpression
    {
        LinqExpression Accept(IExpressionVisitor visitor);
    }

    public interface IParameterExpression : IExpression { string Name { get; } string Type { get; } }

    public interface IVariableExpression : IExpression { string Name { get; } string Type { get; } }

    public interface IPropertyExpression : IExpression { IExpression Expression { get; } string Name { get; } }

    public interface IConstantExpression : IExpression { object Value { get; } }

    public interface ICompareExpression : IExpression { IExpression Left { get; } IExpression Right { get; } ECompareOperator Operator { get; } }

    public interface ILogicalFuncExpression : IExpression { IExpression Left { get; } IExpression Right { get; } ELogicalOperator Operator { get; } }

    public interface ICollectionExpression : IExpression
    {
        IExpression Expression { get; }
        IExpression Condition { get; }
        ECollectionOperation Operation { get; }
        string ParameterName { get; }
    }

    public interface IConditionExpression : IExpression { IExpression Test { get; } IExpression IfTrue { get; } IExpression IfFalse { get; } }

    public interface IConvertExpression : IExpression { IExpression Expression { get; } string Type { get; } }

    public interface ITypeIsExpression : IExpression { IExpression Expression { get; } string Type { get; } }

    public interface ICallExpression : IExpression { IExpression Expression { get; } string MethodName { get; } IExpression[] Arguments { get; } }

    public interface IBlockExpression : IExpression { IExpression[] ParameterExpressions { get; } IExpression[] Expressions { get; } }

    public interface IAssignExpression : IExpression { IExpression Left { get; } IExpression Right { get; } }

    public interface ILambdaExpression : IExpression { IExpression Expression { get; } string[] ParameterName { get; } }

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
        LinqLambda Visit(ILambdaExpression expression);
    }
}
