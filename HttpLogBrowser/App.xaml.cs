using System.Windows;
using EvtBaseLibrary;
using HttpLogBrowser.Models;
using HttpLogBrowser.ViewModels;

namespace HttpLogBrowser
{
    /// <summary>
    /// Sets up the program's folders and trace log, reads the settings, shows the main window and
    /// saves the settings on exit.
    /// </summary>
    public partial class App : Application
    {
        void OnStartup(object sender, StartupEventArgs e)
        {
            ApplicationHelper.Init("Vendor", "HttpLogBrowser");
            var mainWindow = new MainWindow { DataContext = MainWindowViewModel.Create(AppSettings.GetDefaultInstance()) };
            mainWindow.Show();
        }

        void OnExit(object sender, ExitEventArgs e)
        {
            AppSettings.GetDefaultInstance().Save();
        }
    }
}
