/*
 * Read-only view of a variable given by name and type name.
 */
namespace WCF.Expression.Model
{
    public interface IVariableExpression : IExpression
    {
        string Name { get; }
        string Type { get; }
    }
}
