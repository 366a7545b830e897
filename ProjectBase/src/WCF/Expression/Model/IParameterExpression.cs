/*
 * Read-only view of a parameter given by name and type name.
 */
namespace WCF.Expression.Model
{
    public interface IParameterExpression : IExpression
    {
        string Name { get; }
        string Type { get; }
    }
}
