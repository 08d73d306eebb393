namespace SylaRa.Core.Models
{
    using SylaRa.Core.ApplicationFrame;
    using SylaRa.Core.Configuration;

    /// <summary>
    /// Interface for a models that can be intstanciated for pages by a <see cref="PageMangerModel"/>
    /// </summary>
    public interface IBaseModel
    {
        #region properties

        /// <summary>
        /// Gets the parent which instanciated the model
        /// </summary>
        IBaseModel ParentModel { get; }

        /// <summary>
        /// Gets the core
        /// </summary>
        ApplicationCore Core { get; }

        #endregion

        #region methods

        /// <summary>
        /// destroy and cleanup everything
        /// </summary>
        /// <param name="details">Some details why it should be destroyed</param>
        void Destroy(DestroyReason reason, string details);
        #endregion
    }
}
