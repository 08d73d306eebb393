#region Usings

using System.Runtime.Serialization;

#endregion

namespace SylaRa.Core.Configuration
{
    /// <summary>
    /// Represents a stored setting.
    /// </summary>
    [DataContract(IsReference=true)]
    public class SettingsItem
    {
        /// <summary>
        /// Name of the stored Setting
        /// Example: "Setting.Name.Value"
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Value of the stored Setting.
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Scope of the stored setting.
        /// </summary>
        [DataMember]
        public SettingsScope Scope { get; set; }
    }
}
