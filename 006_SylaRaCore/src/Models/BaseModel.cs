using SylaRa.Core.ApplicationFrame;

namespace SylaRa.Core.Models
{
    /// <summary>
    /// Core is inherited from the parent model, so a whole model tree shares one ApplicationCore.
    /// </summary>
    public abstract class BaseModel : IBaseModel
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseModel" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected BaseModel(IBaseModel parent)
        {
            ParentModel = parent;
            // With no parent, Core stays null unless a subclass assigns it through the protected
            // setter.
            Core = parent != null ? parent.Core : null;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the parent model.
        /// </summary>
        /// <value>
        ///     The parent model.
        /// </value>
        public IBaseModel ParentModel { get; private set; }

        /// <summary>
        ///     Gets the core.
        /// </summary>
        /// <value>
        ///     The core.
        /// </value>
        public ApplicationCore Core { get; protected set; }

        #endregion

        #region Public and overridden methods

        /// <summary>
        ///     Destroys the specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="details">The details.</param>
        public abstract void Destroy(DestroyReason reason, string details);

        #endregion
    }
}
