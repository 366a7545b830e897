using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace ProjectBase.Data.EntityFramework.Repository
{
    /// <summary>
    /// Implements the Repository Pattern.  
    /// </summary>
    /// <remarks>
    /// Inherit from this class to create repositories for a specific entity type.
    /// </remarks>
    public class Repository<T, IT> : BaseRepository<T, T, IT>
        where T : class, IEntity
        where IT : IEntity
    {
        public Repository(ObjectContext context, MergeOption mergeOption = MergeOption.NoTracking)
            : base(context, mergeOption)
        {            
        }
    }
}
