/*
 * Read-only view of a collection operation: source, condition, operation kind and parameter name.
 */
namespace WCF.Expression.Model
{
    public interface ICollectionExpression : IExpression
    {
        IExpression Expression { get; }
        IExpression Condition { get; }
        ECollectionOperation Operation { get; }
        string ParameterName { get; }
    }
}
