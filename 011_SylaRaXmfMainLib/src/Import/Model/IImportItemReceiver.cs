using SylaRa.Xmf.Entities.Import;

namespace SylaRa.Xmf.MainLib.Import.Model
{
    /// <summary>
    /// This interface provides a very simple way to pass import items around
    /// without being dependent on where the items are coming from
    /// </summary>
    interface IImportItemReceiver
    {
        /// <summary>
        /// This function is used to pass of the item tree to the corresponding
        /// receiver. 
        /// </summary>
        /// <param name="rootItem">The root item of the item tree</param>
        void ItemsScanned(IImportItem rootItem);
    }
}
