/*
 * Abstract view-model base that hands its model to NotifyBaseModel and adds an empty, overridable
 * ControlLoaded hook.
 */
namespace SylaRa.Core.Models
{
    public abstract class BaseViewModel : NotifyBaseModel
    {
        #region constructors and destructors

        protected BaseViewModel(IBaseModel model)
            : base(model)
        {
        }

        #endregion

        #region methods

        public virtual void ControlLoaded()
        {
        }

        #endregion
    }
}
