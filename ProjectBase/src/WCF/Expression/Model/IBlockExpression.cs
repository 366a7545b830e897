/*
 * Read-only view of a block: declared parameters and the expressions it runs.
 */
namespace WCF.Expression.Model
{
    public interface IBlockExpression : IExpression
    {
        IExpression[] ParameterExpressions { get; }
        IExpression[] Expressions { get; }
    }
}
