/*
 * Updates the app by downloading the stub installer archive from the update settings into a fixed
 * temporary folder, unpacking it, and starting the first executable file found there with the
 * given argument string. Each step that fails is logged, records its own health metric with the
 * settings' source, and returns false, leaving the app running. Only when the installer process
 * has started does it record Started, ask the app to quit and return true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Downloads the stub installer archive named by the update settings, unpacks it, starts the
    /// installer's executable with the given arguments and quits the app so it can be replaced.
    /// </summary>
    public class AppUpdater : IAppUpdater
    {
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;
        private readonly IAppShutdown _appShutdown;

        public AppUpdater([NotNull] IHttpClient httpClient, [NotNull] ILogger logger, [NotNull] IAppShutdown appShutdown,
            [NotNull] IAppInfo appInfo, [NotNull] IAppSettings appSettings)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _appShutdown = appShutdown ?? throw new ArgumentNullException(nameof(appShutdown));
        }

        public async Task<bool> Update(IUpdateSettings settings, string arguments)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            if (arguments == null) throw new ArgumentNullException(nameof(arguments));

            // The same folder is used on every update, so it is emptied first.
            var folder = Path.Combine(Path.GetTempPath(), Constants.AppNameForLocalStorage + "-update");
            App.AddHealthMetricWithPivot(HealthMetrics.Updater.Downloading, settings.Source);
            try
            {
                if (Directory.Exists(folder))
                {
                    // Clearing earlier contents keeps a leftover executable from an older download
                    // from being chosen below.
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
                var archive = Path.Combine(folder, "installer.zip");
                // The download uses no cancellation token, so it runs until the client finishes or
                // fails.
                using (var request = new HttpRequestMessage(HttpMethod.Get, settings.StubInstallerUrl))
                using (var response = await _httpClient.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    // A non-success status throws here and ends in the catch below, with Failed
                    // recorded.
                    response.EnsureSuccessStatusCode();
                    using (var file = File.Create(archive))
                    {
                        await response.Content.CopyToAsync(file).ConfigureAwait(false);
                    }
                }
                ZipFile.ExtractToDirectory(archive, folder);
                // The archive is removed so only the unpacked files remain in the folder.
                File.Delete(archive);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to download the installer from {Url}", settings.StubInstallerUrl);
                App.AddHealthMetricWithPivot(HealthMetrics.Updater.Failed, settings.Source);
                return false;
            }

            // The installer is the executable file of the archive.
            var installer = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => (File.GetUnixFileMode(f) & UnixFileMode.UserExecute) != 0);
            // The installer is the first path in ordinal order that has the owner's execute bit;
            // with "a/setup" and "b/run" both executable, "a/setup" is picked, and with none the
            // update stops here.
            if (installer == null)
            {
                _logger.Error("The installer archive from {Url} has no executable", settings.StubInstallerUrl);
                App.AddHealthMetricWithPivot(HealthMetrics.Updater.InstallerNotFound, settings.Source);
                return false;
            }

            try
            {
                _logger.Information("Starting the installer {Installer} {Arguments}", installer, arguments);
                // The arguments are passed as one command-line string, and the installer runs from
                // the unpacked folder.
                Process.Start(new ProcessStartInfo(installer, arguments) { UseShellExecute = false, WorkingDirectory = folder });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to start the installer {Installer}", installer);
                App.AddHealthMetricWithPivot(HealthMetrics.Updater.FailedToLaunchInstaller, settings.Source);
                return false;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Updater.Started, settings.Source);
            // Quit goes through the app's terminate path asynchronously, so true is returned while
            // the app is still closing.
            _appShutdown.Quit();
            return true;
        }
    }
}
