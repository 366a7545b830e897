/*
 * The base of the model classes of the expression description, one class per node kind.
 */
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;

namespace WCF.Expression.Model
{
    /// <summary>
    /// DataContractSerializer accepts a derived node in an ExpressionBase member only if it is
    /// listed here; these fourteen entries match the fourteen Visit overloads, so a new node kind
    /// needs both.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ParameterExpr)), KnownType(typeof(VariableExpr)), KnownType(typeof(PropertyExpr))]
    [KnownType(typeof(ConstantExpr)), KnownType(typeof(CompareExpr)), KnownType(typeof(LogicalFuncExpr))]
    [KnownType(typeof(CollectionExpr)), KnownType(typeof(ConditionExpr)), KnownType(typeof(ConvertExpr))]
    [KnownType(typeof(TypeIsExpr)), KnownType(typeof(CallExpr)), KnownType(typeof(BlockExpr))]
    [KnownType(typeof(AssignExpr)), KnownType(typeof(LambdaExpr))]
    public abstract class ExpressionBase : IExpression
    {
        /// <summary>
        /// Each node implements this as visitor.Visit(this) to reach its own overload.
        /// </summary>
        public abstract LinqExpression Accept(IExpressionVisitor visitor);
    }
}
