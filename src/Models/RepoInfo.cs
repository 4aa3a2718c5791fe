/*
 * Describes one downloadable repository (display name, git URL, internal key and CMBW root URL)
 * and builds its install info for a root path. GetCurrentVersions lists that install's versions
 * and narrows them by a search term.
 */
using System.Collections.ObjectModel;
using SylaRel.Helpers;

namespace SylaRel.Models
{
    public class RepoInfo
    {
        private string _name;
        private string _url;
        public string Name => _name;
        public string Url => _url;
        /// <summary>
        /// Compared with the repo kind stored in the registry when the play page picks its repo.
        /// </summary>
        public string InternalName;
        public string CmbwRootUrl;

        public RepoInfo(string _name, string _internalName, string _url, string _cmbwRootUrl)
        {
            this._name = _name;
            this._url = _url;
            InternalName = _internalName;
            CmbwRootUrl = _cmbwRootUrl;
        }

        public CosmonarchyInstallInfo GetInstallInfo(string rootPath)
        {
            return new CosmonarchyInstallInfo(rootPath, this);
        }

        public ObservableCollection<ICommitVersion> GetCurrentVersions(string rootPath, string searchTerm)
        {
            // A null commit list becomes a list holding only a Latest entry.
            var availableCommits = GetInstallInfo(rootPath).GetCommitList() ?? [new CommitVersionLatest()];
            // An empty term returns the list unfiltered. Otherwise a new collection keeps the
            // always-shown entries plus any whose name, date or description LazyMatch the term.
            return searchTerm.Length == 0
                ? availableCommits
                : new ObservableCollection<ICommitVersion>(
                    availableCommits.Where(
                        commit => commit.AlwaysShowOnSearch
                                  || commit.Name.LazyMatch(searchTerm)
                                  || commit.Date.LazyMatch(searchTerm)
                                  || commit.Description.LazyMatch(searchTerm)));
        }
    }
}
