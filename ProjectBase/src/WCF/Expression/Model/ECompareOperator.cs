/*
 * Serialized by member name: renaming breaks existing clients, reordering does not.
 */
namespace WCF.Expression.Model
{
    public enum ECompareOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        StartsWith,
        EndsWith,
        Contains
    }
}
