/*
 * What the repositories need of an entity: the state that decides how Save attaches it, and a way
 * to mark it as loaded from the store.
 */
namespace ProjectBase.Data.EntityFramework
{
    public enum EEntityState
    {
        New,
        Modified,
        Deleted
    }

    public enum EEntityCacheState
    {
        New,
        Existing
    }

    public interface IEntity
    {
        EEntityState EntityState { get; }

        void ChangeCacheState(EEntityCacheState state);
    }

    public interface IRepository
    {
    }

    public interface IRepository<IT> where IT : IEntity
    {
    }
}
