using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.Objects;
using System.Reflection;
using System.Data.Common.CommandTrees;
using System.Data.Common;
using ProjectBase.Data.EntityFramework.Repository;

namespace ProjectBase.Data.Extension
{
    /// <summary>
    /// Extension of ObjectQuery
    /// </summary>
    public static class ObjectQueryExtension
    {
        /// <summary>
        /// Method which extend (static method) ObjectQuery with user friendly extension method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query">The generic type must be a IEntity type</param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static ObjectQuery<T> Include<T>(this ObjectQuery<T> query, params Expression<Func<T, object>>[] paths)
        {
            //Analyze paths to change with EntityFramework Ef ... format (".")
            foreach (Expression<Func<T,object>> path in paths)
            {
                List<ExtendedPropertyInfo> list = new List<ExtendedPropertyInfo>();
                EntityFrameworkHelper.CollectRelationalMembers(path, list);

                var sb = new StringBuilder();
                string separator = "";
                foreach(var m in list)
                {
                    sb.Append(separator);
                    sb.Append(m.PropertyInfo.Name);
                    separator = ".";
                }

                query = query.Include(sb.ToString());
            }

            return query;
        }
    }
}
