using System.Net;
using System.Net.Sockets;
using SylaRel.Helpers;
using Xunit;

namespace SylaRel.Tests
{
    public class InstallationStagerTests : IDisposable
    {
        private readonly List<string> _events = new();
        private readonly List<double> _progress = new();
        private readonly InstallationStager _stager;
        /// <summary>
        /// GetTempFileName creates the file, and Dispose deletes it after each test.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public InstallationStagerTests()
        {
            _stager = new InstallationStager(
                stage => _events.Add("stage " + stage),
                progress => { _events.Add("progress " + progress); _progress.Add(progress); },
                spinning => _events.Add("spinning " + spinning));
        }

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// Serves body on a free loopback port, to GET and HEAD; with chunked true it sends no
        /// Content-Length.
        /// </summary>
        private static async Task Serve(byte[] body, bool chunked, Func<string, Task> client)
        {
            // Binding to port 0 makes the OS pick a free port. It is released at once so
            // HttpListener can claim it, which leaves a brief window where another process could
            // take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // The request runs off the accept loop, so the next GetContextAsync is awaited
                    // without waiting for this response.
                    _ = Task.Run(() =>
                    {
                        // A chunked response carries no Content-Length, so the client cannot learn
                        // the total from the headers.
                        if (chunked)
                            context.Response.SendChunked = true;
                        else
                            context.Response.ContentLength64 = body.Length;
                        // HEAD gets the headers, including the length, but no body.
                        if (context.Request.HttpMethod == "GET")
                            context.Response.OutputStream.Write(body);
                        context.Response.Close();
                    });
                }
            });
            // The listener is disposed when client returns, which ends the accept loop.
            await client($"http://127.0.0.1:{port}/starcraft.zip");
        }

        [Fact]
        public async Task DownloadFileWritesTheBytesAndReportsProgressUpTo100()
        {
            // The 100 000 bytes cycle through 0..250, so a dropped, repeated or shifted block
            // fails the byte comparison.
            byte[] body = Enumerable.Range(0, 100_000).Select(i => (byte)(i % 251)).ToArray();

            // An explicit size and null, which falls back to Content-Length, must both finish at
            // 100.
            foreach (long? size in new long?[] { body.Length, null })
            {
                _progress.Clear();
                await Serve(body, false, url => _stager.DownloadFile(url, _file, size));
                Assert.Equal(body, File.ReadAllBytes(_file));
                Assert.Equal(100, _progress.Last());
                // More than two reports proves intermediate progress and not just a start and an
                // end value.
                Assert.True(_progress.Count > 2);
            }

            // Without a size and without Content-Length the total is unknown: progress stays 0.
            _progress.Clear();
            await Serve(body, true, url => _stager.DownloadFile(url, _file));
            Assert.Equal(body, File.ReadAllBytes(_file));
            Assert.All(_progress, progress => Assert.Equal(0, progress));
        }

        [Fact]
        public async Task StageShowsTheNameRunsTheActionThenStopsTheSpinner()
        {
            await _stager.Stage("Unzipping", StageSeverity.Critical, () => _events.Add("action"));

            // The spinner starts and progress resets before the action runs, and both are undone
            // after it.
            Assert.Equal(["spinning True", "stage Unzipping...", "progress 0", "action", "spinning False", "progress 0"], _events);
        }

        [Fact]
        public async Task CriticalFailurePassesThroughEnclosingStagesUntouched()
        {
            // SylaRel.InstallerCriticalException of the earlier version would hide the one the stager uses.
            var reported = new Helpers.InstallerCriticalException();

            // Neither the Inner stage's IgnoreFailure nor the Outer stage's Optional may swallow
            // or wrap a critical exception.
            var thrown = await Assert.ThrowsAsync<Helpers.InstallerCriticalException>(() =>
                _stager.Stage("Outer", StageSeverity.Optional, async () =>
                    await _stager.Stage("Inner", StageSeverity.IgnoreFailure, () => throw reported)));

            Assert.Same(reported, thrown);
            // Cleanup still runs on the way out: the spinner stops and progress returns to 0.
            Assert.Equal(["spinning False", "progress 0"], _events.TakeLast(2));
        }
    }
}
