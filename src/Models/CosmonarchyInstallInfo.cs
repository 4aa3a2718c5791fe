/*
 * Derives the Cosmonarchy paths from an install root and a repository description, on top of
 * StarcraftInstallInfo. From these paths it builds a RepoInstaller without progress reporting for
 * the game repository and the list of selectable commit versions. UpdateRegistry adds the chosen
 * repository kind to the Starcraft registry entries.
 */
using SylaRel.Helpers;
using LibGit2Sharp;
using System.Collections.ObjectModel;
using System.IO;

namespace SylaRel.Models
{
    public class CosmonarchyInstallInfo : StarcraftInstallInfo
    {
        private readonly string _rootPath;
        private readonly RepoInfo _repo;

        public CosmonarchyInstallInfo(string _rootPath, RepoInfo _repo)
            : base(_rootPath)
        {
            this._rootPath = _rootPath;
            this._repo     = _repo;
        }

        public RepoInfo Repo         => _repo;
        public string OldCmConfig    => CosmonarchyDir + "config.yml";
        /// <summary>
        /// Plain concatenation, so the root must already end with a separator; the trailing
        /// backslash lets file names such as config.yml be appended directly.
        /// </summary>
        public string CosmonarchyDir => _rootPath + Repo.InternalName + "\\";

        public string CosmonarchyExe {
            get {
                var normalExe = CosmonarchyDir + "Cosmonarchy.exe";
                if (Path.Exists(normalExe)) return normalExe;
                var bwExe = CosmonarchyDir + "Cosmonarchy BW.exe";
                if (Path.Exists(bwExe)) return bwExe;
                // Prefers Cosmonarchy.exe, then Cosmonarchy BW.exe; when neither exists the first
                // name is returned so callers still get a path.
                return normalExe;
            }
        }

        public RepoInstaller GetGitRepo()
        {
            // Created without a stager, so its operations report no progress.
            return new RepoInstaller(CosmonarchyDir, Repo.Url);
        }

        public ObservableCollection<ICommitVersion>? GetCommitList()
        {
            var repo = GetGitRepo();
            if (!repo.IsValid())
                return null;
            // Two fixed entries come first, then one entry per commit of origin/main; null above
            // means the repository is not cloned yet.
            var commits = new ObservableCollection<ICommitVersion> { new CommitVersionLatest(), new CommitVersionCurrent() };
            foreach (Commit commit in repo.Commits)
                commits.Add(new CommitVersionSpecific(commit));
            return commits;
        }

        public void UpdateRegistry()
        {
            base.UpdateRegistry();
            // Records the repository's internal name after the base Starcraft registry entries.
            CosmonarchyRegistry.RepoKind.Set(Repo.InternalName);
        }
    }
}
