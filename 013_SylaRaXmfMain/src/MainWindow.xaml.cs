using SylaRa.Xmf.GuiLib.GuiCore;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.Main
{
    /// <summary>
    /// The main window: joins the main model and its view model, hosts the pages and starts the
    /// initialization, which ends on the home page.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            // Set first, so the shortcuts that models register (Ctrl+H) reach this window.
            AppCore.Instance.Commands.KeyboardShortcutSovereign = this;

            var mainModel = new MainModel(null);
            var mainViewModel = new MainViewModel(mainModel);
            mainModel.ViewModel = mainViewModel;

            InitializeWindow(mainModel);
            PageMangerModel = mainModel;
            DataContext = mainModel;

            InitializeComponent();

            PageControl = PageWindowControl.MainPageTabControl;
            InitializeCommands();

            mainModel.StartInitialization(true);
        }
    }
}
