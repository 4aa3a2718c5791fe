using LibGit2Sharp;

namespace SylaRel.Models
{
    public interface ICommitVersion
    {
        public bool AlwaysShowOnSearch { get; }
        public string Name { get; }
        public string Date { get; }
        public string Description { get; }

        /// <summary>
        /// The result is compared with the checked-out commit to find the selected version.
        /// </summary>
        public Commit? GetCommit(Helpers.RepoInstaller repo);
    }
}
