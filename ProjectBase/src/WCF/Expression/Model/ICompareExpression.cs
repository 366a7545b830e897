/*
 * Read-only view of a comparison: two operands and an ECompareOperator.
 */
namespace WCF.Expression.Model
{
    public interface ICompareExpression : IExpression
    {
        IExpression Left { get; }
        IExpression Right { get; }
        ECompareOperator Operator { get; }
    }
}
