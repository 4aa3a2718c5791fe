using LibGit2Sharp;

namespace SylaRel.Tests
{
    /// <summary>
    /// A temporary folder holding local "origin" repositories on branch main, with commits at fixed
    /// dates so their ids stay the same from run to run.
    /// </summary>
    public sealed class GitFixture : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "sylarel-tests-" + Guid.NewGuid().ToString("N")) + "/";

        public string CreateOrigin(string name)
        {
            string path = Root + name;
            Repository.Init(path);
            File.WriteAllText(Path.Combine(path, ".git", "HEAD"), "ref: refs/heads/main\n");
            return path;
        }

        public Commit Commit(string origin, string message, DateTimeOffset when)
        {
            using var repo = new Repository(origin);
            var signature = new Signature("Tester", "tester@example.com", when);
            return repo.Commit(message, signature, signature, new CommitOptions { AllowEmptyCommit = true });
        }

        public void Dispose()
        {
            if (!Directory.Exists(Root))
                return;
            foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Root, true);
        }
    }
}
