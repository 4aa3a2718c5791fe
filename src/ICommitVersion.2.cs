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
}
