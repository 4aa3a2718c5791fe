/*
 * Drives a full install-and-launch of the game as a chain of InstallationStager stages. Run first
 * runs SetupGame, which ensures the Starcraft files, registry entries, CrownLink plugin and VC++
 * runtime. It then runs UpdateRepo, which clones or fetches the game repository and the map
 * repository and moves them to the chosen commit, and finally it starts the executable. Each
 * install step goes through the shared stager, whose severity decides whether a failure is
 * ignored, shown, or ends the run with an InstallerCriticalException thrown out of Run. Paths come
 * from the CosmonarchyInstallInfo and the target commit from the ICommitVersion given to the
 * constructor.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;
using SylaRel.Models;
using LibGit2Sharp;
using Microsoft.Win32;
using WindowsFirewallHelper;

namespace SylaRel.Helpers
{
    internal class CosmonarchyInstaller
    {
        private readonly CosmonarchyInstallInfo _cmInstall;
        /// <summary>
        /// Picks the target commit in UpdateRepo; when it is CommitVersionLatest, fetching becomes
        /// Critical and map cloning becomes Optional instead of IgnoreFailure.
        /// </summary>
        private readonly ICommitVersion         _version;
        private readonly InstallationStager     _stager;

        public const string StarcraftZipUrl = "https://downloads.example/files/starcraft.zip";
        public const string   VsRedistUrl   = "https://aka.ms/vs/17/release/vc_redist.x86.exe";

        private RepoInstaller _gitRepo;
        private RepoInstaller _mapRepo;

        public CosmonarchyInstaller(CosmonarchyInstallInfo _cmInstall, ICommitVersion _version, InstallationStager _stager)
        {
            this._cmInstall = _cmInstall;
            this._version   = _version;
            this._stager    = _stager;
            // Both repository helpers get the stager, so their fetch, clone and checkout progress
            // drives the same progress bar.
            _gitRepo = new RepoInstaller(_cmInstall.CosmonarchyDir, _cmInstall.Repo.Url, _stager);
            _mapRepo = new RepoInstaller(_cmInstall.CmbwRoot, _cmInstall.Repo.CmbwRootUrl, _stager);
        }

        public async Task Run()
        {
            // Process-wide setting, made before any of the network stages run.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Order matters: game files and registry come before the repository update, and the
            // launch stage is reached only if nothing threw InstallerCriticalException before it.
            await SetupGame();
            await UpdateRepo();

            await _stager.Stage("Running", StageSeverity.Critical, () =>
            {
                Process.Start(new ProcessStartInfo { FileName = _cmInstall.CosmonarchyExe, WorkingDirectory = _cmInstall.CosmonarchyDir });
            });
        }

        private bool CheckForBrokenInstall()
        {
            // An existing executable means the install is treated as intact; otherwise the user
            // decides, and only Yes triggers a fresh download.
            if (Path.Exists(_cmInstall.StarcraftExe))
                return false;

            return MessageBox.Show(
                "Looks like your Starcraft installation is broken. Do you want to redownload it?",
                "Stacraft installation is broken",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        private async Task SetupGame()
        {
            // A failure in either nested Critical stage shows its own dialog and throws
            // InstallerCriticalException, which this outer stage rethrows without a second dialog.
            await _stager.Stage("Checking for Starcraft installation", StageSeverity.Critical, async () =>
            {
                // Short-circuit: the broken-install dialog appears only when the directory exists,
                // and a missing directory downloads without asking.
                if (!Directory.Exists(_cmInstall.StarcraftDir) || CheckForBrokenInstall())
                {
                    // download if no install
                    await _stager.Stage("Downloading Starcraft", StageSeverity.Critical, async () =>
                    {
                        Directory.CreateDirectory(_cmInstall.RootPath);
                        await _stager.DownloadFile(StarcraftZipUrl, _cmInstall.StarcraftZip);
                    });

                    // unzip
                    await _stager.Stage("Unzipping", StageSeverity.Critical, () =>
                    {
                        // Extracts over RootPath with overwrite on, so files of a broken install
                        // are replaced; the archive is removed afterwards.
                        ZipFile.ExtractToDirectory(_cmInstall.StarcraftZip, _cmInstall.RootPath, true);
                        File.Delete(_cmInstall.StarcraftZip);
                    });
                }
            });

            await _stager.Stage("Updating registry", StageSeverity.Optional, () =>
            {
                // Optional, so a failure shows a dialog but the install continues.
                _cmInstall.UpdateRegistry();
            });

            await _stager.Stage("Updating CrownLink", StageSeverity.Optional, async () =>
            {
                await CrownLink.DownloadLatestRelease(_stager, _cmInstall);
            });

            await _stager.Stage("Installing VC Redist", StageSeverity.Optional, async () =>
            {
                // A present dependency key for the x86 14.40 bundle counts as already installed,
                // and the stage returns without downloading.
                using (var regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Installer\\Dependencies\\VC,redist.x86,x86,14.40,bundle"))
                    if (regKey != null) return;
                await _stager.DownloadFile(VsRedistUrl, _cmInstall.TempVsRedistInstaller);
                // The silent installer reports no progress, so the spinner shows while waiting for
                // it to exit.
                _stager.SetSpinning(true);
                Process vsRedistInstall = new()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName         = _cmInstall.TempVsRedistInstaller,
                        Arguments        = "/quiet /norestart",
                        WorkingDirectory = _cmInstall.RootPath,
                        UseShellExecute  = false
                    }
                };
                vsRedistInstall.Start();
                await vsRedistInstall.WaitForExitAsync();
                // The downloaded installer is deleted only after the process has exited.
                File.Delete(_cmInstall.TempVsRedistInstaller);
            });
        }

        private async Task SetupRepo()
        {
            // Clones only when the directory is not a valid clone of the configured URL; Clone
            // itself wipes the directory first.
            if (!_gitRepo.IsValid())
            {
                await _stager.Stage("Cloning " + _cmInstall.Repo.Name + " Repository", StageSeverity.Critical, () =>
                {
                    _gitRepo.Clone();
                });
            }

            await _stager.Stage("Adding Defender exceptions", StageSeverity.IgnoreFailure, () =>
            {
                // Starts PowerShell hidden without waiting for it; doubling single quotes keeps a
                // path such as C:\It's\ inside the quoted argument, and IgnoreFailure keeps a
                // failing start silent.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = "Add-MpPreference -ExclusionPath '" + _cmInstall.RootPath.Replace("'", "''") + "'",
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            });

            await _stager.Stage("Adding Firewall exceptions", StageSeverity.IgnoreFailure, () =>
            {
                if (FirewallManager.TryGetInstance(out IFirewall? firewall) && firewall != null)
                {
                    // One rule is built for every profile and direction pair, and each is added
                    // only when no equal rule exists yet, so repeated runs do not add duplicates.
                    foreach (var profile in Enum.GetValues<FirewallProfiles>())
                    {
                        foreach (var dir in Enum.GetValues<FirewallDirection>())
                        {
                            var newRule = firewall.CreateApplicationRule(profile, "Cosmonarchy", FirewallAction.Allow, _cmInstall.CosmonarchyExe);
                            newRule.Direction = dir;
                            if (!firewall.Rules.Any(rule => rule.Equals(newRule)))
                                firewall.Rules.Add(newRule);
                        }
                    }
                }
            });
        }

        private async Task UpdateRepo()
        {
            await SetupRepo();

            // A fetch failure only aborts when the latest commit is wanted; other versions can
            // still reset to commits already in the local clone.
            await _stager.Stage("Fetching", _version is CommitVersionLatest ? StageSeverity.Critical : StageSeverity.IgnoreFailure, () =>
            {
                _gitRepo.Fetch();
            });
            await _stager.Stage("Resetting", StageSeverity.Critical, () =>
            {
                // A null commit leaves the working tree as it is.
                Commit? commit = _version.GetCommit(_gitRepo);
                if (commit != null)
                    _gitRepo.Reset(commit);
            });
            await _stager.Stage("Cloning Maps", _version is CommitVersionLatest ? StageSeverity.Optional : StageSeverity.IgnoreFailure, () =>
            {
                // Clone returns false when a valid clone already exists; then the map repository
                // is fetched and hard-reset to origin/main, discarding local changes.
                if (!_mapRepo.Clone())
                {
                    _mapRepo.Fetch();
                    _mapRepo.Reset(_mapRepo.NewestCommit);
                }
            });
        }
    }
}
