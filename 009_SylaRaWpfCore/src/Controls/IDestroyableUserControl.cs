using SylaRa.Core.Models;

namespace SylaRa.WpfCore.Controls
{
    /// <summary>
    /// A control that releases what it holds when the page that hosts it is destroyed.
    /// </summary>
    public interface IDestroyableUserControl
    {
        void Destroy(DestroyReason reason, string details);
    }
}
