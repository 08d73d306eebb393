namespace SylaRa.Core.Configuration
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Values are set explicitly because they are serialized as data contracts. Changing them
    /// alters stored and exchanged data.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SettingsScope
    {
        /// <summary>
        /// Scope is set to Application
        /// </summary>
        [EnumMember]
        Application = 0,

        /// <summary>
        /// Scope is set to machine
        /// </summary>
        [EnumMember]
        Machine = 1,

        /// <summary>
        /// Scope is set to user
        /// </summary>
        [EnumMember]
        User = 2,
    }
}
