/*
 * Read-only view of a conversion of a subtree to a type named by string.
 */
namespace WCF.Expression.Model
{
    public interface IConvertExpression : IExpression
    {
        IExpression Expression { get; }
        string Type { get; }
    }
}
