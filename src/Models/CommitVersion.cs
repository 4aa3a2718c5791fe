/*
 * Three ICommitVersion kinds fill the version list: the repo's newest commit, the already
 * installed version, and one fixed commit. Each supplies display text and a GetCommit that turns
 * the choice into a commit for a given repo installer.
 */
using LibGit2Sharp;

namespace SylaRel.Models
{
    public class CommitVersionLatest : ICommitVersion
    {
        /// <summary>
        /// True keeps this entry in the list whatever the search term, because the filter in
        /// RepoInfo lets flagged entries through before any matching.
        /// </summary>
        public bool AlwaysShowOnSearch => true;
        public string Name => "Latest";
        public string Description => "Will fetch and download the newest version if available";
        public string Date => "---";

        public Commit GetCommit(Helpers.RepoInstaller repo)
        {
            return repo.NewestCommit;
        }
    }

    public class CommitVersionCurrent : ICommitVersion
    {
        public bool AlwaysShowOnSearch => true;
        public string Name => "Current";
        public string Description => "Will use the newest already downloaded version";
        public string Date => "---";

        public Commit GetCommit(Helpers.RepoInstaller repo)
        {
            // This kind returns no commit at all, unlike the other two kinds.
            return null;
        }
    }

    public class CommitVersionSpecific(Commit _commit) : ICommitVersion
    {
        public bool AlwaysShowOnSearch => false;
        /// <summary>
        /// The first seven characters of the hex SHA, so a SHA of "abcdef1234…" shows as "abcdef1".
        /// </summary>
        public string Name => _commit.Id.Sha[0..7];
        public string Description => _commit.MessageShort;
        public string Date => _commit.Author.When.LocalDateTime.ToShortDateString();

        public Commit GetCommit(Helpers.RepoInstaller repo)
        {
            return _commit;
        }
    }
}
