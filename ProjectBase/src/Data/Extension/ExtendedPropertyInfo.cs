using System.Reflection;

namespace ProjectBase.Data.Extension
{
    /// <summary>
    /// One step of an include path: the navigation property and whether the path marked it
    /// WithoutUpdate.
    /// </summary>
    public class ExtendedPropertyInfo
    {
        public ExtendedPropertyInfo(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public bool NoUpdate { get; set; }
    }
}
