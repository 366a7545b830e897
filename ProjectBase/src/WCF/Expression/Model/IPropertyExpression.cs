/*
 * Read-only view of member access by Name on a subtree.
 */
namespace WCF.Expression.Model
{
    public interface IPropertyExpression : IExpression
    {
        IExpression Expression { get; }
        string Name { get; }
    }
}
