using System.Windows;
using SylaRel.Services;
using SylaRel.ViewModels;

namespace SylaRel
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // One SettingsService instance is handed to both pages, so they read and write the
            // same settings.
            var settings = new SettingsService();
            new MainWindow(new PlayPageViewModel(settings), new SettingsPageViewModel(settings)).Show();
        }
    }
}
