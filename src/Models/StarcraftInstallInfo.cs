/*
 * Builds every StarCraft path from one root by plain string concatenation and writes the game's
 * registry entries. The root must end in a backslash: root C:\Cosmonarchy\ gives
 * C:\Cosmonarchy\Starcraft\StarCraft.exe.
 */
using SylaRel.Helpers;

namespace SylaRel.Models;

public class StarcraftInstallInfo
{
    private readonly string _rootPath;

    public StarcraftInstallInfo(string _rootPath)
    {
        this._rootPath = _rootPath;
    }

    public string RootPath => _rootPath;

    public string StarcraftDir => _rootPath + @"Starcraft\";
    public string StarcraftExe => StarcraftDir + "StarCraft.exe";
    public string StarcraftZip => _rootPath + "starcraft.zip";
    public string CmConfig => StarcraftDir + "cosmonarchy.yml";
    public string CncConfig => StarcraftDir + "ddraw.ini";
    public string CmbwRoot => StarcraftDir + @"maps\CMBW-Root\";
    public string CrownLinkSnp => StarcraftDir + "CrownLink.snp";
    public string TempVsRedistInstaller => RootPath + "vc_redist.x86.exe";

    public void UpdateRegistry()
    {
        // Program, install path and StarEdit entries all point into StarcraftDir.
        StarcraftRegistry.Program.Set(StarcraftDir + "Starcraft.exe");
        StarcraftRegistry.InstallPath.Set(StarcraftDir);
        StarcraftRegistry.StarEdit.Set(StarcraftDir);
    }
}
