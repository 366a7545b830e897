/*
 * These members carry no DataContract attributes, so they travel by name, and renaming one breaks
 * clients.
 */
namespace WCF.Expression.Model
{
    public enum ECollectionOperation
    {
        FirstOrDefault,
        All,
        Any,
        Count,
        LastOrDefault,
        Contains
    }
}
