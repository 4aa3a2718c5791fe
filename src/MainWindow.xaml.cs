using System.Windows;
using System.Windows.Controls;
using SylaRel.ViewModels;

namespace SylaRel
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Where InstallationStager shows its stage-failure dialog.
        /// </summary>
        public static ContentPresenter? ContentPresenter { get; private set; }

        public MainWindow(PlayPageViewModel playPage, SettingsPageViewModel settingsPage)
        {
            InitializeComponent();
            // InstallationStager reaches the dialog host through this static property, so the most
            // recently constructed window owns it.
            ContentPresenter = DialogHost;
            // The window itself binds to the settings shared by both pages.
            DataContext = playPage.Settings;
            PlayView.DataContext = playPage;
            SettingsView.DataContext = settingsPage;
        }
    }
}
