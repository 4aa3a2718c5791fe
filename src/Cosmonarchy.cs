using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using WindowsFirewallHelper;
using LibGit2Sharp;
using Microsoft.Win32;
using Path = System.IO.Path;


namespace SylaRel
{
    class Cosmonarchy
    {
        private CosmonarchyInstallInfo _installInfo;

        private ICommitVersion _version;

        public const string StarcraftZipUrl = "https://downloads.example/files/starcraft.zip";
        public const string VsRedistUrl = "https://aka.ms/vs/17/release/vc_redist.x86.exe";

        private Installer _installer;
        
        public Cosmonarchy(CosmonarchyInstallInfo _cmInstall, ICommitVersion _version, Installer _installer)
        {
            this._installInfo = _cmInstall;
            this._version = _version;
            this._installer = _installer;
            
            _gitRepo = new GitRepo(_installInfo.CosmonarchyDir, _installInfo.Repo.Url, _installer);
            _mapRepo = new GitRepo(_installInfo.CmbwRoot, "https://gitlab.example/example-group/cmbw-root/", _installer);
        }


        public async Task Run()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            await SetupGame();
            
            UpdateRepo();

            _installer.Stage("Running", StageSeverity.Critical, () =>
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = _installInfo.CosmonarchyExe,
                    WorkingDirectory = _installInfo.CosmonarchyDir
                });
            });
        }

        private bool CheckForBrokenInstall()
        {
            if (Path.Exists(_installInfo.StarcraftExe))
                return false;

            return MessageBox.Show("Looks like your Starcraft installation is broken. Do you want to redownload it?",
                "Stacraft installation is broken", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
        
        private async Task SetupGame()
        {
            await _installer.Stage("Checking for Starcraft installation", StageSeverity.Critical, async () =>
            {
                if (!Directory.Exists(_installInfo.StarcraftDir) || CheckForBrokenInstall())
                {
                    await _installer.Stage("Downloading Starcraft", StageSeverity.Critical, async () =>
                    {
                        Directory.CreateDirectory(_installInfo.RootPath);
                        await _installer.DownloadFile(StarcraftZipUrl, _installInfo.StarcraftZip);
                    });

                    _installer.Stage("Unzipping", StageSeverity.Critical, () =>
                    {
                        ZipFile.ExtractToDirectory(_installInfo.StarcraftZip, _installInfo.RootPath, true);
                        File.Delete(_installInfo.StarcraftZip);
                    });
                }
            });

            _installer.Stage("Updating registry", StageSeverity.Optional, () => _installInfo.UpdateRegistry());

            await _installer.Stage("Updating CrownLink", StageSeverity.Optional, async () =>
            {
                await CrownLink.DownloadLatestRelease(_installer, _installInfo);
            });

            await _installer.Stage("Installing VC Redist", StageSeverity.Optional, async () =>
            {
                using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(
                           "SOFTWARE\\Classes\\Installer\\Dependencies\\VC,redist.x86,x86,14.40,bundle"))
                {
                    // If the key does not exist or couldn't be opened, we presume the VC Redist is not installed
                    if (key != null)
                    {
                        return;
                    }
                }

                await _installer.DownloadFile(
                    VsRedistUrl, _installInfo.TempVsRedistInstaller);

                _installer.StartSpinner();
                Process process = new Process()
                {
                    StartInfo =
                    {
                        FileName = _installInfo.TempVsRedistInstaller,
                        Arguments = "/quiet /norestart",
                        WorkingDirectory = _installInfo.RootPath,
                        UseShellExecute = false
                    }
                };
                process.Start();
                await process.WaitForExitAsync();

                File.Delete(_installInfo.TempVsRedistInstaller);
            });
        }

        private GitRepo _gitRepo;
        private GitRepo _mapRepo;
        
        private void SetupRepo()
        {
            if (!_gitRepo.IsValid)
            {
                _installer.Stage("Cloning " + _installInfo.Repo.Name + " Repository", StageSeverity.Critical, () =>
                {
                    _gitRepo.Clone();
                });
            }

            _installer.Stage("Adding Defender exceptions", StageSeverity.IgnoreFailure, () => 
                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"Add-MpPreference -ExclusionPath '{_installInfo.RootPath.Replace("'", "''")}'",
                    WindowStyle = ProcessWindowStyle.Hidden
                })
            );
            
            _installer.Stage("Adding Firewall exceptions", StageSeverity.IgnoreFailure, () =>
            {
                if (!FirewallManager.TryGetInstance(out IFirewall? manager)) 
                    return;

                foreach (FirewallProfiles profile in Enum.GetValues<FirewallProfiles>())
                {
                    foreach (FirewallDirection direction in Enum.GetValues<FirewallDirection>())
                    {
                        IFirewallRule newRule = manager.CreateApplicationRule(
                            profile,
                            "Cosmonarchy",
                            FirewallAction.Allow,
                            _installInfo.CosmonarchyExe);
                        newRule.Direction = direction;

                        if (!manager.Rules.Any(rule => rule.Equals(newRule)))
                            manager.Rules.Add(newRule);
                    }
                }
            });
        }
        
        private void UpdateRepo()
        {
            SetupRepo();
            _installer.Stage("Fetching", _version is CommitVersionLatest ? StageSeverity.Critical : StageSeverity.IgnoreFailure, () => _gitRepo.Fetch());

            _installer.Stage("Resetting", StageSeverity.Critical, () =>
            {
                Commit commit = _version.GetCommit(_gitRepo);
                if (commit != null)
                    _gitRepo.Reset(commit);
            });

            _installer.Stage("Cloning Maps", _version is CommitVersionLatest ? StageSeverity.Optional : StageSeverity.IgnoreFailure, () =>
            {
                if (!_mapRepo.Clone())
                {
                    _mapRepo.Fetch();
                    _mapRepo.Reset(_mapRepo.NewestCommit);
                }
            });
        }
    }
}
