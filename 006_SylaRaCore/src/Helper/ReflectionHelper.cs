/*
 * Lists the public properties of an object's runtime type that have the given attribute defined;
 * the filter runs lazily when enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SylaRa.Core.Helper
{
    internal static class ReflectionHelper
    {
        public static IEnumerable<PropertyInfo> GetPropertiesWithAttribute(object instance, System.Type attribute)
        {
            IEnumerable<PropertyInfo> props = instance.GetType().GetProperties().Where(property => property.IsDefined(attribute, true));
            return props;
        }
    }
}
