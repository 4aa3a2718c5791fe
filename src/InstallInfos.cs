using System;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;

namespace SylaRel;

public class RegistryKey<T>
{
    private string _key;
    private string _name;
    public RegistryKey(string _key, string _name)
    {
        this._key = _key;
        this._name = _name;
    }

    public T? Get()
    {
        try
        {
            object? obj = Registry.GetValue(_key, _name, null);

            if (obj is T value)
                return value;

            return (T)Convert.ChangeType(obj, typeof(T));
        }
        catch
        {
            
        }
        return default;
    }

    public void Set(T value)
    {
        Registry.SetValue(_key, _name, value);
    }
}

public class RepoInfo
{
    private string _name;
    private string _url;
    
    public RepoInfo(string _name, string _url)
    {
        this._name = _name;
        this._url = _url;
    }

    public string Name => _name;
    public string Url => _url;
};

public class StarcraftInstallInfo
{
    private string _rootPath;

    public StarcraftInstallInfo(string _rootPath)
    {
        this._rootPath = _rootPath;
    }
    
    public const string ScRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Blizzard Entertainment\Starcraft\";

    public static readonly RegistryKey<string> ScRegProgram     = new (ScRegKey, "Program");
    public static readonly RegistryKey<string> ScRegInstallPath = new (ScRegKey, "InstallPath");
    public static readonly RegistryKey<string> ScRegStarEdit    = new (ScRegKey, "StarEdit");

    public string RootPath => _rootPath;
    
    public string StarcraftDir => RootPath + "Starcraft\\";
    public string StarcraftExe => StarcraftDir + "StarCraft.exe";
    public string StarcraftZip => RootPath + "starcraft.zip";
    
    public string CmConfig  => StarcraftDir + "cosmonarchy.yml";
    public string CncConfig => StarcraftDir + "ddraw.ini";
    public string CmbwRoot  => StarcraftDir + "maps\\CMBW-Root\\";

    public string CrownLinkSnp => StarcraftDir + "CrownLink.snp";
    
    public string TempVsRedistInstaller => RootPath + "vc_redist.x86.exe";

    public void UpdateRegistry()
    {
        ScRegProgram.Set(StarcraftDir + "Starcraft.exe");
        ScRegInstallPath.Set(StarcraftDir);
        ScRegStarEdit.Set(StarcraftDir);
    }
}

public class CosmonarchyInstallInfo : StarcraftInstallInfo
{
    private string _rootPath;
    private RepoInfo _repo;
    private bool _preferCurrentFromSettings;
    
    public const string CmRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\The No-Frauds Club\Cosmonarchy\";
    
    public static readonly RegistryKey<string> CmRegRootPath = new (CmRegKey, "RootPath");
    public static readonly RegistryKey<string> CmRegRepoKind = new (CmRegKey, "RepoKind");
    public static readonly RegistryKey<bool>   CmRegPreferCurrent = new (CmRegKey, "PreferCurrent");
    
    public static readonly RegistryKey<int> CmRegCrownLinkAssetId = new (CmRegKey, "CrownLinkAssetId");
    

    public RepoInfo Repo => _repo;

    public const string CmbwRootUrl = "https://gitlab.example/example-group/cmbw-root/";
    
    public string OldCmConfig => CosmonarchyDir + "config.yml";
    public string CosmonarchyDir => _rootPath + Repo.Name + "\\";

    public string CosmonarchyExe
    {
        get
        {
            string exe = CosmonarchyDir + "Cosmonarchy.exe";
            if (Path.Exists(exe))
                return exe;
            
            string oldExe = CosmonarchyDir + "Cosmonarchy BW.exe";
            if (Path.Exists(oldExe))
                return oldExe;
            
            return exe;
        }
    }

    public GitRepo GetGitRepo()
    {
        return new GitRepo(CosmonarchyDir, _repo.Url);
    }

    public ObservableCollection<ICommitVersion>? GetCommitList()
    {
        GitRepo repo = GetGitRepo();
        if (!repo.IsValid)
            return null;
        
        ObservableCollection<ICommitVersion> list = new()
        {
            new CommitVersionLatest(),
            new CommitVersionCurrent(),
        };

        foreach (var commit in repo.Commits)
        {
            list.Add(new CommitVersionSpecific(commit));
        }

        return list;
    }

    public new void UpdateRegistry()
    {
        base.UpdateRegistry();
        
        CmRegRootPath.Set(_rootPath);
        CmRegRepoKind.Set(Repo.Name);
        CmRegPreferCurrent.Set(_preferCurrentFromSettings);
    }
}
