using LibGit2Sharp;

namespace SylaRel
{
    public interface ICommitVersion
    {
        public string Name { get; }

        /// <summary>
        /// The result is compared with the checked-out commit to find the selected version.
        /// </summary>
        public Commit GetCommit(GitRepo repo);
    }

    public class CommitVersionLatest : ICommitVersion
    {
        public string Name => "Latest";
        
        public Commit GetCommit(GitRepo repo)
        {
            return repo.NewestCommit;
        }
    }

    public class CommitVersionCurrent : ICommitVersion
    {
        public string Name => "Current";
        
        public Commit GetCommit(GitRepo repo)
        {
            return null;
        }
    }

    public class CommitVersionSpecific : ICommitVersion
    {
        private readonly Commit _commit;
        public CommitVersionSpecific(Commit _commit)
        {
            this._commit = _commit;
        }
        
        public string Name => MakeName();
        
        public Commit GetCommit(GitRepo repo) { return _commit; }

        private string MakeName()
        {
            string idSha = _commit.Id.Sha[..7];
            string content = _commit.MessageShort;

            return $"{idSha}: {content}";
        }
    }
}
