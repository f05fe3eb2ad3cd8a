/*
 * Gets drive details for a path, giving null when the lookup throws. The first time an external,
 * writable drive is seen without a readable details file, its details are written as JSON at the
 * root of the mounted volume holding it, so later reads give the details as first seen.
 * HasExternalDriveChanged fetches details for each mounted volume, which may write that file too.
 * It matches on the drive identifier and tells whether a stored path still lies on that volume. A
 * mounted volume is a drive whose mount point sits directly below one of a few fixed roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Drive details come from IFileSystem.GetDriveDetails (diskutil); without the tool there are none. A drive's
    /// details as first seen are kept in a file at its root.
    /// </summary>
    public class ExternalDriveService : IExternalDriveService
    {
        /// <summary>
        /// The leading dot hides the file in Unix-style listings.
        /// </summary>
        private const string ConfigFileName = ".drive-details.json";

        private readonly IFileSystem _fileSystem;
        private readonly ILogger _logger;

        public ExternalDriveService([NotNull] IFileSystem fileSystem, [NotNull] ILogger logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [CanBeNull]
        public DriveDetails GetDetails(string path)
        {
            DriveDetails details;
            try
            {
                details = _fileSystem.GetDriveDetails(path);
            }
            catch (Exception e)
            {
                // Any failure, not only a missing tool, ends here and is logged only at debug
                // level.
                _logger.Debug("No drive details for {path}: {error}", path, e.Message);
                return null;
            }

            // A file that is missing or fails to parse reads as null, so a corrupt file is
            // overwritten with the current details.
            if (details?.IsExternal == true && !details.IsReadOnly && GetConfigFileDriveDetails(details.Volume) == null)
                TryWriteConfigFile(details);
            return details;
        }

        /// <summary>
        /// Null when no mounted volume is the drive; otherwise its details and whether it now sits at another path.
        /// </summary>
        [CanBeNull]
        public Tuple<DriveDetails, bool> HasExternalDriveChanged(string driveIdentifier, string path)
        {
            // An empty identifier never matches a drive.
            if (string.IsNullOrEmpty(driveIdentifier))
                return null;
            foreach (var volume in MountedVolumes())
            {
                var details = GetDetails(volume);
                if (details?.ExternalDriveIdentifier == driveIdentifier)
                    return Tuple.Create(details, !IsUnder(path, details.Volume ?? volume));
            }
            return null;
        }

        [CanBeNull]
        public DriveDetails GetConfigFileDriveDetails(string path)
        {
            var file = ConfigFile(path);
            try
            {
                // A missing volume or file gives null; unreadable text or bad JSON is logged and
                // gives null.
                return file != null && File.Exists(file) ? JsonConvert.DeserializeObject<DriveDetails>(File.ReadAllText(file)) : null;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Could not read {file}", file);
                return null;
            }
        }

        private void TryWriteConfigFile(DriveDetails details)
        {
            var file = ConfigFile(details.Volume);
            try
            {
                // With no mounted volume above the path, nothing is written.
                if (file != null)
                    File.WriteAllText(file, JsonConvert.SerializeObject(details));
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Could not write {file}", file);
            }
        }

        [CanBeNull]
        private static string ConfigFile(string path)
        {
            // The longest matching mount point wins, so a path on /media/user/Disk picks that
            // mount over /media/user.
            var volume = MountedVolumes().Where(v => IsUnder(path, v)).OrderByDescending(v => v.Length).FirstOrDefault();
            return volume == null ? null : Path.Combine(volume, ConfigFileName);
        }

        /// <summary>
        /// The slash added to both sides keeps /Volumes/Backup from matching /Volumes/Backup2; the
        /// comparison is case-sensitive.
        /// </summary>
        private static bool IsUnder(string path, string volume) =>
            path != null && (path.TrimEnd('/') + "/").StartsWith(volume.TrimEnd('/') + "/", StringComparison.Ordinal);

        /// <summary>
        /// Mount points below /Volumes, /media (and /media/$USER), /run/media/$USER and /mnt.
        /// </summary>
        private static IEnumerable<string> MountedVolumes()
        {
            var user = Environment.UserName;
            // A drive counts only when the parent of its mount point is one of these, so / or
            // /Volumes/X/Y are skipped.
            var roots = new[] { "/Volumes", "/media", "/media/" + user, "/run/media/" + user, "/mnt" };
            try
            {
                // ToList runs the query inside the try, so errors while listing drives are caught
                // here.
                return DriveInfo.GetDrives()
                    .Select(d => d.Name.TrimEnd('/'))
                    .Where(name => roots.Contains(Path.GetDirectoryName(name)))
                    .ToList();
            }
            catch (Exception)
            {
                // With no volumes, no details file is read or written and no drive matches.
                return Enumerable.Empty<string>();
            }
        }
    }
}
