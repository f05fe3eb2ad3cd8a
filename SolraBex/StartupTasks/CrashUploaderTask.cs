/*
 * Uploads crash logs from the app's crash folder at startup, newest first. The startup task waits
 * while a limited number are uploaded. If any crash files exist, all matching files are then
 * passed to a fire-and-forget upload whose faults are only logged. Both passes share
 * UploadCrashes, which counts and logs the successful uploads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.Diagnostics.Spectator.Shared;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks {
  public class CrashUploaderTask : StartupTask {
    private readonly CrashReportUploader _detUploader;
    private readonly IAppInfo _appInfo;
    private readonly IAppSettings _appSettings;
    private readonly IFileSystem _fileSystem;
    private readonly ILogger _logger;

    public CrashUploaderTask([NotNull] CrashReportUploader detUploader, [NotNull] IAppInfo appInfo, [NotNull] IAppSettings appSettings, [NotNull] IFileSystem fileSystem, [NotNull] ILogger logger) {
      _detUploader = detUploader;
      _appInfo = appInfo;
      _appSettings = appSettings;
      _fileSystem = fileSystem;
      _logger = logger;
    }

    protected override async Task InternalRun(StartupContext args) {
      var regexPattern = "^.*\\.crash$";

      // This is a deferred query ordered by creation date, newest first, so the Take, the Any
      // check and the background pass each enumerate the folder again rather than reusing one
      // result.
      var crashFiles = _fileSystem.Enumerate(_appInfo.CrashLogsPath, files: true, searchPattern: regexPattern).OrderByDescending(fso => fso.CreatedDate).Select(fso => fso.Path);

      // For example, with the setting at 3 and ten files, the three newest are uploaded before
      // startup continues.
      await UploadCrashes("force", crashFiles.Take(_appSettings.MaxCrashLogsToForceUploadOnStartup)).ConfigureAwait(false);

      if (crashFiles.Any()) {
        // we don't want to await this one
        Task.Run(() => UploadCrashes("background", crashFiles)).ContinueWith(t => {
          if (t.Exception != null) {
            _logger.Error(t.Exception, "An error occured while uploading crashes in the background from the 'CrashUploaderTask' startup task.");
          }
        }, TaskContinuationOptions.OnlyOnFaulted);
      }
    }

    private async Task UploadCrashes(string context, [NotNull] System.Collections.Generic.IEnumerable<string> crashes) {
      var uploadCount = 0;

      foreach (var filePath in crashes) {
        var result = await _detUploader.Upload(filePath).ConfigureAwait(false);

        // Item1 of the uploader result counts as success; files that fail are neither retried nor
        // counted.
        if (result.Item1) {
          uploadCount++;
        }
      }

      _logger.Information($"{context} uploaded {uploadCount} crash files on startup");
    }
  }
}
