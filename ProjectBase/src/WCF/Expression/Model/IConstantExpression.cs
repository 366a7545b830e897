/*
 * Read-only view of a constant node holding its value as object.
 */
namespace WCF.Expression.Model
{
    public interface IConstantExpression : IExpression
    {
        object Value { get; }
    }
}
