/*
 * Keeps the CrownLink .snp plugin in step with the latest GitHub release of a fixed repository,
 * queried through Octokit. DownloadLatestRelease picks the asset and skips the download when the
 * local file matches it. Otherwise it downloads the asset through the stager and records its id in
 * the registry for the next comparison.
 */
using System.IO;
using SylaRel.Models;
using Octokit;

namespace SylaRel.Helpers
{
    internal class CrownLink
    {
        private const string GitHubOwner = "example-user";
        private const string GitHubCrownlink = "SNPJuice";
        private static GitHubClient _client = new(new ProductHeaderValue("SylaRel2"));

        private static Task<Release> GetLatestRelease()
        {
            return _client.Repository.Release.GetLatest(GitHubOwner, GitHubCrownlink) ?? throw new Exception("Could not retrieve the latest release for CrownLink!");
        }

        public static async Task DownloadLatestRelease(InstallationStager stager, StarcraftInstallInfo installInfo)
        {
            Release release = await GetLatestRelease();

            // Prefers an asset named crownlink.snp in any letter case, then any .snp asset, and
            // otherwise fails the stage.
            var snpAsset = release.Assets.FirstOrDefault(a => a.Name.ToLower().Equals("crownlink.snp")) ??
                           release.Assets.FirstOrDefault(a => a.Name.ToLower().EndsWith(".snp")) ?? 
                           throw new Exception("Latest CrownLink release does not have a valid snp file!");

            try
            {
                // A missing file makes Length throw, caught below, so the download proceeds;
                // skipping needs both the size and the stored asset id to match, and the stored id
                // reads as 0 when never recorded.
                var existingFile = new FileInfo(installInfo.CrownLinkSnp);
                if (existingFile.Length == snpAsset.Size && CosmonarchyRegistry.CrownLinkAssetId.Get() == snpAsset.Id)
                    return;
            }
            catch (Exception)
            {
                // not a problem
            }

            // Passing the known size avoids the HEAD request for the progress total.
            await stager.DownloadFile(snpAsset.BrowserDownloadUrl, installInfo.CrownLinkSnp, snpAsset.Size);

            // Reached only after the download completes, so a thrown download leaves the previous
            // id in place.
            CosmonarchyRegistry.CrownLinkAssetId.Set(snpAsset.Id);
        }
    }
}
