/*
 * Property attribute that stores the option values passed to its constructor; with no arguments,
 * Values is an empty array.
 */
using System;
using System.Collections.Generic;

namespace SylaRa.GenericGui.Entities.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectOptionsAttribute : Attribute
    {
        public SelectOptionsAttribute(params object[] values)
        {
            Values = values;
        }

        public IEnumerable<object> Values { get; set; }
    }
}
