/*
 * Lets a property declare a default value, which the static Apply method writes into a given
 * object's public properties through reflection. Nothing here runs automatically, so Apply must be
 * called on each object to receive its defaults.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SylaRa.GenericGui.Entities.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultValueAttribute : Attribute
    {
        public DefaultValueAttribute(object value)
        {
            DefaultValue = value;
        }

        public object DefaultValue { get; set; }

        public static void Apply(object owner)
        {
            // Passing true also finds the attribute when it is declared on an overridden base
            // property.
            var properties = owner.GetType()
                                  .GetProperties()
                                  .Where(property => property.IsDefined(typeof (DefaultValueAttribute), true));
            foreach (var property in properties)
            {
                var attr = property.GetCustomAttributes(typeof (DefaultValueAttribute), true)
                                   .FirstOrDefault() as DefaultValueAttribute;
                if (attr != null)
                {
                    // SetValue throws if the property has no setter or the stored value's type
                    // does not fit it.
                    property.SetValue(owner, attr.DefaultValue);
                }
            }
        }
    }
}
