/*
 * Backs the launcher's main window. It holds the repository list, the selected repository and
 * version, the install root path and the progress state, and it exposes the commands the view
 * binds to. The constructor restores saved settings through CosmonarchyInstallInfo's stored
 * values. Versions is rebuilt on every read from a freshly built CosmonarchyInstallInfo, and
 * building it also picks SelectedVersion, which in turn updates PreferCurrent. Play runs the
 * install off the UI thread, passes status and progress back through Progress callbacks, and shuts
 * the app down when the install finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LibGit2Sharp;
using Microsoft.Win32;


namespace SylaRel
{
    public partial class MainWindowViewModel : ObservableObject
    {
        private const string DEFAULT_PATH = @"C:\Cosmonarchy\";


        public static string LauncherName { get => $"SylaRel {MakeVersionString()}"; }

        /// <summary>
        /// These names are matched against the stored repo kind and against the OpenOldCmConfig
        /// command parameter.
        /// </summary>
        public ObservableCollection<RepoInfo> Repos { get; set; } = new ObservableCollection<RepoInfo> {
            new RepoInfo("Release", "https://git.example/modteam/cosmonarchy-bw-release.git"),
            new RepoInfo("Prerelease", "https://git.example/modteam/cosmonarchy-bw-prerelease.git"),
        };


        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Versions))]
        private RepoInfo? _selectedRepo;

        [ObservableProperty]
        private ICommitVersion? _selectedVersion;

        /// <summary>
        /// Not cached: each read calls MakeCommitList, which also resets SelectedVersion, so
        /// raising a change for Versions re-selects the version too.
        /// </summary>
        public ObservableCollection<ICommitVersion> Versions => MakeCommitList();

        /// <summary>
        /// True while the chosen version is the CommitVersionCurrent entry.
        /// OnSelectedVersionChanged keeps it in sync, and every CosmonarchyInstallInfo built here
        /// receives it.
        /// </summary>
        private bool PreferCurrent { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Versions))]
        [NotifyCanExecuteChangedFor(nameof(OpenCmConfigCommand), nameof(OpenOldCmConfigCommand), nameof(OpenCncConfigCommand))]
        private string _rootPath = DEFAULT_PATH;

        /// <summary>
        /// Built anew on each access so it always follows the current RootPath.
        /// </summary>
        private StarcraftInstallInfo ScInstall { get => new StarcraftInstallInfo(RootPath); }
        /// <summary>
        /// Null until a repo is selected, which makes Play return early and makes Versions fall
        /// back to a single Latest entry.
        /// </summary>
        private CosmonarchyInstallInfo? CmInstall {
            get {
                if (SelectedRepo == null)
                    return null;
                return new CosmonarchyInstallInfo(RootPath, SelectedRepo, PreferCurrent);
            }
        }

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(OpenCmConfigCommand), nameof(OpenOldCmConfigCommand), nameof(OpenCncConfigCommand))]
        private bool _uiEnabled = true;

        [ObservableProperty]
        private string _status = "";

        [ObservableProperty]
        private double _progress = 0;

        public MainWindowViewModel()
        {
            // Read before SelectedRepo is set, so any version list built for the restored repo
            // already sees it.
            PreferCurrent = CosmonarchyInstallInfo.CmRegPreferCurrent.Get();

            if (CosmonarchyInstallInfo.CmRegRepoKind.Get() is string repoKind) {
                // An unknown stored name falls back to the first repo rather than leaving none
                // selected.
                SelectedRepo = Repos.FirstOrDefault(repo => repo.Name == repoKind) ?? Repos.FirstOrDefault();
            } else {
                SelectedRepo = Repos.FirstOrDefault();
            }

            if (CosmonarchyInstallInfo.CmRegRootPath.Get() is string rootPath) {
                // Goes through OnRootPathChanged, so a relative stored path is rejected and a
                // missing trailing separator is added.
                RootPath = rootPath;
            }
        }

        private ObservableCollection<ICommitVersion> MakeCommitList()
        {
            // With no install info, because no repo is selected, the only choice offered is
            // Latest.
            ObservableCollection<ICommitVersion> versions = CmInstall?.GetCommitList() ?? new ObservableCollection<ICommitVersion> { new CommitVersionLatest() };

            // Selection order: the Current entry if preferred, else the version whose commit
            // matches the checked-out commit, else the first entry. If no match is found,
            // SelectedVersion becomes null, which clears PreferCurrent through
            // OnSelectedVersionChanged.
            if (PreferCurrent) {
                SelectedVersion = versions.FirstOrDefault(version => version is CommitVersionCurrent);
            } else if (CmInstall?.GetGitRepo() is GitRepo repo) {
                Commit currentCommit = repo.CurrentCommit;
                SelectedVersion = versions.FirstOrDefault(version => version.GetCommit(repo) == currentCommit);
            } else {
                SelectedVersion = versions.FirstOrDefault();
            }

            return versions;
        }

        [RelayCommand]
        private async Task Play()
        {
            if (CmInstall == null)
                return;

            UiEnabled = false;
            try {
                // Progress<T> captures the UI synchronization context here, so callbacks from the
                // background run update bound properties on the UI thread.
                IProgress<string> statusProgress = new Progress<string>(message => Status = message);
                IProgress<double> progress = new Progress<double>(value => Progress = value);
                using (Installer installer = new Installer(statusProgress, progress)) {
                    // A null SelectedVersion installs Latest. Run executes on a thread-pool thread
                    // so the window stays responsive.
                    await Task.Run(new Cosmonarchy(CmInstall, SelectedVersion ?? new CommitVersionLatest(), installer).Run);
                    // Reached only if Run returns normally; the app then exits instead of
                    // re-enabling the UI.
                    Application.Current.Shutdown();
                }
            } catch { }
            // Reached after an exception, which is discarded. The UI comes back and Versions is
            // re-read, so the list reflects whatever the install left on disk.
            UiEnabled = true;
            OnPropertyChanged(nameof(Versions));
        }

        [RelayCommand]
        private void SetRootPath()
        {
            OpenFolderDialog dialog = new OpenFolderDialog {
                Title = "Select the root folder for Cosmonarchy installation",
                InitialDirectory = RootPath
            };

            if (dialog.ShowDialog() == true) {
                RootPath = dialog.FolderName;
            }
        }

        private static void Open(string path)
        {
            try {
                // UseShellExecute hands the path or URL to its default handler; any failure to
                // start is ignored.
                Process.Start(new ProcessStartInfo {
                    FileName = path,
                    UseShellExecute = true
                });
            } catch { }
        }

        [RelayCommand]
        private static void OpenLink(string link)
        {
            Open(link);
        }

        private bool CanOpenCmConfig() => File.Exists(ScInstall.CmConfig);

        [RelayCommand(CanExecute = nameof(CanOpenCmConfig))]
        private void OpenCmConfig()
        {
            Open(ScInstall.CmConfig);
        }

        /// <summary>
        /// The parameter is a repo name from Repos, and an unknown name disables the command. A
        /// fresh install info is built for that repo instead of using CmInstall, so this works for
        /// repos other than the selected one.
        /// </summary>
        private bool CanOpenOldCmConfig(string name)
        {
            RepoInfo? repo = Repos.FirstOrDefault(repo => repo.Name == name);
            if (repo == null)
                return false;
            CosmonarchyInstallInfo cmInstall = new CosmonarchyInstallInfo(RootPath, repo, PreferCurrent);
            return File.Exists(cmInstall.OldCmConfig);
        }

        [RelayCommand(CanExecute = nameof(CanOpenOldCmConfig))]
        private void OpenOldCmConfig(string name)
        {
            RepoInfo? repo = Repos.FirstOrDefault(repo => repo.Name == name);
            if (repo == null)
                return;
            CosmonarchyInstallInfo cmInstall = new CosmonarchyInstallInfo(RootPath, repo, PreferCurrent);
            Open(cmInstall.OldCmConfig);
        }

        private bool CanOpenCncConfig() => File.Exists(ScInstall.CncConfig);

        [RelayCommand(CanExecute = nameof(CanOpenCncConfig))]
        private void OpenCncConfig()
        {
            Open(ScInstall.CncConfig);
        }

        private static string MakeVersionString()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version!;
            if (version.Revision != 0) {
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            } else if (version.Build != 0) {
                return $"{version.Major}.{version.Minor}.{version.Build}";
            } else {
                return $"{version.Major}.{version.Minor}";
            }
        }

        partial void OnSelectedVersionChanged(ICommitVersion? value)
        {
            PreferCurrent = value is CommitVersionCurrent;
        }

        partial void OnRootPathChanged(string? oldValue, string newValue)
        {
            // Assigning RootPath inside its own change handler re-enters this method with the
            // corrected value, which then passes both checks. For example, "D:\Games" becomes
            // "D:\Games\", and a relative path reverts to the previous value, or to DEFAULT_PATH
            // when there was none.
            if (!Path.IsPathFullyQualified(newValue!)) {
                RootPath = oldValue ?? DEFAULT_PATH;
                return;
            }

            if (!Path.EndsInDirectorySeparator(newValue!)) {
                RootPath = newValue + "\\";
                return;
            }
        }
    }
}
