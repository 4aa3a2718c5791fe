using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Octokit;
using WindowsFirewallHelper;

namespace SylaRel;

class CrownLink
{
    private static readonly GitHubClient _client = new GitHubClient(new Octokit.ProductHeaderValue("SylaRel2"));
    private const  string                GitHubOwner = "example-owner";
    private const  string                GitHubCrownlink = "SNPJuice";

    private static Task<Release> GetLatestRelease()
    {
        return _client.Repository.Release.GetLatest(GitHubOwner, GitHubCrownlink) ?? throw new Exception("Could not retrieve the latest release for CrownLink!");
    }

    public static async Task DownloadLatestRelease(Installer installer, StarcraftInstallInfo installInfo)
    {
        Release latestRelease = await GetLatestRelease();
        ReleaseAsset snpAsset = latestRelease.Assets.FirstOrDefault(a => a.Name.ToLower().Equals("crownlink.snp")) ??
                                latestRelease.Assets.FirstOrDefault(a => a.Name.ToLower().EndsWith(".snp")) ??
                                throw new Exception("Latest CrownLink release does not have a valid snp file!");

        try
        {
            FileInfo fileInfo = new FileInfo(installInfo.CrownLinkSnp);

            if (fileInfo.Length == snpAsset.Size && CosmonarchyInstallInfo.CmRegCrownLinkAssetId.Get() == snpAsset.Id)
                return;
        }
        catch (Exception)
        {
        }

        await installer.DownloadFile(
            snpAsset.BrowserDownloadUrl,
            installInfo.CrownLinkSnp,
            snpAsset.Size);

        CosmonarchyInstallInfo.CmRegCrownLinkAssetId.Set(snpAsset.Id);
    }
}
