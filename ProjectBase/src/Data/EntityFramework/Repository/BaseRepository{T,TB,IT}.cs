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
    public class BaseRepository<T, TB, IT> : IRepository<IT>, IRepository
        where T : class, IEntity
        where TB : class, IEntity
        where IT : IEntity
    {
        //<summary>
        //The object set being wrapped.
        //</summary>
        protected ObjectSet<TB> objectSet;

        protected ObjectContext context;

        private Dictionary<string, string> mapProperties;

        private Dictionary<Type, Type> mapTypes;


        public BaseRepository(ObjectContext context, MergeOption mergeOption = MergeOption.NoTracking)
        {       
            this.context = context;            

            this.objectSet = context.CreateObjectSet<TB>();
            this.objectSet.MergeOption = mergeOption;

            this.mapProperties = new Dictionary<string, string>();
            this.mapTypes = new Dictionary<Type, Type>();
            this.mapTypes.Add(typeof(IT), typeof(T));
        }

        public void AddMapType(Type interfaceType, Type classType)
        {
            if (!mapTypes.ContainsKey(interfaceType))
            {
                mapTypes.Add(interfaceType, classType);
            }
        }

        public void AddMapProperty(string interfacePropertyName, string classPropertyName)
        {
            if (!mapProperties.ContainsKey(interfacePropertyName))
            {
                mapProperties.Add(interfacePropertyName, classPropertyName);
            }
        }

        private Expression RebuildExpression<Ti>(Expression<Func<IT, Ti>> predicate)
        {
            ParameterExpression pe = Expression.Parameter(typeof(TB), "j");

            return ProjectBase.Data.Extension.EntityFrameworkHelper.ReplaceProperty(predicate, mapProperties, pe, mapTypes);
        }

        /// <summary>
        /// Gets all IT instances from the data source, 
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="subSelector">Specifies associated entities to be loaded.</param>        
        /// <returns>A list containing IT instances loaded.</returns>
        public virtual IEnumerable<IT> GetAll(params Expression<Func<IT, object>>[] subSelector)
        {
            ObjectQuery<T> oq = this.objectSet.OfType<T>();
            foreach (Expression<Func<IT, object>> s in subSelector)
            {
                LambdaExpression path = (LambdaExpression)RebuildExpression(s);
                oq = oq.Include(path);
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
            SetStateUnchanged((IEnumerable<IT>)list);
            return (IEnumerable<IT>)list;
        }

        public virtual ObjectQuery<T> PrepareQuery(params Expression<Func<IT, object>>[] subSelector)
        {
            ObjectQuery<T> oq = this.objectSet.OfType<T>();
            foreach (Expression<Func<IT, object>> s in subSelector)
            {
                LambdaExpression path = (LambdaExpression)RebuildExpression(s);
                oq = oq.Include(path);
            }
            return oq;
        }

        /// <summary>
        /// Execute the query prepared with PrepareQuery
        /// </summary>
        /// <param name="oq"></param>
        /// <returns></returns>
        public virtual IEnumerable<IT> Execute(ObjectQuery<T> oq)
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
            SetStateUnchanged((IEnumerable<IT>)list);
            return (IEnumerable<IT>)list;
        }

        private void SetStateUnchanged(IT entity)
        {
            entity.ChangeCacheState(EEntityCacheState.Existing);
        }
        private void SetStateUnchanged(IEnumerable<IT> list)
        {
            foreach (IT entity in list)
            {
                SetStateUnchanged(entity);
            }
        }


        /// <summary>
        /// Selects the first IT instance that satisfies a predicate
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="_filter">A function to test each element for a condition.</param>
        /// <param name="subSelector">Specifies associated entities to be loaded</param>        
        /// <returns>The first IT instance selected by a predicate, or the default value.</returns>
        public virtual IT GetFirstOrDefault(Expression<Func<IT, bool>> _filter, params Expression<Func<IT, object>>[] subSelector)
        {
            Expression<Func<T, bool>> filter = (Expression<Func<T, bool>>)RebuildExpression(_filter);

            IQueryable<T> query = this.objectSet.OfType<T>();
            query = query.Where(filter);

            ObjectQuery<T> oq = (ObjectQuery<T>)query;
            foreach (Expression<Func<IT, object>> s in subSelector)
            {
                LambdaExpression temp = (LambdaExpression)RebuildExpression(s);
                oq = oq.Include(temp);
            }

            IT retValue;
            try
            {
                retValue = (IT)(object)oq.Execute(objectSet.MergeOption).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            if (retValue == null)
            {
                return default(IT);
            }
            else
            {
                SetStateUnchanged(retValue);
                return retValue;
            }
        }


        /// <summary>
        /// Selects all IT instances that satisfy a predicate
        /// eagerly loads specified associated entities from the data source.
        /// </summary>
        /// <param name="_filter">A function to test each element for a condition.</param>
        /// <param name="subSelector">Specifies associated entities to be loaded</param>        
        /// <returns>A list containing IT instances selected by a predicate.</returns>
        public virtual IEnumerable<IT> Query(Expression<Func<IT, bool>> _filter, params Expression<Func<IT, object>>[] subSelector)
        {
            Expression<Func<T, bool>> filter = (Expression<Func<T, bool>>)RebuildExpression(_filter);

            IQueryable<T> query = this.objectSet.OfType<T>();
            query = query.Where(filter);

            ObjectQuery<T> oq = (ObjectQuery<T>)query;
            foreach (Expression<Func<IT, object>> s in subSelector)
            {
                LambdaExpression path = (LambdaExpression)RebuildExpression<object>(s);
                oq = oq.Include(path);
            }

            IEnumerable<IT> list = null;
            try
            {
                list = (IEnumerable<IT>)oq.Execute(objectSet.MergeOption).ToList();
            }
            catch (Exception ex)
            {
                throw new DataException("Cannot execute query", ex);
            }
            SetStateUnchanged(list);
            return list;
        }

        /// <summary>
        /// Saves changes made to an instance of IT to the data source.
        /// </summary>
        /// <param name="_entity">The instance of IT to be saved.</param>
        public virtual void Save(IT _entity)
        {
            T entity = _entity as T;
            TryToAttach(entity);
            ObjectStateEntry entry = context.ObjectStateManager.GetObjectStateEntry(entity);
            if (entity.EntityState == EEntityState.New)
            {
                context.ObjectStateManager.ChangeObjectState(entity, System.Data.EntityState.Added);
            }
            else if (entity.EntityState == EEntityState.Deleted)
            {
                context.ObjectStateManager.ChangeObjectState(entity, System.Data.EntityState.Deleted);
            }
            else
            {
                context.ObjectStateManager.ChangeObjectState(entity, System.Data.EntityState.Modified);
            }
        }

        /// <summary>
        /// Deletes a _entity from the data source.
        /// </summary>
        /// <param name="_entity">The _entity to be deleted</param>
        public virtual void Delete(IT _entity)
        {
            T entity = _entity as T;
            TryToAttach(entity);
            context.ObjectStateManager.ChangeObjectState(entity, System.Data.EntityState.Deleted);
        }

        /// <summary>
        /// Faux SoftDelete in memory
        /// </summary>
        /// <param name="_entity"></param>
        public virtual void MarkAsDelete(IT _entity)
        {
            T entity = _entity as T;
            TryToAttach(entity);
            context.ObjectStateManager.ChangeObjectState(entity, System.Data.EntityState.Deleted);
        }

        protected void TryToAttach(IT _entity)
        {
            T entity = _entity as T;
            TryToAttach(entity);
        }

        protected void TryToAttach(T entity)
        {
            ObjectStateEntry ose;
            if (!context.ObjectStateManager.TryGetObjectStateEntry(entity, out ose))
            {
                context.AttachTo(this.objectSet.EntitySet.Name, entity);
            }            
        }

        /// <summary>
        /// Get an IT IEnumerable with expression and columns lambda expression 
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
