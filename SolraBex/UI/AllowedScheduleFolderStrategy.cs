/*
 * Checks a candidate local folder for a schedule and returns a localized warning for the first
 * rule it breaks, or an empty string when it breaks none. The checks run in a fixed order: the
 * root of the drive holding the system folder, overlap with any listed schedule, overlap with the
 * sync folder when the app mode includes Sync, and finally a system attribute on the folder or a
 * match in the fixed restricted-path list. Only the first match is reported, so reordering the
 * checks changes which message a user sees when several apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Serilog;
using Environment = System.Environment;

namespace Amazon.CloudDrive.UI
{
    public class AllowedScheduleFolderStrategy : IAllowedScheduleFolderStrategy
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAppSyncFolder _syncFolder;
        private readonly ICustomerSettings _customerSettings;
        private readonly ILogger _logger;

        public AllowedScheduleFolderStrategy(ISchedulesManager schedulesManager, IAppSyncFolder syncFolder, ICustomerSettings customerSettings, ILogger logger)
        {
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _syncFolder = syncFolder ?? throw new ArgumentNullException(nameof(syncFolder));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns warning message for allowed locations
        /// Empty string if valid
        /// </summary>
        /// <param name="localPath"></param>
        public string GetScheduleFolderWarning(string localPath)
        {
            // A null path is rejected here, before any of the string calls below could fail on it.
            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath));
            }

            // Path.GetPathRoot turns a system folder such as C:\Windows\system32 into C:\, so only
            // that exact drive root matches. If the platform gives no system folder path, this
            // check is skipped.
            var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            if (!string.IsNullOrEmpty(systemPath) && Path.GetPathRoot(systemPath) == localPath)
            {
                return Strings.clouddrive_desktop_schedules_rootfolder_warningmessage;
            }

            // The path is normalized before the overlap test, so every listed schedule is compared
            // against the same form of the candidate.
            if (IsOverlappingSchedule(localPath.NormalizePathWithTrailingSlash()))
            {
                return Strings.clouddrive_desktop_schedules_overlappingfolder_warningmessage;
            }

            // The sync-folder rule applies only when the Sync flag is set in the app mode; in
            // other modes a folder inside the sync folder can still pass.
            if (_customerSettings.AppMode.HasFlag(AppMode.Sync))
            {
                // Three cases match: the exact same string, the candidate inside the sync folder,
                // or the sync folder inside the candidate. For example, with sync folder
                // /Users/a/Sync, the candidates /Users/a/Sync/Photos and /Users/a both match.
                if (_syncFolder.Path == localPath ||
                    localPath.StartsWith(_syncFolder.Path.NormalizePathWithTrailingSlash()) ||
                    _syncFolder.Path.StartsWith(localPath.NormalizePathWithTrailingSlash()))
                {
                    return Strings.clouddrive_desktop_schedules_syncfolder_warningmessage;
                }
            }

            // These checks run last, so a restricted folder that also overlaps a schedule gets the
            // overlap warning instead.
            if (IsSystemFolder(localPath) || IsRestrictedFolder(localPath))
            {
                return Strings.clouddrive_desktop_schedules_restrictedfolder_warningmessage;
            }

            return string.Empty;
        }

        /// <summary>
        /// Any exception from reading attributes, for example for a path that does not exist, is
        /// logged and treated as "not a system folder", so this check never throws.
        /// </summary>
        private bool IsSystemFolder(string localPath)
        {
#pragma warning disable S112 // General exceptions should never be thrown
#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                return File.GetAttributes(localPath).HasFlag(FileAttributes.System);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to get file attributes for '{localPath}'.");
            }
#pragma warning restore CA1031 // Do not catch general exception types
#pragma warning restore S112 // General exceptions should never be thrown

            return false;
        }

        /// <summary>
        /// True if the candidate overlaps any schedule returned by ListSchedules, using
        /// PathEx.IsOverlappingFolder for each pair.
        /// </summary>
        private bool IsOverlappingSchedule(string localPath)
        {
            var enabledSchedules = _schedulesManager.ListSchedules();
            return enabledSchedules.Any(x => PathEx.IsOverlappingFolder(localPath, x.LocalPath));
        }

        /// <summary>
        /// Matches a path equal to, or starting with, a restricted entry, ignoring case. For
        /// example, /usr/local/bin matches /usr, but /Users/a/Library does not match /Library,
        /// because the comparison is a prefix test.
        /// </summary>
        private bool IsRestrictedFolder(string localPath)
        {
            var normalizedPath = localPath.NormalizePathWithTrailingSlash();
            foreach (var restricted in MacRestrictedFolders)
            {
                var normalizedRestricted = restricted.NormalizePathWithTrailingSlash();
                if (normalizedRestricted.Equals(normalizedPath, StringComparison.OrdinalIgnoreCase) ||
                    normalizedPath.StartsWith(normalizedRestricted, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a new list of special-folder identifiers on every access.
        /// </summary>
        private List<Environment.SpecialFolder> WinRestrictedFolders => new List<Environment.SpecialFolder>
        {
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonProgramFiles,
            Environment.SpecialFolder.CommonProgramFilesX86,
            Environment.SpecialFolder.System,
            Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.Windows,
        };

        /// <summary>
        /// A new list is built on every access. These absolute top-level paths are compared
        /// case-insensitively by IsRestrictedFolder.
        /// </summary>
        private List<string> MacRestrictedFolders => new List<string>
        {
            // "root"
            "/Applications",
            "/Developer",
            "/Library",
            "/Network",
            "/System",
            "/bin",
            "/cores",
            "/dev",
            "/etc",
            "/home",
            "/net",
            "/opt",
            "/private",
            "/sbin",
            "/usr",
            "/var"
        };
    }
}
