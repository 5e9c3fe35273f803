/*
 * Runs a server process on loopback for one collection of tests and points the add-in at it. The
 * constructor reserves a free port and makes a fresh temporary spreadsheets folder. It then starts
 * `dotnet run` on the server project found under the repository root, polls until the licence
 * endpoint answers, and only then publishes the URL through the connector's environment variable.
 * Dispose works in reverse: it clears the variable, kills the process tree, waits for it to end
 * and deletes the folder. Tests across the whole assembly run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using DorbeRixLibraries.Models;
using Xunit;

// The add-in keeps its state in static fields (ThisApplication), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeRix.Tests
{
    /// <summary>
    /// Test classes marked with this collection name share one ServerFixture, which xUnit creates
    /// before the first of them and disposes after the last.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "TorbeLorServer";
    }

    /// <summary>
    /// Starts the server stand-in (stubs/TorbeLorServer) on a free loopback port for the tests of
    /// the collection, points the add-in's setting (TORBELOR_SERVER_URL) at it, and stops it after.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process server;
        private readonly string sheetsFolder;

        public string BaseUrl { get; }

        public ServerFixture()
        {
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped at once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            // A new GUID for each fixture keeps this folder apart from other runs. The server is
            // told to use it, and Dispose deletes it.
            sheetsFolder = Path.Combine(Path.GetTempPath(), "torbelor-tests-" + Guid.NewGuid().ToString("N"));

            var info = new ProcessStartInfo("dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList passes each entry as one argument, so paths with spaces stay whole. The
            // entries after `--` go to the server, not to dotnet.
            foreach (var arg in new[] { "run", "--project", Path.Combine(RepoRoot(), "stubs", "TorbeLorServer"), "--",
                         "--urls", BaseUrl, "--SpreadsheetsFolder", sheetsFolder })
                info.ArgumentList.Add(arg);
            // The test host's MSBuild variables would steer the nested build of the server.
            foreach (var key in info.Environment.Keys.Where(x => x.StartsWith("MSBUILD", StringComparison.OrdinalIgnoreCase)).ToList())
                info.Environment.Remove(key);

            server = Process.Start(info);
            // The output is read and dropped. Draining both redirected pipes keeps the child from
            // blocking once a pipe buffer fills.
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // The URL is published only after the server answers, so no test sees an address with
            // nothing listening.
            WaitUntilAnswering();
            Environment.SetEnvironmentVariable(TorbeLorServerConnector.ServerUrlVariable, BaseUrl);
        }

        /// <summary>
        /// Polls GET /api/licence every 300 ms, each try capped at 2 s, for up to 3 minutes, which
        /// leaves time for the build that `dotnet run` does first. Failed connections surface from
        /// .Result as AggregateException and are retried. If the process exits early, this throws
        /// at once with its exit code.
        /// </summary>
        private void WaitUntilAnswering()
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            var deadline = DateTime.Now.AddMinutes(3);
            while (DateTime.Now < deadline)
            {
                if (server.HasExited) throw new InvalidOperationException("The server stand-in stopped: exit code " + server.ExitCode);
                try
                {
                    if (client.GetAsync(BaseUrl + "/api/licence").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(300);
            }
            throw new TimeoutException("The server stand-in did not answer at " + BaseUrl);
        }

        // Above the test assembly, or (with an artifacts path elsewhere) above this source file.
        private static string RepoRoot([System.Runtime.CompilerServices.CallerFilePath] string sourceFile = "")
        {
            // Tries the test output folder first, then the folder of this source file as recorded
            // at compile time. Each walk climbs through parent folders until one holds
            // DorbeRix.sln, and the first hit wins.
            foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
            {
                var dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "DorbeRix.sln"))) dir = dir.Parent;
                if (dir != null) return dir.FullName;
            }
            throw new DirectoryNotFoundException("DorbeRix.sln not found above " + AppContext.BaseDirectory);
        }

        public void Dispose()
        {
            // Clears the URL that the constructor published before stopping the server.
            Environment.SetEnvironmentVariable(TorbeLorServerConnector.ServerUrlVariable, null);
            // entireProcessTree also ends the server started by `dotnet run` as a child of the
            // dotnet process.
            if (!server.HasExited) server.Kill(entireProcessTree: true);
            // Waiting for the exit lets the ended processes release their files before the folder
            // is deleted.
            server.WaitForExit();
            server.Dispose();
            if (Directory.Exists(sheetsFolder)) Directory.Delete(sheetsFolder, true);
        }
    }
}
