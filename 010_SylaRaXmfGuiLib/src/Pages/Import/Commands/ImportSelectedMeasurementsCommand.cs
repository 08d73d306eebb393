/*
 * Starts an import of the checked items, then switches the page to "MeasureResult" through the
 * core's named command "Core.Models.PageModel.SetPage". The collection is kept by reference, so
 * the command imports whatever is checked when it runs. It is always executable, even with nothing
 * checked.
 */
using System.Collections.ObjectModel;

using SylaRa.Core.Commands;
using SylaRa.Xmf.Entities.Import;
using SylaRa.Xmf.MainLib.Import.Model;

namespace SylaRa.Xmf.GuiLib.Pages.Import.Commands
{
    internal class ImportSelectedMeasurementsCommand : BaseCommand
    {
        private readonly ObservableCollection<IImportItem> _checkedItems;
        private readonly ImportModel _importModel;

        public ImportSelectedMeasurementsCommand(ImportModel importModel, ObservableCollection<IImportItem> checkedItems)
        {
            _importModel = importModel;
            _checkedItems = checkedItems;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            _importModel.StartImport(_checkedItems);
            _importModel.Core.Commands["Core.Models.PageModel.SetPage"].Execute("MeasureResult");
        }
    }
}
