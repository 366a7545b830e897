/*
 * Read-only view of a conditional: a test and two branch subtrees.
 */
namespace WCF.Expression.Model
{
    public interface IConditionExpression : IExpression
    {
        IExpression Test { get; }
        IExpression IfTrue { get; }
        IExpression IfFalse { get; }
    }
}
