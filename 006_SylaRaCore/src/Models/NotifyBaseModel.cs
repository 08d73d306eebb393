using SylaRa.Core.ApplicationFrame;

namespace SylaRa.Core.Models
{
    /// <summary>
    /// Base for models that notify property changes: the members of <see cref="BaseModel" />
    /// on top of <see cref="NotifyPropertyChanged" />.
    /// </summary>
    public abstract class NotifyBaseModel : NotifyPropertyChanged, IBaseModel
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NotifyBaseModel" /> class.
        /// </summary>
        /// <param name="parent">The parent, may be null.</param>
        protected NotifyBaseModel(IBaseModel parent)
        {
            ParentModel = parent;
            Core = parent != null ? parent.Core : null;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the parent model.
        /// </summary>
        public IBaseModel ParentModel { get; private set; }

        /// <summary>
        ///     Gets the core.
        /// </summary>
        public ApplicationCore Core { get; protected set; }

        #endregion

        #region Public and overridden methods

        /// <summary>
        ///     Destroys the model.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="details">The details.</param>
        public abstract void Destroy(DestroyReason reason, string details);

        #endregion
    }
}
