/*
 * Maps a type to a URL string in a thread-safe dictionary. Add keeps the first URL given for a
 * type, and Get throws when no URL was added for it.
 */
using System;
using System.Collections.Concurrent;


namespace Workflow.Common.Activities
{
    class Routes
    {
        readonly ConcurrentDictionary<Type, string> _routes;

        public Routes( )
        {
            _routes = new ConcurrentDictionary<Type, string>();
        }

        public void Add<T>( string url )
        {
            _routes.TryAdd( typeof ( T ), url );
        }

        public string Get<T>( )
        {
            return _routes[typeof ( T )];
        }
    }
}
