using System.Windows;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.Main
{
    /// <summary>
    /// The program: hands its start arguments to the application core and closes it on exit.
    /// </summary>
    public partial class App
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            AppCore.Instance.ApplicationStartup(e.Args);
            new MainWindow().Show();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            AppCore.Instance.ApplicationExit();
        }
    }
}
