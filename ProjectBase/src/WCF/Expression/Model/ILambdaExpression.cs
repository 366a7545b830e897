/*
 * Read-only view of a lambda: its body subtree and parameter names.
 */
namespace WCF.Expression.Model
{
    public interface ILambdaExpression : IExpression
    {
        IExpression Expression { get; }
        string[] ParameterName { get; }
    }
}
