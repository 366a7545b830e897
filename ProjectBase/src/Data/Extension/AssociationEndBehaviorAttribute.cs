/*
 * Lets a class declare settings for its association ends by name, and finds the setting for a
 * given end. Lookup reads the attributes declared on the class or inherited from a base class. It
 * returns the first attribute whose EndName matches, or a shared default whose Owned is false when
 * none matches.
 */
using System;
using System.Data.Objects;
using System.Reflection;
namespace ProjectBase.Data.Extension
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AssociationEndBehaviorAttribute : Attribute
    {
        
        public AssociationEndBehaviorAttribute(String endName)
        {
            EndName = endName;
        }

        public string EndName { get; private set; }
        public Boolean Owned { get; set; }

        /// <summary>
        /// One instance shared by every failed lookup, so callers always get a non-null attribute
        /// back.
        /// </summary>
        private static AssociationEndBehaviorAttribute defaultInstance = new AssociationEndBehaviorAttribute(String.Empty);

        public static AssociationEndBehaviorAttribute GetAttribute(PropertyInfo property)
        {
            return GetAttribute(property.DeclaringType, property.Name);
        }

        public static AssociationEndBehaviorAttribute GetAttribute(Type type, string endName)
        {
            // Passing true includes attributes inherited from base classes, and the first match in
            // the returned order wins.
            foreach (AssociationEndBehaviorAttribute at in type.GetCustomAttributes(typeof(AssociationEndBehaviorAttribute), true))
            {
                if (at.EndName == endName)
                {
                    return at;
                }
            }

            return defaultInstance;
        }
    }
}
