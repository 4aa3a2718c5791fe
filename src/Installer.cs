using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SylaRel;

public class InstallerCriticalException : Exception
{
}

public class Installer : IDisposable
{
    private readonly IProgress<string> _stage;
    private readonly IProgress<double> _progress;
    private Timer? _timer;

    public Installer(IProgress<string> _stage, IProgress<double> _progress)
    {
        this._stage    = _stage;
        this._progress = _progress;
    }

    public void Dispose()
    {
        SetStage("", false);
        GC.SuppressFinalize(this);
    }

    public void Stage(string name, StageSeverity type ,Action action)
    {
        SetStage(name);
        try
        {
            action.Invoke();
            StopSpinner();
            _progress.Report(0);
        }
        catch (InstallerCriticalException)
        {
            StopSpinner();
            _progress.Report(0);
            throw;
        }
        catch (Exception ex)
        {
            StopSpinner();
            _progress.Report(0);
            ReportFailure(name, type, ex);
        }
    }
    public async Task Stage(string name, StageSeverity type, Func<Task> action)
    {
        SetStage(name);
        try
        {
            await action.Invoke();
            StopSpinner();
            _progress.Report(0);
        }
        catch (InstallerCriticalException)
        {
            StopSpinner();
            _progress.Report(0);
            throw;
        }
        catch (Exception ex)
        {
            StopSpinner();
            _progress.Report(0);
            ReportFailure(name, type, ex);
        }
    }

    private static void ReportFailure(string name, StageSeverity type, Exception ex)
    {
        if (type == StageSeverity.IgnoreFailure)
            return;

        StringBuilder content = new StringBuilder();
        if (type == StageSeverity.Critical)
        {
            content.AppendLine($"Critical stage \"{name}\" failed, due to error:");
        }
        else
        {
            content.AppendLine($"Stage \"{name}\" failed, due to error:");
        }

        content.AppendLine();
        content.AppendLine(ex.ToString());
        
        if (type == StageSeverity.Critical)
            MessageBox.Show(content.ToString(), "Critical error!", MessageBoxButton.OK, MessageBoxImage.Error);
        else
            MessageBox.Show(content.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);

        if (type == StageSeverity.Critical)
            throw new InstallerCriticalException();
    }

    public void SetStage(string name, bool startSpinner = true)
    {
        _stage.Report(name.Length > 0 ? name + "..." : "");

        StopSpinner();
        _progress.Report(0);
        
        if (startSpinner)
            StartSpinner();
    }
    
    public void SetProgress(double current, double total)
    {
        double progress = 0.0;
        if (total != 0)
        {
            progress = current / total;
        }
        
        StopSpinner();
        _progress.Report(progress * 100.0);
    }

    public void StartSpinner()
    {
        int progress = 0;
        _timer = new Timer(_ =>
        {
            _progress.Report(progress);
            progress = ++progress % 101;
        }, null, 0, 7);
    }

    public void StopSpinner()
    {
        _timer?.Dispose();
        _timer = null;
    }

    public async Task DownloadFile(string url, string filepath, long? size = null)
    {
        using HttpClient wc = new HttpClient();
        await using Stream httpStr  = await wc.GetStreamAsync(url);
        await using FileStream fileStr = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
        const int bufferSize = 16384;
        byte[] buffer = new byte[bufferSize];

        long totalRead   = 0;
        long totalToRead;
        if (size.HasValue)
        {
            totalToRead = size.Value;
        }
        else
        {
            using HttpResponseMessage response = await wc.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
            response.EnsureSuccessStatusCode();
            totalToRead = response.Content.Headers.ContentLength ?? 0;
        }


        int bytesRead;
        while ((bytesRead = await httpStr.ReadAsync(buffer)) > 0)
        {
            await fileStr.WriteAsync(buffer, 0, bytesRead);
            totalRead += bytesRead;
            SetProgress(totalRead, totalToRead);
        }
    }
}
