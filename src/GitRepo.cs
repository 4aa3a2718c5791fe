using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;


namespace SylaRel
{
    public class GitRepo
    {
        private string _localPath;
        private string _url;
        private CheckoutOptions _checkoutOptions = new CheckoutOptions ();
        private CloneOptions _cloneOptions = new CloneOptions();
        private FetchOptions _fetchOptions = new FetchOptions();
        
        public GitRepo(string localPath, string url, Installer? installer = null)
        {
            _localPath = localPath;
            _url = url;

            if (installer != null)
            {
                _checkoutOptions.OnCheckoutProgress = (path, current, total) => { installer.SetProgress(current, total); };
                _fetchOptions.OnTransferProgress = (TransferProgress transferProgress) =>
                    {
                        installer.SetProgress(transferProgress.ReceivedObjects + transferProgress.IndexedObjects,
                            transferProgress.TotalObjects * 2);
                        return true;
                    };

                _cloneOptions.FetchOptions.OnTransferProgress = _fetchOptions.OnTransferProgress;
            }

        }

        private Repository? Repository
        {
            get
            {
                if (!Repository.IsValid(_localPath))
                    return null;

                return new Repository(_localPath);
            }
        }
        
        public bool IsValid
        {
            get
            {
                using Repository? repo = Repository;
                if (repo == null) return false;

                return repo.Commits.Any();
            }
        }
        
        public Commit? CurrentCommit
        {
            get
            {
                if (!IsValid)
                    return null;

                using Repository? repo = Repository;
                if (repo == null)
                    return null;
                
                return repo.Head.Commits.First();
            }
        }

        public Commit? NewestCommit
        {
            get
            {
                if (!IsValid)
                    return null;

                using Repository? repo = Repository;
                if (repo == null)
                    return null;

                return repo.Lookup<Commit>("origin/main");
            }
        }

        public IEnumerable<Commit> Commits
        {
            get
            {
                Repository? repo = Repository;
                return repo == null ? Array.Empty<Commit>() : repo.Branches["origin/main"].Commits;
            }
        }

        public bool Clone()
        {
            if (IsValid)
                return false;

            Directory.CreateDirectory(_localPath);
            if (Directory.Exists(_localPath))
                Directory.Delete(_localPath, recursive: true);
            
            Repository.Clone(_url, _localPath, _cloneOptions);
            return true;
        }

        public void Fetch()
        {
            if (!IsValid)
                return;
            
            using (Repository repository = new Repository(_localPath))
            {
                repository.Network.Fetch("origin", new [] { "+refs/heads/*:refs/remotes/origin/*" }, _fetchOptions);
            }
        }

        public void Reset(Commit commit)
        {
            if (!IsValid || commit == null)
                return;
            
            using Repository? repo = Repository;
            repo!.Reset(ResetMode.Hard, commit, _checkoutOptions);
        }
    }
}
