/*
 * Combines the two boolean subtrees of a LogicalFuncExpr; serialized by member name.
 */
namespace WCF.Expression.Model
{
    public enum ELogicalOperator
    {
        And,
        Or
    }
}
