/*
 * Property attribute that stores one user interface kind, chosen from the four-member enum below,
 * for the property it marks.
 */
using System;

namespace SylaRa.GenericGui.Entities.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UserInterfaceTypeAttribute : Attribute
    {
        public UserInterfaceTypeAttribute(UserInterfaceTypes uiType)
        {
            UiType = uiType;
        }

        public UserInterfaceTypes UiType { get; set; }
    }

    public enum UserInterfaceTypes
    {
        Selectable,
        SelectableWithFreeEdit,
        Text,
        Boolean
    }
}
