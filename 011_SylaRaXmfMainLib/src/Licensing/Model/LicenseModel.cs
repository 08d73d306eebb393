namespace SylaRa.Xmf.MainLib.Licensing.Model
{
    using SylaRa.Core.Exceptions;
    using SylaRa.Core.Extensions;
    using SylaRa.Core.Models;

    /// <summary>
    /// Model for the license-functionality.
    /// </summary>
    public class LicenseModel : NotifyBaseModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseModel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public LicenseModel(MainModel parent) : base(parent)
        {
            // Kept as MainModel so callers get the concrete parent type without a cast.
            ParentModel = parent;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public MainModel ParentModel { get; private set; }
        
        #region Model Lifecycle

        /// <summary>
        /// Destroys the specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="details">The details.</param>
        public override void Destroy(DestroyReason reason, string details)
        {
            // The license model holds no resources to release, so destruction does nothing.
            return;
        }

        #endregion
    }
}
