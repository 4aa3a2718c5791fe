/*
 * Shared helpers for the installer: string and collection extensions, InstallationStager, which
 * wraps each install step with stage text, progress, spinner and failure dialogs, and
 * RepoInstaller, which clones, fetches and hard-resets a LibGit2Sharp repository. The stager
 * reports only through the three callbacks given to it, so the UI decides how text, percent and
 * spinner appear. RepoInstaller forwards git transfer and checkout progress to an optional stager.
 * Fetch and Reset do nothing unless the local path is a valid clone of the expected URL, while
 * Clone replaces the directory.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Media;
using System.Net.Http;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using LibGit2Sharp;
using Wpf.Ui.Controls;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Grid = System.Windows.Controls.Grid;
using RowDefinition = System.Windows.Controls.RowDefinition;
using StackPanel = System.Windows.Controls.StackPanel;
using System.Printing;
using System.Windows.Controls;
using WindowsFirewallHelper;
using TextBox = Wpf.Ui.Controls.TextBox;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace SylaRel.Helpers
{
    public static class Extensions
    {
        public const string ProjectName = "SylaRel";

        /// <summary>
        /// Case-insensitive subsequence test: the pattern's characters must appear in str in order,
        /// not necessarily adjacent. "Cosmonarchy" with "cmy" matches c, then m, then y and returns
        /// true; "cmz" returns false. An empty pattern always matches.
        /// </summary>
        public static bool LazyMatch(this string str, string pattern)
        {
            int matches = 0;
            for (int i = 0; i < str.Length && matches < pattern.Length; i++)
            {
                if (char.ToLower(str[i]) == char.ToLower(pattern[matches]))
                    matches++;
            }
            return matches == pattern.Length;
        }

        /// <summary>
        /// Adds items one at a time, so each raises its own collection change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> values)
        {
            foreach (T value in values)
                collection.Add(value);
        }
    }
    
    /// <summary>
    /// Marks a Critical stage whose dialog was already shown; Stage rethrows it untouched, so
    /// enclosing stages abort without reporting again.
    /// </summary>
    public class InstallerCriticalException : Exception { }
    
    public class InstallationStager : IDisposable
    {
        /// <summary>
        /// UI callbacks: stage text, progress in percent from 0 to 100, and spinner on or off.
        /// </summary>
        private readonly Action<string> _setStage;
        private readonly Action<double> _setProgress;
        private readonly Action<bool> _setSpinning;

        public InstallationStager(Action<string> _setStage, Action<double> _setProgress, Action<bool> _setSpinning)
        {
            this._setStage    = _setStage;
            this._setProgress = _setProgress;
            this._setSpinning = _setSpinning;
        }

        public void Dispose()
        {
            // Clears the stage text, stops the spinner and resets progress.
            SetStage("", false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Synchronous work runs on the thread pool through Task.Run so the UI thread stays free;
        /// failures get the same handling as the async overload.
        /// </summary>
        public async Task Stage(string name, StageSeverity type, Action action)
        {
            await Stage(name, type, async () =>
            {
                await Task.Run(action);
            });
        }

        public async Task Stage(string name, StageSeverity type, Func<Task> action)
        {
            // Starts the spinner and resets progress for the new stage.
            SetStage(name);
            try
            {
                await action();
                // Success and every failure leave the spinner off and progress at 0; other
                // exceptions are reported by severity, which for Critical throws
                // InstallerCriticalException from here.
                _setSpinning(false);
                _setProgress(0);
            }
            catch (InstallerCriticalException)
            {
                _setSpinning(false);
                _setProgress(0);
                throw;
            }
            catch (Exception ex)
            {
                _setSpinning(false);
                _setProgress(0);
                await ReportFailure(name, type, ex);
            }
        }

        static async Task ReportFailure(string name, StageSeverity type, Exception ex)
        {
            // IgnoreFailure stays silent. Optional shows a dialog and returns once it is closed.
            // Critical shows a dialog and then throws.
            if (type == StageSeverity.IgnoreFailure)
                return;
            // InvokeAsync on an async lambda yields an operation whose result is the inner task;
            // the first await gets that task and the second waits until the dialog is closed, so
            // Optional returns and Critical throws only after that.
            await await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                var content = new Grid();
                content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var titlePanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    Margin = new Thickness { Bottom = 30 },
                    Children =
                    {
                        new SymbolIcon
                        {
                            Symbol = type == StageSeverity.Critical ? SymbolRegular.ErrorCircle48 : SymbolRegular.ErrorCircle16,
                            FontSize = 64,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Margin = new Thickness { Right = 20 },
                        },
                        new TextBlock
                        {
                            FontSize = 20,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            TextWrapping = System.Windows.TextWrapping.Wrap,
                            Inlines = {
                                /* Text: */     type == StageSeverity.Critical ? "Critical stage " : "Stage ",
                                /* Bold Name: */new Bold(new Italic(new Run(name))),
                                /* Rest: */     " failed!"
                            }
                        }
                    }
                };
                Grid.SetRow(titlePanel, 0);
                content.Children.Add(titlePanel);

                var textBox = new TextBox
                {
                    Text = ex.ToString(),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    IsReadOnly = true,
                    FontSize = 14,
                    FontFamily = new FontFamily("Consolas"),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                };
                Grid.SetRow(textBox, 1);
                content.Children.Add(textBox);

                if (type == StageSeverity.Critical)
                    SystemSounds.Hand.Play();
                else
                    SystemSounds.Exclamation.Play();
                var dialog = new ContentDialog
                {
                    Content = content,
                    CloseButtonText = "Close",
                    DialogHost = MainWindow.ContentPresenter,
                    DialogMaxWidth = 800,
                };
                await dialog.ShowAsync();
            });
            if (type == StageSeverity.Critical)
                throw new InstallerCriticalException();
        }

        public void SetStage(string name, bool startSpinner = true)
        {
            _setSpinning(startSpinner);
            // Non-empty names get an ellipsis; the empty name from Dispose clears the text.
            _setStage(name.Length > 0 ? name + "..." : "");
            _setProgress(0);
        }

        public void SetProgress(double current, double total)
        {
            // A zero total gives 0 instead of dividing by zero; 4096 of 16384 bytes gives 0.25,
            // sent as 25. Reporting real progress also stops the spinner.
            double newVal = 0;
            if (total != 0)
                newVal = current / total;
            _setSpinning(false);
            _setProgress(newVal * 100);
        }

        public void SetSpinning(bool spinning)
        {
            _setSpinning(spinning);
        }

        public async Task DownloadFile(string url, string filepath, long? size = null)
        {
            using HttpClient httpClient = new();
            using var downloadStream = await httpClient.GetStreamAsync(url);
            // The output file is created or truncated and held exclusively while writing.
            using var outputStream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);

            var buffer = new byte[16384];
            long totalRead = 0;
            long totalToRead;
            // Without a given size, a separate HEAD request supplies Content-Length; a missing
            // header gives 0, so progress stays at 0 for the whole download, and a non-success
            // HEAD throws and fails the stage.
            if (size != null)
                totalToRead = (long)size;
            else
            {
                using HttpResponseMessage info = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
                info.EnsureSuccessStatusCode();
                totalToRead = info.Content.Headers.ContentLength ?? 0;
            }
            int bytesRead;
            // Copies in 16 KiB chunks, updating progress after each write, until the stream
            // returns 0 bytes.
            while ((bytesRead = await downloadStream.ReadAsync(buffer)) > 0)
            {
                await outputStream.WriteAsync(buffer.AsMemory(0, bytesRead));

                totalRead += bytesRead;
                SetProgress(totalRead, totalToRead);
            }
        }
    }
    
    
    
    public class RepoInstaller
    {
        private string _localPath;
        private string _url;

        /// <summary>
        /// Opens a new Repository handle on each access, or null when the path is not a repository;
        /// the callers that use it with using dispose it.
        /// </summary>
        private Repository? Repository
        {
            get
            {
                if (!Repository.IsValid(_localPath))
                    return null;
                return new Repository(_localPath);
            }
        }

        public Commit? CurrentCommit
        {
            get
            {
                if (!IsValid())
                    return null;
                using Repository? repository = Repository;
                // Head commit of the checked-out branch.
                return repository?.Head.Commits.First();
            }
        }
        
        public Commit? NewestCommit
        {
            get
            {
                if (!IsValid())
                    return null;
                using Repository? repository = Repository;
                // Tip of the remote-tracking main branch as of the last fetch.
                return repository?.Lookup<Commit>("origin/main");
            }
        }

        public IEnumerable<Commit> Commits
        {
            get
            {
                // Empty when the path is not a repository, otherwise the history of origin/main.
                return (IEnumerable<Commit>?)Repository?.Branches["origin/main"].Commits ?? Array.Empty<Commit>();
            }
        }

        private CheckoutOptions _checkoutOptions = new();
        private CloneOptions _cloneOptions = new();
        private FetchOptions _fetchOptions = new();

        public RepoInstaller(string localPath, string url, InstallationStager? installer = null)
        {
            _localPath = localPath;
            _url = url;
            if (installer != null)
            {
                _checkoutOptions.OnCheckoutProgress = (path, current, total) =>
                {
                    installer.SetProgress(current, total);
                };
                _fetchOptions.OnTransferProgress = transferProgress =>
                {
                    // Receiving and indexing each count up to TotalObjects, so their sum over
                    // twice the total spreads both phases across 0–100: 100 received and 50
                    // indexed of 100 objects shows 75. Returning true lets the transfer continue.
                    installer.SetProgress(transferProgress.ReceivedObjects + transferProgress.IndexedObjects, transferProgress.TotalObjects * 2);
                    return true;
                };
                // Clones share the fetch progress handler.
                _cloneOptions.FetchOptions.OnTransferProgress = _fetchOptions.OnTransferProgress;
            }
        }

        /// <summary>
        /// Checks if the repo is already cloned and is valid.
        /// </summary>
        public bool IsValid()
        {
            using Repository? repository = Repository;
            // Valid means a repository exists at the path, its origin remote points at the
            // expected URL, and it has at least one commit; a clone of another URL counts as
            // invalid and Clone replaces it.
            return repository != null && repository.Network.Remotes["origin"].Url == _url && repository.Commits.Any();
        }

        /// <summary>
        /// Recursively resets every file to Normal attributes, because Directory.Delete throws on
        /// read-only files such as git objects.
        /// </summary>
        private static void allowDelete(DirectoryInfo dir)
        {
            // Remove readonly flag
            foreach (DirectoryInfo subDir in dir.GetDirectories())
                allowDelete(subDir);
            foreach (FileInfo file in dir.GetFiles())
                file.Attributes = FileAttributes.Normal;
        }

        public bool Clone()
        {
            if (IsValid())
                return false;
            // Because the directory is created first, the check below finds it, and the whole
            // directory is cleared and deleted, leaving Repository.Clone a missing target path.
            Directory.CreateDirectory(_localPath);
            // If directory still exist, delete it
            if (Directory.Exists(_localPath))
            {
                allowDelete(new DirectoryInfo(_localPath));
                Directory.Delete(_localPath, true);
            }
            Repository.Clone(_url, _localPath, _cloneOptions);
            // True tells callers a fresh clone was made, so no fetch or reset is needed.
            return true;
        }

        public void Fetch()
        {
            if (!IsValid()) return;
            using Repository repository = Repository!;
            // The forced refspec updates every remote branch into refs/remotes/origin, so
            // origin/main follows the remote even after history rewrites.
            repository.Network.Fetch("origin", new[] { "+refs/heads/*:refs/remotes/origin/*" }, _fetchOptions);
        }

        public void Reset(Commit commit)
        {
            if (!IsValid() || commit == null) return;
            using Repository repository = Repository!;
            // A hard reset moves HEAD and overwrites index and working tree, discarding local
            // edits; checkout progress goes to the stager.
            repository.Reset(ResetMode.Hard, commit, _checkoutOptions);
        }
    }
}
