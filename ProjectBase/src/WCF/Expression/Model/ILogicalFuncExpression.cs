/*
 * Read-only view of And or Or over two subtrees.
 */
namespace WCF.Expression.Model
{
    public interface ILogicalFuncExpression : IExpression
    {
        IExpression Left { get; }
        IExpression Right { get; }
        ELogicalOperator Operator { get; }
    }
}
