/*
 * Stores and reads a per-path SyncStatus as text in an extended file attribute, where another
 * process can read it for a sync badge. Both directions are best effort: a failure is logged, and
 * a failed read gives None, so callers never see an exception.
 */
using System;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.IconOverlays
{
    /// <summary>
    /// Keeps each path's sync status in an extended attribute next to the sync metadata, where a file browser
    /// extension can read it for the badge.
    /// </summary>
    public class IconOverlayService : IIconOverlayService
    {
        /// <summary>
        /// Built from the sync metadata attribute name plus a .status suffix, so it sits beside
        /// that attribute on the same item.
        /// </summary>
        public const string StatusAttribute = FilesSyncMetadata.AmazonDriveFileAttribute + ".status";

        private readonly IExtendedFileAttributes _attributes;
        private readonly ILogger _logger;

        public IconOverlayService([NotNull] IExtendedFileAttributes attributes, [NotNull] ILogger logger)
        {
            _attributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Initialize()
        {
            _logger.Information("Icon overlays are kept in the {attribute} attribute", StatusAttribute);
        }

        public SyncStatus GetStatus(string path)
        {
            try
            {
                // A missing or unparsable value gives None; Enum.TryParse also accepts numeric
                // strings.
                return Enum.TryParse(_attributes.GetAttribute(path, StatusAttribute), out SyncStatus status) ? status : SyncStatus.None;
            }
            catch (Exception e)
            {
                _logger.Debug("No overlay status for {path}: {error}", path, e.Message);
                return SyncStatus.None;
            }
        }

        public void SetStatus(string path, SyncStatus status)
        {
            try
            {
                // None is stored by removing the attribute, so an item with no badge carries none;
                // any other status is written as its enum name.
                if (status == SyncStatus.None)
                    _attributes.RemoveAttribute(path, StatusAttribute);
                else
                    _attributes.SetAttribute(path, StatusAttribute, status.ToString());
            }
            catch (Exception e)
            {
                _logger.Warning("Could not set the overlay status of {path}: {error}", path, e.Message);
            }
        }
    }
}
