/*
 * Read-only view of a call: target, method name and argument subtrees.
 */
namespace WCF.Expression.Model
{
    public interface ICallExpression : IExpression
    {
        IExpression Expression { get; }
        string MethodName { get; }
        IExpression[] Arguments { get; }
    }
}
