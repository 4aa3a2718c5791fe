using SylaRel.Models;
using Xunit;

namespace SylaRel.Tests
{
    public class CosmonarchyInstallInfoTests : IDisposable
    {
        private readonly GitFixture _folder = new();

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void CosmonarchyExePrefersTheNewNameThenTheOldOne()
        {
            // CosmonarchyExe is re-checked on every read, so each assertion below sees the files
            // as they are at that moment.
            Directory.CreateDirectory(_folder.Root);
            var info = new RepoInfo("Release", "Release", "origin", "maps").GetInstallInfo(_folder.Root);
            string normalExe = info.CosmonarchyDir + "Cosmonarchy.exe";
            string bwExe = info.CosmonarchyDir + "Cosmonarchy BW.exe";

            // With neither executable present, the new name is the default.
            Assert.Equal(normalExe, info.CosmonarchyExe);
            File.WriteAllText(bwExe, "");
            // The BW name is chosen only while it exists alone.
            Assert.Equal(bwExe, info.CosmonarchyExe);
            File.WriteAllText(normalExe, "");
            // Once both exist, the new name wins again.
            Assert.Equal(normalExe, info.CosmonarchyExe);
        }
    }
}
