/*
 * Backs the settings page on the shared SettingsService. SetRootPath opens a folder picker at the
 * current root; a chosen folder then goes through root path validation.
 */
using CommunityToolkit.Mvvm.Input;
using SylaRel.Services;
using Microsoft.Win32;

namespace SylaRel.ViewModels
{
    public partial class SettingsPageViewModel : ViewModel
    {
        public SettingsService Settings { get; }

        public SettingsPageViewModel(SettingsService settings)
        {
            Settings = settings;
        }

        [RelayCommand]
        private void SetRootPath()
        {
            var folderDialog = new OpenFolderDialog { Title = "Select the root folder for Cosmonarchy installation", InitialDirectory = Settings.RootPath.Value };
            // ShowDialog returns a nullable bool, so cancel and null are both ignored.
            if (folderDialog.ShowDialog() == true)
            {
                Settings.RootPath.Value = folderDialog.FolderName;
            }
        }
    }
}
