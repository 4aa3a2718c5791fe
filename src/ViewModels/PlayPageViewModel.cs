/*
 * Backs the play page: picks a repo from the shared settings, lists its versions filtered by the
 * search term, and runs the installer for the chosen version. A new repo, search term or root path
 * rebuilds the list and reselects a version; a new repo list reselects the repo. Each version
 * selection writes PreferCurrent back to settings, which steers later reselection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SylaRel.Helpers;
using SylaRel.Models;
using SylaRel.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SylaRel.ViewModels
{
	public partial class PlayPageViewModel : ViewModel
	{
		[ObservableProperty]
		private string _searchTerm = "";

		[ObservableProperty]
		private string _status = "";

		public SettingsService Settings { get; }

		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(PlayCommand))]
		private RepoInfo _selectedRepo;

		[ObservableProperty]
		private ObservableCollection<ICommitVersion> _versions;

		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(PlayCommand))]
		private ICommitVersion _selectedVersion;

		[ObservableProperty]
		private double _progress;

		[ObservableProperty]
		private bool _spinning;

		public PlayPageViewModel(SettingsService settings)
		{
			Settings = settings;
			Settings.PropertyChanged += (_, ev) =>
			{
				switch (ev.PropertyName)
				{
					case "RootPath": RefreshVersions(); break;
					case "Repos": SelectedRepo = GetSelectedRepo(Settings.Repos); break;
				}
			};
			// Setting SelectedRepo fires OnSelectedRepoChanged, so this also builds the first
			// version list.
			SelectedRepo = GetSelectedRepo(Settings.Repos);
		}

		/// <summary>
		/// Picks a version in this order: the same name as before, then Current if preferred, then
		/// the entry matching the repo's current commit, then the first entry.
		/// </summary>
		private void RefreshVersions()
		{
			// The name is read before Versions is replaced, because the old entries are gone
			// afterwards.
			var selected = SelectedVersion?.Name;
			Versions = SelectedRepo?.GetCurrentVersions(Settings.RootPath.Value, SearchTerm);
			if (Versions == null)
			{
				SelectedVersion = null;
				return;
			}

			if (selected != null)
			{
				var sel = Versions.FirstOrDefault(version => version.Name.Equals(selected));
				if (sel != null)
				{
					SelectedVersion = sel;
					return;
				}
			}

			if (Settings.PreferCurrent.Value)
			{
				// The Latest-only fallback list has no Current entry, so a new one is created to
				// keep the preference.
				SelectedVersion = Versions.FirstOrDefault(version => version is CommitVersionCurrent)
					?? new CommitVersionCurrent();
				return;
			}

			if (SelectedRepo
				?.GetInstallInfo(Settings.RootPath.Value)
				?.GetGitRepo() is { } repo)
			{
				var currentCommit = repo.CurrentCommit;
				var currentInstall = Versions.FirstOrDefault(version => version.GetCommit(repo) == currentCommit);
				if (currentInstall != null)
				{
					SelectedVersion = currentInstall;
					return;
				}
			}

			// Null on an empty list, which leaves Play disabled.
			SelectedVersion = Versions.FirstOrDefault();
		}

		/// <summary>
		/// First throws when the list is empty. A stored kind that no repo's InternalName matches, such
		/// as a hidden unofficial mirror, falls back to the first repo.
		/// </summary>
		private static RepoInfo GetSelectedRepo(IEnumerable<RepoInfo> repos)
		{
			var repoKind = CosmonarchyRegistry.RepoKind.Get();
			if (repoKind == null)
				return repos.First();

			return repos.FirstOrDefault(repo => repo.InternalName == repoKind) ?? repos.First();
		}

		partial void OnSelectedRepoChanged(RepoInfo value) => RefreshVersions();
		partial void OnSearchTermChanged(string value) => RefreshVersions();
		/// <summary>
		/// Runs for automatic selections too; a null selection stores false.
		/// </summary>
		partial void OnSelectedVersionChanged(ICommitVersion value) => Settings.PreferCurrent.Value = value is CommitVersionCurrent;

		/// <summary>
		/// Both fields notify the Play command, so this is re-checked whenever either one changes.
		/// </summary>
		private bool CanPlay() => SelectedRepo != null && SelectedVersion != null;

		[RelayCommand(CanExecute = "CanPlay")]
		private async Task Play()
		{
			// The catch swallows every failure, so the UI is always re-enabled below.
			Settings.UiEnabled = false;
			try
			{
				// The stager feeds status, progress and spinner state back into bindable
				// properties and is disposed when the try block ends.
				using var stager = new InstallationStager(status => Status = status, progress => Progress = progress, spinning => Spinning = spinning);
				var scInstaller = new CosmonarchyInstaller(SelectedRepo.GetInstallInfo(Settings.RootPath.Value), SelectedVersion, stager);
				// The installer runs on the thread pool; the await resumes on the UI thread, where
				// the window can be minimized or closed.
				await Task.Run(scInstaller.Run);

				switch (Settings.ActionOnPlay.Value)
				{
					case EActionOnPlay.StayOpen:
						break;
					case EActionOnPlay.Minimize:
						Application.Current.MainWindow.WindowState = WindowState.Minimized;
						break;
					case EActionOnPlay.Close:
						Application.Current.MainWindow.Close();
						break;
				}
			}
			catch
			{
				// ignored
			}

			Settings.UiEnabled = true;

			OnPropertyChanged("Versions");
		}
	}
}
