using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using ProjectBase.Data.EntityFramework.Extensions;

namespace ProjectBase.Data.EntityFramework.Repository
{
    public class BaseRepository<T> where T : class, IEntity
    {
        /// <summary>
        /// The object set being wrapped.
        /// </summary>
        protected ObjectSet<T> objectSet;

        protected ObjectContext context;

        private Dictionary<string, string> mapProperties;

        private Dictionary<Type, Type> mapTypes;


        public BaseRepository(ObjectContext context, MergeOption mergeOption = MergeOption.NoTracking)
        {       
            this.context = context;            

            this.objectSet = context.CreateObjectSet<T>();
            this.objectSet.MergeOption = mergeOption;
        }

        /// <summary>
        /// Gets all T instances from the data source, 
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="subSelector">Specifies associated entities to be loaded.</param>        
        /// <returns>A list containing T instances loaded.</returns>
        public virtual IEnumerable<T> GetAll(params Expression<Func<T, object>>[] subSelector)
        {
            ObjectQuery<T> oq = this.objectSet.OfType<T>();
            foreach (Expression<Func<T, object>> s in subSelector)
            {
                oq = oq.Include(s);
            }
            IEnumerable<T> list = null;
            try
            {
                list = oq.Execute(objectSet.MergeOption).ToList();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            SetStateUnchanged(list);
            return list;
        }

        public virtual ObjectQuery<T> PrepareQuery(params Expression<Func<T, object>>[] subSelector)
        {
            ObjectQuery<T> oq = this.objectSet.OfType<T>();
            foreach (Expression<Func<T, object>> s in subSelector)
            {
                oq = oq.Include(s);
            }
            return oq;
        }

        /// <summary>
        /// Execute the query prepared with PrepareQuery
        /// </summary>
        /// <param name="oq"></param>
        /// <returns></returns>
        public virtual IEnumerable<T> Execute(ObjectQuery<T> oq)
        {
            IEnumerable<T> list = null;
            try
            {
                list = oq.Execute(objectSet.MergeOption).ToList();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            SetStateUnchanged(list);
            return list;
        }

        private void SetStateUnchanged(T entity)
        {
            entity.ChangeCacheState(EEntityCacheState.Existing);
        }
        private void SetStateUnchanged(IEnumerable<T> list)
        {
            foreach (T entity in list)
            {
                SetStateUnchanged(entity);
            }
        }


        /// <summary>
        /// Selects the first T instance that satisfies a predicate
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="_filter">A function to test each element for a condition.</param>
        /// <param name="subSelector">Specifies associated entities to be loaded</param>        
        /// <returns>The first T instance selected by a predicate, or the default value.</returns>
        public virtual T GetFirstOrDefault(Expression<Func<T, bool>> _filter, params Expression<Func<T, object>>[] subSelector)
        {
            IQueryable<T> query = this.objectSet.OfType<T>();
            query = query.Where(_filter);

            ObjectQuery<T> oq = (ObjectQuery<T>)query;
            foreach (Expression<Func<T, object>> s in subSelector)
            {
                oq = oq.Include(s);
            }

            T retValue;
            try
            {
                retValue = oq.Execute(objectSet.MergeOption).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            if (retValue == null)
            {
                return default(T);
            }
            else
            {
                SetStateUnchanged(retValue);
                return retValue;
            }
        }


        /// <summary>
        /// Selects all T instances that satisfy a predicate
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="_filter">A function to test each element for a condition.</param>
        /// <param name="subSelector">Specifies associated entities to be loaded</param>        
        /// <returns>A list containing T instances selected by a predicate.</returns>
        public virtual IEnumerable<T> Query(Expression<Func<T, bool>> _filter, params Expression<Func<T, object>>[] subSelector)
        {
            IQueryable<T> query = this.objectSet.OfType<T>();
            query = query.Where(_filter);

            ObjectQuery<T> oq = (ObjectQuery<T>)query;
            foreach (Expression<Func<T, object>> s in subSelector)
            {
                oq = oq.Include(s);
            }

            IEnumerable<T> list = null;
            try
            {
                list = oq.Execute(objectSet.MergeOption).ToList();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            SetStateUnchanged(list);
            return list;
        }

        /// <summary>
        /// Saves changes made to an instance of T to the data source.
        /// </summary>
        /// <param name="_entity">The instance of T to be saved.</param>
        public virtual void Save(T _entity)
        {
            TryToAttach(_entity);
            ObjectStateEntry entry = context.ObjectStateManager.GetObjectStateEntry(_entity);
            if (_entity.EntityState == EEntityState.New)
            {
                context.ObjectStateManager.ChangeObjectState(_entity, System.Data.EntityState.Added);
            }
            else if (_entity.EntityState == EEntityState.Deleted)
            {
                context.ObjectStateManager.ChangeObjectState(_entity, System.Data.EntityState.Deleted);
            }
            else
            {
                context.ObjectStateManager.ChangeObjectState(_entity, System.Data.EntityState.Modified);
            }
        }

        /// <summary>
        /// Deletes a _entity from the data source.
        /// </summary>
        /// <param name="_entity">The _entity to be deleted</param>
        public virtual void Delete(T _entity)
        {
            TryToAttach(_entity);
            context.ObjectStateManager.ChangeObjectState(_entity, System.Data.EntityState.Deleted);
        }

        /// <summary>
        /// Faux SoftDelete in memory
        /// </summary>
        /// <param name="_entity"></param>
        public virtual void MarkAsDelete(T _entity)
        {
            TryToAttach(_entity);
            context.ObjectStateManager.ChangeObjectState(_entity, System.Data.EntityState.Deleted);
        }

        protected void TryToAttach(T entity)
        {
            try
            {
                ObjectStateEntry ose;
                if (!context.ObjectStateManager.TryGetObjectStateEntry(entity, out ose))
                {
                    context.AttachTo(this.objectSet.EntitySet.Name, entity);
                }        
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Get an T IEnumerable with expression and columns lambda expression 
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public IEnumerable<U> GetBy<U>(Expression<Func<T, bool>> exp, Expression<Func<T, U>> columns)
        {
            ObjectQuery<T> oq = this.objectSet.OfType<T>();
            return oq.Where(exp).Select(columns);
        }
    }
}
