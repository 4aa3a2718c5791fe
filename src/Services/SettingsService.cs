/*
 * Holds launcher settings as registry-backed properties plus the observable repo list the UI
 * shows. Toggling ShowUnofficialRepos rebuilds Repos. A new RootPath is validated first, then
 * re-raised as this object's RootPath change. In the constructor, all properties are created
 * before handlers attach, and Repos exists before RefreshRepos fills it.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using SylaRel.Helpers;
using SylaRel.Models;
using Version = System.Version;

namespace SylaRel.Services
{
    public partial class SettingsService : ObservableObject
    {
        /// <summary>
        /// Project name plus the trimmed assembly version, for example "Name 1.2".
        /// </summary>
        public static string LauncherName => $"{Extensions.ProjectName} {MakeVersionString()}";

        public RegistrySerializedProperty<EActionOnPlay> ActionOnPlay { get; set; }
        public RegistrySerializedProperty<bool> ShowUnofficialRepos { get; set; }
        public RegistrySerializedProperty<string> RootPath { get; set; }
        public RegistrySerializedProperty<bool> PreferCurrent { get; set; }

        [ObservableProperty]
        private ObservableCollection<RepoInfo> _repos;

        [ObservableProperty]
        private bool _uiEnabled;

        private const string DEFAULT_PATH = @"C:\Cosmonarchy\";
        private const string CMBW_ROOT = "https://git.example/launcher-team/cmbw-root.git";
        private const string MIRROR_CMBW_ROOT = "https://mirror.example/mirror-user/cmbw-root.git";

        public static readonly List<RepoInfo> OfficialRepos =
        [
            new RepoInfo("Release", "Release", "https://git.example/launcher-team/cosmonarchy-bw-release.git", CMBW_ROOT),
            new RepoInfo("Prerelease", "Prerelease", "https://git.example/launcher-team/cosmonarchy-bw-prerelease.git", CMBW_ROOT),
        ];

        public static readonly List<RepoInfo> UnofficialRepos =
        [
            new RepoInfo("Release (Unofficial Mirror)", "MirrorRelease", "https://mirror.example/mirror-user/cosmonarchy-bw-release.git", MIRROR_CMBW_ROOT),
            new RepoInfo("Prerelease (Unofficial Mirror)", "MirrorPrerelease", "https://mirror.example/mirror-user/cosmonarchy-bw-prerelease.git", MIRROR_CMBW_ROOT),
        ];

        /// <summary>
        /// A new instance on every read, so the paths follow the current RootPath.
        /// </summary>
        public StarcraftInstallInfo ScInstall => new StarcraftInstallInfo(RootPath.Value);

        public SettingsService()
        {
            ActionOnPlay = new(nameof(ActionOnPlay), EActionOnPlay.StayOpen);
            ShowUnofficialRepos = new(nameof(ShowUnofficialRepos), false);
            RootPath = new(nameof(RootPath), DEFAULT_PATH);
            PreferCurrent = new(nameof(PreferCurrent), false);
            ShowUnofficialRepos.Changed += OnShowUnofficialReposChanged;
            RootPath.Changed += ValidateRootPath;
            // Raised after validation, so listeners read the corrected path.
            RootPath.PropertyChanged += (_, _) => OnPropertyChanged(nameof(RootPath));
            // RefreshRepos clears this collection, so it must exist first.
            Repos = new ObservableCollection<RepoInfo>();
            RefreshRepos();
            UiEnabled = true;
        }

        private void RefreshRepos()
        {
            // Refills the same collection instance: the official repos always come first, then the
            // mirrors when enabled.
            Repos.Clear();
            Repos.AddRange(OfficialRepos);
            if (ShowUnofficialRepos.Value)
                Repos.AddRange(UnofficialRepos);
            // Raised by hand because the instance is unchanged; the play page listens for "Repos"
            // to reselect its repo.
            OnPropertyChanged(nameof(Repos));
        }

        private void OnShowUnofficialReposChanged(RegistrySerializedProperty<bool>.ValueChangedEventArgs ev)
        {
            RefreshRepos();
        }

        private static void ValidateRootPath(RegistrySerializedProperty<string>.ValueChangedEventArgs ev)
        {
            // A relative path such as "games" is rejected and reverts to the old value, or to
            // DEFAULT_PATH when there was none.
            if (!Path.IsPathFullyQualified(ev.NewValue))
            {
                ev.NewValue = ev.OldValue ?? DEFAULT_PATH;
                return;
            }

            // "D:\Games" becomes "D:\Games\" so the concatenated install paths stay valid.
            if (!Path.EndsInDirectorySeparator(ev.NewValue))
                ev.NewValue += @"\";
        }

        private static string MakeVersionString()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Revision switch
            {
                0 when version.Build == 0 => $"{version.Major}.{version.Minor}",
                0 => $"{version.Major}.{version.Minor}.{version.Build}",
                _ => $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}"
            };
        }
    }
}
