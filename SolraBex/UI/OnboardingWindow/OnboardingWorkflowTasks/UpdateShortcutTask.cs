/*
 * Refreshes existing desktop shortcuts at startup for the enabled app modes. For each of the
 * backup and sync modes, if the mode flag is set and its .lnk file already sits on the current
 * user's desktop, the shortcut is recreated with its launch arguments. If recreation fails, the
 * shortcut is deleted instead. A single health metric is recorded when at least one shortcut was
 * handled.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.StartupTasks;
using Serilog;
namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class UpdateShortcutTask : StartupTask
    {
        private readonly IFileSystem _fileSystem;
        private readonly OnboardingViewModel _onboardingViewModel;
        private readonly ILogger _logger;

        public UpdateShortcutTask(IFileSystem fileSystem, OnboardingViewModel onboardingViewModel, ILogger logger)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (onboardingViewModel == null)
                throw new ArgumentNullException(nameof(onboardingViewModel));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            _fileSystem = fileSystem;
            _onboardingViewModel = onboardingViewModel;
            _logger = logger;
        }

        protected override Task InternalRun(StartupContext args)
        {
            bool updated = false;
            var oldShortcutPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "Amazon Backup.lnk");
            // Shortcuts are only refreshed, never added: a mode with no existing desktop .lnk is
            // skipped. This differs from FinishOnboardingTask, which creates them.
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Backup) && _fileSystem.Exists(oldShortcutPath))
            {
                _logger.Information($"Updating desktop shortcut for {oldShortcutPath}");

                if (!_fileSystem.TryCreateShortcut("Amazon Backup", "New shortcut for backup tab view", "--source-desktop --show-status-window"))
                {
                    _fileSystem.DeleteShortcut("Amazon Backup");
                }

                // A shortcut counts as updated even when recreation failed and it was deleted
                // instead.
                updated = true;
            }

            var syncShortcutPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "Amazon Drive.lnk");
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Sync) && _fileSystem.Exists(syncShortcutPath))
            {
                _logger.Information($"Updating desktop shortcut for {syncShortcutPath}");

                if (!_fileSystem.TryCreateShortcut("Amazon Drive", "New shortcut for opening sync", "--source-desktop --show-sync-folder"))
                {
                    _fileSystem.DeleteShortcut("Amazon Drive");
                }

                updated = true;
            }

            if (updated)
            {
                App.AddHealthMetric(HealthMetrics.Startup.UpdateDesktopShortcut);
            }

            // The Task return type discards the bool result, so callers only observe completion.
            return Task.FromResult(true);
        }
    }
}
