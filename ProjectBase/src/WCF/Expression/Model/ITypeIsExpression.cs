/*
 * Read-only view of a type test of a subtree against a named type.
 */
namespace WCF.Expression.Model
{
    public interface ITypeIsExpression : IExpression
    {
        IExpression Expression { get; }
        string Type { get; }
    }
}
