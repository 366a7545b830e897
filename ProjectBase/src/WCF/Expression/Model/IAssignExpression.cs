/*
 * Read-only view of an assignment node, Right assigned to Left.
 */
namespace WCF.Expression.Model
{
    public interface IAssignExpression : IExpression
    {
        IExpression Left { get; }
        IExpression Right { get; }
    }
}
