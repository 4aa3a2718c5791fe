using LibGit2Sharp;
using SylaRel.Helpers;
using SylaRel.Models;
using Xunit;

namespace SylaRel.Tests
{
    public class RepoInstallerTests : IDisposable
    {
        private readonly GitFixture _git = new();

        public void Dispose() => _git.Dispose();

        /// <summary>
        /// Fixed timestamps a day apart keep commit order deterministic.
        /// </summary>
        private static readonly DateTimeOffset Day = new(2025, 1, 10, 12, 0, 0, TimeSpan.Zero);

        [Fact]
        public void ClonesOnceThenFollowsTheOriginAsTheInstallerDoes()
        {
            string origin = _git.CreateOrigin("origin");
            Commit first = _git.Commit(origin, "First", Day);
            var repo = new RepoInstaller(_git.Root + "checkout", origin);

            Assert.True(repo.Clone());
            // A second Clone on a valid checkout returns false and leaves it alone.
            Assert.False(repo.Clone());
            Assert.Equal(first, repo.CurrentCommit);

            Commit second = _git.Commit(origin, "Second", Day.AddDays(1));
            // Before Fetch, the checkout does not know the second commit, so Latest still resolves
            // to the first.
            Assert.Equal(first, new CommitVersionLatest().GetCommit(repo));
            repo.Fetch();
            Commit? latest = new CommitVersionLatest().GetCommit(repo);
            Assert.Equal(second, latest);
            repo.Reset(latest!);
            Assert.Equal(second, repo.CurrentCommit);

            // Commits lists the newest first, so Last is the first commit.
            repo.Reset(new CommitVersionSpecific(repo.Commits.Last()).GetCommit(repo)!);
            Assert.Equal(first, repo.CurrentCommit);
            // Current resolves to no commit.
            Assert.Null(new CommitVersionCurrent().GetCommit(repo));
        }

        [Fact]
        public void ReplacesACheckoutWhoseOriginDiffers()
        {
            string oldOrigin = _git.CreateOrigin("old");
            _git.Commit(oldOrigin, "Old", Day);
            string newOrigin = _git.CreateOrigin("new");
            Commit wanted = _git.Commit(newOrigin, "New", Day.AddDays(1));
            string checkout = _git.Root + "checkout";
            Assert.True(new RepoInstaller(checkout, oldOrigin).Clone());

            var repo = new RepoInstaller(checkout, newOrigin);
            // A checkout cloned from a different origin counts as invalid, and Clone replaces it
            // with one from the new origin.
            Assert.False(repo.IsValid());
            Assert.True(repo.Clone());
            Assert.True(repo.IsValid());
            Assert.Equal(wanted, repo.CurrentCommit);
        }

        [Fact]
        public void LeavesNoFileOfTheCheckoutOpen()
        {
            string origin = _git.CreateOrigin("origin");
            Commit first = _git.Commit(origin, "First", Day);
            string checkout = _git.Root + "checkout";
            // A file:// clone is packed, and an open pack would block deleting the checkout.
            var repo = new RepoInstaller(checkout, "file://" + origin);
            Assert.True(repo.Clone());

            Assert.True(repo.IsValid());
            Assert.Equal(first, repo.CurrentCommit);
            repo.Fetch();
            repo.Reset(repo.NewestCommit!);

            // Reads this process's open descriptors from /proc, so this check only works on Linux.
            var open = new DirectoryInfo("/proc/self/fd").GetFiles()
                .Select(fd => fd.LinkTarget)
                .Where(target => target != null && target.StartsWith(checkout));
            Assert.Empty(open);
        }
    }
}
