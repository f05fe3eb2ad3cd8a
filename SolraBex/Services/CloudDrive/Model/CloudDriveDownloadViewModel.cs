/*
 * Implements ICloudTransferViewModel by exposing the two picker view models handed to its
 * constructor as read-only properties.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using JetBrains.Annotations;
    using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
    using UI.AlbumPicker;

    #endregion

    /// <summary>
    /// Pairs the folder picker with the album picker; both are required and cannot be replaced
    /// after construction.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloudDriveDownloadViewModel : ICloudTransferViewModel
    {
        /// <summary>
        /// The folder picker is checked first, so when both arguments are null the
        /// ArgumentNullException names cloudDrivePickerViewModel.
        /// </summary>
        public CloudDriveDownloadViewModel([NotNull] CloudDrivePickerViewModel cloudDrivePickerViewModel,
                                           [NotNull] AlbumPickerViewModel albumPickerViewModel)
        {
            CloudDrivePickerViewModel = cloudDrivePickerViewModel ??
                                        throw new ArgumentNullException(nameof(cloudDrivePickerViewModel));
            AlbumPickerViewModel =
                albumPickerViewModel ?? throw new ArgumentNullException(nameof(albumPickerViewModel));
        }

        /// <summary>
        /// Both properties are getter-only, so their NotNull promise holds only because the
        /// constructor rejects null.
        /// </summary>
        [NotNull]
        public CloudDrivePickerViewModel CloudDrivePickerViewModel { get; }

        [NotNull]
        public AlbumPickerViewModel AlbumPickerViewModel { get; }
    }
}
