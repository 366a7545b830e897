/*
 * Creates and caches run-time classes made only of public fields, which serve as projection
 * targets. The static constructor makes one run-only dynamic module. GetDynamicType derives a key
 * from the field names and type names, then either returns an earlier type with that key or
 * defines a new public type named by the key. All of this happens under a lock on the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;

namespace ProjectBase.Data.Extension
{
    public static class LinqRuntimeTypeBuilder
    {
        private static AssemblyName assemblyName = new AssemblyName() { Name = "DynamicLinqTypes" };
        private static ModuleBuilder moduleBuilder = null;
        private static Dictionary<string, Type> builtTypes = new Dictionary<string, Type>();

        static LinqRuntimeTypeBuilder()
        {
            moduleBuilder = System.Threading.Thread.GetDomain().DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run).DefineDynamicModule(assemblyName.Name);
        }

        private static string GetTypeKey(Dictionary<string, Type> fields)
        {
            // For Id:int and Name:string the key is "Id;System.Int32;Name;System.String;", so the
            // order in which the dictionary lists its fields is part of the key, and field types of
            // one short name (int? and long? are both Nullable`1) give different keys.
            string key = string.Empty;
            foreach (var field in fields)
                key += field.Key + ";" + field.Value.FullName + ";";

            return key;
        }

        public static Type GetDynamicType(Dictionary<string, Type> fields)
        {
            // These argument checks sit outside the try; their exceptions, like one thrown while
            // defining the type, reach the caller.
            if (null == fields) throw new ArgumentNullException("fields");
            if (0 >= fields.Count) throw new ArgumentOutOfRangeException("fields", "fields must have at least 1 field definition");

            try
            {
                // The lock covers lookup and creation together, so two threads asking for the same
                // fields get one shared Type.
                System.Threading.Monitor.Enter(builtTypes);
                string className = GetTypeKey(fields);

                if (builtTypes.ContainsKey(className))
                    return builtTypes[className];

                TypeBuilder typeBuilder = moduleBuilder.DefineType(className, TypeAttributes.Public | TypeAttributes.Serializable);

                foreach (var field in fields)
                    typeBuilder.DefineField(field.Key, field.Value, FieldAttributes.Public);

                builtTypes[className] = typeBuilder.CreateType();

                return builtTypes[className];
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(builtTypes);
            }

            return null;
        }

        private static string GetTypeKey(IEnumerable<PropertyInfo> fields)
        {
            return GetTypeKey(fields.ToDictionary(f => f.Name, f => f.PropertyType));
        }

        public static Type GetDynamicType(IEnumerable<PropertyInfo> fields)
        {
            return GetDynamicType(fields.ToDictionary(f => f.Name, f => f.PropertyType));
        }
    }
}
