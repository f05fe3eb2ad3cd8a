using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xunit;

// The app keeps process-wide state (App, Constants built from $HOME): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolraBex.Tests
{
    /// <summary>
    /// A test that mounts a volume as macOS does (mount --bind under /Volumes): skipped where the process may
    /// not mount (CAP_SYS_ADMIN, bit 21 of the effective capabilities), rather than failing for the machine.
    /// </summary>
    public sealed class MountFactAttribute : FactAttribute
    {
        public MountFactAttribute()
        {
            var capabilities = File.ReadAllLines("/proc/self/status").FirstOrDefault(l => l.StartsWith("CapEff:"))?.Substring(7).Trim();
            if (capabilities == null || (Convert.ToUInt64(capabilities, 16) & (1UL << 21)) == 0)
                Skip = "this process may not mount a volume";
        }
    }

    /// <summary>
    /// Runs before any test: a fresh $HOME (Constants reads it once) and the native stand-in for the
    /// macOS libraries the app calls.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "solrabex-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            foreach (var standIn in new[] { "FileBrowser", "DiskUtil" })
            {
                Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs", standIn)) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            ObjCRuntime.NativeStandIn.Install(typeof(Amazon.CloudDrive.App).Assembly);
        }

        /// <summary>Where the file-browser stand-in (stubs/FileBrowser) notes each folder it opens.</summary>
        public static string FileBrowserLog => Path.Combine(Home, "Library", "Logs", "file-browser.log");

        /// <summary>The folder of the repository's built projects (same configuration as the tests).</summary>
        public static string Built(string project, string file)
        {
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            return Path.Combine(root, project, "bin", config, "net10.0", file);
        }
    }

    /// <summary>The app's restart, recorded: a relaunch would replace the test host.</summary>
    public sealed class RestartRecorder : Amazon.CloudDrive.IAppRestart
    {
        public readonly System.Collections.Concurrent.ConcurrentQueue<string[]> Args = new();
        public void Restart() => Restart(Array.Empty<string>());
        public void Restart(params string[] additionalArgs) => Args.Enqueue(additionalArgs);
    }

    /// <summary>The stand-in server (stubs/Server) on a free 127.0.0.1 port with its own data folder.</summary>
    public sealed class StandInServer : IDisposable
    {
        readonly Process _process;

        public StandInServer()
        {
            Data = Path.Combine(Path.GetTempPath(), "solrabex-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            _process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { TestEnvironment.Built("stubs/Server", "Server.dll"), "--port", "0", "--data", Data },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.ErrorDataReceived += (_, __) => { };
            _process.BeginErrorReadLine();
            string line;
            while (!(line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("server did not start")).StartsWith("listening "))
            {
            }

            Url = line.Substring("listening ".Length).Trim();
        }

        public string Url { get; }

        public string Data { get; }

        /// <summary>Publishes a push message to every subscribed client.</summary>
        public void Push(string json) =>
            new HttpClient().PostAsync(Url + "/_test/push", new StringContent(json)).Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            try { _process.Kill(true); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
