using System.Globalization;
using LibGit2Sharp;
using SylaRel.Models;
using Xunit;

namespace SylaRel.Tests
{
    public class VersionTests : IDisposable
    {
        private readonly GitFixture _git = new();
        private readonly RepoInfo _repo;
        private readonly Commit[] _commits;

        public VersionTests()
        {
            string origin = _git.CreateOrigin("origin");
            // Only the first commit is dated 2024, so searching "2024" matches it alone.
            _commits =
            [
                _git.Commit(origin, "Add terran units", new DateTimeOffset(2024, 3, 15, 12, 0, 0, TimeSpan.Zero)),
                _git.Commit(origin, "Fix zerg pathing", new DateTimeOffset(2025, 7, 1, 12, 0, 0, TimeSpan.Zero)),
                _git.Commit(origin, "Balance protoss", new DateTimeOffset(2025, 7, 2, 12, 0, 0, TimeSpan.Zero)),
            ];
            _repo = new RepoInfo("Release", "Release", origin, _git.Root + "maps");
        }

        public void Dispose() => _git.Dispose();

        private static string[] Names(IEnumerable<ICommitVersion> versions) => versions.Select(version => version.Name).ToArray();

        private string ShortSha(int index) => _commits[index].Sha[..7];

        [Fact]
        public void ListsLatestOnlyUntilCloned_ThenCurrentAndEveryCommit()
        {
            // Before a clone exists, Latest is the only choice.
            Assert.Equal(["Latest"], Names(_repo.GetCurrentVersions(_git.Root, "")));

            Assert.True(_repo.GetInstallInfo(_git.Root).GetGitRepo().Clone());

            var versions = _repo.GetCurrentVersions(_git.Root, "");
            // Latest and Current come first, then every commit by its seven-character SHA, newest
            // first.
            Assert.Equal(["Latest", "Current", ShortSha(2), ShortSha(1), ShortSha(0)], Names(versions));
            // Index 3 is the middle commit, ShortSha(1).
            Assert.Equal("Fix zerg pathing", versions[3].Description);
        }

        [Fact]
        public void SearchKeepsLatestAndCurrentAndMatchesNameDateOrDescription()
        {
            // The invariant culture fixes how dates are formatted, so a "2024" search hits the
            // date text.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            _repo.GetInstallInfo(_git.Root).GetGitRepo().Clone();

            // Letters in order, any case, gaps allowed.
            Assert.Equal(["Latest", "Current", ShortSha(1)], Names(_repo.GetCurrentVersions(_git.Root, "ZrgPth")));
            Assert.Equal(["Latest", "Current", ShortSha(0)], Names(_repo.GetCurrentVersions(_git.Root, "2024")));
            Assert.Equal(["Latest", "Current", ShortSha(2)], Names(_repo.GetCurrentVersions(_git.Root, ShortSha(2))));
            // Latest and Current stay even when nothing matches.
            Assert.Equal(["Latest", "Current"], Names(_repo.GetCurrentVersions(_git.Root, "nothing like it")));
        }
    }
}
